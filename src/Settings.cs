namespace Wamp.NET {
	/// <summary>
	/// Where the dev server listens; set by loadConfig() or loadDefaults().
	/// </summary>
	static class Settings {
		public static string address;
		public static int port;
	}
}
