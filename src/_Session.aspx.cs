/*
 * Ends the user's session and writes a script that alerts them and sends the enclosing window back
 * to Default.aspx.
 */
using System;

using System.Web;
using System.Web.UI;
using Model;

public partial class _Session : PageBase<SysUser>
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The entry is removed explicitly because Abandon only discards the session once the
        // current request completes.
        Session.Remove("userinfo");
        Session.Abandon();
        // The script targets parent.location so a page shown inside a frame moves the whole window
        // to the login page.
        Response.Write("<script type='text/javascript'>alert('您很久未操作系统，登陆失效，请重新登陆!');parent.location.href='Default.aspx';</script>");

    }
    protected void WriteJs(string jsContent)
    { }
}
