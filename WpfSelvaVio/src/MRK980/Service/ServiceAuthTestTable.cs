using System.Collections.Generic;
using System.Linq;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Which bench tests the loaded authorization files allow for which DUT serial. A test is
    /// allowed only through a loaded file; with none loaded no test runs.
    /// </summary>
    public class ServiceAuthTestTable
    {
        public static ServiceAuthTestTable Instance { get; } = new ServiceAuthTestTable();

        /// <summary>
        /// File name -> test code -> DUT serials it allows. Filled by the loader of the
        /// Options -> Service page.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> _files = new Dictionary<string, Dictionary<string, HashSet<string>>>();

        public int LoadedFiles => _files.Count;

        public bool IsTestAllowed(string code, string serial)
        {
            return GetAuthFile(code, serial).Length > 0;
        }

        /// <summary>
        /// Name of the first loaded file that allows the test for the serial, or an empty string.
        /// </summary>
        public string GetAuthFile(string code, string serial)
        {
            return _files.FirstOrDefault(f => f.Value.TryGetValue(code, out HashSet<string> serials) && serials.Contains(serial)).Key ?? string.Empty;
        }
    }
}
