<%@ WebHandler Language="C#" Class="GwRptCodeHandler" %>
