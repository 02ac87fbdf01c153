using System;
using System.Diagnostics;

namespace Wamp.NET {
	/// <summary>
	/// Writes the running processes for --netstat, one "id	name" line each.
	/// </summary>
	static class ProcessList {
		public static void run() {
			foreach(Process proc in Process.GetProcesses()) {
				Console.WriteLine("{0}\t{1}", proc.Id, proc.ProcessName);
			}
		}
	}
}
