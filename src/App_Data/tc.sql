-- tc 数据库：表结构与初始数据（SQL Server）
-- 初始管理员：admin / 123456（密码为EncryPassword.Encrypt的结果）
CREATE TABLE [dbo].[Sys_Role] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleName] nvarchar(50) NULL,
    [description] nvarchar(200) NULL
)
GO
CREATE TABLE [dbo].[Sys_Admin] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [adminName] nvarchar(50) NULL,
    [password] nvarchar(100) NULL,
    [roleId] int NOT NULL
)
GO
CREATE TABLE [dbo].[Sys_Menu] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [menuSn] nvarchar(50) NULL,
    [menuName] nvarchar(50) NULL,
    [menuUrl] nvarchar(200) NULL,
    [parentSn] nvarchar(50) NULL,
    [sort] int NULL,
    [buttonIds] nvarchar(100) NULL
)
GO
CREATE TABLE [dbo].[Sys_Permission] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleId] int NOT NULL,
    [menuSn] nvarchar(50) NULL,
    [menuName] nvarchar(50) NULL,
    [menuUrl] nvarchar(200) NULL,
    [parentSn] nvarchar(50) NULL,
    [sort] int NULL,
    [buttonIds] nvarchar(100) NULL
)
GO
CREATE TABLE [dbo].[Sys_OperLog] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [operatorId] int NOT NULL,
    [page] nvarchar(200) NULL,
    [pageName] nvarchar(50) NULL,
    [tableName] nvarchar(50) NULL,
    [operatorDateTime] nvarchar(20) NULL,
    [type] int NULL
)
GO
CREATE TABLE [dbo].[Sys_OperLogDtl] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [operLogId] int NOT NULL,
    [fieldName] nvarchar(50) NULL,
    [oldValue] nvarchar(max) NULL,
    [newValue] nvarchar(max) NULL
)
GO
CREATE TABLE [dbo].[User_Users] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [openId] nvarchar(50) NULL,
    [nickName] nvarchar(100) NULL,
    [headPic] nvarchar(500) NULL,
    [country] nvarchar(50) NULL,
    [prov] nvarchar(50) NULL,
    [city] nvarchar(50) NULL,
    [sex] nvarchar(10) NULL,
    [insDateTime] nvarchar(20) NULL
)
GO
-- 按钮编号即OperatorType：1查看 2添加 3编辑 4删除 5查询
INSERT INTO [dbo].[Sys_Role] ([roleName], [description]) VALUES (N'超级管理员', N'拥有全部权限')
INSERT INTO [dbo].[Sys_Admin] ([adminName], [password], [roleId]) VALUES (N'admin', N'0jlMm9y50LM=', 1)
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES
    (N'01', N'系统管理', N'', NULL, 1, NULL),
    (N'0101', N'管理员管理', N'admin/admin_list.aspx', N'01', 1, N'1,2,3,4'),
    (N'0102', N'权限管理', N'role/role_list.aspx', N'01', 2, N'1,2,3,4'),
    (N'0103', N'菜单管理', N'menu/menu_list.aspx', N'01', 3, N'1,3,4'),
    (N'0104', N'操作日志', N'operLog/operLog_list.aspx', N'01', 4, N'1,5'),
    (N'0105', N'操作日志详情', N'operLogDtl/operLogDtl_list.aspx', N'01', 5, N'1')
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) SELECT 1, [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds] FROM [dbo].[Sys_Menu]
GO
