/*
 * Reflects over a Unit value's named member and returns its first attribute of type T, or
 * default(T) when the member has none.
 */
using System;

namespace Brarolio.Core.DataList
{
    internal static class EnumHelper
    {
        public static T GetAttributeOfType<T>(this Unit enumVal) where T : Attribute
        {
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), false);
            if (attributes.Length == 0)
            {
                return default(T);
            }
            return (T)attributes[0];
        }
    }
}
