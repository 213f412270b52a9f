/*
 * Shows download progress or an error for one selected airplane. Update re-reads the bundle state
 * every frame through UpdateUI. When the airplane reports ready, the view raises
 * OnDownloadFinishEvent, hides itself and drops the selection. Later frames then take the null
 * branch and stay hidden until a new airplane is assigned.
 */
using System;
using UnityEngine;

public class AirplaneDownloadStatus : MonoBehaviour
{
	[SerializeField]
	private GameObject _root;

	[SerializeField]
	private GameObject _progressRoot;

	[SerializeField]
	private UIProgressBar _progressBar;

	[SerializeField]
	private UILabel _progressLabel;

	[SerializeField]
	private GameObject _errorRoot;

	[SerializeField]
	private UILabel _errorNoConnectionLabel;

	[SerializeField]
	private UILabel _errorDownloadLabel;

	private AirplaneData _selectedAirplane;

	public AirplaneData SelectedAirplane
	{
		get
		{
			return _selectedAirplane;
		}
		set
		{
			// Refreshes only on a real change. Assigning null hides the root at once.
			if (_selectedAirplane != value)
			{
				_selectedAirplane = value;
				UpdateUI();
			}
		}
	}

	public event Action OnDownloadFinishEvent;

	private void Update()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		if (_selectedAirplane == null)
		{
			_root.gameObject.SetActive(false);
		}
		else if (_selectedAirplane.IsReady)
		{
			// The event fires once per selection. Clearing _selectedAirplane right after sends
			// every following frame to the null branch.
			if (OnDownloadFinishEvent != null)
			{
				OnDownloadFinishEvent();
			}
			_root.gameObject.SetActive(false);
			_selectedAirplane = null;
		}
		else
		{
			Bundles.AirplaneBundleState airplaneState = App.Bundles.GetAirplaneState(_selectedAirplane);
			// This depends on the enum order: any status at or after Launched counts as in
			// progress. Any earlier status is shown as an error. Only ErrorNoInternetConnection
			// gets its own label; every other earlier status shows the generic download error.
			if (airplaneState.CurrentStatus >= Bundles.AirplaneBundleState.Status.Launched)
			{
				_progressBar.value = airplaneState.Progress;
				_progressLabel.text = FormatBytes(airplaneState.ReadySize, airplaneState.TotalSize);
				_progressRoot.gameObject.SetActive(true);
				_errorRoot.gameObject.SetActive(false);
			}
			else
			{
				_progressRoot.gameObject.SetActive(false);
				_errorRoot.gameObject.SetActive(true);
				if (airplaneState.CurrentStatus == Bundles.AirplaneBundleState.Status.ErrorNoInternetConnection)
				{
					_errorNoConnectionLabel.gameObject.SetActive(true);
					_errorDownloadLabel.gameObject.SetActive(false);
				}
				else
				{
					_errorNoConnectionLabel.gameObject.SetActive(false);
					_errorDownloadLabel.gameObject.SetActive(true);
				}
			}
			_root.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Unit is chosen from the total. Integer division drops remainders before the MB and GB
	/// steps. For a total of 300000 the result is "... / 293.0 KB"; for 1048576 it is "... / 1.0 MB".
	/// </summary>
	private string FormatBytes(long ready, long total)
	{
		// Negative sizes leave the label empty.
		if (ready < 0 || total < 0)
		{
			return string.Empty;
		}
		if (total < 512)
		{
			return string.Format("{0} / {1} B", ready, total);
		}
		if (total < 524288)
		{
			return string.Format("{0:0.00} / {1:0.0} KB", ready / 1024.0, total / 1024.0);
		}
		// A total of 600000000 bytes becomes 585937 KB here. That is still at least 524288, so it
		// is divided again to 572 and shown as 0.56 GB.
		ready /= 1024;
		total /= 1024;
		if (total < 524288)
		{
			return string.Format("{0:0.00} / {1:0.0} MB", ready / 1024.0, total / 1024.0);
		}
		ready /= 1024;
		total /= 1024;
		return string.Format("{0:0.00} / {1:0.00} GB", ready / 1024.0, total / 1024.0);
	}
}
