/*
 * Operation codes for menu buttons, and the default item of a dropdown.
 */
namespace Common.Define.Configure
{
    /// <summary>
    /// 操作类型（菜单按钮），中英文名称同值
    /// </summary>
    public enum OperatorType
    {
        查看 = 1,
        添加 = 2,
        编辑 = 3,
        删除 = 4,
        查询 = 5,
        /// <summary>
        /// The English names alias Chinese members with the same values, so view equals 查看, and
        /// ToString may give either name. 查询 has no alias.
        /// </summary>
        view = 1,
        add = 2,
        edit = 3
    }

    /// <summary>
    /// 下拉框默认项
    /// </summary>
    public enum ChooseItem
    {
        select,
        all
    }
}
