/*
 * Serializable inspector record for one 3D choice option: its text, scene object, correctness
 * flag, the UnityEvent raised on selection, and an optional wrong-choice hint.
 */
using HTC.UnityPlugin.Pointer3D;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.TaskFlow
{
    [Serializable]
    public class Choosable3DTriggerOptionInfo
    {
        [Header("选项对应的文本")]
        public string optionText;
        [Header("选项对应的物体")]
        public GameObject optionGameObject;
        [Header("标记是不是答案")]
        public bool isAnswer;
        [Header("选择该项触发的事件")]
        public UnityEvent selectedEvent;

        [Header("选择错误时的文字提示，置空程序会自动给相应提示")]
        public string wrongMsg = "";
    }




}
