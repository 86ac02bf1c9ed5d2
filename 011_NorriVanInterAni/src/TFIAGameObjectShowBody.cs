/*
 * Switches objects on and off when played: willShowGObjs are activated first and willHideGObjs
 * deactivated after, so an object in both lists ends up hidden. Stop changes nothing back, and
 * length stays at the 0.5 s base.
 */
using GeneralBehaviour;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.InterAni
{
    public class TFIAGameObjectShowBody : InterAniUnitBody
    {
        public GameObject[] willShowGObjs;
        public GameObject[] willHideGObjs;
        internal override void Play()
        {
            base.Play();
            for (int i = 0; i < willShowGObjs.Length; i++)
            {
                willShowGObjs[i].SetActive(true);
            }
            for (int i = 0; i < willHideGObjs.Length; i++)
            {
                willHideGObjs[i].SetActive(false);
            }
        }
        protected override void Update()
        {
            base.Update();
        }
    }
}
