<%@ Page Language="C#" Inherits="Code" %>
