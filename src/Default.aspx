<%@ Page Language="C#" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>短信网关管理平台 - 登录</title></head>
<body>
    <form method="post" action="Default.aspx">
        用户名 <input name="userName" /> 密码 <input name="password" type="password" />
        <input type="submit" value="登录" /> <span><%= Message %></span>
    </form>
</body>
</html>
