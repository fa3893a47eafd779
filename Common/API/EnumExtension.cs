/*
 * Turns an enum value into display text: the Description attribute of the member it names, or else
 * the value's own name. This serves StatusCodeEnum and any other enum.
 */
using System.ComponentModel;
using System.Reflection;

namespace Common.API
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 取枚举值的Description文字，没有时取名称
        /// </summary>
        public static string GetEnumText(this System.Enum value)
        {
            // A value that names no single member, such as an undefined number like 7, makes
            // GetField return null, and the text becomes ToString's output, here "7".
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attr = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attr == null ? value.ToString() : attr.Description;
        }
    }
}
