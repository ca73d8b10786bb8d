<%@ Page Language="C#" Inherits="_Session" %>
