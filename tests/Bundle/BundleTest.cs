// 包资源（009 自定义物体、010 自定义场景、013 简单动画、014 结构）的测试场景：在临时目录中做资源包 <名>[标记]/Linux/<名>.<扩展名> 与复写配置 <名>[标记]/<名>.xml
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using NorriVan.Course;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    /// <summary>
    /// This is the base for the bundle-resource tests. It builds package folders on disk under
    /// dataDir, opens them as a course would, and finds the buttons a viewer creates by their label
    /// text.
    /// </summary>
    public abstract class BundleTest : Course.CourseTest
    {
        protected const string Cells = View + "/ActiveSrcList";

        /// <summary>Writes a package folder and returns its url (the folder, as a course names it).</summary>
        protected string Package(string name, string tag, string bundle, string config)
        {
            // Only the bundle is required: a null config writes no .xml at all, which is the case
            // the missing-config test uses. The bundle text becomes the bundle file's whole
            // content.
            string dir = Path.Combine(dataDir, name + "[" + tag + "]");
            Directory.CreateDirectory(Path.Combine(dir, "Linux"));
            File.WriteAllText(Path.Combine(dir, "Linux", name + "." + tag), bundle);
            if (config != null) File.WriteAllText(Path.Combine(dir, name + ".xml"), config);
            return dir;
        }

        protected static void Open(string url) => CourseSrcUtility.instance.GeneralLoad(url);

        /// <summary>The labels of the active children under a viewer's list.</summary>
        protected static List<string> Labels(string list) =>
            Find(list).GetComponentsInChildren<Text>().Where(t => t.transform.parent.parent == Find(list).transform).Select(t => t.text).ToList();

        /// <summary>
        /// This returns the GameObject holding the first Text whose text matches exactly, and First
        /// throws if no label matches.
        /// </summary>
        protected static GameObject Labelled(string list, string label) =>
            Find(list).GetComponentsInChildren<Text>().First(t => t.text == label).transform.parent.gameObject;
    }

    /// <summary>A mission implemented by the test: records what the viewers hand over.</summary>
    public class RecordingMission : MonoBehaviour, ICommonMissionSrc
    {
        /// <summary>
        /// The list is static, so records from every instance land in one list and stay across
        /// tests unless something clears it.
        /// </summary>
        public static readonly List<string> calls = new List<string>();
        public bool haveSteps = true;
        /// <summary>
        /// A null or non-element node records "OverrideSrcInfo " with nothing after it. An element
        /// without a title records the same, because GetAttribute gives an empty string.
        /// </summary>
        public void OverrideSrcInfo(XmlNode xn = null) => calls.Add("OverrideSrcInfo " + (xn as XmlElement)?.GetAttribute("title"));
        public void AddSrcOpDataContainer() => calls.Add("AddSrcOpDataContainer");
        public GameObject InitializeUI(RectTransform uiParent, bool canSubmitReport = true) { calls.Add("InitializeUI " + uiParent.name + " " + canSubmitReport); return gameObject; }
        public void LockAllSteps() { }
        public void LockStep(GameObject stepGObj) { }
        public void UnlockStep(GameObject stepGObj) { }
        public void Destroy() => calls.Add("Destroy");
        public bool HaveSteps() => haveSteps;
    }
}
