// 010 自定义场景（.cuss / [cuss]）：经 CussesManager 载入为主场景，头部对准场景的初始相机，Actor 按钮，资源链接到另一个场景再回来
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    /// <summary>
    /// Checks custom scene packages end to end. Two generated packages link to each other. Opening
    /// one makes it the active scene, moves the head onto that scene's own camera and lists the
    /// door actor as a button. Pressing that button loads the other scene, and its button leads
    /// back again. A second case opens a scene package whose root has no scene source component and
    /// expects the load to finish marked as failed.
    /// </summary>
    public class CustomSceneTests : BundleTest
    {
        /// <summary>
        /// Builds a cuss package whose root, CussRoot followed by the name, carries the scene
        /// source pointing at its Cam child. The Door carries a collider and a source actor whose
        /// srcUrl is the link, and the config names that actor linkName.
        /// </summary>
        private string Scene(string name, string camPos, string link, string linkName)
        {
            return Package(name, "cuss", "<Prefab scene=\"" + name + "\"><GameObject name=\"CussRoot" + name + "\">"
                + "<Component type=\"NorriVan.CustomScene.CustomSceneSrc\"><Field name=\"initialCam\" ref=\"CussRoot" + name + "/Cam\"/></Component>"
                + "<GameObject name=\"Cam\" tag=\"MainCamera\"><Transform position=\"" + camPos + "\" rotation=\"0,30,0\"/><Component type=\"UnityEngine.Camera\"/><Component type=\"UnityEngine.AudioListener\"/></GameObject>"
                + "<GameObject name=\"Door\"><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralSourceActor\"><Field name=\"srcUrl\" value=\"" + link + "\"/></Component></GameObject>"
                + "</GameObject></Prefab>", "<customSceneSrc><cussSrcActor tranPath=\"Door\" actorName=\"" + linkName + "\"/></customSceneSrc>");
        }

        private static Vector3 HeadPosition()
        {
            Head head = CtrllerManager.instance.myCtrller.head;
            // Uses the head root transform when one is set and the main camera's transform
            // otherwise, so either head layout can be compared.
            return (head.headRootTran != null ? head.headRootTran : head.myMainCam.transform).position;
        }

        [Fact]
        public void CustomSceneLoadsAsTheMainSceneAlignsTheHeadAndLinksToAnotherScene()
        {
            string hall = Scene("Hall", "3,2,-6", "Room[cuss]", "去展室");
            Scene("Room", "-4,1,2", "Hall[cuss]", "回大厅");
            Open(hall);
            string list = Cells + "/TFCustomSceneUICell/CustomSceneViewer/Content";
            Until(() => SceneManager.GetActiveScene().name == "Hall" && Find(list) != null && Labels(list).Count == 1);
            Assert.Equal("去展室", Labels(list)[0]);
            // The scene's own camera is expected to be disabled, while the head moves to that
            // camera's position (3,2,-6).
            Assert.False(GameObject.Find("CussRootHall/Cam").GetComponent<Camera>().enabled);
            Until(() => Vector3.Distance(HeadPosition(), new Vector3(3, 2, -6)) < 0.01f);

            // 链接相对于包所在目录，打开另一个场景
            Press(Labelled(list, "去展室"));
            Until(() => SceneManager.GetActiveScene().name == "Room" && GameObject.Find("CussRootRoom") != null);
            Until(() => Vector3.Distance(HeadPosition(), new Vector3(-4, 1, 2)) < 0.01f);
            // Two cells are expected here: the hall's and the room's.
            Assert.Equal(2, Find(Cells).transform.childCount);

            // 返回：展室中的链接回到大厅
            GameObject roomCell = Find(Cells).transform.GetChild(1).gameObject;
            Until(() => System.Array.Exists(roomCell.GetComponentsInChildren<Text>(), t => t.text == "回大厅"));
            // Presses the parent of the matching label rather than the label itself.
            Press(System.Array.Find(roomCell.GetComponentsInChildren<Text>(), t => t.text == "回大厅").transform.parent.gameObject);
            Until(() => SceneManager.GetActiveScene().name == "Hall" && GameObject.Find("CussRootHall") != null);
            Until(() => Vector3.Distance(HeadPosition(), new Vector3(3, 2, -6)) < 0.01f);
        }

        [Fact]
        public void ACourseSceneWithoutCustomSceneSrcEndsAsAFailedLoad()
        {
            // The url carries a trailing '|' with nothing after it, and the prefab root has no
            // CustomSceneSrc.
            TFCustomScene bare = new TFCustomScene(Package("Bare", "cuss", "<Prefab scene=\"Bare\"><GameObject name=\"BareRoot\"/></Prefab>", null) + "|");
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(bare, null, null);
            Until(() => SceneManager.GetActiveScene().name == "Bare" && !bare.Loading);
            Assert.True(bare.Loaded && bare.LoadedFail);
        }
    }
}
