/*
 * Starts a set of particle systems together; null arrays and null entries are skipped both when
 * measuring and when playing. The length is the longest main duration, never less than 0.5 s, and
 * Stop does not touch the systems.
 */
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.InterAni
{
    public class TFIAParticleBody : InterAniUnitBody
    {
        [Tooltip("要触发播放的粒子系统")]
        public ParticleSystem[] targetParticles;
        public override void InitializeAtStart()
        {
            if (targetParticles != null) 
            {
                for (int i = 0; i < targetParticles.Length; i++)
                {
                    if (targetParticles[i] != null) 
                    {
                        length = Mathf.Max(length, targetParticles[i].main.duration);
                    }
                }
            }
        }
        internal override void Play()
        {
            base.Play();
            if (targetParticles != null)
            {
                for (int i = 0; i < targetParticles.Length; i++)
                {
                    if (targetParticles[i] != null)
                    {
                        targetParticles[i].Play();
                    }
                }
            }
        }
    }
}
