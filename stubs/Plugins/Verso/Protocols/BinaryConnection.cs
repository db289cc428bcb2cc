// Stands in for the Verso networking library: whole messages over a Connection.
//
// Framing (for the server's author): each message, either way, is a 4-byte big-endian length, then that many bytes.
using System;
using System.IO;

namespace Verso.Protocols
{
	/// <summary>Its events come through TaskManager.ProcessPendingTasks.</summary>
	public class BinaryConnection
	{
		public Connection connection;
		private readonly MemoryStream received = new MemoryStream();

		public event Action<BinaryConnection, byte[]> OnBinaryMessageReceived;

		public BinaryConnection(Connection connection)
		{
			this.connection = connection;
			connection.OnData += OnData;
		}

		public void SendBinary(byte[] message, bool flush)
		{
			byte[] frame = new byte[4 + message.Length];
			frame[0] = (byte)(message.Length >> 24);
			frame[1] = (byte)(message.Length >> 16);
			frame[2] = (byte)(message.Length >> 8);
			frame[3] = (byte)message.Length;
			Array.Copy(message, 0, frame, 4, message.Length);
			connection.Send(frame, flush);
		}

		/// <summary>Adds the bytes to those held, and hands on each whole message among them.</summary>
		private void OnData(byte[] piece)
		{
			received.Write(piece, 0, piece.Length);
			byte[] held = received.ToArray();
			int start = 0;
			while (held.Length - start >= 4) {
				int length = (held[start] << 24) | (held[start + 1] << 16) | (held[start + 2] << 8) | held[start + 3];
				if (held.Length - start - 4 < length) {
					break;
				}
				byte[] message = new byte[length];
				Array.Copy(held, start + 4, message, 0, length);
				start += 4 + length;
				if (OnBinaryMessageReceived != null) {
					OnBinaryMessageReceived(this, message);
				}
			}
			received.SetLength(0);
			received.Write(held, start, held.Length - start);
		}
	}
}
