using UnityEngine;
using NorriVan;

namespace NorriVan.CustomScene
{
	public partial class CustomSceneViewer : MonoBehaviour
	{
        /// <summary>
        /// Scene object assigned in the Inspector for this viewer.
        /// </summary>
        public GameObject senceScene;
		// Update is called once per frame
		void Update () 
		{

		}
	}
}
