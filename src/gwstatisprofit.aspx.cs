/*
 * Backs the profit statistics query page and requires right "502", alerting and going back when it
 * is missing. Every request reloads the channel, client account and access point lists. Defaults
 * for the options, the time window and the selected account are set only on the first load. Two
 * helpers render option lists for channels and accounts, marking as selected the entry that
 * matches the chosen id.
 */
using System;

using System.Collections.Generic;
using System.Text;
using Dao;
using Model;
/// <summary>
/// 利润统计 - 查询页面
/// </summary>
public partial class _GwStatisProfit : PageBase<SysUser>
{
    /// <summary>
    /// 通道列表
    /// </summary>
    List<GwOp> OpList;
    /// <summary>
    /// 帐号列表
    /// </summary>
    List<GwClient> ClientList;
    /// <summary>
    /// 接入点列表
    /// </summary>
    List<GwAp> ApList;

    public StatisOption SelectedOptions { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public string StatisType { get; set; }

    public string SelectedSpID { get; set; }

    public string SelectedOPID { get; set; }

    protected void Page_Load(object sender, EventArgs e)
    {
        CheckRight("502", FailedOperation.AlertBack);

        // These lists load before the postback test, so they are rebuilt on every request.
        using (GwOpDao dao = new GwOpDao())
            OpList = dao.LoadInfoList();

        using (GwClientDao dao = new GwClientDao())
            ClientList = dao.LoadInfoList("", "", "", "");

        using (GwApDao dao = new GwApDao())
            ApList = dao.LoadInfoList();

        //只在第一次初始化
        if (IsPostBack)
            return;
        SelectedOptions = StatisOption.None;
        // Both ends are midnight: at 15:00 on day D the window runs from D-7 00:00 to D+1 00:00,
        // which takes in all of the current day.
        StartTime = DateTime.Now.AddDays(-7).Date;
        EndTime = DateTime.Now.AddDays(1).Date;
        SelectedSpID = string.Empty;
    }

    protected string GenerateOPIDOptions()
    {
        StringBuilder sb = new StringBuilder();
        // With no channels, only the placeholder option is written; otherwise an "all channels"
        // option comes first.
        if (OpList.Count == 0)
            sb.Append(@"<option value="""">暂无通道信息</option>");
        else
        {
            sb.Append(@"<option value="""">所有通道信息</option>");
            foreach (GwOp op in OpList)
            {
                // Channels are filtered by the per-target right under "502", so a user sees only
                // the channels granted to them.
                if (!AppContext.ContainsTargetID("502", op.OpID.ToString())) { continue; }

                // The ids are compared as strings against SelectedOPID to mark the selected
                // option.
                sb.AppendFormat(@"<option value=""{0}"" {2}>{0}-{1}</option>", op.OpID, op.OpName, op.OpID.ToString() == SelectedOPID ? "selected" : "");
            }
        }
        return sb.ToString();
    }

    protected string GenerateSpIDOptions()
    {
        StringBuilder sb = new StringBuilder();
        using (Dao.GwSpDao dao = new Dao.GwSpDao())
        {
            // The account list is loaded fresh through its own GwSpDao on each call, not cached
            // like the lists in Page_Load.
            List<GwSp> spList = dao.LoadInfoList("", "", "");
            if (spList.Count == 0)
                sb.Append(@"<option value="""">暂无帐号信息</option>");
            else
            {
                sb.Append(@"<option value="""">所有帐号</option>");
                foreach (GwSp sp in spList)
                {
                    if (!AppContext.HasRight("502")) { continue; }

                    // The option value is the SpID, and the text shows ClientID-SpID.
                    sb.AppendFormat(@"<option value=""{0}"" {3}>{1}-{2}</option>",
                        sp.SpID, sp.ClientID, sp.SpID, sp.SpID == SelectedSpID ? "selected" : "");
                }
            }
            return sb.ToString();
        }
    }
}
