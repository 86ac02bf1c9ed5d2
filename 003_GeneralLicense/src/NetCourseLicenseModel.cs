using UnityEngine;
namespace GeneralLicense
{
    /// <summary>
    /// One client machine's view of a network course license: its machine code plus its course
    /// grants.
    /// </summary>
    public class NetCourseLicenseModel
    {
        /// <summary>
        /// 授权ID
        /// </summary>
        public string LicID { get; set; }
        /// <summary>
        /// 授权单位名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 客户机唯一标识码
        /// </summary>
        public string CustomMachineCode { get; set; }

        /// <summary>
        /// 授权的课程信息
        /// </summary>
        public NetCourseVerifyInfo[] VerifyCoursesList { get; set; }
    }
}
