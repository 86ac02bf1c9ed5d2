/*
 * Exposes the most recently awakened screen through a static Instance, together with the fade and
 * main screen objects it references.
 */
using UnityEngine;


namespace NorriVan.Pano
{
    public class PanoScreen : MonoBehaviour
    {
        public static PanoScreen Instance;
        public Transform fadeScreenObj;
        public GameObject mainScreenObj;


        void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;
        }
    
        void Start()
        {
        
        }
        void Update()
        {
        
        }
    }
}
