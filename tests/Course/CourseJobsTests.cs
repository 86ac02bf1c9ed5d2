// 008 的各项工作：按 url 打开、课程目录、课程授权、媒体窗口、资源包导入、启动时绑定的资源
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using GeneralCtrller;
using NorriVan.Course;
using NorriVanPlayer;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Course
{
    /// <summary>
    /// Exercises the course viewer's jobs through the running scene. These cover url
    /// classification, the [ISVR] prefix, and course and subject lists with search, editing and
    /// licence checks. They also cover the image, audio, video and text windows, package import and
    /// copy into the persistent folder, and a course named at start. Most cases load a url, wait
    /// for a window under View to show, and then read its texts or press its buttons.
    /// </summary>
    public class CourseJobsTests : CourseTest
    {
        [Fact]
        public void UrlsAreClassifiedAndATypeWithoutViewerShowsTheTip()
        {
            // ParseType decides by a bracketed tag, a file extension or a url scheme. A ppsx file
            // counts as a PPTX file, and a plain path with none of these is Undefine.
            Assert.Equal(SrcType.GeneralTaskFlow, CourseSrcUtility.ParseType("a/x[gtf]"));
            Assert.Equal(SrcType.Struct, CourseSrcUtility.ParseType("a/x[struct]"));
            Assert.Equal(SrcType.CourseLine, CourseSrcUtility.ParseType("a/b.courseline"));
            Assert.Equal(SrcType.Pics, CourseSrcUtility.ParseType("a/b.pics"));
            Assert.Equal(SrcType.PPTXFile, CourseSrcUtility.ParseType("a/b.ppsx"));
            Assert.Equal(SrcType.Url, CourseSrcUtility.ParseType("https://host/page"));
            Assert.Equal(SrcType.LocalApp, CourseSrcUtility.ParseType("tfexe://app#equal#1"));
            Assert.Equal(SrcType.Undefine, CourseSrcUtility.ParseType("a/b"));

            // 各 bundle 类型的卡片模板随其部分而来；没有模板时提示暂不支持，无扩展名的 url 不出错
            CourseSrcUtility.instance.GeneralLoad("pkg/x[kmap]");
            Assert.Equal("暂时不支持该类型的资源", Tips);
            // A loopback url on port 9 takes the external-open path, and only the tip is checked.
            CourseSrcUtility.instance.GeneralLoad("http://127.0.0.1:9/page");
            Assert.Equal("资源已在外部打开。", Tips);
        }

        [Fact]
        public void IsvrPrefixIsTheServerRootOfTheSettings()
        {
            // Starts from a fresh engine so the settings file written below is the one the start
            // scene reads.
            Engine.Reset();
            Directory.CreateDirectory(Path.Combine(persistentDir, "SystemSetting"));
            File.WriteAllText(Path.Combine(persistentDir, "SystemSetting", "SystemSetting.cff"),
                "<Root><ServerStaticUrlRoot>http://127.0.0.1:9/</ServerStaticUrlRoot></Root>");
            StartScene.Build(persistentDir);
            Until(() => SystemSetting.systemSettingLoaded);
            // One more frame passes after the settings flag is set, before the prefix is resolved.
            Engine.Step();
            // The root ends in a slash and replaces '[ISVR]/', so the two join with a single
            // slash. OriUrl keeps the prefix as written.
            Assert.Equal("http://127.0.0.1:9/a/b.txt", new TFText("[ISVR]/a/b.txt").Url);
            Assert.Equal("[ISVR]/a/b.txt", new TFText("[ISVR]/a/b.txt").OriUrl);
        }

        [Fact]
        public void CourseListsItsSourcesAndAClickOpensOne()
        {
            CourseSrcUtility.instance.GeneralLoad(WriteCourse());
            Until(() => Shown(View + "/CourseWin"));
            Assert.Equal("演示课程", TextOf(View + "/CourseWin/TitleText"));
            // Rows are named after chapter, subject and source names, so each is looked up by
            // path.
            foreach (string row in new[] { "第一章", "主题一", "图片一", "说明文本", "路线一", "路线文本" }) Assert.NotNull(Find(Rows + "/" + row));

            Click(Rows + "/说明文本");
            Until(() => Shown(View + "/TextWin"));
            Assert.Equal("你好，课程", TextOf(View + "/TextWin/Scroll View/Text"));
            Assert.Equal("说明文本", TextOf(View + "/TextWin/TitleText"));
        }

        [Fact]
        public void SubjectAndCourseLineFilesOpenTheirLists()
        {
            Write("readme.txt", "t");
            string subjectUrl = Write("one.subject", "<subject id=\"s\" name=\"单节\"><intro>i</intro><tags><tag>x</tag></tags><!-- c --><src name=\"节文本\" url=\"" + Path.Combine(dataDir, "readme.txt") + "\"/></subject>");
            TFSubject subject = new TFSubject(subjectUrl + "|");
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(subject, null, null);
            Until(() => Shown(View + "/CourseWin"));
            // The subject window lists two rows for a subject holding one source.
            Assert.Equal(2, Find(Rows).transform.childCount);
            Assert.NotNull(Find(Rows + "/节文本"));
            // 再次载入（刷新）时列表被文件中的条目替换，不重复
            XmlDocument doc = new XmlDocument();
            doc.Load(subjectUrl);
            // Passing true loads the same file again, and SourcesList still holds a single entry.
            subject.LoadContent(doc, true);
            Assert.Single(subject.SourcesList);

            CourseSrcUtility.instance.GeneralLoad(Write("one.courseline", "<courseLine id=\"l\" name=\"线\"><intro>i</intro><src name=\"线文本\" url=\"" + Path.Combine(dataDir, "readme.txt") + "\"/></courseLine>"));
            Until(() => Find(Rows + "/线文本") != null);
            Click(Rows + "/线文本");
            Until(() => Shown(View + "/TextWin"));
        }

        [Fact]
        public void SearchByNameThenByPinyinInitials()
        {
            CourseSrcUtility.instance.GeneralLoad(WriteCourse());
            Until(() => Shown(View + "/CourseWin"));
            InputField search = Find(View + "/CourseWin/SearchInput").GetComponent<InputField>();
            // Search matches names directly: '图' keeps only 图片一.
            search.text = "图";
            Engine.Step();
            Assert.Equal(1, Find(Rows).transform.childCount);
            Assert.NotNull(Find(Rows + "/图片一"));
            // Latin input is matched against pinyin initials. 说明文本 gives smwb, so 'sm' and 'smw'
            // keep it, while 'smx' matches no row.
            search.text = "sm";
            Engine.Step();
            Assert.Equal(1, Find(Rows).transform.childCount);
            Assert.NotNull(Find(Rows + "/说明文本"));
            search.text = "smw";
            Engine.Step();
            Assert.NotNull(Find(Rows + "/说明文本"));
            search.text = "smx";
            Engine.Step();
            Assert.Equal(0, Find(Rows).transform.childCount);
        }

        [Fact]
        public void SubjectEditingReordersSavesAndCreates()
        {
            string course = WriteCourse();
            CourseSrcUtility.instance.GeneralLoad(course);
            Until(() => Shown(View + "/CourseWin"));
            // Moving 图片一 down places it at sibling index 3 and writes the course file at once. The
            // saved subject then lists 说明文本 before it.
            Click(Rows + "/图片一/DownBtn");
            Assert.Equal(3, Find(Rows + "/图片一").transform.GetSiblingIndex());
            XmlDocument saved = new XmlDocument();
            saved.Load(course);
            XmlNodeList srcs = saved.SelectNodes("course/content/chapter/subject/src");
            Assert.Equal("说明文本", srcs[0].Attributes["name"].Value);
            Assert.Equal("图片一", srcs[1].Attributes["name"].Value);

            // The chapter's New button adds a subject row named 新建主题课.
            Click(Rows + "/第一章/NewBtn");
            Assert.NotNull(Find(Rows + "/新建主题课"));
        }

        [Fact]
        public void OnlySampleCoursesAreOpenWithoutALicence()
        {
            // A course id with no licence still lists its sources, but clicking one only shows the
            // refusal tip.
            CourseSrcUtility.instance.GeneralLoad(WriteCourse("physics-101"));
            Until(() => Shown(View + "/CourseWin"));
            Click(Rows + "/说明文本");
            Assert.Equal("该资源所在课程未获授权", Tips);
            Assert.False(Shown(View + "/TextWin"));

            TFCourse sample = new TFCourse(Write("s.course", "") + "|");
            // With the id x-SAMPLE the course is verified without a licence, and the source inside
            // its subject is verified as well.
            sample.LoadCourseXML("<course id=\"x-SAMPLE\" name=\"s\"><content><subject id=\"s\" name=\"n\"><src url=\"a.txt\"/></subject></content></course>");
            Assert.True(sample.Verified);
            Assert.True(((TFSubject)sample.SubjectsList[0]).SourcesList[0].Verified);
        }

        [Fact]
        public void MediaOpenInTheirWindowsAndClose()
        {
            WritePng("p1.png");
            WritePng("p2.png");
            File.WriteAllBytes(Path.Combine(dataDir, "tone.wav"), Wav(8000));
            File.WriteAllBytes(Path.Combine(dataDir, "clip.mp4"), new byte[16]);
            CourseSrcUtility.instance.GeneralLoad(WritePng("one.png"));
            Until(() => Shown(View + "/ImageWin"));
            // The texture is named after the file without its extension.
            Assert.Equal("one", Find(View + "/ImageWin/RawImage").GetComponent<RawImage>().texture.name);

            // A .pics file lists one image path per line. Opening it closes the single image
            // window, and Next moves to page 2 of 2.
            CourseSrcUtility.instance.GeneralLoad(Write("set.pics", "p1.png\np2.png\n"));
            Until(() => Shown(View + "/ImagesWin"));
            Assert.False(Shown(View + "/ImageWin"));
            Click(View + "/ImagesWin/NextBtn");
            Assert.Equal("2/2", TextOf(View + "/ImagesWin/PageText"));

            CourseSrcUtility.instance.GeneralLoad(Path.Combine(dataDir, "tone.wav"));
            Until(() => Shown(View + "/AudioWin"));
            AudioSource audio = Find(View + "/AudioWin").GetComponent<AudioSource>();
            Assert.True(audio.isPlaying);
            // Wav(8000) writes 8000 samples at 8000 Hz, so the clip lasts 1 second, checked to
            // three places.
            Assert.Equal(1f, audio.clip.length, 3);

            CourseSrcUtility.instance.GeneralLoad(Path.Combine(dataDir, "clip.mp4"));
            Until(() => Shown(View + "/VideoWin"));
            // Opening the video stops the audio window's playback.
            Assert.False(audio.isPlaying);
            Click(View + "/VideoWin/CloseBtn");
            Assert.False(Shown(View + "/VideoWin"));

            CourseSrcUtility.instance.GeneralLoad(Path.Combine(dataDir, "missing.png"));
            Until(() => Tips.StartsWith("资源加载失败"));
            // The tip names the missing file without its path or extension.
            Assert.Equal("资源加载失败：missing", Tips);
        }

        [Fact]
        public void ControllerMediaGoToTheWindowsThenTheCloseCallback()
        {
            bool closed = false;
            // Media from a controller action go to the same windows, and the callback runs once
            // the window is closed.
            CtrllerManager.instance.LoadExtSourceAction(new ExtText { textAsset = new TextAsset("附加文字") { name = "附加" } }, () => closed = true);
            Assert.Equal("附加文字", TextOf(View + "/TextWin/Scroll View/Text"));
            Click(View + "/TextWin/CloseBtn");
            Assert.True(closed);
        }

        [Fact]
        public void CoursePackageImportsRewritesAndOpens()
        {
            string pkgDir = Path.Combine(dataDir, "pkg");
            Directory.CreateDirectory(pkgDir);
            File.WriteAllText(Path.Combine(pkgDir, "a.txt"), "包内文本");
            File.WriteAllText(Path.Combine(pkgDir, "main.subject"), "<subject id=\"s\" name=\"包\"><intro>i</intro><src name=\"包文本\" url=\"[ISVR]/x/y/a.txt\"/></subject>");
            string zip = Path.Combine(dataDir, "lesson.zip");
            ZipFile.CreateFromDirectory(pkgDir, zip);
            string mainUrl = null;
            // Importing unpacks the zip into Custom/lesson under the persistent folder and hands
            // back the main subject's relative url.
            CourseSrcUtility.instance.ImportCustomPackage(zip, url => mainUrl = url, null);
            Until(() => mainUrl != null);
            Assert.Equal("Custom/lesson/main.subject", mainUrl);
            // [ISVR] source urls inside the package are rewritten to absolute paths in the
            // imported folder, so the subject now contains the full path of a.txt.
            Assert.Contains(Path.Combine(persistentDir, "Custom", "lesson", "a.txt"), File.ReadAllText(Path.Combine(persistentDir, mainUrl)));

            CourseSrcUtility.instance.GeneralLoad(Path.Combine(persistentDir, mainUrl));
            Until(() => Find(Rows + "/包文本") != null);
            Click(Rows + "/包文本");
            Until(() => Shown(View + "/TextWin"));

            // 同名包已存在：经消息窗确认后再导入
            mainUrl = null;
            // A second import of the same package shows the message window, and the callback
            // arrives after OK is pressed.
            CourseSrcUtility.instance.ImportCustomPackage(zip, url => mainUrl = url, null);
            Assert.True(Shown(Canvas + "/MsgWin/MsgPanel"));
            Click(Canvas + "/MsgWin/MsgPanel/OkBtn");
            Until(() => mainUrl != null);
        }

        [Fact]
        public void CustomSourcesAreCopiedAndRemoved()
        {
            string bundle = Write("cube[cuso]/Windows/cube.cuso", "bundle");
            Write("cube[cuso]/cube.xml", "<customObjSrc/>");
            string copied = null;
            // Copying takes the whole cube[cuso] folder, config included, and returns a url
            // relative to the persistent folder. Backslashes are normalised before comparing, so
            // either separator passes.
            CourseSrcUtility.instance.CopySrcToPersitentPath(bundle, url => copied = url, null);
            Until(() => copied != null);
            Assert.Equal("Custom/cube[cuso]/Windows/cube.cuso", copied.Replace('\\', '/'));
            Assert.True(File.Exists(Path.Combine(persistentDir, "Custom", "cube[cuso]", "cube.xml")));
            // 同名包已存在：确认替换后覆盖导入
            copied = null;
            CourseSrcUtility.instance.CopySrcToPersitentPath(bundle, url => copied = url, null);
            Click(Canvas + "/MsgWin/MsgPanel/OkBtn");
            Until(() => copied != null);

            string removed = null;
            // Removing reports back the same url it was given and deletes the package folder.
            CourseSrcUtility.instance.RemoveCustomSourceFromPersitentPath(copied, url => removed = url, null);
            Assert.Equal(copied, removed);
            Assert.False(Directory.Exists(Path.Combine(persistentDir, "Custom", "cube[cuso]")));
        }

        [Fact]
        public void TheSourceNamedAtStartOpensWithoutAClick()
        {
            string course = WriteCourse();
            Engine.Reset();
            // The course path passed at start is opened with no click.
            StartScene.Build(persistentDir, course);
            Until(() => Find(Rows + "/图片一") != null);
            Assert.True(Shown(View + "/CourseWin"));
        }

        private static byte[] Wav(int samples)
        {
            // Builds a PCM WAV in memory. It writes a RIFF size of 36 plus the data bytes, then a
            // 16-byte fmt chunk: format 1, one channel, 8000 Hz, 16000 bytes per second, 2-byte
            // blocks of 16 bits. A data chunk of zeroed samples follows. For Wav(8000) that gives
            // 16000 data bytes and a RIFF size of 16036.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(samples * 2); w.Write(new byte[samples * 2]);
            return ms.ToArray();
        }
    }
}
