using Brarolio.Core.DataList;
using System;
using Norberio.Common;

namespace SeldeVo.Extensions
{
    /// <summary>
    /// Helper methods for extracting basic values from generic data list parameters.
    /// </summary>
    public static class DataListExtensions
    {
        /// <summary>
        /// Gets the boolean value.
        /// </summary>
        /// <param name="parameter">The data parameter.</param>
        /// <returns>Returns value of the NumericParameter as boolean.</returns>
        /// <exception cref="System.InvalidCastException">Throws if provided parameter is not numeric parameter.</exception>
        public static bool GetBoolean(this Parameter parameter)
        {
            if (parameter is NumericParameter p)
            {
                // Any nonzero numeric value counts as true, so 2 and -1 both give true; only exact
                // zero gives false.
                return p.NumericValue != 0;
            }
            // A null parameter fails the type test and then throws on GetType, so null ends in a
            // null reference error rather than this cast error.
            throw new InvalidCastException(string.Format("Required Boolean from {0} parameter.", parameter.GetType()));
        }

        /// <summary>
        /// Gets the integer value.
        /// </summary>
        /// <param name="parameter">The data parameter.</param>
        /// <returns>Returns value of the NumericParameter as integer.</returns>
        /// <exception cref="System.InvalidCastException">Throws if provided parameter is not numeric parameter.</exception>
        public static int GetInt(this Parameter parameter)
        {
            if (parameter is NumericParameter p)
            {
                // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3; out-of-range
                // values are not checked here.
                return (int)p.NumericValue;
            }
            throw new InvalidCastException(string.Format("Required Int from {0} parameter.", parameter.GetType()));
        }
    }
}
