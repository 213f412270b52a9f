/*
 * Switches a configured set of GameObjects on or off together.
 */
using UnityEngine;

public class ObjectsEnabler : MonoBehaviour {

	#region Inspector Fields

	[SerializeField]
	private GameObject[] _objects;

	#endregion

	#region Public Methods
	public void Enable() {
		foreach (GameObject obj in _objects) {
			obj.SetActive(true);
		}
	}
	public void Disable() {
		foreach (GameObject obj in _objects) {
			obj.SetActive(false);
		}
	}
	#endregion
}
