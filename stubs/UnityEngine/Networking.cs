// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): a real HTTP GET through HttpClient on a background task;
// the operation a coroutine yields is done once the response (or the failure) is in.
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] m_Data;
		public byte[] data { get { return m_Data; } }
		public string text { get { return m_Data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(m_Data); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		/// <summary>
		/// Every request goes through this one HttpClient, so its default Timeout of 100 seconds
		/// applies and a slow request ends with "Request timeout". Unity's UnityWebRequest.timeout
		/// defaults to 0, which means no timeout, so Unity would keep waiting.
		/// </summary>
		private static readonly HttpClient s_Client = new HttpClient();
		private readonly object m_Lock = new object();
		private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		private long m_ResponseCode;
		private string m_Error;
		private bool m_NetworkError;
		private UnityWebRequestAsyncOperation m_Operation;

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() }; }

		public long responseCode { get { lock (m_Lock) return m_ResponseCode; } }
		public bool isNetworkError { get { lock (m_Lock) return m_NetworkError; } }
		public bool isHttpError { get { lock (m_Lock) return !m_NetworkError && m_ResponseCode >= 400; } }
		public string error { get { lock (m_Lock) return m_Error; } }
		public bool isDone { get { return m_Operation != null && m_Operation.isDone; } }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent multiple times");
			m_Operation = new UnityWebRequestAsyncOperation { webRequest = this, isDone = false };
			Task.Run(Send);
			return m_Operation;
		}

		private async Task Send()
		{
			long code = 0;
			string error = null;
			bool networkError = false;
			byte[] body = null;
			try {
				using (var request = new HttpRequestMessage(new HttpMethod(method), url))
				using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token)) {
					code = (long)response.StatusCode;
					body = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					if (code >= 400) error = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				networkError = true;
				error = e is OperationCanceledException ? (m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout")
					: e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host"
					: e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
			}
			lock (m_Lock) {
				m_ResponseCode = code;
				m_Error = error;
				m_NetworkError = networkError;
				if (downloadHandler != null) downloadHandler.m_Data = body ?? new byte[0];
			}
			Thread.MemoryBarrier();
			m_Operation.Complete();
		}

		public void Abort() { m_Cancel.Cancel(); }
		public void Dispose() { m_Cancel.Cancel(); }
	}
}
