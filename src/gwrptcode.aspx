<%@ Page Language="C#" MasterPageFile="~/main.Master" Inherits="GwRptCode" %>
<asp:Content ContentPlaceHolderID="Body" runat="server">
    <table>
        <tr><th>原状态码</th><th>新状态码</th><th>创建时间</th><th>备注</th><th>编辑</th><th>删除</th></tr>
        <%= ViewState["list"] %>
    </table>
    <script type="text/javascript">
        function post(data) {
            fetch('GwRptCodeHandler.ashx', { method: 'POST', body: new URLSearchParams(data) })
                .then(function (r) { return r.json(); })
                .then(function (r) { if (!r.Success) alert(r.Data); location.reload(); });
        }
        function disEdit(code) {
            var newCode = prompt('请输入 ' + code + ' 的新状态码：');
            if (newCode === null) return;
            var remark = prompt('请输入备注：');
            if (remark !== null) post({ action: 'save', oldCode: code, newCode: newCode, remark: remark });
        }
        function disDel(code) {
            if (confirm('确定删除状态码 ' + code + ' 吗？')) post({ action: 'delete', oldCode: code });
        }
    </script>
</asp:Content>
