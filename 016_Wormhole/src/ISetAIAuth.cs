namespace Wormhole
{
    /// <summary>
    /// AI 虫洞的授权配置入口：宿主（播放器）按 GetAIType 把配置 JSON（url、apiKey、model…，只覆盖给出的键）交给虫洞。
    /// </summary>
    public interface ISetAIAuth
    {
        void SetAuthInfo(string authJsonString);
        string GetAIType();
    }
}
