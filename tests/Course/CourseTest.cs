// 008 的课程与资源打开：经由启动场景的 CourseSrcUtility、GeneralSourceViewAPI 与平台窗口
using System;
using System.IO;
using System.Threading;
using NorriVan.Course;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Course
{
    /// <summary>
    /// The constructor waits for the system settings to finish loading, so every test body starts
    /// with the settings in place.
    /// </summary>
    public abstract class CourseTest : SceneTest
    {
        protected const string Canvas = "[BaseManager]/CanvasesManager/DesktopCanvas";
        protected const string View = Canvas + "/GeneralSourceView";
        /// <summary>
        /// Rows is the course window's scroll content; each row under it is named after its
        /// source's name, as in Rows + "/大厅".
        /// </summary>
        protected const string Rows = View + "/CourseWin/Scroll View/Viewport/Content";
        protected readonly string dataDir;

        protected CourseTest()
        {
            // Every file the tests write goes under this folder, which is created up front so
            // Write and WritePng can rely on it.
            dataDir = Path.Combine(persistentDir, "data");
            Directory.CreateDirectory(dataDir);
            // The result is ignored here; a test that needs the settings fails later on its own
            // checks.
            Until(() => SystemSetting.systemSettingLoaded);
        }


        /// <summary>
        /// The object must exist before it is pressed, so a wrong path fails as an assertion and
        /// not as a null reference inside Press.
        /// </summary>
        protected static void Click(string path)
        {
            GameObject go = Find(path);
            Assert.NotNull(go);
            Press(go);
        }

        /// <summary>
        /// activeInHierarchy is false when any parent is inactive; a path that Find cannot resolve
        /// throws instead of returning false.
        /// </summary>
        protected static bool Shown(string path) => Find(path).activeInHierarchy;
        protected static string TextOf(string path) => Find(path).GetComponent<Text>().text;
        protected static string Tips => TextOf(Canvas + "/TipsWin/TipsPanel/Text");

        /// <summary>
        /// Creates any subfolders in the name, so "botany/plant.pics" also creates dataDir/botany.
        /// </summary>
        protected string Write(string name, string content)
        {
            string path = Path.Combine(dataDir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Unlike Write, this does not create folders, so a PNG in a subfolder needs that folder
        /// made by an earlier Write.
        /// </summary>
        protected string WritePng(string name)
        {
            Texture2D tex = new Texture2D(3, 2);
            string path = Path.Combine(dataDir, name);
            File.WriteAllBytes(path, tex.EncodeToPNG());
            return path;
        }

        /// <summary>A sample course (open by the code's own rule) with a chapter, a subject and a course line.</summary>
        protected string WriteCourse(string id = "democourse-sample")
        {
            // The course's urls are relative, so the picture and the text are written into dataDir
            // beside demo.course.
            WritePng("pic.png");
            Write("readme.txt", "你好，课程");
            return Write("demo.course", "<course id=\"" + id + "\" name=\"演示课程\" prefix=\"true\"><intro>i</intro><content>"
                + "<chapter id=\"c1\" name=\"第一章\"><subject id=\"s1\" name=\"主题一\"><src id=\"a\" name=\"图片一\" url=\"pic.png\"/>"
                + "<src id=\"b\" name=\"说明文本\" url=\"readme.txt\"/></subject></chapter></content>"
                + "<courseLines><courseLine id=\"l1\" name=\"路线一\"><courseNode><src id=\"c\" name=\"路线文本\" url=\"readme.txt\"/></courseNode></courseLine></courseLines></course>");
        }
    }
}
