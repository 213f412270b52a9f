using System;
using System.Net;
using System.Net.Sockets;

using UnityEngine;

namespace BRIBEVEL.Core.Ntp
{
	public class NtpClock
	{
		public NtpClock() {}

		public bool Ready { get; private set; }
		public DateTime ServerTime { get; private set;}
		public event Action OnReady;
		
		private static string[] srvs =
		{
			"time.nist.gov"
			,"europe.pool.ntp.org"
			,"asia.pool.ntp.org"
			,"oceania.pool.ntp.org"
			,"north-america.pool.ntp.org"
			,"south-america.pool.ntp.org"
			,"africa.pool.ntp.org"
			,"ntp1.inrim.it"
			,"ntp2.inrim.it"
			,"pool.ntp.org"
		};

		/// <summary>
		/// When set, syncs ask this time server (and Port) instead of the public ones.
		/// </summary>
		public static string Host { get; set; }
		public static int Port { get; set; } = 123;

		private uint m_lastSrv;
	
		private const byte m_offTime = 40;
		private int m_port = Port;


		private void AcquireServer(Action<IPAddress> complete)
		{
			IPAddress address = null;
			// Advances to the next server before each lookup, so the first sync uses index 1 and
			// repeated syncs rotate through the list.
			m_lastSrv = ++m_lastSrv % (uint)srvs.Length;
			try
			{
				Dns.BeginGetHostEntry(Host ?? srvs[m_lastSrv], dnsResult =>
				{
					try
					{
						var hostEntry = Dns.EndGetHostEntry(dnsResult);
						var addresses = hostEntry.AddressList;
						if (addresses != null && addresses.Length > 0)
							address = addresses[0];
						else
							Debug.LogWarning("No NTP server found!");
					}
					catch (Exception e)
					{
						Debug.LogWarning("Exception ocurred acquiring NTP server: " + e.Message);
					}

					// Runs on a DNS callback thread; the callback receives null when no address
					// was found or the lookup failed.
					if (complete != null) complete(address);
				}, null);
			}
			catch (Exception e)
			{
				// Only exceptions thrown while starting the lookup reach here; failures inside the
				// callback are caught there.
				Debug.LogWarning("Exception ocurred acquiring NTP server: " + e.Message);
				if (complete != null)
					complete(address);
			}
		}

		public void Sync()
		{
			Ready = false;
			AcquireServer(address =>
			{
				// With no address the sync quietly stops and Ready stays false.
				if (address == null)
					return;

				var socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
				var remoteEndPoint = new IPEndPoint(address, m_port);

				socket.BeginConnect(remoteEndPoint, connectResult =>
				{
					try
					{
						// Configure the client's NTP packet content
						var ntpData = new byte[48];
						// First byte sets leap indicator 0, version 4, mode 3 (client): 0x23 = 00
						// 100 011.
						ntpData[0] = 0x23;
						for (var i = 1; i < 48; i++)
							ntpData[i] = 0;

						// Send the NTP packet to the NTP server (udp port 123) through the created communication socket
						socket.BeginSend(ntpData, 0, 48, SocketFlags.None, sendResult =>
						{
							socket.EndSend(sendResult);

							// Receive the NTP reply back
							socket.BeginReceive(ntpData, 0, 48, SocketFlags.None,
								receiveResult =>
								{
									socket.EndReceive(receiveResult);

									// Bytes 40-47 hold the transmit timestamp in big-endian order;
									// they are reversed for BitConverter on a little-endian
									// device.
									var intpart = new byte[4];
									intpart[0] = ntpData[43];
									intpart[1] = ntpData[42];
									intpart[2] = ntpData[41];
									intpart[3] = ntpData[40];
									var fractpart = new byte[4];
									fractpart[0] = ntpData[47];
									fractpart[1] = ntpData[46];
									fractpart[2] = ntpData[45];
									fractpart[3] = ntpData[44];
									// Seconds since 1900 times 1000 plus the 32-bit fraction
									// scaled to milliseconds, e.g. fraction 0x80000000 gives 500
									// ms.
									var timestamp = (long) BitConverter.ToUInt32(intpart, 0)*1000 + (long) BitConverter.ToUInt32(fractpart, 0)*1000/0x100000000L;

									//**UTC** time
									var dateTime = new DateTime(1900, 1, 1);
									dateTime += TimeSpan.FromTicks(timestamp*TimeSpan.TicksPerMillisecond);

									ServerTime = dateTime;
									Ready = true;
									// OnReady is raised on a socket callback thread, not the Unity
									// main thread.
									if (OnReady != null)
										OnReady();

									socket.EndConnect(connectResult);
									socket.Close();
								}, socket);

						}, socket);
					}
					catch (SocketException e)
					{
						Debug.LogWarning("Exception ocurred sending to NTP server: " + e.Message);
						socket.Close();
					}
				}, socket);
			});
		}

	}
}
