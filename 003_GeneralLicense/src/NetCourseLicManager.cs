/*
 * Keeps an in-memory list of network course licenses parsed from JSON text with JsonUtility. Each
 * parsed license is appended to the list.
 */
using System.Collections.Generic;
using UnityEngine;
namespace GeneralLicense
{
    public class NetCourseLicManager : MonoBehaviour
    {
        public static NetCourseLicManager Instance;

        List<NetCourseLicenseModel> netCourseLicenseModels = new List<NetCourseLicenseModel>();
        private void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;
        }

        void RecordNetCourseLic(string licContent)
        {
            NetCourseLicenseModel netLic = JsonUtility.FromJson<NetCourseLicenseModel>(licContent);
            // No duplicate check, so the same text parsed twice adds two entries.
            netCourseLicenseModels.Add(netLic);
        }

        void Start()
        {

        }


        void Update()
        {

        }
    }
}
