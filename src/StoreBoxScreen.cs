using System;
using UnityEngine;

/// <summary>
/// The store: coin packs or packages. Back goes to the screen before unless someone handles EventBackPressed.
/// </summary>
public class StoreBoxScreen : UIScreen
{
	[SerializeField]
	private GameObject _coinsGroup;

	[SerializeField]
	private GameObject _packagesGroup;

	public Action EventBackPressed;

	/// <summary>
	/// Raised when a package was bought.
	/// </summary>
	public Action EventBoughtPlanePack;

	private TopBarController _topBar;

	private void Awake()
	{
		_topBar = FindObjectOfType<TopBarController>();
	}

	private void OnEnable()
	{
		_topBar.RegisterBack(BackPressed);
		foreach (PackageCard card in GetComponentsInChildren<PackageCard>(true))
		{
			card.EventBoughtItem += BoughtPackage;
		}
	}

	private void OnDisable()
	{
		_topBar.UnregisterBack(BackPressed);
		foreach (PackageCard card in GetComponentsInChildren<PackageCard>(true))
		{
			card.EventBoughtItem -= BoughtPackage;
		}
	}

	public void ShowCoins()
	{
		_coinsGroup.SetActive(true);
		_packagesGroup.SetActive(false);
	}

	public void ShowPackages()
	{
		_coinsGroup.SetActive(false);
		_packagesGroup.SetActive(true);
	}

	public void BackPressed()
	{
		if (EventBackPressed != null)
		{
			EventBackPressed();
		}
		else
		{
			GetComponentInParent<ScreenController>().Back();
		}
	}

	private void BoughtPackage()
	{
		if (EventBoughtPlanePack != null)
		{
			EventBoughtPlanePack();
		}
	}
}
