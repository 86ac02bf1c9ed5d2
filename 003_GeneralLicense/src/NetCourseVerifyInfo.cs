/*
 * Per-course license flags: whole-course and full-content verification, plus boolean arrays that
 * grant access per chapter, per course line and per kMapVerify entry.
 */
using System;
using UnityEngine;
namespace GeneralLicense
{
    /// <summary>
    /// 课程的授权信息，注明授权课程的授权情况
    /// </summary>
    [Serializable]
    public class NetCourseVerifyInfo
    {
        public string id;//课程唯一ID
        public string name;//课程名，主要是为了便于后期人为查看
        public bool verified;//课程是否通过授权验证
        public bool verifiedAll;//课程全部内容是否都通过授权验证
        public bool[] chaptersVerify;//课程的分章节授权模型
        public bool[] courseLineVerify;//课程的分路线授权模型
        public bool[] kMapVerify;
    }
}
