/*
 * Manages gateway access points: it returns one point by id, renders a paged HTML table of points
 * with a readable alarm summary, and saves edits to a point. Save rejects a zero id and any
 * duplicate name or port. It then builds a GwAp, packs the two alarm thresholds into JSON in
 * AlarmData, and writes the record and then its number segments in two DAO calls.
 * GetAlarmExpressionText reads that JSON back to fill the list's alarm column. One GwApDao field
 * serves every action.
 */
using System;
using Common;
using Dao;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GwApHandler : PageHandler<Model.SysUser>
{
    private GwApDao _Dao = new GwApDao();
    
    /// <summary>
    /// 获取告警信息
    /// </summary>
    /// <param name="gwap"></param>
    /// <returns></returns>
    private string GetAlarmExpressionText(GwAp gwap)
    {
        // The "not enabled" text is cleared only when at least one threshold is positive. With
        // {"apInThreshold":100,"apPendingThreshold":0} only the inflow sentence appears; with both
        // at 0 the default text remains.
        string text = "未启用告警";
        if (!string.IsNullOrEmpty(gwap.AlarmData))
        {
            JToken alarmData = JsonConvert.DeserializeObject<JToken>(gwap.AlarmData);
            if (alarmData != null)
            {
                if (alarmData.Value<int>("apInThreshold") > 0 ||
                    alarmData.Value<int>("apPendingThreshold") > 0)
                {
                    text = string.Empty;
                }
            }

            if (alarmData.Value<int>("apInThreshold") > 0)
            {
                // The threshold is read a second time as a string, only for display inside the
                // label span.
                text += "当入口流量小于 <span class='label label-success'>" + alarmData.Value<string>("apInThreshold") + "条/5分钟</span> 时告警；";
            }
            if (alarmData.Value<int>("apPendingThreshold") > 0)
            {
                text += "当入口流量阻塞大于<span class='label label-success'>" + alarmData.Value<string>("apPendingThreshold") + "条</span> 时告警";
            }
        }

        return text;
    }

    private JsonPageResult GetAp(PageContext<SysUser> context)
    {
        string apid = context.GetString("apid");
        return new JsonPageResult(true, _Dao.Get(apid));
    }
    
    private JsonPageResult LoadToGwApPageList(PageContext<Model.SysUser> context)
    {
        int totalCount = 0;
        int pageSize = context.GetInt("pageSize", 20);
        int pageIndex = context.GetInt("pageIndex", 1);

        // totalCount is filled by the DAO with the total across all pages, for the client pager.
        List<Model.GwAp> LoadInfoList = _Dao.LoadInfoList(out totalCount, pageSize, pageIndex);
        string html = "";
        //显示数据行
        if (LoadInfoList != null && LoadInfoList.Count > 0)
        {
            foreach (Model.GwAp gwap in LoadInfoList)
            {
                html += "<tr >";
                html += "<td>" + gwap.ApID + "</td>";
                html += "<td>" + HttpUtility.HtmlEncode(gwap.ApName) + "</td>";
                html += "<td>" + gwap.ApPort + "</td>";
                html += "<td style=\"word-wrap: break-word; word-break: break-all; overflow: hidden;\">" + HttpUtility.HtmlEncode(gwap.AccessCode) + "</td>";
                // The alarm text is inserted without encoding because it contains span markup; its
                // only inserted values come from the integer thresholds.
                html += "<td> <div class=\"text-muted\">" + GetAlarmExpressionText(gwap) + "</div></td>";
                //操作列
                html += "<td>";
                html += string.Format(" <a href=\"javascript:;\" data-id=\"{0}\" class=\"action-modal-edit btn btn-success btn-xs \"><i class=\"fa fa-edit\"></i> 编辑</a> ", gwap.ApID);
                html += "</td>";
                html += "</tr>";
            }
        }
        else
        {
            // The empty-state row spans 8 columns.
            html += "<tr><td colspan=\"8\" style=\"padding-left:5px; text-align: center;\">暂无信息</td></tr>";
        }


        return new JsonPageResult(true, new Tuple<string, int>(html, totalCount));
    }

    public override JsonPageResult ProcessRequestInternal(PageContext<Model.SysUser> context)
    {
        string action = context.GetString("action");
        switch (action)
        {
            case "getAp":
                return GetAp(context);
            case "save":
                return Save(context);
            case "loadToGwApPageList":
                return LoadToGwApPageList(context);
            default:
                throw new System.Exception("Invalid Action=" + action);
        }
    }

    private JsonPageResult Save(PageContext<SysUser> context)
    {
        int apid = context.GetInt("apid");
        string accessCode = context.GetString("accessCode");
        string apName = context.GetString("apName");
        int apPort = context.GetInt("apPort");
        string cmSegments = context.GetString("cmSegments");
        string cuSegments = context.GetString("cuSegments");
        string ctSegments = context.GetString("ctSegments");
        int apInThreshold = context.GetInt("apInThreshold");
        int apPendingThreshold = context.GetInt("apPendingThreshold");
        // An id of 0 is rejected, so Save only edits existing access points; there is no add path
        // here.
        if (apid == 0)
            throw new System.ArgumentException("APID参数异常！");
        //判断名称是否重名
        if (_Dao.IsNameExists(apName, apid))
            throw new System.Exception("接入点名称重复，请重新输入！");
        //监听端口判断是否重复
        if (_Dao.IsPortExists(apPort, apid))
            throw new System.Exception("接入点监听端口重复，请重新输入！");

        Model.GwAp gwap = new Model.GwAp();
        gwap.ApID = apid;
        gwap.ApName = apName;
        gwap.ApPort = apPort;
        gwap.AccessCode = accessCode;

        gwap.CMSegments = cmSegments;
        // The cuSegments request value is stored in the UNSegments property.
        gwap.UNSegments = cuSegments;
        gwap.CTSegments = ctSegments;

        // These two keys are the ones GetAlarmExpressionText reads back; a value of 0 leaves that
        // alarm off in the summary.
        gwap.AlarmData = JsonConvert.SerializeObject(new { apInThreshold = apInThreshold, apPendingThreshold = apPendingThreshold });

        _Dao.Update(gwap);

        //更新号段
        _Dao.UpdateSegments(gwap);

        return new JsonPageResult(true, "接入点" + apid + "信息更新成功！");
    }
}
