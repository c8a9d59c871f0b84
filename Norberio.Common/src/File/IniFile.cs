using System;
using System.Collections.Generic;
using System.IO;

namespace Norberio.Common.File
{
	/// <summary>
	/// INI file of [SECTION] headers and KEY=VALUE lines. An existing file is read at
	/// construction; appended values are kept in memory and IniClose writes the whole file.
	/// Section and key names compare without case, as in Windows profile files.
	/// </summary>
	public class IniFile
	{
		private readonly string _path;
		private readonly List<string> _sectionOrder = new List<string>();
		private readonly Dictionary<string, List<KeyValuePair<string, string>>> _sections =
			new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

		public IniFile(string path)
		{
			_path = path;
			if (!System.IO.File.Exists(path))
				return;

			List<KeyValuePair<string, string>> section = null;
			foreach (string rawLine in System.IO.File.ReadAllLines(path))
			{
				string line = rawLine.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = GetSection(line.Substring(1, line.Length - 2).Trim());
				}
				else if (section != null && line.IndexOf('=') > 0 && !line.StartsWith(";"))
				{
					int eq = line.IndexOf('=');
					section.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
				}
			}
		}

		private List<KeyValuePair<string, string>> GetSection(string name)
		{
			if (!_sections.TryGetValue(name, out var section))
			{
				section = new List<KeyValuePair<string, string>>();
				_sections.Add(name, section);
				_sectionOrder.Add(name);
			}
			return section;
		}

		/// <summary>
		/// Sets the key in the section, replacing an earlier value of the same key.
		/// </summary>
		public void IniAppendValue(string section, string key, string value)
		{
			var entries = GetSection(section);
			int i = entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
			var entry = new KeyValuePair<string, string>(key, value ?? "");
			if (i >= 0)
				entries[i] = entry;
			else
				entries.Add(entry);
		}

		/// <summary>
		/// Returns "" when the section or the key is missing.
		/// </summary>
		public string IniReadValue(string section, string key)
		{
			if (_sections.TryGetValue(section, out var entries))
			{
				foreach (var e in entries)
				{
					if (string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase))
						return e.Value;
				}
			}
			return "";
		}

		/// <summary>
		/// Writes every section, in the order first seen, to the file.
		/// </summary>
		public void IniClose()
		{
			using (var writer = new StreamWriter(_path, false))
			{
				foreach (string name in _sectionOrder)
				{
					writer.WriteLine("[" + name + "]");
					foreach (var e in _sections[name])
						writer.WriteLine(e.Key + "=" + e.Value);
				}
			}
		}
	}
}
