using System;
using System.ComponentModel;

namespace NorriZo.Framework.Basis.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets an attribute on an enum field value
        /// </summary>
        /// <typeparam name="T">The type of the attribute you want to retrieve</typeparam>
        /// <param name="value">The enum value</param>
        /// <returns>The attribute of type T that exists on the enum value</returns>
        /// <example><![CDATA[string desc = myEnumVariable.GetAttribute<DescriptionAttribute>().Description;]]></example>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            Type type = value.GetType();
            // The lookup goes by member name. An undefined value or a combined flags value has no
            // single member, so null is returned.
            var memberInfo = type.GetMember(value.ToString());
            if (memberInfo.Length == 0) return null;
            // Inherited attributes are not searched, and only the first match is returned.
            var attributes = memberInfo[0].GetCustomAttributes(typeof(T), false);
            return attributes.Length > 0 ? (T)attributes[0] : null;
        }

        public static string ToName(this Enum value)
        {
            var attribute = value.GetAttribute<DescriptionAttribute>();
            // Falls back to the plain enum name when no Description is set.
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
