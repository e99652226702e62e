/*
 * Extension methods that turn a string into an enum value and an enum value into display text,
 * falling back to a default instead of throwing.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace PelroLor.Downloader.App.Extensions
{
    /// <summary>
    /// EnumExtension - Enum helper methods as extensions
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// Case-sensitive parse; an unparsable string yields default(T), which is the same as the
        /// enum member with value zero.
        /// </summary>
        public static T ToEnum<T>(this string s) where T : struct
        {
            T c;
            if (!Enum.TryParse(s, out c))
                return default;
            else
                return c;
        }

        public static string ToDescription(this Enum value)
        {
            var attribute = value.GetType()
                            .GetField(value.ToString())
                            .GetCustomAttributes(typeof(DescriptionAttribute), false)
                            .SingleOrDefault() as DescriptionAttribute;
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
