/*
 * Lists report code mappings, each with its old code, new code, creation time and remark. The page
 * first checks right "103" and redirects when it is missing. The rows are built once, on the first
 * load, as HTML and kept in ViewState under "list", so postbacks skip the database query.
 */
using Common;
using Dao;
using Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;


/// <summary>
/// 状态报告码更新 - 查询页面
/// </summary>
public partial class GwRptCode : PageBase<SysUser>
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The right check comes before the postback test, so every request is checked, including
        // postbacks.
        CheckRight("103", FailedOperation.Redirect);
        if (IsPostBack)
            return;
        LoadRptCodeList();
    }

    private void LoadRptCodeList()
    {
        using (GwRptCodeDao dao = new GwRptCodeDao())
        {
            List<RptCode> dataList = dao.LoadRptCodeList();
            StringBuilder html = new StringBuilder();
            int index = 0;
            foreach (RptCode rpt in dataList)
            {
                // index++ % 2 alternates the row-0 and row-1 classes to stripe the rows.
                html.AppendFormat("<tr class=\"row-{0}\"><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td>",
                                                        index++ % 2, HttpUtility.HtmlEncode(rpt.OldCode), HttpUtility.HtmlEncode(rpt.NewCode), rpt.CreateTime, HttpUtility.HtmlEncode(rpt.Remark));
                // OldCode is JavaScript-string encoded for the quoted argument, then URL-escaped
                // because it sits inside a javascript: href. The same value keys both the edit
                // link and the delete link.
                html.AppendFormat("<td><a href=\"javascript:disEdit('{0}');\" class=\"action-edit btn btn-xs btn-success operator\">编辑</a></td><td><a href=\"javascript:disDel('{0}');\" class=\"action-delete btn btn-xs btn-default operator\">删除</a></td></tr>",
                                                        Uri.EscapeDataString(HttpUtility.JavaScriptStringEncode(rpt.OldCode)));
            }
            ViewState["list"] = html.ToString();
        }
    }
}
