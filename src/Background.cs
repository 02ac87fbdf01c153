using System.Diagnostics;

namespace Wamp.NET {
	/// <summary>
	/// Runs --bg: starts the program named by args[1] with the rest of the arguments, without a
	/// window and without waiting for it.
	/// </summary>
	static class Background {
		public static void launch(string[] args) {
			Process proc = new Process();
			proc.StartInfo.FileName = args[1];
			proc.StartInfo.Arguments = Program.getArguments(args, 2);
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.UseShellExecute = false;
			proc.Start();
		}
	}
}
