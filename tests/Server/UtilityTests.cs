// 006 的工具：滚动视图截图与 PDF（GeneralCapturer、PDFUtility）、GeneralUtility 的地址规则、RenderManager 与 LineRendererScaler
using System.IO;
using iTextSharp.text.pdf;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Server
{
    /// <summary>
    /// Derives from the server test base for server.url, Restart and Settings.
    /// </summary>
    public class UtilityTests : ServerTest
    {
        /// <summary>
        /// Passing false to SetParent keeps the rect local to its parent. With the default centered
        /// anchors, sizeDelta is the rect's width and height.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, float w, float h)
        {
            RectTransform rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        [Fact]
        public void ScrollViewCaptureBecomesA4PdfPagesWithTheImageUncropped()
        {
            Transform canvas = Find("[BaseManager]/CanvasesManager/DesktopCanvas").transform;
            RectTransform view = Rect("Report", canvas, 400, 300);
            ScrollRect scroll = view.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = Rect("Viewport", view, 400, 300);
            // The content is 1500 tall in a 300 tall viewport, so it has to be captured in full
            // rather than only the visible part.
            scroll.content = Rect("Content", scroll.viewport, 400, 1500);
            Texture2D shot = null;
            // The capture runs as a coroutine on the scroll view, and its callback stores the
            // texture. Until steps frames until the texture arrives.
            scroll.StartCoroutine(GeneralCapturer.CaptureCoroutine(scroll, t => shot = t));
            Until(() => shot != null);
            float scale = canvas.localScale.y;
            // The capture is the whole content scaled by the canvas. For example, a scale of 0.5
            // would give 750 pixels.
            Assert.Equal((int)(1500 * scale), shot.height);
            Assert.Equal((int)(400 * canvas.localScale.x), shot.width);

            byte[] pdf = null;
            PDFUtility.CreatePDFBytesFromImage(shot, b => pdf = b);
            PdfReader reader = new PdfReader(pdf);
            // Each page holds a slice 1.5 times the image width. Worked number at scale 1: a width
            // of 400 gives a 600 slice, and (1500 + 599) / 600 = 3 pages.
            int slice = Mathf.CeilToInt(shot.width * 1.5f);
            Assert.Equal((shot.height + slice - 1) / slice, reader.NumberOfPages);
            // 595 × 842 points is A4.
            Assert.Equal(595, reader.GetPageSize(1).Width, 0);
            Assert.Equal(842, reader.GetPageSize(1).Height, 0);
            // 放图片的模板覆盖整页，页面上部与右侧不被裁掉
            PdfDictionary res = (PdfDictionary)PdfReader.GetPdfObject(reader.GetPageN(1).Get(PdfName.Resources));
            PdfDictionary xobjects = (PdfDictionary)PdfReader.GetPdfObject(res.Get(PdfName.Xobject));
            foreach (PdfName key in xobjects.Keys)
            {
                PdfArray bbox = (PdfArray)PdfReader.GetPdfObject(((PdfDictionary)PdfReader.GetPdfObject(xobjects.Get(key))).Get(PdfName.Bbox));
                Assert.Equal(842, ((PdfNumber)bbox[3]).FloatValue, 0);
            }
        }

        [Fact]
        public void TaggedUrlsResolveAgainstTheServerAndTheCurrentOS()
        {
            Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot>"));
            Assert.Equal(OSNum.Linux, SystemSetting.curOSNum);
            string u = server.url;
            // The [ISVR] prefix is replaced with or without a following slash. A bare NAME[tag]
            // folder gets Linux/NAME.tag appended, and an explicit Windows folder is swapped for
            // Linux.
            Assert.Equal(u + "lib/Pump[struct]/Linux/Pump.struct", GeneralUtility.GetTotalUrl("[ISVR]/lib/Pump[struct]"));
            Assert.Equal(u + "lib/Pump[struct]/Linux/a.struct", GeneralUtility.GetTotalUrl("[ISVR]lib/Pump[struct]/Windows/a.struct"));
            // A relative path resolves under streamingAssets by default and under persistentData
            // when false is passed. An absolute path is returned unchanged.
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "lib/a.txt"), GeneralUtility.GetTotalUrl("lib/a.txt"));
            Assert.Equal(Path.Combine(Application.persistentDataPath, "lib/a.txt"), GeneralUtility.GetTotalUrl("lib/a.txt", false));
            Assert.Equal("/abs/a.txt", GeneralUtility.GetTotalUrl("/abs/a.txt"));
            // Backslashes become slashes, and the platform folder is dropped for config, thumbnail
            // and assembly paths, including a lowercase android folder. The assembly is named
            // NAMEDll.bytes.
            Assert.Equal("lib/Pump[struct]/cfg.xml", GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl("lib\\Pump[struct]\\Windows\\cfg.xml"));
            Assert.Equal("lib/Pump[struct]/Pump.png", GeneralUtility.GetBundleSrcThumbnailUrlFromTagPlatformUrl("lib/Pump[struct]/android/Pump.png"));
            Assert.Equal("lib/Pump[struct]/PumpDll.bytes", GeneralUtility.GetBundleSrcAssemblyUrlFromTagPlatformUrl("lib/Pump[struct]/Linux/Pump.struct"));
            Assert.Equal(Path.Combine("lib/Pump[struct]", "v.mp4"), GeneralUtility.GetBundleSrcExtMediaUrlFromTagPlatformUrl("lib/Pump[struct]/Linux/Pump.struct", "v.mp4"));
            // A path with no [tag] folder passes through unchanged.
            Assert.Equal("lib/plain/a.txt", GeneralUtility.ReplacePlatformTagIfBeingBundleSrc("lib/plain/a.txt"));
        }

        [Fact]
        public void SchemesOSFlagsVersionsHashesEncodingAndDurations()
        {
            // The isvr and tfexe schemes count as HTTP, but ftp does not.
            Assert.True(GeneralUtility.IsHttpUrl("https://a") && GeneralUtility.IsHttpUrl("isvr://a") && GeneralUtility.IsHttpUrl("tfexe:run"));
            Assert.False(GeneralUtility.IsHttpUrl("ftp://a"));
            // The flag string is read at the OS number, and Linux is 3. The two-character "11" has
            // no index 3, so it gives false.
            Assert.True(GeneralUtility.ISSourceSupportCurOS("0001"));   // Linux = 3
            Assert.False(GeneralUtility.ISSourceSupportCurOS("1110"));
            Assert.False(GeneralUtility.ISSourceSupportCurOS("11"));
            string v = SystemSetting.versionL1 + "." + SystemSetting.versionL2 + ".";
            // An equal version returns true, so the check is greater than or equal. A non-numeric
            // part gives false, and the two-part "1.0" still parses.
            Assert.True(GeneralUtility.PlatformVersionIsHigherThanVersion(v + SystemSetting.versionL3));
            Assert.False(GeneralUtility.PlatformVersionIsHigherThanVersion(v + (SystemSetting.versionL3 + 1)));
            Assert.False(GeneralUtility.PlatformVersionIsHigherThanVersion(SystemSetting.versionL1 + "." + (SystemSetting.versionL2 + 1) + ".0"));
            Assert.False(GeneralUtility.PlatformVersionIsHigherThanVersion("x.1.1"));
            Assert.True(GeneralUtility.PlatformVersionIsHigherThanVersion("1.0"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", GeneralUtility.ComputeMd5("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", GeneralUtility.GenerateMD5Hash("abc"));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", GeneralUtility.ComputeSHA256ToUpper("abc"));
            // Every character is encoded as lowercase %xx, including the letter A. UrlEncode2
            // round-trips through UrlDecode, non-ASCII characters included.
            Assert.Equal("%0a%41", GeneralUtility.UrlEncode("\nA"));
            Assert.Equal("a\n中", GeneralUtility.UrlDecode(GeneralUtility.UrlEncode2("a\n中")));
            // Worked numbers: 3725 s is 1 h 2 min 5 s. 90000 s shows as 25 hours, so hours do not
            // wrap at 24. 3723000 is read as milliseconds, which is 3723 s.
            Assert.Equal("01:02:05", GeneralUtility.ParseDurationToHMS(3725));
            Assert.Equal("25:00:00", GeneralUtility.ParseDurationToHMS(90000));
            Assert.Equal("01:02:03", GeneralUtility.ConvertLongTimeStampToTime(3723000));
        }

        [Fact]
        public void StandardMaterialsBecomeUrpLitAndLinesKeepTheirWidthWhenScaled()
        {
            RenderManager rm = new GameObject("RenderManager").AddComponent<RenderManager>();
            GameObject model = new GameObject("Model");
            // The first child has no renderer, so the cube is the second child.
            new GameObject("Empty").transform.SetParent(model.transform);
            GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.transform.SetParent(model.transform);
            Texture2D albedo = new Texture2D(2, 2);
            Material standard = new Material(Shader.Find("Standard")) { color = Color.red, mainTexture = albedo };
            // The alpha-test keyword becomes _AlphaClip 1 and render queue 2450, which is Unity's
            // AlphaTest queue.
            standard.EnableKeyword("_ALPHATEST_ON");
            part.GetComponent<Renderer>().material = standard;
            Assert.False(RenderManager.IsURPMaterial(model.transform));

            rm.UpdateChildrenRendererToURPMaterial(model.transform);
            Material m = part.GetComponent<Renderer>().material;
            Assert.Equal("Universal Render Pipeline/Lit", m.shader.name);
            Assert.Same(albedo, m.GetTexture("_BaseMap"));
            Assert.Equal(Color.red, m.GetColor("_BaseColor"));
            Assert.Equal(1f, m.GetFloat("_AlphaClip"));
            Assert.Equal(2450, m.renderQueue);
            // URP 材质在第二个子节点下也算（不只查第一个子节点）
            Assert.True(RenderManager.IsURPMaterial(model.transform));
            GameObject specPart = GameObject.CreatePrimitive(PrimitiveType.Cube);
            specPart.GetComponent<Renderer>().material = new Material(Shader.Find("Standard (Specular setup)")) { color = Color.green };
            rm.UpdateChildrenRendererToURPMaterial(specPart.transform);
            Assert.Equal(Color.green, specPart.GetComponent<Renderer>().material.GetColor("_BaseColor"));   // the tint of a specular material is kept

            GameObject line = new GameObject("Line");
            line.transform.SetParent(model.transform);
            line.AddComponent<LineRenderer>().widthMultiplier = 0.1f;
            // The line info is recorded, and a frame runs, before the model is scaled.
            rm.InitializeLineRenderInfo(model);
            Engine.Step();
            model.transform.localScale = Vector3.one * 2.5f;
            Engine.Step();
            // Worked number: a width of 0.1 at scale 1 becomes 0.1 × 2.5 = 0.25, so the width
            // follows the model scale.
            Assert.Equal(0.25f, line.GetComponent<LineRenderer>().widthMultiplier, 4);
        }
    }
}
