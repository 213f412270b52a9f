/*
 * Lifts or lowers the object so it sits _groundDistance above whatever a downward ray hits, and
 * leaves it unmoved on a miss.
 */
using UnityEngine;

public class GroundPlacer : MonoBehaviour {

	[SerializeField]
	private float _groundDistance = 1;

	[ContextMenu ("Place")]
	public void Place(){
		RaycastHit hit = new RaycastHit();

		if(Physics.Raycast(transform.position, Vector3.down, out hit, float.PositiveInfinity)){
			transform.position = new Vector3(transform.position.x, hit.point.y + _groundDistance, transform.position.z);
		}
	}

}
