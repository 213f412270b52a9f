using UnityEngine;

/// <summary>
/// An airplane the player can own. Its hangar model comes in an asset bundle unless it ships with the game.
/// </summary>
public class AirplaneData : InventoryItemData
{
	[SerializeField]
	private GameObject _airplaneHangar;

	[SerializeField]
	private GameObject _airplane;

	[SerializeField]
	private bool _inBundle = true;

	[SerializeField]
	private bool _specificMissionOnly;

	[SerializeField]
	private bool _lotteryReward;

	[SerializeField]
	private bool _isGlider;

	[SerializeField]
	private bool _isWater;

	[SerializeField]
	private bool _isAmphibius;

	[SerializeField]
	private bool _fixedLandingGear;

	[SerializeField]
	private PowerupData _powerupData;

	[SerializeField]
	private int _passengersCapacity;

	[SerializeField]
	private float _cruiseSpeedStart;

	[SerializeField]
	private float _cruiseSpeedEnd;

	public GameObject AirplaneHangar
	{
		get { return _airplaneHangar; }
	}

	/// <summary>
	/// The flying airplane a level spawns.
	/// </summary>
	public GameObject Airplane
	{
		get { return _airplane; }
	}

	/// <summary>
	/// Whether the airplane has to come as an asset bundle before it can be shown.
	/// </summary>
	public bool InBundle
	{
		get { return _inBundle; }
	}

	public bool IsReady
	{
		get { return !_inBundle || App.Bundles.GetAirplaneState(this).CurrentStatus == Bundles.AirplaneBundleState.Status.Ready; }
	}

	/// <summary>
	/// Starts the download of the airplane's bundle.
	/// </summary>
	public void Request()
	{
		if (_inBundle)
		{
			App.Bundles.Request(this);
		}
	}

	public bool IsIAP
	{
		get { return StoreItem != null && StoreItem.IapId != null; }
	}

	public bool CanBuyWithSoftCurrency
	{
		get { return StoreItem != null && StoreItem.IapId == null; }
	}

	public bool SpecificMissionOnly
	{
		get { return _specificMissionOnly; }
	}

	public bool LotteryReward
	{
		get { return _lotteryReward; }
	}

	public bool IsGlider
	{
		get { return _isGlider; }
	}

	public bool IsWater
	{
		get { return _isWater; }
	}

	public bool IsAmphibius
	{
		get { return _isAmphibius; }
	}

	public bool FixedLandingGear
	{
		get { return _fixedLandingGear; }
	}

	public PowerupData PowerupData
	{
		get { return _powerupData; }
	}

	public int PassengersCapacity
	{
		get { return _passengersCapacity; }
	}

	public float CruiseSpeedStart
	{
		get { return _cruiseSpeedStart; }
	}

	public float CruiseSpeedEnd
	{
		get { return _cruiseSpeedEnd; }
	}
}
