/*
 * Holds Inspector settings for setting one Animator parameter. Play converts the string value to
 * the chosen parameter type and writes it under paraName, and does nothing without an Animator.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于触发某一个动画机 Animator类的动画，可以添加多个变量
    /// </summary>
    [Serializable]
    public class BehaviourAnimatorUnit
    {
        public Animator animator;
        public string paraName = "";
        public AnimatorControllerParameterType paraType;
        public string value = "";
        public float behaviourTime = 1f;
        internal void Play()
        {
            if(null!=animator)
            {
                // Float and Int text is read with float.Parse and int.Parse, which throw on
                // malformed text. Bool is true only for "true" in any letter case, and any other
                // type, such as Trigger, is left untouched.
                switch (paraType)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(paraName, float.Parse(value));
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(paraName, int.Parse(value));
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(paraName, value.ToLower() == "true" ? true : false);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
