/*
 * Exposes prefabs, a layer mask, spread and density as plain settings and has no behaviour.
 */
using UnityEngine;

public class ObjectPlaceParameterHolder : MonoBehaviour {

	public GameObject[] prefabs;
	public LayerMask layerMask;
	public float spread;
	public int density;

}
