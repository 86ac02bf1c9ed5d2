// 替身：Unity 的 PlayableGraph、Playable（stand-in for UnityEngine.Playables.PlayableGraph and Playable: a PlayableDirector's graph,
// whose root playable's speed scales how fast the director's time moves）
using System;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        readonly PlayableDirector m_Director;
        internal PlayableGraph(PlayableDirector director) { m_Director = director; }

        public bool IsValid() => m_Director != null && m_Director.standInGraphValid;

        public Playable GetRootPlayable(int index)
        {
            if (!IsValid()) throw new InvalidOperationException("This PlayableGraph is invalid (not built, or destroyed).");
            if (index != 0) throw new IndexOutOfRangeException("Root playable index " + index + " is out of range (1 root).");
            return new Playable(m_Director);
        }
    }

    public struct Playable
    {
        readonly PlayableDirector m_Director;
        internal Playable(PlayableDirector director) { m_Director = director; }
        public void SetSpeed(double value) { if (m_Director != null) m_Director.standInSpeed = value; }
    }
}
