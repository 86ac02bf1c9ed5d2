// 006 的自定义场景（CussesManager 经 ResManager 加载 .cuss 场景包、转场门、对准头部与视点）与断点续传下载（FileDownloader）
using System.IO;
using System.Linq;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NorriVan.Tests.Server
{
    public class CussAndDownloadTests : ServerTest
    {
        /// <summary>
        /// Writes a minimal scene package into servedDir and returns its full path, which callers
        /// pass straight to LoadCussSrc. The package is a Prefab whose scene attribute names the
        /// scene. It holds one GameObject called scene + "Camera", tagged MainCamera, at camPos
        /// with rotation 10,30,0, carrying a Camera and an AudioListener. The tests later find that
        /// camera by this name and compare the head's position with camPos.
        /// </summary>
        private string Cuss(string scene, string camPos)
        {
            string file = Path.Combine(servedDir, scene + ".cuss");
            File.WriteAllText(file, "<Prefab scene=\"" + scene + "\"><GameObject name=\"" + scene + "Camera\" tag=\"MainCamera\">"
                + "<Transform position=\"" + camPos + "\" rotation=\"10,30,0\" scale=\"1,1,1\"/><Component type=\"UnityEngine.Camera\"/>"
                + "<Component type=\"UnityEngine.AudioListener\"/></GameObject></Prefab>");
            return file;
        }

        [Fact]
        public void CussSceneLoadsWithTheTransitionAndTheHeadAlignsToItsCamera()
        {
            string hall = Cuss("Hall", "3,2,-6");
            int loaded = 0, newScene = 0, views = ViewManager.Instance.mainSceneViewList.Count;
            CussesManager.Instance.actionLoadedNewSene += () => newScene++;
            CussesManager.Instance.LoadCussSrc(hall, true, () => loaded++);
            // This assertion runs straight after LoadCussSrc, so the test expects the transition
            // portal to exist as soon as the call returns, before any frame is stepped.
            Assert.Equal("PortalTran", CussesManager.Instance.TransitionScenePortalTran.name);

            Until(() => loaded == 1 && ViewManager.Instance.mainSceneViewList.Count > views);
            Assert.Equal("Hall", SceneManager.GetActiveScene().name);
            Camera hallCam = GameObject.Find("HallCamera").GetComponent<Camera>();
            // The test expects the package's own camera and its listener to be disabled once
            // loaded, leaving the player's head to render and listen.
            Assert.False(hallCam.enabled);
            Assert.False(hallCam.GetComponent<AudioListener>().enabled);
            Head head = CtrllerManager.instance.myCtrller.head;
            // The head root transform may be null, in which case the main camera's transform is
            // used. Either one must sit within 0.01 of the package camera's position (3,2,-6
            // here).
            Transform headTran = head.headRootTran != null ? head.headRootTran : head.myMainCam.transform;
            Assert.True(Vector3.Distance(hallCam.transform.position, headTran.position) < 0.01f, headTran.position.ToString());
            Assert.Equal(1, newScene);
            // Unity objects compare equal to null after being destroyed, so this waits until the
            // transition portal has been destroyed.
            Until(() => CussesManager.Instance.TransitionScenePortalTran == null);
        }

        [Fact]
        public void CussByNameThenBackToThePreviousAndTheMainScene()
        {
            string hall = Cuss("Hall", "0,2,-6"), room = Cuss("Room", "1,1,1");
            Restart(Settings("<Scenes><src name=\"Hall\" url=\"" + hall + "\" para=\"\"/></Scenes>"));
            int newScene = 0;
            CussesManager.Instance.actionLoadedNewSene += () => newScene++;
            // The name is given in lower case, while the Scenes entry is named Hall. The test
            // expects it to resolve anyway.
            CussesManager.Instance.LoadCussSrc("hall");
            Until(() => SceneManager.GetActiveScene().name == "Hall");
            CussesManager.Instance.LoadCussSrc(room);
            Until(() => SceneManager.GetActiveScene().name == "Room");
            CussesManager.Instance.BackPreSceneUnit();
            Until(() => SceneManager.GetActiveScene().name == "Hall");
            // The scene count traces as follows. Loading Hall gives 1, Room gives 2, and going
            // back to Hall gives 3.
            Until(() => newScene == 3);
            CussesManager.Instance.LoadCussSrc(room);
            Until(() => SceneManager.GetActiveScene().name == "Room");
            CussesManager.Instance.BackMainSceneUnit();
            // Loading Room again gives 4, and going back to the main scene (Hall) gives 5.
            Until(() => SceneManager.GetActiveScene().name == "Hall" && newScene == 5);
            // Ten further frames with the count still at 5 show that no extra scene load fires
            // late.
            for (int i = 0; i < 10; i++) StandIn.Engine.Step();
            Assert.Equal(5, newScene);
            // 回到主场景后再按路径打开一个场景，返回上一个回到主场景
            CussesManager.Instance.LoadCussSrc(Cuss("Lab", "2,1,2"));
            Until(() => SceneManager.GetActiveScene().name == "Lab");
            CussesManager.Instance.BackPreSceneUnit();
            // Lab is 6 and going back gives 7. Because Lab was opened from the main scene, its
            // previous scene is Hall.
            Until(() => newScene == 7);
            Assert.Equal("Hall", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void DownloadResumesAPartialFileWithARangeRequest()
        {
            // Bytes cycle through 1..251 so that none is zero. That keeps the served data
            // distinguishable from the zero-filled local prefix.
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 251 + 1)).ToArray();
            File.WriteAllBytes(Path.Combine(servedDir, "pkg.zip"), data);
            string save = Path.Combine(persistentDir, "pkg.zip");
            // A local file of 2000 zero bytes stands for the part already downloaded.
            File.WriteAllBytes(save, new byte[2000]);
            FileDownloader downloader = new GameObject("Downloader").AddComponent<FileDownloader>();
            float checkedPart = -1;
            downloader.StartCoroutine(downloader.CheckUnloadedRemotePackage(server.url + "pkg.zip", save, null, (p, path, ui) => checkedPart = p));
            Until(() => checkedPart >= 0);
            // The check reports the local share of the remote size: 2000 / 5000 = 0.4, compared to
            // three decimal places.
            Assert.Equal(0.4f, checkedPart, 3);

            bool ok = false;
            string fail = null;
            downloader.StartCoroutine(downloader.DownLoadRemotePackage(server.url + "pkg.zip", save, () => ok = true, null, e => fail = e));
            Until(() => ok || fail != null);
            Assert.True(ok, fail);
            // 已有的 2000 字节（全零）留着，其余由 Range 请求续上
            Assert.Equal(new byte[2000].Concat(data.Skip(2000)), File.ReadAllBytes(save));

            // The save path differs from the first download's, and the success callback clears ok,
            // so only the failure callback can end the wait.
            downloader.StartCoroutine(downloader.DownLoadRemotePackage(server.url + "missing.zip", save + "2", () => ok = false, null, e => fail = e));
            Until(() => fail != null);
            Assert.Equal("获取不到资源文件", fail);
        }
    }
}
