using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Wamp.NET {
	/// <summary>
	/// Writes the TCP connections and listeners and the UDP listeners for --netstat, one
	/// tab-separated line each: protocol, local endpoint, remote endpoint where there is one, state.
	/// </summary>
	static class Netstat {
		public static void run() {
			IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
			foreach(TcpConnectionInformation connection in properties.GetActiveTcpConnections()) {
				Console.WriteLine("TCP\t{0}\t{1}\t{2}", connection.LocalEndPoint, connection.RemoteEndPoint, connection.State);
			}
			foreach(IPEndPoint endPoint in properties.GetActiveTcpListeners()) {
				Console.WriteLine("TCP\t{0}\t{1}", endPoint, TcpState.Listen);
			}
			foreach(IPEndPoint endPoint in properties.GetActiveUdpListeners()) {
				Console.WriteLine("UDP\t{0}", endPoint);
			}
		}
	}
}
