using System.Diagnostics;

namespace Norberio.Common
{
    /// <summary>
    /// Debug-build check: a false condition is reported through System.Diagnostics.Debug.Assert.
    /// </summary>
    public static class DebugAssert
    {
        public static void Assert(bool condition, string message = "")
        {
            Debug.Assert(condition, message);
        }
    }
}
