using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Writes a scan file as the scan window loads it: a "freq2d" line, then the row count, the
    /// frequency span (kHz) and the level span, then one row a frequency (MHz) with the levels of
    /// trace A, trace B, max A and max B; a field stays empty where that trace has no point.
    /// </summary>
    public static class ScanCsvFile
    {
        public static void Write(string path, IDictionary<double, double> rssa, IDictionary<double, double> rssb, IDictionary<double, double> maxRssa, IDictionary<double, double> maxRssb)
        {
            IDictionary<double, double>[] traces = { rssa, rssb, maxRssa, maxRssb };
            List<double> freqs = traces.SelectMany(trace => trace.Keys).Distinct().OrderBy(freq => freq).ToList();
            List<double> levels = traces.SelectMany(trace => trace.Values).ToList();

            List<string> lines = new List<string> { "freq2d" };
            lines.Add(string.Join(";", freqs.Count,
                Format(freqs.Count > 0 ? freqs[0] * 1000 : 0), Format(freqs.Count > 0 ? freqs[freqs.Count - 1] * 1000 : 0),
                Format(levels.Count > 0 ? levels.Min() : 0), Format(levels.Count > 0 ? levels.Max() : 0)));
            foreach (double freq in freqs)
            {
                lines.Add(Format(freq) + ";" + string.Join(";", traces.Select(trace => trace.TryGetValue(freq, out double level) ? Format(level) : "")));
            }
            File.WriteAllLines(path, lines);
        }

        private static string Format(double value)
        {
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
