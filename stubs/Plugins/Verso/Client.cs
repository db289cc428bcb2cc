// Stands in for the Verso networking library: opens a TCP connection (System.Net.Sockets).
using System;
using System.Net.Sockets;
using System.Threading;

namespace Verso
{
	/// <summary>Its events come through TaskManager.ProcessPendingTasks.</summary>
	public class Client
	{
		private readonly Action<string> log;

		public event Action<Connection> OnConnected;
		public event Action<string> OnError;

		/// <param name="log">Told of each connection attempt; may be null.</param>
		public Client(Action<string> log)
		{
			this.log = log;
		}

		/// <summary>Connects on a thread of its own; then OnConnected, or OnError with the reason.</summary>
		public void Connect(string host, ushort port)
		{
			if (log != null) {
				log("Connecting to " + host + ":" + port);
			}
			Thread thread = new Thread(() => {
				TcpClient tcp = new TcpClient();
				try {
					tcp.Connect(host, port);
				} catch (Exception e) {
					tcp.Close();
					TaskManager.Post(() => {
						if (OnError != null) {
							OnError(e.Message);
						}
					});
					return;
				}
				Connection connection = new Connection(tcp);
				TaskManager.Post(() => {
					if (OnConnected != null) {
						OnConnected(connection);
					}
				});
			});
			thread.IsBackground = true;
			thread.Start();
		}
	}
}
