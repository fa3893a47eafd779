/*
 * Copies values between an entity and Web Forms controls by a naming rule. A control's ID with its
 * first three characters removed and the next one lowercased is the property name. Both directions
 * walk the control tree recursively, so controls inside containers are reached too. Only
 * ITextControl controls and HtmlTextArea are read or written; other controls whose ID matches a
 * property are passed over. CloneV2 copies properties between two types by name.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Common.Define
{
    /// <summary>
    /// 实体与控件互相赋值：控件ID去掉三个字母的前缀后首字母小写即属性名，如txtAdminName对应adminName
    /// </summary>
    public static class BindHelper
    {
        /// <summary>
        /// 实体的值绑定到控件
        /// </summary>
        public static void EntityBindingToControls(object entity, ControlCollection controls)
        {
            // Depth-first: each control is handled before its children.
            foreach (Control control in controls)
            {
                PropertyInfo property = GetProperty(entity, control);
                if (property != null)
                {
                    // Convert.ToString turns a null property into an empty string and formats
                    // other values in the current culture.
                    SetControlValue(control, Convert.ToString(property.GetValue(entity)));
                }
                EntityBindingToControls(entity, control.Controls);
            }
        }

        /// <summary>
        /// 控件的值赋给实体
        /// </summary>
        public static void EntityGetFromControls(object entity, ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                PropertyInfo property = GetProperty(entity, control);
                // Null means either no matching property or a control kind that is not read, and
                // in both cases nothing is assigned.
                string value = property == null ? null : GetControlValue(control);
                if (value != null)
                {
                    // A nullable property converts to its underlying type, so an int? property
                    // receives a parsed int.
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    if (type == typeof(string))
                    {
                        property.SetValue(entity, value);
                    }
                    else if (value != "")
                    {
                        // This is reached only for non-empty text, so an empty box leaves a
                        // non-string property unchanged. Text that doesn't parse for the type,
                        // such as "abc" for an int, makes ChangeType throw FormatException.
                        property.SetValue(entity, Convert.ChangeType(value, type));
                    }
                }
                EntityGetFromControls(entity, control.Controls);
            }
        }

        private static PropertyInfo GetProperty(object entity, Control control)
        {
            string id = control.ID;
            // IDs shorter than four characters give no property. "txtA" maps to "a".
            if (id == null || id.Length < 4)
            {
                return null;
            }
            // GetProperty is case-sensitive, so the rest of the ID must match the property's
            // casing exactly.
            return entity.GetType().GetProperty(char.ToLower(id[3]) + id.Substring(4));
        }

        private static string GetControlValue(Control control)
        {
            if (control is ITextControl)
            {
                return ((ITextControl)control).Text;
            }
            // Only text controls and HtmlTextArea yield a value; any other control gives null and
            // is skipped.
            return control is HtmlTextArea ? ((HtmlTextArea)control).Value : null;
        }

        private static void SetControlValue(Control control, string value)
        {
            if (control is ITextControl)
            {
                ((ITextControl)control).Text = value;
            }
            else if (control is HtmlTextArea)
            {
                ((HtmlTextArea)control).Value = value;
            }
        }

        /// <summary>
        /// 按属性名复制对象
        /// </summary>
        public static class CloneV2<TIn, TOut> where TOut : new()
        {
            /// <summary>
            /// Creates a new TOut and copies each writable TOut property that has a same-named TIn
            /// property. The two property types must be assignable, or SetValue throws. Unmatched
            /// properties keep their defaults.
            /// </summary>
            public static TOut Trans(TIn tIn)
            {
                TOut tOut = new TOut();
                foreach (PropertyInfo property in typeof(TOut).GetProperties())
                {
                    PropertyInfo source = typeof(TIn).GetProperty(property.Name);
                    if (source != null && property.CanWrite)
                    {
                        property.SetValue(tOut, source.GetValue(tIn));
                    }
                }
                return tOut;
            }
        }
    }
}
