/*
 * Keeps the menu top bar in step with the player and with whichever screens are open. While
 * enabled, the coin label follows the user's soft-currency change event. Back presses go to a list
 * of handlers, so when the newest one unregisters, the one before it answers again. The lottery
 * and special pack buttons each hold a single handler: registering replaces it, and unregistering
 * clears it only for that same handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bar over the menus: the player's coins, the back button (the last screen that registered handles it), the
/// more-coins button, and the lottery and special pack buttons while a screen offers them.
/// </summary>
public class TopBarController : MonoBehaviour
{
	[SerializeField]
	private UILabel _coinsLabel;

	[SerializeField]
	private GameObject _coinsGroup;

	[SerializeField]
	private GameObject _lotteryButton;

	[SerializeField]
	private GameObject _specialPackButton;

	public Action EventMoreCoinsPressed;

	private readonly List<Action> _backHandlers = new List<Action>();
	private Action _lottery;
	private Action _specialPack;

	private void OnEnable()
	{
		App.User.EventSoftCurrencyChanged += UpdateCoins;
		// Fills the label with the current balance right away, before any change event arrives.
		UpdateCoins(App.User.SoftCurrency, 0);
	}

	private void OnDisable()
	{
		if (App.IsValid)
		{
			App.User.EventSoftCurrencyChanged -= UpdateCoins;
		}
	}

	private void UpdateCoins(int total, int added)
	{
		// N0 adds group separators and drops decimals, e.g. 12345 shows as "12,345" in an English
		// culture.
		_coinsLabel.text = string.Format("{0:N0}", total);
	}

	public void ShowCoins(bool show)
	{
		_coinsGroup.SetActive(show);
	}

	public void RegisterBack(Action handler)
	{
		// Removing first moves a re-registered handler to the end instead of listing it twice.
		_backHandlers.Remove(handler);
		_backHandlers.Add(handler);
	}

	public void UnregisterBack(Action handler)
	{
		_backHandlers.Remove(handler);
	}

	public bool IsBackRegistered()
	{
		return _backHandlers.Count > 0;
	}

	public void BackPressed()
	{
		if (_backHandlers.Count > 0)
		{
			_backHandlers[_backHandlers.Count - 1]();
		}
	}

	public void MoreCoinsPressed()
	{
		if (EventMoreCoinsPressed != null)
		{
			EventMoreCoinsPressed();
		}
	}

	public void RegisterLottery(Action handler)
	{
		_lottery = handler;
		_lotteryButton.SetActive(true);
	}

	public void UnregisterLottery(Action handler)
	{
		// A screen unregistering after another has registered leaves the newer handler and button
		// in place.
		if (_lottery == handler)
		{
			_lottery = null;
			_lotteryButton.SetActive(false);
		}
	}

	public void LotteryPressed()
	{
		if (_lottery != null)
		{
			_lottery();
		}
	}

	public void RegisterSpecialPack(Action handler, bool available)
	{
		_specialPack = handler;
		_specialPackButton.SetActive(available);
	}

	public void UnregisterSpecialPack(Action handler)
	{
		if (_specialPack == handler)
		{
			_specialPack = null;
			_specialPackButton.SetActive(false);
		}
	}

	public void SpecialPackPressed()
	{
		if (_specialPack != null)
		{
			_specialPack();
		}
	}

	/// <summary>
	/// The starter pack was bought: its button goes away.
	/// </summary>
	public void RegisterBoughtStarterPack()
	{
		// Only the button is hidden; _specialPack stays set.
		_specialPackButton.SetActive(false);
	}
}
