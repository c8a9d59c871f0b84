using System;
using System.Collections.Generic;

namespace SeldeVo.DataList
{
	public class Parameters : Dictionary<int, Parameter>
	{
	}

	public class ChParameters : Dictionary<int, Parameters>
	{
	}

	public static class ParameterExtension
	{
		/// <summary>
		/// Returns the value only for a FloatParameter; any other subtype throws rather than being
		/// converted.
		/// </summary>
		public static double GetDoubleValue(this Parameter parameter)
		{
			// An unhandled exception is always better than an incorrect result.
			// Applications calling these methods must always handle this kind
			// of exception.

			if (parameter is FloatParameter)
				return ((FloatParameter)parameter).Value;

			throw new InvalidCastException(
				String.Format("Required Double Value from {0} parameter.", parameter.GetType()));
		}

		/// <summary>
		/// Returns the value only for an IntParameter, cast to int; other subtypes throw
		/// InvalidCastException.
		/// </summary>
		public static int GetIntValue(this Parameter parameter)
		{
			// An unhandled exception is always better than an incorrect result.
			// Applications calling these methods must always handle this kind
			// of exception.

			if (parameter is IntParameter)
				return (int)((IntParameter)parameter).Value;

			throw new InvalidCastException(
				String.Format("Required Integer Value from {0} parameter.", parameter.GetType()));
		}

		/// <summary>
		/// True only for an IntParameter whose value, cast to int, is greater than zero.
		/// </summary>
		public static bool GetBoolValue(this Parameter parameter)
		{
			// Any exception while reading the value yields false, but a parameter that is not an
			// IntParameter still falls through to the throw below.
			try
			{
			if (parameter is IntParameter)
				return (int)((IntParameter)parameter).Value > 0;
			}
			catch { return false; }
			throw new InvalidCastException(
				String.Format("Required Integer Value from {0} parameter.", parameter.GetType()));
		}

		/// <summary>
		/// Returns the value only for a StringParameter; other subtypes throw InvalidCastException.
		/// </summary>
		public static string GetStringValue(this Parameter parameter)
		{
			// An unhandled exception is always better than an incorrect result.
			// Applications calling these methods must always handle this kind
			// of exception.

			if (parameter is StringParameter)
				return ((StringParameter)parameter).Value;

			throw new InvalidCastException(
				String.Format("Required string Value from {0} parameter.", parameter.GetType()));
		}
	}
}
