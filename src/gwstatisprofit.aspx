<%@ Page Language="C#" MasterPageFile="~/main.Master" Inherits="_GwStatisProfit" %>
<asp:Content ContentPlaceHolderID="Body" runat="server">
    <form method="get" action="gwstatisprofit.aspx">
        开始日期 <input name="startTime" type="date" value="<%= StartTime.ToString("yyyy-MM-dd") %>" />
        结束日期 <input name="endTime" type="date" value="<%= EndTime.ToString("yyyy-MM-dd") %>" />
        通道 <select name="opid"><%= GenerateOPIDOptions() %></select>
        帐号 <select name="spid"><%= GenerateSpIDOptions() %></select>
    </form>
</asp:Content>
