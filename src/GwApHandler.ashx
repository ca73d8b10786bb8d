<%@ WebHandler Language="C#" Class="GwApHandler" %>
