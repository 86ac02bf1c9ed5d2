/*
 * Holds data edited in the Inspector: a list of objects together with the active state they must
 * have to meet a condition, and an image paired with text.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

using System.Runtime.CompilerServices;

[System.Serializable]
public class ObjConditionStatus
{
    [Header("指定要用于判断的物体列表")]
    public GameObject[] targetGObjs;

    [Header("达成条件的情况下，这些指定物体的Active状态应该是true还是false")]
    public bool activeStatusForGettingCondition;
}

[System.Serializable]
public class ImgTxtUnit
{
    [HideInInspector]
    public string imgUrl;
    public Texture2D image;
    [TextArea(5, 15)]
    public string text;
}
