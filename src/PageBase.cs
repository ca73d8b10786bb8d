/*
 * Base for pages that need a signed-in user. AppContext reads Session["userinfo"] on every access.
 * CheckRight redirects when no user is present, returns when the right code is held, and otherwise
 * redirects to gwerror.aspx or writes an alert-and-back script, depending on the operation given.
 */
using System.Web.UI;
using Model;

/// <summary>
/// 权限检查失败时的处理方式
/// </summary>
public enum FailedOperation
{
    Redirect,
    AlertBack
}

/// <summary>
/// 页面基类：AppContext 为 Session["userinfo"] 中的登录用户
/// </summary>
public class PageBase<TUser> : Page where TUser : SysUser
{
    public TUser AppContext
    {
        get { return Session["userinfo"] as TUser; }
    }

    /// <summary>
    /// 未登录转到 _Session.aspx；无权限按 operation 处理
    /// </summary>
    protected void CheckRight(string code, FailedOperation operation)
    {
        if (AppContext == null)
            Response.Redirect("_Session.aspx");
        else if (AppContext.HasRight(code))
            return;
        else if (operation == FailedOperation.Redirect)
            Response.Redirect("gwerror.aspx");
        else
        {
            Response.Write("<script type='text/javascript'>alert('您没有访问该页面的权限！');history.back();</script>");
            // End stops the rest of the page, so only the script reaches the browser.
            Response.End();
        }
    }
}
