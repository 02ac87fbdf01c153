using System.Drawing;

namespace Wamp.NET.Properties {
	/// <summary>
	/// Resources embedded in the exe.
	/// </summary>
	static class Resources {
		public static Icon favicon {
			get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("favicon.ico")); }
		}
	}
}
