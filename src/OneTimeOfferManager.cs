using System;
using UnityEngine;

/// <summary>
/// The one-time offer comes up after more than OneTimeOfferCount missions won.
/// </summary>
[Serializable]
public class OneTimeOfferManager
{
	[SerializeField]
	private int _oneTimeOfferCount = 5;

	public int OneTimeOfferCount
	{
		get { return _oneTimeOfferCount; }
	}
}
