/*
 * Each frame copies the target camera's rotation, falling back to the main camera when none is
 * set.
 */
using UnityEngine;

public class BillBoardSprite : MonoBehaviour 
{
    [SerializeField]
    Transform _targetCamera;

    void Start()
    {
        if (_targetCamera == null)
        {
            _targetCamera = Camera.main.transform;
        }
    }

	void Update () 
    {
        transform.rotation = _targetCamera.rotation;
	}
}
