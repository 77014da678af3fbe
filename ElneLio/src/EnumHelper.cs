using System;
using System.Linq;

namespace ElneLio
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parses an enum member name (a numeric string is accepted as Enum.Parse does).
        /// </summary>
        public static T GetValue<T>(string value) where T : struct, Enum
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// True only when the value is the name of a member of T.
        /// </summary>
        public static bool ValueExist<T>(string value) where T : struct, Enum
        {
            return value != null && Enum.GetNames(typeof(T)).Contains(value);
        }

        /// <summary>
        /// The members of an enum type in the order of their values.
        /// </summary>
        public static object[] GetValues(Type enumType)
        {
            return Enum.GetValues(enumType).Cast<object>().ToArray();
        }
    }
}
