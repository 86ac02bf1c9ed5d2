using UnityEngine;
using NorriVan;

namespace NorriVan.CustomScene
{
	public class CustomSceneViewer : MonoBehaviour
	{
        /// <summary>
        /// Scene object assigned in the Inspector for this viewer.
        /// </summary>
        public GameObject senceScene;
		// Use this for initialization
		void Awake () 
		{

        }

		// Update is called once per frame
		void Update () 
		{

		}
	}
}
