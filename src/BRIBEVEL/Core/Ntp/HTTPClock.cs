/*
 * A coroutine-driven clock that fetches an integer timestamp over HTTP and, once it is parsed,
 * stores it as ServerTime, sets Ready and raises OnReady.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace BRIBEVEL.Core.Ntp
{
	/*	Gets the server time from a remote HTTP endpoint	*/
	public class HTTPClock
	{
		public HTTPClock() { }

		public bool Ready { get; private set; }

		public DateTime ServerTime { get; private set; }

		public event Action OnReady;

		private const string serverUrl = "https://clock.example/";

		public IEnumerator Sync()
		{
			Ready = false;

            var www = UnityWebRequest.Get(serverUrl);
			yield return www.SendWebRequest();

			if (www.isHttpError == false && www.isNetworkError == false)
			{
				long timestamp;

				// A successful response whose body is not an integer leaves Ready false, with no
				// warning and no event.
				if (long.TryParse(www.downloadHandler.text, out timestamp))
				{
					ServerTime = DateTimeExtensions.FromEpoch(timestamp);
					Ready = true;

					if (OnReady != null)
						OnReady();
				}
			}
			else
				Debug.LogWarning("Core: error while getting remote clock: " + www.error);

			www.Dispose();
		}
	}
}
