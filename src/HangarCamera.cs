/*
 * Orbits the hangar camera around a target using drag deltas from TouchController. Once there has
 * been no input for more than five seconds, it slowly spins on its own. Orbitable then smooths the
 * camera toward the rotation set here.
 */
using UnityEngine;

public class HangarCamera : Orbitable
{
    [SerializeField] 
    private TouchController _touchController;

    [SerializeField]
    private Transform _cameraTarget;

    private float _camRotationX;
    private float _camRotationY;

    private float _idleTimer;

    void Start()
    {
        _idleTimer = 0;
        SetTarget(_cameraTarget);
        _touchController.EventTouchMoved += ToucheMoved;

        _camRotationX = InitialRotation.x;
        _camRotationY = InitialRotation.y;

        _camRotationX = 166f;
        _camRotationY = 8.6f;

        SetRotation(ref _camRotationX, ref _camRotationY);
    }

    void ToucheMoved(Vector2 delta)
    {
        // _camRotationX is yaw and _camRotationY is pitch; SetRotation clamps pitch and writes it
        // back, so dragging past a limit does not build up.
        _camRotationX += delta.x * 2;
        _camRotationY -= delta.y;
        SetRotation(ref _camRotationX, ref _camRotationY);

        _idleTimer = 0;
    }

    private void Update()
    {
        _idleTimer += Time.deltaTime;

        if(_idleTimer > 5f)
        {
            // The idle spin adds one degree of yaw per second until the next drag resets the
            // timer.
            _camRotationX += Time.deltaTime;
            SetRotation(ref _camRotationX, ref _camRotationY);
        }
    }
        
}
