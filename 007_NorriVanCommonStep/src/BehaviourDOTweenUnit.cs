/*
 * Holds a reference to a DOTweenAnimation and starts it with DOPlay when Play is called; it does
 * nothing if none is assigned.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于触发通过DOTween的补间动画的方式
    /// </summary>
    [Serializable]
    public class BehaviourDOTweenUnit
    {
        
        public DOTweenAnimation targetTweener;

        public void Play()
        {

            if (null!=targetTweener)
            {
                targetTweener.DOPlay();
            }
        }
    }
}
