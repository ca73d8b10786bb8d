/*
 * Serves the AJAX actions for an audit queue of cached content, where each group of entries is
 * identified by a hash code. It can list one page of groups as HTML table rows, load the entries
 * behind one hash, and set the audit status of one group or many. Each action opens its own
 * GwAuditCacheDao in a using block, so no data access state carries between calls. The list action
 * returns a tuple of row HTML and total count so the client can page. The batch actions report
 * per-hash failures in their message rather than throwing.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using System.Data;
using System.Linq;
using Dao;
using Model;

/// <summary>
/// GwAuditCacheHandler 的摘要说明
/// </summary>
public class GwAuditCacheHandler : PageHandler<Model.SysUser>
{

    /// <summary>
    /// 分页查询商户信息
    /// </summary>
    private GwSpDao _Dao = new GwSpDao();

    public override JsonPageResult ProcessRequestInternal(PageContext<Model.SysUser> context)
    {
        // The action parameter alone picks the operation; an unknown or missing action throws, and
        // the message includes the value that was received.
        string action = context.GetString("action");
        switch (action)
        {
            case "auditAll":
                return AuditAll(context);
            case "approveAll":
                return ApproveAll(context);
            case "saveAudit":
                return SaveAudit(context);
            case "loadDetail":
                return loadDetail(context);
            case "load":
                return Load(context);
            default:
                throw new Exception("Invalid Action=" + action);
        }
    }

    private JsonPageResult loadDetail(PageContext<SysUser> context)
    {
        string hashCode = context.GetString("hashCode");  
        // The detail query is limited by the time window as well as the hash, so the client must
        // send the same range it used to list the groups.
        DateTime startTime = (DateTime)context.GetDateTime("startTime"); 
        DateTime endTime = (DateTime)context.GetDateTime("endTime");
        using (GwAuditCacheDao dao = new GwAuditCacheDao())
        {
            return new JsonPageResult(true, dao.LoadDetail(startTime, endTime, hashCode));
        }
    }

    private JsonPageResult Load(PageContext<SysUser> context)
    {
        // These parameter names are capitalised (StartTime/EndTime), unlike the lower-case
        // startTime/endTime that loadDetail reads.
        DateTime StartTime = (DateTime)context.GetDateTime("StartTime");
        DateTime EndTime = (DateTime)context.GetDateTime("EndTime");
        int status = context.GetInt("auditingStatus");
        string content = context.GetString("content");
        string spids = context.GetString("spids");
        int totalCount = 0;
        // When the client sends no paging values, this defaults to 20 rows per page, starting at
        // page 1.
        int pageSize = context.GetInt("pageSize", 20);
        int pageIndex = context.GetInt("pageIndex", 1);
        // The business code filter is read from the request parameter named "interfacename".
        string businessCode = context.GetString("interfacename");//商务码
        using (GwAuditCacheDao dao = new GwAuditCacheDao())
        {
            StringBuilder sb = new StringBuilder();

            // LoadCache returns only the requested page, and sets totalCount through its out
            // parameter to the total number of matches, which the client pager needs.
            DataTable contentDt = dao.LoadCache(StartTime, EndTime, status, content, spids, out totalCount, pageSize, pageIndex, businessCode);
            if (contentDt.Rows.Count > 0)
            {
                foreach (DataRow dr in contentDt.Rows)
                {
                    DataRowReader R = new DataRowReader(dr);
                    sb.Append("<tr>");
                    // Every checkbox is rendered already checked, so a batch action on the page
                    // covers all listed groups unless the user unticks some.
                    sb.AppendFormat("<td><input type=\"checkbox\" name=\"hashCode\" checked value=\"{0}\" /></td>", R.GetString("HASH_CODE"));
                    sb.Append("<td>" + HttpUtility.HtmlEncode(R.GetString("SP_ID")) + "</td>");
                    sb.Append("<td>"+ HttpUtility.HtmlEncode(R.GetString("BUSINESS_CODE")) + "</td>");
                    sb.Append("<td>" + HttpUtility.HtmlEncode(R.GetString("FORMAT_CONTENT")) + "</td>");
                    sb.Append("<td>" + HttpUtility.HtmlEncode(R.GetString("CONTENT")) + "</td>");
                    //添加讯息顯示
                    sb.Append("<td>" + HttpUtility.HtmlEncode(R.GetString("MSG")) + "</td>");
                    // Only a group with more than one entry gets an expand button carrying its
                    // hash: CNT 3 renders "3" plus the button, and CNT 1 renders just "1".
                    int cnt = R.GetInt("CNT");
                    if (cnt > 1)
                    {
                        sb.Append("<td>" + (cnt+ string.Format("  <a href=\"javascript:;\" class=\"btn btn-xs btn-primary action-load-detail\"  data-id=\"{0}\"> <i class=\"fa fa-plus\"></i></a></td>", R.GetString("HASH_CODE"))));
                    }
                    else
                    {
                        sb.Append("<td>" + cnt + "</td>");
                    }
                    // Each row gets three buttons. Each one carries the hash and the numeric
                    // AuditingStatus to apply, and is labelled with GetStatusText for that status.
                    sb.Append("<td>");
                    //直接通过
                    sb.AppendFormat(@"<a class=""btn btn-primary btn-xs action-audit"" href=""javascript:;"" data-id=""{0}"" data-status=""{1}"">{2}</a> ",
                        R.GetString("HASH_CODE"),
                        (int)AuditingStatus.Passed,
                        GetStatusText(AuditingStatus.Passed));
                    //直接拒绝
                    sb.AppendFormat(@"<a class=""action-audit btn btn-danger btn-xs"" href=""javascript:;"" data-id=""{0}"" data-status=""{1}"">{2}</a> ",
                        R.GetString("HASH_CODE"),
                        (int)AuditingStatus.Rejected,
                        GetStatusText(AuditingStatus.Rejected));
                    sb.AppendFormat(@"<a class=""action-audit btn btn-warning btn-xs"" href=""javascript:;"" data-status=""{1}"" data-id=""{0}"">{2}</a> ",
                          R.GetString("HASH_CODE"),
                          (int)AuditingStatus.Waitting_Identify,
                          GetStatusText(AuditingStatus.Waitting_Identify));

                    sb.AppendFormat("</td>");
                    sb.AppendFormat("</tr>");
                }
            }
            else
            {
                // The placeholder spans 10 columns to fill the table width when nothing matches.
                sb.AppendFormat("<tr><td colspan=\"10\" style=\"padding-left:5px;\">暂无信息</td></tr>");
            }

            return new JsonPageResult(true, new Tuple<string, int>(sb.ToString(), totalCount));
        }
    }
    /// <summary>
    /// 批量通过
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    private JsonPageResult ApproveAll(PageContext<SysUser> context)
    {
        // Batch approval always applies Passed; only the channel comes from the request.
        AuditingStatus status = AuditingStatus.Passed;
        int opId = context.GetInt("opid");
        // An opid of 0, which is also what a missing value yields if GetInt defaults to zero, is
        // rejected before any update runs.
        if (opId == 0)
            throw new ArgumentException("请选择正确的通道！");
        using (GwAuditCacheDao dao = new GwAuditCacheDao())
        {
            string[] hashCodes = JsonConvert.DeserializeObject<string[]>(context.GetString("hashCodes"));
            // Duplicates are dropped so each hash is updated only once.
            IEnumerable<string> distkeys = hashCodes.Distinct();
            StringBuilder error = new StringBuilder();
            foreach (string key in distkeys)
            {
                // A failed update is recorded in the message and the loop continues, so the
                // response is still a success with the errors listed.
                if (!dao.UpdateCacheStatus(key, status, opId))
                    error.AppendFormat("批量审核过程发生错误，{0}：审核失败！审核状态：{1}.", key, status);
            }
            error.AppendLine();
            // The reported count comes from the submitted array, duplicates included:
            // ["a","a","b"] updates two hashes but reports 3.
            error.AppendFormat("批量{0}完成，共{1}个内容！",
                GetStatusText(status),
                hashCodes.Length);

            return new JsonPageResult(true, error.ToString());
        }
    }
    /// <summary>
    /// 保存审核结果
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    private JsonPageResult SaveAudit(PageContext<SysUser> context)
    {
        // The integer is cast straight to AuditingStatus, and a C# enum cast accepts any integer
        // value.
        AuditingStatus status = (AuditingStatus)context.GetInt("status");
        string hashCode = context.GetString("hashCode");
        using (GwAuditCacheDao dao = new GwAuditCacheDao())
        {
            // A single failed update throws, unlike the batch actions, which collect failures into
            // their message.
            if (!dao.UpdateCacheStatus(hashCode, status))
                throw new Exception("审核过程发生错误！" + hashCode);

            return new JsonPageResult(true, "短信审核完成！");
        }
    }
    /// <summary>
    /// 自动审核内容
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    private JsonPageResult AuditAll(PageContext<SysUser> context)
    {
        // The status comes from the request here, and the update uses the overload without a
        // channel id, unlike ApproveAll.
        AuditingStatus status = (AuditingStatus)context.GetInt("status");
        using (GwAuditCacheDao dao = new GwAuditCacheDao())
        {
            string[] hashCodes = JsonConvert.DeserializeObject<string[]>(context.GetString("hashCodes"));
            IEnumerable<string> distkeys = hashCodes.Distinct();
            StringBuilder error = new StringBuilder();
            foreach (string key in distkeys)
            {
                if (!dao.UpdateCacheStatus(key, status))
                    error.AppendFormat("批量审核过程发生错误，{0}：审核失败！审核状态：{1}.", key, status);
            }
            error.AppendLine();
            error.AppendFormat("批量{0}完成，共{1}个内容！",
                GetStatusText(status),
                hashCodes.Length);

            return new JsonPageResult(true, error.ToString());
        }
    }

    /// <summary>
    /// Maps the three statuses used by the buttons to their display labels; any other value falls
    /// back to the enum's ToString, which gives its name or its number.
    /// </summary>
    private string GetStatusText(AuditingStatus status)
    {
        if (status == AuditingStatus.Passed)
            return "通过";
        if (status == AuditingStatus.Rejected)
            return "拒绝";
        if (status == AuditingStatus.Waitting_Identify)
            return "待审核";

        return status.ToString();
    }
}
