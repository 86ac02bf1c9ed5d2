namespace GeneralCtrller
{
    /// <summary>
    /// 可行走区域：传送只能落在该区域上，也不能被拿取
    /// </summary>
    public class WalkArea : Actor
    {
    }
}
