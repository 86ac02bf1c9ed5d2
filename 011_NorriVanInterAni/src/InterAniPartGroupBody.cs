/*
 * Groups a run of steps under one name. InterAniSrcBody numbers the steps by their order in
 * interAnis and calls InitializeAtStart here after all of them are initialized; isFolding starts
 * true.
 */
using GeneralBehaviour;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.InterAni
{
    [System.Serializable]
    public class InterAniPartGroupBody : MonoBehaviour
    {
        public string grpName = "";
        public bool isFolding { get; set; } = true;
        public InterAniPartBody[] interAnis;

        public RectTransform myRectTran { get; set; }

        public void InitializeAtAwake()
        {
        }
        public void InitializeAtStart()
        {
        }
    }
}
