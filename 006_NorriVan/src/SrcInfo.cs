/*
 * Declares enums for operating systems, platform kinds and platform numbers. OSNum counts up
 * implicitly from Windows = 0, while the others assign every value explicitly. PlatformType and
 * PlatformTypeName both use values 0 to 6, so a value cast from one to the other keeps its
 * meaning.
 */
using UnityEngine;
using System;
using SimpleJSON;
using System.Security.AccessControl;
using ExternObject = System.Object;

namespace NorriVan
{
    public enum OSNum
    {
        Windows = 0,
        Android,
        WebGL,
        Linux,
        MacOS,
        IOS,
        Harmony
    }

    [SerializeField]
    public enum PlatformType
    {
        PCMK = 0,
        WMR = 1,
        MR = 2,
        CAVE = 3,
        Stereo = 4,
        AndroidPad = 5,
        WebGL = 6
    }
    [SerializeField]
    public enum PlatformTypeName
    {
        Windows单机 = 0,
        WindowsMR = 1,
        隧光MR = 2,
        CAVE = 3,
        立体显示器 = 4,
        Android平板 = 5,
        网页 = 6
    }
    public enum PlatformNum
    {
        PCMK = 0,
        VR = 1,
        Android = 2,
        CAVE = 3,
        Web = 4,
        RhinoEdge = 5,
    }
}
