using System;
using System.IO;

namespace Wamp.NET {
	/// <summary>
	/// Reads key=value lines under [section] headers of an ini file.
	/// </summary>
	class IniFile {
		string path;

		public IniFile(string path) {
			this.path = path;
		}

		/// <summary>
		/// Returns the value, or "" where the section or key is missing.
		/// </summary>
		public string Read(string section, string key) {
			string current = null;
			foreach(string raw in File.ReadAllLines(path)) {
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if(line.StartsWith("[") && line.EndsWith("]")) {
					current = line.Substring(1, line.Length-2).Trim();
				} else if(eq>0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) {
					return line.Substring(eq+1).Trim();
				}
			}
			return "";
		}
	}
}
