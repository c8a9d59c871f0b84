/*
 * Typed accessors that return a parameter's value as a double or a string when its runtime class
 * supports it, and throw InvalidCastException otherwise.
 */
using System;
using System.Linq;

namespace Brarolio.Core.DataList
{
  public static class ParameterExtension
  {
    public static double GetDoubleValue(this Parameter parameter)
    {
      // A null parameter fails the is test and then throws NullReferenceException from
      // parameter.GetType() while building the message.
      if (parameter is NumericParameter)
      {
        return (parameter as NumericParameter).NumericValue;
      }
      throw new InvalidCastException(string.Format("Required Double Value from {0} parameter.", parameter.GetType()));
    }

    public static string GetStringValue(this Parameter parameter)
    {
      if (parameter is StringParameter)
      {
        return (parameter as StringParameter).TextValue;
      }
      throw new InvalidCastException(string.Format("Required string Value from {0} parameter.", parameter.GetType()));
    }
  }
}
