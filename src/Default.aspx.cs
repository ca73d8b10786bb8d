/*
 * On a POST, checks userName and password through SysUserDao. On success it stores the SysUser in
 * Session["userinfo"], where PageHandler and PageBase look for it, and redirects; otherwise it
 * sets Message for the page to show.
 */
using System;
using Dao;
using Model;

/// <summary>
/// 登录页面
/// </summary>
public partial class _Default : System.Web.UI.Page
{
    protected string Message;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod != "POST")
            return;
        SysUser user;
        using (SysUserDao dao = new SysUserDao())
            user = dao.Login(Request.Form["userName"], Request.Form["password"]);
        if (user == null)
        {
            Message = "用户名或密码错误";
            return;
        }
        Session["userinfo"] = user;
        Response.Redirect("gwstatisprofit.aspx");
    }
}
