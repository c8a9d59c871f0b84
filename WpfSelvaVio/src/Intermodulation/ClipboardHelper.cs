using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Clipboard text read as a table, the way spreadsheets and the solution tables copy it.
    /// </summary>
    public static class ClipboardHelper
    {
        /// <summary>
        /// One entry a non-empty line of the clipboard text, split into its tab-separated cells;
        /// null when the clipboard holds no text. E.g. "606125\tA\r\n606500" gives
        /// {"606125", "A"}, {"606500"}.
        /// </summary>
        public static List<string[]> ParseClipboardData()
        {
            if (!Clipboard.ContainsText())
                return null;
            return Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split('\t')).ToList();
        }
    }
}
