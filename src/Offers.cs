using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The airplanes currently on offer at a discount.
/// </summary>
[Serializable]
public class Offers
{
	[SerializeField]
	private List<AirplaneStoreItem> _offersList;

	public List<AirplaneStoreItem> OffersList
	{
		get { return _offersList; }
	}
}
