// 替身：Unity 的 Animator、AnimatorControllerParameter(Type)、RuntimeAnimatorController（stand-in for UnityEngine.Animator; parameters and the requested state are kept, no state machine runs）
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // No controller asset declares the parameters here: the first Set of a name declares it with that type.
        readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        /// <summary>Name of the state last asked for with Play, its layer and normalised start time.</summary>
        [field: NonSerialized] public string standInStateName { get; private set; }
        [field: NonSerialized] public int standInStateLayer { get; private set; }
        [field: NonSerialized] public float standInStateNormalizedTime { get; private set; }

        public AnimatorControllerParameter[] parameters => m_Parameters.ToArray();

        AnimatorControllerParameter Find(string name)
        {
            foreach (AnimatorControllerParameter p in m_Parameters) if (p.name == name) return p;
            return null;
        }

        void Set(string name, AnimatorControllerParameterType type, object value)
        {
            if (name == null) return;
            AnimatorControllerParameter p = Find(name);
            if (p == null) m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            else if (p.type != type)
            {
                Debug.LogWarning("Parameter '" + name + "' is of type " + p.type + ", not " + type + ".");
                return;
            }
            m_Values[name] = value;
        }

        T Get<T>(string name, AnimatorControllerParameterType type, T fallback)
        {
            AnimatorControllerParameter p = name != null ? Find(name) : null;
            if (p == null || p.type != type)
            {
                Debug.LogWarning("Parameter '" + name + "' does not exist.");
                return fallback;
            }
            return m_Values.TryGetValue(name, out object v) && v is T t ? t : fallback;
        }

        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value);
        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, true);

        public float GetFloat(string name) => Get(name, AnimatorControllerParameterType.Float, 0f);

        /// <summary>Seconds of a state: there are no clips here, and Unity gives a state without motion 1 s.</summary>
        public float standInStateLength = 1f;

        public int layerCount => runtimeAnimatorController != null ? 1 : 0;
        public bool IsInTransition(int layerIndex) => false;   // no state machine runs, so never between two states
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(FullPathHash(standInStateName), standInStateLength);

        /// <summary>The state is known by the hash of "Base Layer.name" (or of its name alone); only the current state's hash is known here.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash == FullPathHash(standInStateName) || stateNameHash == Hash(standInStateName ?? "")) Play(standInStateName, layer, normalizedTime);
            else Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        /// <summary>Evaluates the animator for deltaTime: the state's normalised time moves on at speed.</summary>
        public void Update(float deltaTime) { if (standInStateLength > 0f) standInStateNormalizedTime += deltaTime * speed / standInStateLength; }

        static int FullPathHash(string state) => Hash("Base Layer." + state);
        static int Hash(string s) { uint h = 2166136261; foreach (char c in s) h = (h ^ c) * 16777619; return (int)h; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // NegativeInfinity keeps the current time when the state is already the current one.
            if (!float.IsNegativeInfinity(normalizedTime)) standInStateNormalizedTime = normalizedTime;
            else if (stateName != standInStateName) standInStateNormalizedTime = 0f;
            standInStateName = stateName;
            standInStateLayer = layer < 0 ? 0 : layer;
        }
    }
}
