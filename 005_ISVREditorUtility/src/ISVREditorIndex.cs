/*
 * Shows an editor window, opened from a menu item, with an optional image loaded from under the
 * Assets folder, static labels, a link button and a field for the authorization host. Init loads
 * the image once into a static texture and creates or reuses one static window. OnInspectorUpdate
 * keeps the title in step with AuthorizationManager's authorization state, and OnGUI redraws the
 * layout.
 */
using UnityEngine;
using UnityEditor;
using System.IO;
namespace ISVREditor_Utility
{
    public class ISVREditorIndex : EditorWindow
    {
        static ISVREditorIndex window;
        /// <summary>
        /// Starts relative to Application.dataPath; Init overwrites it with the combined absolute
        /// path, and a later Combine returns it unchanged because its second argument is then
        /// rooted.
        /// </summary>
        static string indexPageUrl = "ISVR_Editor/Editor/Src/WeChat.png";
        static Texture2D indexPageTex2D;
        [MenuItem("ImageSpaceVR/关于", false, 9001)]
        public static void Init()
        {
            // Loading happens only while no texture exists, so a missing file is checked again on
            // each Init and a loaded image is never reloaded.
            if (null==indexPageTex2D)
            {
                indexPageUrl = System.IO.Path.Combine(UnityEngine.Application.dataPath, indexPageUrl);
                if (File.Exists(indexPageUrl))
                {
                    LoadByIO(indexPageUrl);
                    
                }
            }
            if (window != null)
            {
                window.Repaint();
            }
            else
            {
                window = EditorWindow.CreateWindow<ISVREditorIndex>();
                window.titleContent = new GUIContent("ImageSpaceVR-"+ ((AuthorizationManager.authorInfo!=null && AuthorizationManager.authorInfo.Authorized) ? "已授权" : "未授权"));
            }
            window.Show();
        }
        /// <summary>
        /// Rebuilding the title here, not only in Init, lets it switch labels after ReConnect
        /// changes authorization, without reopening the window.
        /// </summary>
        private void OnInspectorUpdate()
        {
            Repaint();
            if (window!=null)
            {
                window.titleContent = new GUIContent("ImageSpaceVR-"+ ((AuthorizationManager.authorInfo!=null && AuthorizationManager.authorInfo.Authorized) ? "已授权" : "未授权"));
            }
        }
        void Update()
        {
        }
        void OnGUI()
        {
            GUILayout.BeginVertical();
            GUILayout.Space(10);
            if (null!=indexPageTex2D)
            {
                GUILayout.BeginHorizontal(GUILayout.Height(256));
                GUILayout.FlexibleSpace();
                GUILayout.Label(indexPageTex2D,GUILayout.Width(256),GUILayout.Height(256));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
			GUILayout.Label("版权所有",GUILayout.Width(64)) ;
			GUILayout.Label("示例科技");         
			GUILayout.EndHorizontal ();       
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Label("公司官网",GUILayout.Width(64)) ;
			if (GUILayout.Button("www.vendor.example")) {       
                Application.OpenURL("www.vendor.example");

            }
			GUILayout.EndHorizontal ();       
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Label("授权主机IP：",GUILayout.Width(64)) ;
			// The field's result is written back on each draw, so an empty serverIP becomes the
			// default shown here as soon as the window draws.
			AuthorizationNetwork.serverIP = EditorGUILayout.TextField(string.IsNullOrEmpty(AuthorizationNetwork.serverIP) ? "127.0.0.1" : AuthorizationNetwork.serverIP);
			if (GUILayout.Button("连接获得授权")) {
                AuthorizationManager.ReConnect();
            }
			GUILayout.EndHorizontal ();
            GUILayout.EndVertical();
        }
        //通过流的方式读取文件 
        private static void LoadByIO(string url)
        {
            FileStream fs = new FileStream(url, FileMode.Open, FileAccess.Read);
            //用文件流的长度创建字节数组
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            fs.Close();
            fs.Dispose();
            fs = null;
            int width = 256;
            int height = 256;
            // LoadImage resizes the texture to the image's own size, so 256x256 is only a starting
            // size; the Label still draws it in a 256x256 box.
            indexPageTex2D = new Texture2D(width, height);
            indexPageTex2D.LoadImage(bytes);
            
            Debug.Log("Index图加载成功");
        }
    }
}
