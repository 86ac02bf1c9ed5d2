// 资源卡片的报告：下载为 PDF 文件，经数据服务器适配器提交到其替身
using System;
using System.IO;
using System.Linq;
using NorriVan.Course;
using NorriVan.Tests.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Course
{
    /// <summary>A bundle-type card as the parts' cells are: LoadSrcUI(its source type, onExit).</summary>
    public class ReportTestCard : BaseSourceUICell
    {
        /// <summary>
        /// The base cell is set up with the source and exit action first; the source's name goes on
        /// the button text, and only then is the source loaded.
        /// </summary>
        public void LoadSrcUI(TFCustomObj src, Action onExitAction = null)
        {
            InitializeBaseSrcUIInfo(src, onExitAction);
            myText.text = src.Name;
            LoadSrc();
        }
    }

    public class ReportTests : ServerTest
    {
        /// <summary>
        /// The object gets a RectTransform of the given size and is parented with
        /// worldPositionStays false, so it is laid out in its parent's local space.
        /// </summary>
        private static GameObject UI(string name, Transform parent, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = size;
            return go;
        }

        [Fact]
        public void CardReportDownloadsAsPdfAndSubmitsToTheAdapter()
        {
            Restart(Settings("<ExtServerRequestUrlRoot id=\"isvr\">" + server.url + "isvr</ExtServerRequestUrlRoot>"));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "isvr");
            Until(() => SystemSetting.Instance.GetComponent<ISVRAdapter>().haveLogined);

            GeneralSourceViewAPI api = GeneralSourceViewAPI.Instance;
            // The template's children carry the names the card test looks up: SrcBtn with Text,
            // ExitBtn, and Report as a scroll view with Viewport and Content.
            GameObject template = UI("ReportTestCard", api.transform.Find("SourceUICells"), new Vector2(300, 400));
            GameObject srcBtn = UI("SrcBtn", template.transform, new Vector2(300, 40));
            srcBtn.AddComponent<Button>().targetGraphic = srcBtn.AddComponent<Image>();
            UI("Text", srcBtn.transform, new Vector2(300, 40)).AddComponent<Text>();
            UI("ExitBtn", template.transform, new Vector2(40, 40)).AddComponent<Button>();
            ScrollRect report = UI("Report", template.transform, new Vector2(300, 300)).AddComponent<ScrollRect>();
            report.viewport = (RectTransform)UI("Viewport", report.transform, new Vector2(300, 300)).transform;
            report.content = (RectTransform)UI("Content", report.viewport, new Vector2(300, 500)).transform;
            // Placed at the front of srcCellTemplates; the lookup below finding a ReportTestCard
            // in the active list shows that this template was used for the source.
            api.srcCellTemplates.Insert(0, template.AddComponent<ReportTestCard>());

            // The card text expected below is "cube[cuso]", so the shown name is the last segment
            // of the path.
            CourseSrcUtility.instance.GeneralLoad("pkg/cube[cuso]");
            ReportTestCard card = api.activeSrcList.GetComponentInChildren<ReportTestCard>();
            Assert.Equal("cube[cuso]", card.transform.Find("SrcBtn/Text").GetComponent<Text>().text);

            bool downloaded = false;
            card.DownloadSrcReport(null, () => downloaded = true);
            Until(() => downloaded);
            // Single requires exactly one PDF in the Report folder, and its name must start with
            // the source name followed by an underscore.
            string pdf = Directory.GetFiles(Path.Combine(persistentDir, "Report"), "*.pdf").Single();
            Assert.StartsWith("cube[cuso]_", Path.GetFileName(pdf));
            // "%PDF" is the standard header at the start of every PDF file.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));

            // 资源载入时查看器把资源登记到适配器（资源配置中没有 isvr 节点时以资源名为编号）
            SystemSetting.Instance.GetComponent<ISVRAdapter>().GetSrcInfoForExtDataServer(new GameObject("cube"), new System.Xml.XmlDocument().SelectNodes("src"));
            bool submitted = false;
            string error = null;
            // The wait ends on either callback, so a failed submit stops it at once and is then
            // caught by the null check on error.
            card.SubmitReportBytes(null, () => submitted = true, e => error = e);
            Until(() => submitted || error != null);
            Assert.Null(error);
            Assert.StartsWith("%PDF", server.Submitted("isvr", "attachment").Single().Text);

            // 退出按钮关闭卡片
            card.transform.Find("ExitBtn").GetComponent<Button>().onClick.Invoke();
            // One frame is stepped before the check, because the card is gone only after the frame
            // that handled the click.
            StandIn.Engine.Step();
            Assert.Null(api.activeSrcList.GetComponentInChildren<ReportTestCard>());
        }
    }
}
