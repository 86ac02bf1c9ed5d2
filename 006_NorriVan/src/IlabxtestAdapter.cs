namespace NorriVan
{
	/// <summary>
	/// iLab-X 测试专用站点：请求与 iLab-X 相同，地址取启动参数 ext=ilabxtest 的一条；资源配置沿用 ilabx 节点
	/// </summary>
	public class IlabxtestAdapter : IlabxAdapter {
		protected override string ServerName { get { return "ilabxtest"; } }
	}
}
