// Stand-in for WMI (System.Management), which Mono lacks: only what Program.kill() calls. It answers
// the query's ParentProcessID=N with the processes whose parent in /proc is N.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace System.Management {
	class ManagementObjectSearcher {
		string query;

		public ManagementObjectSearcher(string query) {
			this.query = query;
		}

		public List<ManagementObject> Get() {
			string parent = query.Substring(query.IndexOf('=') + 1);
			var found = new List<ManagementObject>();
			foreach(Process proc in Process.GetProcesses()) {
				try {
					// /proc/N/stat: pid (name) state ppid ...; the name may hold spaces and brackets.
					string stat = File.ReadAllText("/proc/" + proc.Id + "/stat");
					if(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == parent)
						found.Add(new ManagementObject(proc.Id));
				} catch(IOException) {
				}
			}
			return found;
		}
	}

	class ManagementObject {
		int processId;

		public ManagementObject(int processId) {
			this.processId = processId;
		}

		public object this[string name] {
			get { return processId; }
		}
	}
}
