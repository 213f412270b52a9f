/*
 * Tracks one download state per airplane bundle, created on first query from whether the bundle is
 * already cached. Request starts a download unless the bundle is ready or already downloading.
 * Update then copies each active download's sizes and progress into its state every frame. On
 * finish it marks the state Ready and raises EventFinishedRequest; on error it marks the state
 * failed and drops the download, so a later Request can try again.
 */
using System;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;

/// <summary>
/// Downloads the airplanes' asset bundles and tells how far each one is.
/// </summary>
public class Bundles : MonoBehaviour
{
	public class AirplaneBundleState
	{
		public enum Status
		{
			ErrorNoInternetConnection = -2,
			ErrorDownload = -1,
			Launched = 0,
			Downloading = 1,
			Ready = 2
		}

		public Status CurrentStatus;
		public float Progress;
		public long ReadySize;
		public long TotalSize;
	}

	/// <summary>
	/// Keyed by airplane name; once made, a state is never removed here.
	/// </summary>
	private readonly Dictionary<string, AirplaneBundleState> _states = new Dictionary<string, AirplaneBundleState>();
	/// <summary>
	/// Only downloads in flight are kept; an entry blocks a second Request for the same name.
	/// </summary>
	private readonly Dictionary<string, BundleDownload> _downloads = new Dictionary<string, BundleDownload>();

	/// <summary>
	/// Raised with the bundle's name when a requested bundle is ready.
	/// </summary>
	public event Action<string> EventFinishedRequest;

	/// <summary>
	/// Raised once the list of bundles is known.
	/// </summary>
	public event Action EventManifestSet;

	private void Start()
	{
		// Listeners must subscribe before this Start runs, or they miss the event.
		if (EventManifestSet != null)
		{
			EventManifestSet();
		}
	}

	public AirplaneBundleState GetAirplaneState(AirplaneData airplane)
	{
		AirplaneBundleState state;
		if (!_states.TryGetValue(airplane.name, out state))
		{
			// A new state starts at Launched, the enum's zero value.
			state = new AirplaneBundleState();
			if (BundleServer.IsCached(airplane.name))
			{
				state.CurrentStatus = AirplaneBundleState.Status.Ready;
				state.Progress = 1f;
			}
			_states[airplane.name] = state;
		}
		return state;
	}

	public void Request(AirplaneData airplane)
	{
		AirplaneBundleState state = GetAirplaneState(airplane);
		if (state.CurrentStatus == AirplaneBundleState.Status.Ready || _downloads.ContainsKey(airplane.name))
		{
			return;
		}
		_downloads[airplane.name] = BundleServer.Download(airplane.name);
		state.CurrentStatus = AirplaneBundleState.Status.Downloading;
	}

	private void Update()
	{
		// Iterates a copy, since finished or failed downloads are removed from the dictionary
		// inside the loop.
		foreach (BundleDownload download in new List<BundleDownload>(_downloads.Values))
		{
			AirplaneBundleState state = _states[download.Name];
			state.TotalSize = download.TotalBytes;
			state.ReadySize = download.ReceivedBytes;
			state.Progress = download.Progress;
			if (download.Error != null)
			{
				state.CurrentStatus = AirplaneBundleState.Status.ErrorNoInternetConnection;
				_downloads.Remove(download.Name);
			}
			else if (download.IsDone)
			{
				state.CurrentStatus = AirplaneBundleState.Status.Ready;
				_downloads.Remove(download.Name);
				if (EventFinishedRequest != null)
				{
					EventFinishedRequest(download.Name);
				}
			}
		}
	}
}
