/*
 * Named inclusive interval over a value type whose bounds are set only inside the assembly;
 * IsInRange checks a value against both bounds with the default comparer.
 */
using System;
using System.Collections.Generic;

namespace Brarolio.Core.Data
{
    public class Range<T> where T : struct
    {
        public T Minimum { get; internal set; }
        public T Maximum { get; internal set; }
        public string Name { get; internal set; } = string.Empty;

        public Range()
        {
        }

        /// <summary>
        /// Both bounds are inclusive: with Minimum 0 and Maximum 10, 0 and 10 give true and 11
        /// gives false.
        /// </summary>
        public bool IsInRange(T value)
        {
            try
            {
                if (Comparer<T>.Default.Compare(value, Minimum) < 0)
                    return false;

                if (Comparer<T>.Default.Compare(value, Maximum) > 0)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
