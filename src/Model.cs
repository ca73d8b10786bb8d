/*
 * Plain data holders filled by the DAOs. SysUser's rights are (RIGHT_CODE, TARGET_ID) pairs, which
 * can be checked by code alone or by code together with a target.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 系统用户及其权限（RIGHT_CODE, TARGET_ID）
    /// </summary>
    public class SysUser
    {
        public int UserID { get; set; }

        /// <summary>
        /// Item1 is the right code and Item2 is the target id, which may be null when the column is
        /// NULL.
        /// </summary>
        public List<Tuple<string, string>> Rights = new List<Tuple<string, string>>();

        public bool HasRight(string code)
        {
            // True if any pair has this code, whatever its target. PageBase.CheckRight relies on
            // this check.
            return Rights.Exists(r => r.Item1 == code);
        }

        public bool ContainsTargetID(string code, string targetId)
        {
            // Both parts must be equal by ordinal string comparison. A null targetId matches only
            // pairs whose TARGET_ID was NULL.
            return Rights.Exists(r => r.Item1 == code && r.Item2 == targetId);
        }
    }

    /// <summary>
    /// 接入点
    /// </summary>
    public class GwAp
    {
        public int ApID { get; set; }
        public string ApName { get; set; }
        public int ApPort { get; set; }
        public string AccessCode { get; set; }
        public string CMSegments { get; set; }
        /// <summary>
        /// Filled from the CU_SEGMENTS column, not a column named after this property.
        /// </summary>
        public string UNSegments { get; set; }
        public string CTSegments { get; set; }
        public string AlarmData { get; set; }
    }

    /// <summary>
    /// 通道
    /// </summary>
    public class GwOp
    {
        public int OpID { get; set; }
        public string OpName { get; set; }
    }

    /// <summary>
    /// 帐号
    /// </summary>
    public class GwSp
    {
        public string SpID { get; set; }
        public string ClientID { get; set; }
    }

    /// <summary>
    /// 客户
    /// </summary>
    public class GwClient
    {
        public string ClientID { get; set; }
    }

    /// <summary>
    /// 状态报告码
    /// </summary>
    public class RptCode
    {
        public string OldCode { get; set; }
        public string NewCode { get; set; }
        public DateTime CreateTime { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// 短信审核状态（STATUS 列）
    /// </summary>
    public enum AuditingStatus
    {
        /// <summary>
        /// These integers are what the STATUS column holds. GwAuditCacheDao casts the enum to int
        /// before binding it.
        /// </summary>
        Waitting_Identify = 0,
        Passed = 1,
        Rejected = 2
    }

    /// <summary>
    /// 统计选项
    /// </summary>
    public enum StatisOption
    {
        None
    }
}
