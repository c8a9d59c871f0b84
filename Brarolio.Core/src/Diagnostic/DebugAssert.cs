/*
 * Assertion helper; the exception overload passes the exception's Message to the string overload.
 * That overload checks the condition and whether a debugger is attached, then returns normally in
 * every case, so callers keep running past a failed condition.
 */
using System;
using System.Diagnostics;

namespace Brarolio.Core.Diagnostic
{
    public static class DebugAssert
    {
        public static void Assert(bool condition, Exception ex)
        {
            Assert(condition, ex.Message);
        }

        public static void Assert(bool condition, string message = "")
        {
            if (!condition && Debugger.IsAttached)
            {
            }
        }
    }
}
