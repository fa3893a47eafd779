/*
 * Button codes for the role page, with the same values as OperatorType add (2) and edit (3).
 */
namespace Common.Enum
{
    /// <summary>
    /// 权限管理页面按钮，与OperatorType同值
    /// </summary>
    public enum RoleManageButtonEnum
    {
        AddManager = 2,
        EditManager = 3
    }
}
