<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="role_edit.aspx.cs" Inherits="obdalia.admin.page.role.role_edit" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>权限编辑</title>
</head>
<body>
    <form id="roleForm" runat="server">
        <p>名称：<asp:TextBox ID="txtRoleName" runat="server" /></p>
        <p>描述：<textarea id="txaDescription" runat="server"></textarea></p>
        <div id="menus"></div>
        <asp:HiddenField ID="hf" runat="server" Value="[]" />
        <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" />
        <a href="role_list.aspx">返回</a>
    </form>
    <script>
        // 菜单权限选择：每个父菜单下列出子菜单的按钮，提交时写入hf：[{menuSn, menuList:[{menuSn, buttonIds}]}]
        var xhr = new XMLHttpRequest();
        xhr.open('GET', '../ashx/menu/menu.ashx?act=getList&pageNumber=1&pageSize=1000&menuName=');
        xhr.onload = function () {
            var menus = JSON.parse(xhr.responseText), html = '';
            menus.forEach(function (parent) {
                if (parent.parentSn) return;
                html += '<fieldset data-sn="' + parent.menuSn + '"><legend>' + parent.menuName + '</legend>';
                menus.forEach(function (menu) {
                    if (menu.parentSn !== parent.menuSn) return;
                    var names = menu.buttonNames.split(' ');
                    html += '<div data-sn="' + menu.menuSn + '">' + menu.menuName;
                    (menu.buttonIds || '').split(',').forEach(function (id, i) {
                        if (id) html += ' <label><input type="checkbox" value="' + id + '" />' + names[i] + '</label>';
                    });
                    html += '</div>';
                });
                html += '</fieldset>';
            });
            document.getElementById('menus').innerHTML = html;
        };
        xhr.send();
        document.getElementById('roleForm').onsubmit = function () {
            var list = [];
            [].forEach.call(document.querySelectorAll('#menus fieldset'), function (fieldset) {
                var menuList = [];
                [].forEach.call(fieldset.querySelectorAll('div'), function (div) {
                    var ids = [].map.call(div.querySelectorAll('input:checked'), function (input) { return input.value; });
                    if (ids.length) menuList.push({ menuSn: div.getAttribute('data-sn'), buttonIds: ids.join(',') });
                });
                if (menuList.length) list.push({ menuSn: fieldset.getAttribute('data-sn'), menuList: menuList });
            });
            document.getElementById('hf').value = JSON.stringify(list);
        };
    </script>
</body>
</html>
