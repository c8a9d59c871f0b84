using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrarolioLib.AppSettings {
    /// <summary>
    /// Settings kept by section and key in an XML file. Values are stored as invariant text and read
    /// back as the type of the default value the caller passes.
    /// </summary>
    public class AppSettings {
        private const string ROOT = "AppSettings";
        private string _fileName;
        private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();

        public AppSettings() {
        }

        public AppSettings(string fileName) {
            _fileName = fileName;
        }

        /// <summary>
        /// A file that does not exist yet leaves the settings empty.
        /// </summary>
        public void Load() {
            _sections.Clear();
            if (!File.Exists(_fileName)) return;

            XElement root = XDocument.Load(_fileName).Root;
            foreach (XElement section in root.Elements()) {
                var keys = new Dictionary<string, string>();
                foreach (XElement key in section.Elements()) keys[key.Name.LocalName] = key.Value;
                _sections[section.Name.LocalName] = keys;
            }
        }

        public void Save() {
            Save(_fileName);
        }

        public void Save(string fileName) {
            _fileName = fileName;
            var root = new XElement(ROOT, _sections.Select(s => new XElement(s.Key, s.Value.Select(k => new XElement(k.Key, k.Value)))));
            new XDocument(root).Save(_fileName);
        }

        /// <summary>
        /// Returns defaultValue when the key is missing.
        /// </summary>
        public object GetVal(string section, string key, object defaultValue) {
            if (_sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var text))
                return TypeDescriptor.GetConverter(defaultValue.GetType()).ConvertFromInvariantString(text);
            return defaultValue;
        }

        public void SetVal(string section, string key, object value) {
            if (!_sections.TryGetValue(section, out var keys)) {
                keys = new Dictionary<string, string>();
                _sections[section] = keys;
            }
            keys[key] = TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        public void RemoveAll() {
            _sections.Clear();
        }
    }

    public class NetworkInterface {
        public string Description { get; set; }
        public string Ip { get; set; }
    }

    public class NetworkInterfaces : List<NetworkInterface> {
    }
}
