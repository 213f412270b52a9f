/*
 * Tip registers itself with TipSystemManager for its lifetime. With _once set, completion is
 * stored in PlayerPrefs under NameId and survives Reset. Otherwise it is stored in memory.
 */
using UnityEngine;
using BRIBEVEL;

public class Tip : MonoBehaviour {

	[SerializeField]
	private string _nameId;
	public string NameId {
		get{
			return _nameId;
		}
	}

	[SerializeField]
	private bool _once;
	private bool _tipDone;

	public void Awake(){
		TipSystemManager.RegisterListener (this);
	}

	public void OnDestroy(){
		TipSystemManager.UnRegisterListener (this);
	}

	public void TipDone(){
		if (_once) {
			PlayerPrefs.SetInt (NameId, 1);
		} else {
			_tipDone = true;
		}

		HideTip ();
	}

	public bool IsTipDone(){
		if (_once) {
			return PlayerPrefs.GetInt (NameId, 0) == 1;
		} else {
			return _tipDone;
		}
	}

	public void ShowTip(float time){
		// Invoke by name calls the parameterless virtual ShowTip after the delay.
		Invoke ("ShowTip", time);
	}

	public void HideTip(float time){
		// After the delay, TipDone records completion and then hides the tip.
		Invoke ("TipDone", time);
	}

	public virtual void ShowTip(){
		
	}

	public void Reset(){
		_tipDone = false;
	}

	public virtual void HideTip(){
		// Cancels any delayed show that is still pending.
		CancelInvoke ("ShowTip");
	}

}
