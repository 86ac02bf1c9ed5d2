/*
 * License record shared by course and platform licenses and filled from verified license JSON. It
 * adds count, duration, dates and a role to the network course license fields.
 */
using System;

namespace GeneralLicense.Utility
{
    /// <summary>
    /// 许可模型（课程许可与平台许可共用），在网络课程许可的字段上加授权数、期限与角色
    /// </summary>
    public class CourseLicenseModel : NetCourseLicenseModel
    {
        /// <summary>
        /// 授权数，大于 1 时为网络授权
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 授权天数
        /// </summary>
        public int DaysCount { get; set; }
        public DateTime FirstTime { get; set; }
        /// <summary>
        /// Verification rejects the license once DateTime.Now is later than this value.
        /// </summary>
        public DateTime ExpireTime { get; set; }
        public DateTime LastUseTime { get; set; }
        public RoleType CustomRole { get; set; }
    }

    /// <summary>
    /// 许可授予的用户角色
    /// </summary>
    public enum RoleType
    {
        General,
        Teacher,
        Developer,
        God
    }
}
