/*
 * Runs the built launcher through stubs/start and checks its --netstat, --bg, --kill, --iplist and
 * --explore modes by output, exit code or effect on other processes. Run puts a newline before the
 * output so expected lines can be matched as "\n..." even when they come first. TrayTests writes
 * an ini beside the exe, collects the tray's output until "GET /" appears, then kills the tray and
 * any wamp.net.php server and deletes the ini.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Each test runs the built exe through stubs/start, as the README's start does.
public class LauncherTests {
	/// <summary>
	/// Four levels above the test binaries, where stubs/ and src/ live.
	/// </summary>
	internal static readonly string root = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../..");

	internal static Process Start(string args, bool redirect = true) {
		return Process.Start(new ProcessStartInfo(root + "/stubs/start", args) { UseShellExecute = false, RedirectStandardOutput = redirect });
	}

	static string Run(string args) {
		return "\n" + Start(args).StandardOutput.ReadToEnd();
	}

	[Fact]
	public void NetstatListsThisProcessAndItsListener() {
		// Port 0 lets the OS pick a free port, so the endpoint is known only after Start.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		string output = Run("--netstat");
		Assert.Contains("\n" + Process.GetCurrentProcess().Id + "\t", output);
		Assert.Contains("\nTCP\t" + listener.LocalEndpoint + "\t", output);
		listener.Stop();
	}

	[Fact]
	public void BgReturnsWhileItsProgramRunsOn() {
		string script = Path.GetTempFileName(), mark = script + ".mark";
		File.WriteAllText(script, "sleep 2; echo \"$@\" > " + mark);
		// The script sleeps 2 seconds first, so the mark cannot exist yet when the launcher
		// returns; 5 seconds later it holds "a b".
		Start("--bg /bin/sh " + script + " a b", false).WaitForExit();
		Assert.False(File.Exists(mark));
		Thread.Sleep(5000);
		Assert.Equal("a b\n", File.ReadAllText(mark));
	}

	[Fact]
	public async Task KillEndsAProcessAndItsChild() {
		Process parent = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 60 & sleep 60\"") { UseShellExecute = false, RedirectStandardOutput = true });
		// Gives sh time to start its sleeps before --kill looks for children.
		Thread.Sleep(500);
		Run("--kill " + parent.Id);
		// Both hold the output open: it ends when both have ended.
		Task<string> rest = parent.StandardOutput.ReadToEndAsync();
		// If any sleep outlives the 10 second delay, the delay wins and Assert.Same fails.
		Assert.Same(rest, await Task.WhenAny(rest, Task.Delay(10000)));
	}

	[Fact]
	public void IplistListsLoopback() {
		Assert.Contains("\n127.0.0.1\t", Run("--iplist"));
	}

	[Fact]
	public void ExploreOfAMissingFolderExitsWithOne() {
		Process explore = Start("--explore /no/such/folder", false);
		explore.WaitForExit();
		Assert.Equal(1, explore.ExitCode);
	}
}

// The tray tests share the ini beside the exe and the dev server's name, so they run one at a time.
public class TrayTests {
	static string Tray(string ini) {
		string iniPath = LauncherTests.root + "/src/bin/Debug/net48/Wamp.NET.ini";
		File.WriteAllText(iniPath, ini);
		var output = new StringBuilder();
		// Started from the tests' folder, not the exe's, as from a shortcut.
		Process tray = LauncherTests.Start("");
		tray.OutputDataReceived += (sender, e) => { lock(output) output.AppendLine(e.Data); };
		tray.BeginOutputReadLine();
		// 300 checks 100 ms apart give the tray about 30 seconds.
		for(int i=0; i<300; i++) {
			lock(output)
				if(output.ToString().Contains("GET /"))
					break;
			Thread.Sleep(100);
		}
		tray.Kill();
		foreach(Process server in Process.GetProcessesByName("wamp.net.php"))
			server.Kill();
		File.Delete(iniPath);
		lock(output)
			return output.ToString();
	}

	[Fact]
	public void TrayOpensTheBrowserAtTheServer() {
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		// Freed again so the dev server can bind it.
		listener.Stop();
		Assert.Contains("http://127.0.0.1:" + port + "/\nGET /\n", Tray("[general]\naddress=127.0.0.1\nport=" + port + "\n"));
	}

	[Fact]
	public void NonNumericPortFallsBackToDefaults() {
		Assert.Contains("http://127.0.0.1:7777/\n", Tray("[general]\naddress=localhost\nport=x\n"));
	}
}
