/*
 * Gives an enum value's member name, its Description attribute text (or the name when there is
 * none), and its integer value.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Norberio.Common.Extensions
{
	public static class EnumExtensions
	{
		public static string GetName(this Enum value)
		{
			return Enum.GetName(value.GetType(), value);
		}

		public static string GetDescription(this Enum value)
		{
			var attribute = value.GetType().GetField(value.GetName()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
			if (attribute != null)
				return attribute.Description;
			return value.GetName();
		}

		public static int EnumToInt<TValue>(this TValue value) where TValue : Enum
		{
			// Unboxing to int works only when the enum's underlying type is int; a byte- or
			// long-based enum throws InvalidCastException.
			return ((int)((object)value));
		}
	}
}
