<%@ WebHandler Language="C#" Class="GwAuditCacheHandler" %>
