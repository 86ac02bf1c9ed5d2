/*
 * Base for every animation unit a step plays: Play records startTime and sets isPlaying, Stop
 * clears the flag, and the other hooks do nothing. length starts at 0.5 s, so subclasses that take
 * Mathf.Max with it never report less.
 */
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Playables;

namespace NorriVan.InterAni
{
    [System.Serializable]
    public abstract class InterAniUnitBody : MonoBehaviour
    {
        internal float length = 0.5f;
        internal float startTime;
        [HideInInspector]
        public bool isPlaying = false;
        public virtual void InitializeAtStart()
        {
        }
        internal virtual void Play()
        {
            startTime = Time.time;
            isPlaying = true;
        }
        internal virtual void Resume()
        {
        }
        internal virtual void Stop()
        {
            isPlaying = false;
        }
        protected virtual void Update()
        {
        }
    }
}
