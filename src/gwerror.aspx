<%@ Page Language="C#" Inherits="gwerror" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>错误</title></head>
<body>对不起，该页面无法显示。</body>
</html>
