/*
 * Holds Inspector settings for moving a Transform along the waypoints of a DOTweenPath. Play
 * copies the waypoint list into an array, builds a linear path from it and starts a path tween
 * that lasts the DOTweenPath's duration. Both references must be set, or nothing happens.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于触发通过DOTween的补间动画的方式--路径插补动画
    /// </summary>

    [Serializable]
    public class BehaviourDOTweenPathUnit
    {
        public Transform targetTran;

        public DOTweenPath targetPath;

        public void Play()
        {
            if(null!=targetTran && null!= targetPath)
            {
                Vector3[] path = new Vector3[targetPath.wps.Count];
                for (int i = 0, iMax = targetPath.wps.Count; i < iMax; i++)
                {
                    path[i] = targetPath.wps[i];
                }

                Path _Path = new Path(PathType.Linear, path, 10, Color.red);
                // DOLocalPath reads the waypoints as local positions, so they are relative to the
                // parent of targetTran.
                targetTran.DOLocalPath(_Path,targetPath.duration, PathMode.Full3D);
                
            }
        }

    }
}
