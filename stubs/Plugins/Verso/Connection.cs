// Stands in for the Verso networking library: an open TCP connection (System.Net.Sockets), bytes in and out.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Verso
{
	/// <summary>Its events come through TaskManager.ProcessPendingTasks.</summary>
	public class Connection
	{
		private readonly TcpClient tcp;
		private readonly NetworkStream stream;
		private readonly object sendLock = new object();

		public event Action<Connection, string> OnError;
		public event Action<Connection> OnConnectionClosed;

		/// <summary>Each piece of bytes as it arrives.</summary>
		internal event Action<byte[]> OnData;

		internal Connection(TcpClient tcp)
		{
			this.tcp = tcp;
			stream = tcp.GetStream();
		}

		/// <summary>Reads on a thread of its own until the connection ends; then OnError if it failed, and OnConnectionClosed.</summary>
		public void StartReading()
		{
			Thread thread = new Thread(() => {
				byte[] buffer = new byte[65536];
				try {
					int read;
					while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
						byte[] piece = new byte[read];
						Array.Copy(buffer, piece, read);
						TaskManager.Post(() => {
							if (OnData != null) {
								OnData(piece);
							}
						});
					}
				} catch (Exception e) {
					if (tcp.Connected) {
						TaskManager.Post(() => {
							if (OnError != null) {
								OnError(this, e.Message);
							}
						});
					}
				}
				tcp.Close();
				TaskManager.Post(() => {
					if (OnConnectionClosed != null) {
						OnConnectionClosed(this);
					}
				});
			});
			thread.IsBackground = true;
			thread.Start();
		}

		internal void Send(byte[] data, bool flush)
		{
			lock (sendLock) {
				stream.Write(data, 0, data.Length);
				if (flush) {
					stream.Flush();
				}
			}
		}

		public void Close()
		{
			tcp.Close();
		}
	}
}
