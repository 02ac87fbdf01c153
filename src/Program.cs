/*
 * A tray launcher: run with no arguments, it starts a PHP development server from a folder beside
 * the executable, opens its address in the browser and keeps a tray icon until Exit is chosen. Run
 * with a first argument, it instead performs one helper command and returns. A named mutex lets
 * only the first instance host the server, while later instances just open the URL. Address and
 * port come from an ini file beside the executable, with a fallback to defaults.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Net;

namespace Wamp.NET {
	static class Program {
		/// <summary>
		/// Kept for the process lifetime; when this instance creates it, the instance owns it from
		/// construction.
		/// </summary>
		static Mutex mutex;

		[STAThread]
		static void Main(string[] args) {
			// Any first argument selects helper mode, and an unrecognised one does nothing before
			// Main returns.
			if(args.Length>0) {
				if(args[0]=="--explore") {
					// Opens the folder through the shell and exits with code 0 if it exists, 1 if
					// not.
					if(Directory.Exists(args[1])) {
						Process.Start(args[1]);
						Environment.Exit(0);
					} else {
						Environment.Exit(1);
					}
				}
				if(args[0]=="--netstat") {
					ProcessList.run();
					Console.WriteLine();
					Netstat.run();
				}
				if(args[0]=="--path-get") {
					Console.Write(Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine));
				}
				if(args[0]=="--path-set") {
					// Remaining arguments are rejoined with spaces, so
					// ["--path-set","C:\a;C:\b","x"] stores "C:\a;C:\b x"; Trim drops the trailing
					// space getArguments adds.
					Environment.SetEnvironmentVariable("PATH", getArguments(args, 1).Trim(), System.EnvironmentVariableTarget.Machine);
				}
				if(args[0]=="--kill") {
					kill(Convert.ToInt32(args[1]));
				}
				if(args[0]=="--iplist") {
					foreach(System.Net.NetworkInformation.NetworkInterface netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) {
						System.Net.NetworkInformation.IPInterfaceProperties properties = netInterface.GetIPProperties();
						foreach(System.Net.NetworkInformation.UnicastIPAddressInformation address in properties.UnicastAddresses) {
							Console.WriteLine("{0}\t{1}\t{2}", address.Address.ToString(), netInterface.Name, netInterface.Description);
						}
					}
				}
				if(args[0]=="--bg") {
					Background.launch(args);
				}
			} else {
				bool run;
				// run is true only when this call created the mutex; the config loads in both
				// branches because launchURL needs the address.
				mutex = new Mutex(true, Application.ProductName, out run);
				loadConfig();

				if(run) {
					// Clears any leftover server processes first so the port is free.
					killServer();
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);

					NotifyIcon appIcon = new NotifyIcon();
					ContextMenu appContext = new ContextMenu();
					MenuItem mnuExit = new MenuItem();

					mnuExit.Index = 0;
					mnuExit.Text = "E&xit";
					mnuExit.Click += new EventHandler(mnuExitClick);
					appContext.MenuItems.Add(mnuExit);

					appIcon.Icon = Properties.Resources.favicon;
					appIcon.Text = "Wamp.NET";
					appIcon.DoubleClick += new EventHandler(trayDoubleClick); //ensure this is before appIcon.Visible
					appIcon.ContextMenu = appContext;
					appIcon.Visible = true;

					startServer();
					// Probes every 100 ms for up to 5 s; the browser opens whether or not the
					// server answered.
					for(int i=0; i<50 && !Check_Server_Running(); i++) {
						System.Threading.Thread.Sleep(100);
					}
					launchURL();

					Application.Run();
					appIcon.Visible = false;
					// The server is killed before the mutex is released, so a new instance does
					// not start its server while this one's shutdown can still kill it.
					killServer();
					mutex.ReleaseMutex();
				} else {
					launchURL();
				}
			}
		}

		/// <summary>
		/// Sends a HEAD request and returns true only for 200; refused connections and error
		/// statuses, which GetResponse raises as exceptions, give false.
		/// </summary>
		static bool Check_Server_Running() {
			try {
				var request = WebRequest.Create("http://" + Settings.address + ":" + Settings.port) as HttpWebRequest;
				request.Method = "HEAD";
				var response = request.GetResponse() as HttpWebResponse;
				HttpStatusCode status = response.StatusCode;
				response.Close();
				return (status == HttpStatusCode.OK);
			} catch {
				return false;
			}
		}

		static void loadConfig() {
			if(File.Exists(path + "\\Wamp.NET.ini")) {
				try {
					IniFile ini = new IniFile(path + "\\Wamp.NET.ini");
					Settings.address = ini.Read("general", "address");
					// Any exception while reading or converting resets both values, so a bad port
					// also discards a good address.
					Settings.port = Convert.ToInt32(ini.Read("general", "port"));
				} catch(Exception) {
					loadDefaults();
				}
			} else {
				loadDefaults();
			}
		}

		static void loadDefaults() {
			Settings.address = "127.0.0.1";
			Settings.port = 7777;
		}

		/// <summary>
		/// Folder of the entry executable; config, server binary and document root are all built
		/// from it.
		/// </summary>
		public static string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

		static void mnuExitClick(object Sender, EventArgs e) {
			Application.Exit();
		}

		static void trayDoubleClick(object Sender, EventArgs e) {
			launchURL();
		}

		static void launchURL() {
			Process runBrowser = new Process();
			// Passing the URL to explorer.exe hands it to the default browser.
			runBrowser.StartInfo.FileName = Environment.GetEnvironmentVariable("windir") + "\\explorer.exe";
			runBrowser.StartInfo.Arguments = string.Format("http://{0}:{1}/", Settings.address, Settings.port);
			runBrowser.StartInfo.UseShellExecute = false;
			runBrowser.Start();
		}

		static void startServer() {
			Process runServer = new Process();
			runServer.StartInfo.CreateNoWindow = true;
			// Built from the exe's folder, like the document root below, so that it does not
			// depend on the working directory.
			runServer.StartInfo.FileName = path + "\\manager" + "\\bin\\dev-svr\\wamp.net.php.exe";
			runServer.StartInfo.Arguments = string.Format("-S {0}:{1} -t {2} {3}", Settings.address, Settings.port, path + "\\manager\\public", path+ "\\manager\\public\\index.php");
			runServer.StartInfo.UseShellExecute = false;
			runServer.StartInfo.Verb = "runas";
			runServer.Start();
		}

		static void killServer() {
			// Matches by process name, so any process of that name is killed, not only one this
			// instance started.
			foreach(Process proc in Process.GetProcessesByName("wamp.net.php")) {
				try {
					proc.Kill();
				} catch(Exception) {
				}
			}
		}

		public static void kill(int pid) {
			try {
				// Recurses into children through WMI before killing the parent, so descendants go
				// first; errors are swallowed.
				foreach(ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ParentProcessID=" + pid).Get())
				{
					kill(Convert.ToInt32(mo["ProcessID"]));
				}
				Process.GetProcessById(pid).Kill();
			} catch(Exception) {
			}
		}

		/// <summary>
		/// Each element gets a trailing space; a from past the end yields "".
		/// </summary>
		public static string getArguments(string[] arr, int from) {
			string output = "";
			for(int i=from; i<arr.Length; i++)
				output += arr[i] + " ";
			return output;
		}
	}
}
