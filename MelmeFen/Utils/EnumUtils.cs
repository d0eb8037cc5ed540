using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace MelmeFen.Utils
{
    public static class EnumUtils
    {
        public static IEnumerable<T> GetValues<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }

    public static class EnumUtils<T> where T : struct, Enum
    {
        /// <summary>
        /// The value named by the text (case ignored), or null when the text names none.
        /// </summary>
        public static T? TryParse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            return Enum.TryParse(text.Trim(), true, out T value) && Enum.IsDefined(typeof(T), value) ? value : (T?)null;
        }

        /// <summary>
        /// The value whose [Description] is the text, else the value of that name.
        /// </summary>
        public static T GetValueFromDescription(string description)
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = field.GetCustomAttribute<DescriptionAttribute>();
                if (attribute != null && attribute.Description == description)
                    return (T)field.GetValue(null);
            }
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.Name == description)
                    return (T)field.GetValue(null);
            }
            throw new ArgumentException($"No {typeof(T).Name} value has the description '{description}'.", nameof(description));
        }
    }
}
