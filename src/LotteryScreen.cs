/*
 * A slot-machine style lottery screen. On enable it stacks one cell per distinct prize in the
 * panel and adds three hidden result cells around the centre line. Spin spends a ticket and picks
 * the outcome up front, from the user's scripted prize order or at random once that order runs
 * out. While spinning, Update scrolls the cells down and moves the bottom one back to the top. A
 * second press starts stopping: scrolling goes on until a cell settles on the line, then the
 * result cells cover the wheel, the prize is awarded and the game is saved. Disabling destroys all
 * cells and drops the back and ticket handlers.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class LotteryScreen : UIScreen
{
	[SerializeField]
	private UILabel _spinsLeftLabel;

	[SerializeField]
	private GameObject _panel;

	[SerializeField]
	private GameObject _baseCell;

	[SerializeField]
	private GameObject _baseResultCell;

	[SerializeField]
	private UILabel _buttonLabel;

	[SerializeField]
	private GameObject _spinButton;

	[SerializeField]
	private GameObject _getMoreSpinsButton;

	[SerializeField]
	private GameObject _lotteryFX;

	[SerializeField]
	private GameObject _rewardLabel;

	[SerializeField]
	private AudioClip _spinSound;

	[SerializeField]
	private AudioClip _stopSound;

	[SerializeField]
	private LotteryTicketsStoreItem _lotteryStoreItem;

	[Range(0, 1)]
	[SerializeField]
	private float _spinSpeed;

	/// <summary>
	/// Drives Update, Spin, Close and the button label. Only STOPPED and SPINNING change the label.
	/// </summary>
	private RoulleteState _state;

	/// <summary>
	/// Wheel cells kept in top-to-bottom order. Update and RearrangeCells rely on the last entry
	/// being the lowest cell.
	/// </summary>
	private List<GameObject> _cellList;

	private GameObject _upperResultCell;

	private GameObject _middleResultCell;

	private GameObject _bottomResultCell;

	private int _middleCellIndex;

	/// <summary>
	/// Y threshold below which the lowest cell is recycled to the top.
	/// </summary>
	private float _listEndingY;

	private float _cellHeight;
	private float _spacing = 10;

	private TopBarController _topBarController;

	public event System.Action EventLotteryClosed;

	enum RoulleteState
	{
		STOPPED,
		SPINNING,
		STOPPING,
		ClOSED
	}

	void UpdateButtonLabel()
	{
		if (_state == RoulleteState.STOPPED)
		{
			_buttonLabel.text = Localization.Get("LotterySpinLabel");
		}
		else if (_state == RoulleteState.SPINNING)
		{
			_buttonLabel.text = Localization.Get("LotteryStopLabel");
		}
	}

	void Awake()
	{
		_topBarController = FindObjectOfType<TopBarController>();
	}

	/// <summary>
	/// _cellList has to exist before SetUpRoullete fills it. UpdateLabels(0) sets the buttons
	/// before the ticket event is hooked up.
	/// </summary>
	void OnEnable()
	{
		_topBarController.RegisterBack (BackPressed);
		_state = RoulleteState.STOPPED;
		UpdateButtonLabel();
		_cellList = new List<GameObject>();
		UpdateLabels(0);
		SetUpRoullete();
		DisableFX();
		App.User.EventLotteryTickesChanged += UpdateLabels;

		_rewardLabel.SetActive(false);
	}

	void SetUpRoullete()
	{
		UIWidget widget = _baseCell.GetComponent<UIWidget>();
		int numCells = App.User.LotteryRewardsData.Distinct().Count();
		// There is one cell per distinct prize. Ceil of half that count, minus one, is the list slot
		// that stops on the line: 5 prizes give slot 2, 4 give slot 1, and 0 give -1, clamped to 0.
		float numMiddleCells = Mathf.Ceil(numCells / 2f);
		_middleCellIndex = (int) numMiddleCells - 1;
		_middleCellIndex = Mathf.Max(0, _middleCellIndex);
		int i = 0;
		_cellHeight = widget.localSize.y;
		// With 5 prizes this gives panelY - 2.5 * cellHeight.
		_listEndingY = _panel.transform.localPosition.y - (Mathf.Floor(numCells / 2f) + .5f) * _cellHeight;

		// The shuffled copy is used only for the wheel cells, so their order changes on every
		// enable.
		var distinctPrizes = App.User.LotteryRewardsData.Distinct().ToList();
        distinctPrizes.Shuffle();
		foreach (var lotteryData in distinctPrizes)
		{
			var cell = Instantiate(_baseCell);
			cell.SetActive(true);
			cell.GetComponent<LotteryCell>().Setup(lotteryData);
			cell.transform.SetParent(_panel.transform);
			cell.transform.localScale = Vector3.one;
			// Cell i sits (middle - i) steps above the centre line. With 5 prizes, cellHeight 100
			// and spacing 10, cell 0 is at +220, cell 2 on the line and cell 4 at -220, each
			// relative to -panelY.
			cell.transform.localPosition = new Vector3(_panel.transform.localPosition.x, -_panel.transform.localPosition.y + (_middleCellIndex - i++) * (_cellHeight + _spacing), _panel.transform.localPosition.z);
			_cellList.Add(cell);
		}

		CreateResultCells(distinctPrizes);
	}

	void CreateResultCells(List<LotteryRewardData> lotteryPrizes)
	{
		_upperResultCell = Instantiate(_baseResultCell);
		_middleResultCell = Instantiate(_baseResultCell);
		_bottomResultCell = Instantiate(_baseResultCell);
		_upperResultCell.SetActive(false);
		_bottomResultCell.SetActive(false);
		_middleResultCell.SetActive(false);

		_upperResultCell.transform.SetParent(_panel.transform);
		_bottomResultCell.transform.SetParent(_panel.transform);
		_middleResultCell.transform.SetParent(_panel.transform);

		_upperResultCell.transform.localScale = Vector3.one;
		_bottomResultCell.transform.localScale = Vector3.one;
		_middleResultCell.transform.localScale = Vector3.one;

		// The result cells sit one step above, on and one step below the same line the wheel cells
		// use. When shown, they cover the wheel.
		_upperResultCell.transform.localPosition = new Vector3(_panel.transform.localPosition.x, -_panel.transform.localPosition.y + (_cellHeight + _spacing), _panel.transform.localPosition.z);
		_middleResultCell.transform.localPosition = new Vector3(_panel.transform.localPosition.x, -_panel.transform.localPosition.y, _panel.transform.localPosition.z);
		_bottomResultCell.transform.localPosition = new Vector3(_panel.transform.localPosition.x, -_panel.transform.localPosition.y - (_cellHeight + _spacing), _panel.transform.localPosition.z);
	}

	/// <summary>
	/// The prize shown and awarded comes from here, not from whichever wheel cell happens to land
	/// on the line.
	/// </summary>
	void UpdateResultCells()
	{
		var data = App.User.LotteryRewardsData.Distinct().ToList();
		int currentPrize = App.User.CurrentLotteryPrize;
		LotteryRewardData prizeData = null;
		// CurrentLotteryPrize indexes the scripted order. Past its end, the prize is a random
		// distinct prize.
		if (currentPrize < App.User.LotteryRewardsOrder.Count)
		{
			prizeData = App.User.LotteryRewardsOrder[currentPrize];
		}
		else
		{
			prizeData = data[UnityEngine.Random.Range(0, data.Count)];
		}

		_middleResultCell.GetComponent<LotteryCell>().Setup(prizeData);
		// The two neighbour cells are drawn from the list left after removing the chosen prize,
		// and then the first neighbour.
		data.Remove(prizeData);
		var otherPrize1 = data[UnityEngine.Random.Range(0, data.Count)];
		data.Remove(otherPrize1);
		var otherPrize2 = data[UnityEngine.Random.Range(0, data.Count)];
		_upperResultCell.GetComponent<LotteryCell>().Setup(otherPrize1);
		_bottomResultCell.GetComponent<LotteryCell>().Setup(otherPrize2);
	}

	void ShowResultCells(bool show)
	{
		_upperResultCell.SetActive(show);
		_bottomResultCell.SetActive(show);
		_middleResultCell.SetActive(show);
	}

	void ClearRoullete()
	{
		foreach(GameObject cell in _cellList)
		{
			Destroy(cell);
		}
		_cellList.Clear();
		Destroy(_upperResultCell);
		Destroy(_middleResultCell);
		Destroy(_bottomResultCell);

		// The fields are nulled so the next OnEnable starts from fresh instances.
		_upperResultCell = _middleResultCell = _bottomResultCell = null;
	}

	void OnDisable()
	{
		ClearRoullete();
		_topBarController.UnregisterBack (BackPressed);
		if(App.IsValid)
		{
			App.User.EventLotteryTickesChanged -= UpdateLabels;
		}
	}

	void UpdateLabels(int total)
	{
		_spinsLeftLabel.text = Localization.Get("LotterySpinsLeftLabel") + App.User.LotteryTickets;

		// The spin button stays visible while SPINNING even with zero tickets left, because Spin
		// has already spent the ticket and the same button stops the wheel.
		if (App.User.LotteryTickets > 0 || _state == RoulleteState.SPINNING)
		{
			_spinButton.SetActive(true);
			_getMoreSpinsButton.SetActive(false);
			_spinsLeftLabel.color = new Color(254f/255f, 102f/255f, 0f/255f);
		}
		else
		{
			_spinButton.SetActive(false);
			_getMoreSpinsButton.SetActive(true);
			_spinsLeftLabel.color = new Color(65/255f, 206/255f, 102/255f);
		}
	}

	public void Close()
	{
		// Closing is refused while the wheel moves, so the screen cannot hide before a spin has
		// been awarded.
		if (_state == RoulleteState.SPINNING || _state == RoulleteState.STOPPING)
		{
			return;
		}
		_state = RoulleteState.ClOSED;
		base.Hide();
		if (EventLotteryClosed != null)
		{
			EventLotteryClosed();
		}
	}

	public void Spin()
	{
		if (_state == RoulleteState.STOPPED)
		{
			// With no tickets, a press in STOPPED does nothing. A press in STOPPING is ignored
			// whatever the ticket count.
			if (App.User.LotteryTickets > 0)
			{
				ShowResultCells(false);
				// The outcome is chosen and the old result cells are hidden before the wheel
				// starts.
				UpdateResultCells();
				StopCellAnimations();
				_state = RoulleteState.SPINNING;
				UpdateButtonLabel();
				App.User.LotteryTickets--;
				GetComponent<AudioSource>().clip = _spinSound;
				GetComponent<AudioSource>().loop = true;
				GetComponent<AudioSource>().Play();
			}
		}
		else if (_state == RoulleteState.SPINNING)
		{
			_state = RoulleteState.STOPPING;
			_lotteryFX.SetActive(true);
			// Invoke finds these methods by name, so renaming DisableFX or EnableSpinButton breaks
			// the 2-second timers silently.
			Invoke("DisableFX", 2f);
			_spinButton.GetComponent<UIButton>().enabled = false;
			Invoke("EnableSpinButton", 2f);
		}
	}

	void EnableSpinButton()
	{
		_spinButton.GetComponent<UIButton>().enabled = true;
	}

	public void PurchaseSpins()
	{
		var key = "hasShownPurchaseSpinMsg";
		// The explanatory popup appears only the first time. The flag is saved before the popup
		// shows, so it never appears again even if it is cancelled.
		if (PlayerPrefs.GetInt(key, 0) > 0)
		{
			StartSpinsPurchase();
		}
		else
		{
            PlayerPrefs.SetInt(key, 1);
			var screen = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
			screen.Show();
			screen.Setup(Localization.Get("LotteryGetMoreSpinsTitle"), Localization.Get("LotteryGetMoreSpinsMsg"),
			            Localization.Get("No"), Localization.Get("Yes"));
			// Both popup buttons end in RemoveSpinsCallback, so the handlers do not pile up across
			// purchases.
			screen.EventButtonPressed += StartSpinsPurchase;
			screen.EventCancelPressed += RemoveSpinsCallback;
		}
	}

	void StartSpinsPurchase()
	{
		// lambda to avoid problems when store is closed early
		App.Store.Buy(_lotteryStoreItem, result =>
		{
			// Unity's overloaded equality makes a destroyed screen compare equal to null, so a
			// late store callback returns early.
			if (this == null)
			{
				return;
			}

			if(result == Store.BuyResult.Succeeded)
			{

			}
		});
		// Runs right after the purchase starts, without waiting for the store result.
		RemoveSpinsCallback();
	}

	void RemoveSpinsCallback()
	{
		var screen = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= StartSpinsPurchase;
		screen.EventCancelPressed -= RemoveSpinsCallback;
	}

	void Update ()
	{
		if (_state == RoulleteState.SPINNING)
		{
			MoveRoullete();
			GameObject cell = _cellList[_cellList.Count - 1];
			
			// Recycling happens only once the lowest cell has passed the threshold.
			if (cell.transform.localPosition.y < _listEndingY)
			{
				RearrangeCells();
			}
		}
		else if (_state == RoulleteState.STOPPING)
		{
			GameObject middleCell = _cellList[_middleCellIndex];
			// Offset of the cell now in the middle slot from the centre line, since cells are
			// placed relative to -panelY.
			float dy = middleCell.transform.localPosition.y + _panel.transform.localPosition.y;
			// At or below the line, scrolling and recycling go on every frame, which brings a new
			// cell into the middle slot.
			if (dy <= 0)
			{
				MoveRoullete();
				RearrangeCells();
			}
			else
			{
				// Once the slot's cell is above the line, the wheel snaps down by dy. For example,
				// dy = 12 moves every cell down 12 so that cell lands exactly on the line.
				MoveRoullete(dy);
				_state = RoulleteState.STOPPED;
				GetComponent<AudioSource>().Stop();
				UpdateButtonLabel();
				RoulleteEnd();
			}
		}
	}

	void RearrangeCells()
	{
		GameObject cell = _cellList[_cellList.Count - 1];
		GameObject topCell = _cellList[0];
		// The cell is placed one step above the current top, and the list is then rotated so the
		// order stays top to bottom.
		cell.transform.localPosition = new Vector3(cell.transform.localPosition.x, topCell.transform.localPosition.y + (_cellHeight + _spacing), cell.transform.localPosition.z);
		_cellList.Remove(cell);
		_cellList.Insert(0, cell);
	}

	void RoulleteEnd()
	{
		ShowResultCells (true);

		var lotteryPrize = _middleResultCell.GetComponent<LotteryCell>();
		lotteryPrize.Animate();
		lotteryPrize.Award();
		
		GetComponent<AudioSource>().loop = false;
		GetComponent<AudioSource>().PlayOneShot(_stopSound);
		ShowRewardDescription(lotteryPrize.Name);
		// Advancing the index makes the next spin use the next scripted prize. The game is saved
		// right after the award.
		App.User.CurrentLotteryPrize++;
		App.SaveGame(null);
		UpdateLabels(0);
	}

	void ShowRewardDescription(string rewardName)
	{
		_rewardLabel.GetComponent<UILabel>().text = Localization.Get("LotteryRewardLabel") + "\n" + rewardName;
		foreach(var tweener in _rewardLabel.GetComponents<UITweener>())
		{
			// Rewinding each tweener lets the label animation replay on every win.
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
		_rewardLabel.SetActive(true);
	}

	public void OnRewardDescriptionEnd()
	{
		_rewardLabel.SetActive(false);
	}

	void MoveRoullete()
	{
		foreach(GameObject cell in _cellList)
		{
			// Speed is deltaTime * _spinSpeed * 2000. At _spinSpeed 0.5 and 60 fps this is about
			// 16.7 units per frame, or 1000 per second.
			cell.transform.localPosition = new Vector3(cell.transform.localPosition.x, cell.transform.localPosition.y - (Time.deltaTime * _spinSpeed * 2000), cell.transform.localPosition.z);
		}
	}

	void MoveRoullete(float dy)
	{
		foreach(GameObject cell in _cellList)
		{
			cell.transform.localPosition = new Vector3(cell.transform.localPosition.x, cell.transform.localPosition.y - dy, cell.transform.localPosition.z);
		}
	}

	void DisableFX()
	{
		_lotteryFX.SetActive(false);
	}

	void StopCellAnimations()
	{
		foreach(GameObject cell in _cellList)
		{
			cell.GetComponent<LotteryCell>().StopAnimations();
		}
		// Result cells are reset as well. They exist from OnEnable on, so this is called only
		// while the screen is enabled.
		_middleResultCell.GetComponent<LotteryCell>().StopAnimations();
		_bottomResultCell.GetComponent<LotteryCell>().StopAnimations();
		_upperResultCell.GetComponent<LotteryCell>().StopAnimations();
	}

	public void BackPressed()
	{
		var popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
		// Back does nothing while the info popup is active. Close may still refuse mid-spin.
		if(popup.IsActive())
		{
			return;
		}
		Close();
	}
}
