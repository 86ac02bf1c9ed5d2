// 006 的远程设置与数据服务器适配器：远程设置与课程库取自服务器替身，各平台适配器登录并提交操作数据
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Server
{
    /// <summary>
    /// Runs the server-facing parts against a local test server: remote settings and course
    /// catalogue, launch arguments that choose an adapter, per-platform login and submission,
    /// SmartEdu parameter encoding, and error texts. The adapter tests send
    /// InitializeDataServerAdapter to SystemSetting, wait for login, hand the adapter a resource
    /// config node, and then submit. The server records each request per platform and path, so the
    /// tests compare the exact body and query that arrived.
    /// </summary>
    public class AdapterTests : ServerTest
    {
        [Fact]
        public void RemoteSettingsLoadThenTheLaunchAdapterLogsIn()
        {
            // The remote settings and course catalogue are served from the net folder that the
            // local settings refer to.
            Directory.CreateDirectory(Path.Combine(servedDir, "net"));
            File.WriteAllText(Path.Combine(servedDir, "net", "SystemSetting.cff"), Settings("<ExtServerRequestUrlRoot id=\"smartedu\">" + server.url + "smartedu</ExtServerRequestUrlRoot>"));
            File.WriteAllText(Path.Combine(servedDir, "net", "CourseCatalog.lib"), "<Root><course id=\"c1\"/></Root>");
            string config = Path.Combine(NorriVanPlayer.StartScene.DataPath, "StartingConfig.txt");
            // The launch-argument file lives in the shared data path, not the per-test directory,
            // so finally removes it even when loading times out.
            try
            {
                File.WriteAllText(config, "?ext=smartedu&src=12");
                Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot><ServerRequestUrlRoot>" + server.url + "</ServerRequestUrlRoot>"
                    + "<NetSystemSetting>net/SystemSetting.cff</NetSystemSetting><NetCourseLib>net/CourseCatalog.lib</NetCourseLib>"));
                // Both remote loads finish asynchronously; frames run until the two flags are set.
                Until(() => SystemSetting.netSystemSettingLoaded && SystemSetting.netCourseListLoaded);
            }
            finally
            {
                File.Delete(config);
            }
            Assert.Equal("c1", SystemSetting.netCourseLibXDoc.SelectSingleNode("Root/course").Attributes["id"].Value);
            // 启动参数 ext=smartedu 请求 SmartEdu 适配器，它向远程设置中 id 为 smartedu 的地址登录；src=12 记下要打开的资源
            SmartEduAdapter adapter = SystemSetting.Instance.GetComponent<SmartEduAdapter>();
            Assert.NotNull(adapter);
            Until(() => adapter.haveLogined);
            // The account name is the platform id, an underscore and the login code.
            Assert.Equal("smartedu_" + SystemSetting.loginCode, SystemSetting.userAcount);
            Assert.Equal("12", SystemSetting.srcIDbyExtRequest);
        }

        private XmlNodeList SrcConfig(string id)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<src><srcInfoForExtDataServer id=\"" + id + "\" appID=\"app1\" srcID=\"S1\"/></src>");
            return doc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
        }

        /// <summary>
        /// Columns: the message sent, the adapter component it adds, the config node id the adapter
        /// reads, and the server path it posts to.
        /// </summary>
        [Theory]
        [InlineData("ilab", typeof(IlabxAdapter), "ilabx", "ilabx")]
        [InlineData("ilabxtest", typeof(IlabxtestAdapter), "ilabx", "ilabxtest")]
        [InlineData("smartedu", typeof(SmartEduAdapter), "smartedu", "smartedu")]
        [InlineData("tfstatic", typeof(TFStaticAdapter), "tfstatic", "tfstatic")]
        [InlineData("isvr", typeof(ISVRAdapter), "isvr", "isvr")]
        public void EachAdapterLogsInAndSubmitsOperationData(string message, System.Type type, string configID, string platform)
        {
            // A request root for every platform the server knows, so any adapter finds its
            // address.
            Restart(Settings(string.Concat(StandIn.DataServer.Platforms.Select(p => "<ExtServerRequestUrlRoot id=\"" + p + "\">" + server.url + p + "</ExtServerRequestUrlRoot>"))));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", message);
            DataServerAdapterBase adapter = (DataServerAdapterBase)SystemSetting.Instance.GetComponent(type);
            Until(() => adapter.haveLogined);
            Assert.Equal(platform + "_" + SystemSetting.loginCode, SystemSetting.userAcount);

            GameObject src = new GameObject("Src");
            // Reads srcID S1 from the matching node; the submission query below must carry it.
            adapter.GetSrcInfoForExtDataServer(src, SrcConfig(configID));
            // SmartEdu takes a form string; the others take JSON.
            string data = platform == "smartedu" ? "&trainingId=S1&timeStamp=1&isEnd=1&isSuccess=1&description=t&maxScore=100&score=80"
                : "{\"username\":\"u\",\"title\":\"t\",\"status\":1,\"score\":80}";
            bool done = false;
            adapter.SubmitSrcOpData(data, () => done = true);
            Until(() => done);
            StandIn.ReceivedRequest got = server.Submitted(platform, "opdata").Single();
            Assert.Equal(data, got.Text);
            // The resource id travels in the query as srcid, separate from the body.
            Assert.Contains("srcid=S1", got.query);
        }

        [Fact]
        public void SmartEduParametersKeepTheirValuesWhenTheReceiverDecodesThem()
        {
            // Plus, ampersand, equals and non-ASCII text all need escaping to come back unchanged.
            NorriVan.Course.SrcOpData opData = new NorriVan.Course.SrcOpData { originId = "S+1", title = "酸&碱 pH=7", startTime = 0, endTime = 1000, status = 1, score = 80 };
            string data = new GameObject("Src").AddComponent<NorriVan.Course.SrcOpDataTransferForSmartEdu>().TransformDataToHTTPPostPara(opData, 0);
            // 平台替身按表单参数解码（HttpUtility.ParseQueryString）
            var sent = System.Web.HttpUtility.ParseQueryString(data.TrimStart('&'));
            Assert.Equal("S+1", sent["trainingId"]);
            Assert.Equal("酸&碱 pH=7", sent["description"]);
            // A start time of 0 ms comes out as the epoch written with a +08:00 offset.
            Assert.Equal("1970-01-01T08:00:00+08:00", sent["startTime"]);
            Assert.Equal("80", sent["score"]);
        }

        [Fact]
        public void FailureCodesTakeTheAdaptersText()
        {
            Restart(Settings("<ExtServerRequestUrlRoot id=\"ilabx\">" + server.url + "ilabx</ExtServerRequestUrlRoot>"));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "ilabx");
            IlabxAdapter adapter = SystemSetting.Instance.GetComponent<IlabxAdapter>();
            Until(() => adapter.haveLogined);
            Assert.Null(adapter.srcCompForIlibx);
            adapter.GetSrcInfoForExtDataServer(new GameObject("Src"), SrcConfig("ilabx"));
            Assert.NotNull(adapter.srcCompForIlibx);

            string error = null;
            // A body that is not JSON makes the server answer with code 3, and the error callback
            // gets that code's adapter text.
            adapter.SubmitSrcOpData("not json", null, e => error = e);
            Until(() => error != null);
            Assert.Equal(adapter.GetRequestResult4SubmitOpData(3), error);
            Assert.Contains("数据格式不正确", error);

            // 另一资源没有 ilabx 节点：提交按钮所看的 srcCompForIlibx 清空，提交缺少资源编号
            adapter.GetSrcInfoForExtDataServer(new GameObject("Other"), SrcConfig("smartedu"));
            Assert.Null(adapter.srcCompForIlibx);
            error = null;
            adapter.UploadReportText("r.txt", "报告", "", "text", null, e => error = e);
            Until(() => error != null);
            // The upload fails with code 2's text and nothing reaches the report path.
            Assert.Equal(adapter.GetRequestResult4UploadReportText(2), error);
            Assert.Empty(server.Submitted("ilabx", "report"));
        }
    }
}
