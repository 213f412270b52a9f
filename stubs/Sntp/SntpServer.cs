// Stand-in for a public time server: a small SNTP responder on 127.0.0.1 that answers each request with its clock
// (this machine's UTC time plus an offset the host may set).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Sntp
{
	public sealed class SntpServer : IDisposable
	{
		private readonly UdpClient m_Socket;

		public SntpServer() : this(TimeSpan.Zero) { }
		public SntpServer(TimeSpan offset)
		{
			Offset = offset;
			m_Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			Task.Run(Serve);
		}

		public TimeSpan Offset { get; set; }
		public int Port { get { return ((IPEndPoint)m_Socket.Client.LocalEndPoint).Port; } }
		public int Requests { get; private set; }

		private async Task Serve()
		{
			while (true) {
				UdpReceiveResult request;
				try { request = await m_Socket.ReceiveAsync(); } catch (ObjectDisposedException) { return; } catch (SocketException) { return; }
				if (request.Buffer.Length < 48 || (request.Buffer[0] & 7) != 3) continue;
				Requests++;
				var reply = new byte[48];
				reply[0] = 0x24; // leap 0, version 4, mode 4 (server)
				reply[1] = 1;    // stratum 1
				Array.Copy(request.Buffer, 40, reply, 24, 8); // originate = client's transmit
				WriteTimestamp(reply, 32, DateTime.UtcNow + Offset);
				WriteTimestamp(reply, 40, DateTime.UtcNow + Offset);
				try { await m_Socket.SendAsync(reply, reply.Length, request.RemoteEndPoint); } catch (ObjectDisposedException) { return; }
			}
		}

		private static void WriteTimestamp(byte[] buffer, int offset, DateTime utc)
		{
			TimeSpan since = utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			ulong seconds = (ulong)since.TotalSeconds;
			ulong fraction = (ulong)((since.TotalSeconds - seconds) * 0x100000000L);
			for (int i = 0; i < 4; i++) {
				buffer[offset + i] = (byte)(seconds >> (24 - 8 * i));
				buffer[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
			}
		}

		public void Dispose() { m_Socket.Dispose(); }
	}
}
