/*
 * Handles action=save and action=delete for status report codes, identified by oldCode. An unknown
 * action or a save for a code that does not exist throws, and PageHandler turns that into a failed
 * result carrying the exception's message.
 */
using Common;
using Dao;
using System;

/// <summary>
/// 状态报告码 编辑、删除
/// </summary>
public class GwRptCodeHandler : PageHandler<Model.SysUser>
{
    public override JsonPageResult ProcessRequestInternal(PageContext<Model.SysUser> context)
    {
        string action = context.GetString("action");
        string oldCode = context.GetString("oldCode");
        using (GwRptCodeDao dao = new GwRptCodeDao())
        {
            switch (action)
            {
                case "save":
                    if (!dao.Update(oldCode, context.GetString("newCode"), context.GetString("remark")))
                        throw new ArgumentException("状态码不存在！" + oldCode);
                    return new JsonPageResult(true, "状态码保存成功！");
                case "delete":
                    // No existence check is made, so deleting an unknown code still reports
                    // success.
                    dao.Delete(oldCode);
                    return new JsonPageResult(true, "状态码删除成功！");
                default:
                    throw new Exception("Invalid Action=" + action);
            }
        }
    }
}
