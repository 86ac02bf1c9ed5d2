/*
 * Holds one course license ID with its count of free network seats and the machine codes that fill
 * them. It is saved in binary form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace GeneralLicense
{
    [Serializable]
    public class CourseLicVerifiedInfoRecord
    {
        public string licID { get; set; }

        public int validLicCount { get; set; }

        public string[] netPCMachineCodes { get; set; }

        [NonSerialized]
        internal List<int> numNeedWriteMachineCode = new List<int>();//仅在内部使用不参与序列化，仅用于自动记录之后还没有记录的许可信息，目前仅有网络许可情况需要记录
    }
}
