using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// A frequency marker of the scan chart: a line at Frequency (Hz), with a band of Bandwidth (Hz)
    /// around it when Bandwidth is above zero.
    /// </summary>
    public class Marker
    {
        public string Name { get; set; }
        public int Frequency { get; set; }
        public int Bandwidth { get; set; }
        public bool ShowName { get; set; }
        public bool ShowFrequency { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// The markers of the scan chart, loaded from and saved to a marker file (csv, one marker a
    /// line after a header: name;frequency Hz;bandwidth Hz;show name;show frequency;colour).
    /// </summary>
    public class MarkerList : List<Marker>
    {
        private const string HEADER = "Name;Frequency;Bandwidth;ShowName;ShowFrequency;Color";

        /// <summary>
        /// The file the markers came from; Save("") writes back to it.
        /// </summary>
        public string FileName { get; private set; }

        public bool IsLoadedFromFile { get { return !string.IsNullOrEmpty(FileName); } }

        /// <summary>
        /// Adds the markers of a file. A line that can't be read is skipped; the result names
        /// those lines, and is empty when every line was read.
        /// </summary>
        public string Load(string fileName)
        {
            StringBuilder errors = new StringBuilder();
            string[] lines = File.ReadAllLines(fileName);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0 || (i == 0 && lines[i].StartsWith(HEADER)))
                    continue;
                string[] fields = lines[i].Split(';');
                try
                {
                    Add(new Marker
                    {
                        Name = fields[0],
                        Frequency = int.Parse(fields[1], CultureInfo.InvariantCulture),
                        Bandwidth = int.Parse(fields[2], CultureInfo.InvariantCulture),
                        ShowName = bool.Parse(fields[3]),
                        ShowFrequency = bool.Parse(fields[4]),
                        Color = (Color)ColorConverter.ConvertFromString(fields[5])
                    });
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException || ex is NullReferenceException)
                {
                    errors.AppendLine(string.Format("Line {0} is not a marker: {1}", i + 1, lines[i]));
                }
            }
            FileName = fileName;
            return errors.ToString();
        }

        /// <summary>
        /// Writes every marker to fileName, or to the file they were loaded from when it is empty.
        /// </summary>
        public void Save(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                fileName = FileName;
            if (string.IsNullOrEmpty(fileName))
                throw new InvalidOperationException("The markers were not loaded from a file: save them as a new file.");

            List<string> lines = new List<string> { HEADER };
            foreach (Marker marker in this)
            {
                lines.Add(string.Join(";", marker.Name, marker.Frequency.ToString(CultureInfo.InvariantCulture),
                    marker.Bandwidth.ToString(CultureInfo.InvariantCulture), marker.ShowName, marker.ShowFrequency, marker.Color));
            }
            File.WriteAllLines(fileName, lines);
            FileName = fileName;
        }
    }
}
