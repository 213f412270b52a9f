/*
 * Turns mouse input into drag events. The press position goes out through EventTouchStarted,
 * per-frame movement through EventTouchMoved and the end of a press through EventTouchReleased.
 * LateUpdate calls ProcessMouse each frame. Presses that begin over UI, as reported by
 * UICamera.Raycast, raise no start or move events. FirstClick and ClickUI carry the press state
 * from one frame to the next, and both are reset on release.
 */
using System;
using UnityEngine;

public class TouchController : MonoBehaviour 
{
    public Action<Vector2> EventTouchMoved;
    public Action<Vector2> EventTouchStarted;
    public Action EventTouchReleased;

    private Vector2 _delta;
    private Vector3 MouseStart;
    private bool FirstClick;
    private bool ClickUI = false;

    private void Start()
    {
        // FirstClick must start true so that the first frame of the first press is treated as a
        // new press.
        FirstClick = true;
        _delta = Vector3.zero;
    }

    void LateUpdate()
    {
        ProcessMouse();
    }

    void ProcessTouch()
    {
        if(Input.touchCount > 0)
        {
            Vector2 touchDelta = Vector2.zero;
            Touch firstTouch = Input.touches[0];
            TouchPhase phase = firstTouch.phase;

            switch (phase)
            {
                case TouchPhase.Began:
                    _delta = Vector3.zero;

                    if(EventTouchStarted != null)
                    {
                        EventTouchStarted(firstTouch.position);
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:

                    if(EventTouchReleased != null)
                    {
                        EventTouchReleased();
                    }
                    break;
                case TouchPhase.Moved:                    
                    touchDelta = firstTouch.deltaPosition;

					break;
            }
                      
            _delta = Vector2.Lerp(_delta, touchDelta, Time.deltaTime * 10);

            if(EventTouchMoved != null)
            {
                EventTouchMoved(_delta);
            }
        }
    }

    void ProcessMouse()
    {
        if (Input.GetMouseButton(0))
        {
            if (FirstClick)
            {
                // Only the first frame of a press is checked against UI; the result holds until
                // release.
                if (UICamera.Raycast(new Vector3(Input.mousePosition.x, Input.mousePosition.y)))
                {
                    ClickUI = true;
                }

                MouseStart = Input.mousePosition;
                FirstClick = false;
                _delta = Vector3.zero;

                if (!ClickUI)
                {
                    if (EventTouchStarted != null)
                    {
                        EventTouchStarted(new Vector2(MouseStart.x, MouseStart.y));
                    }
                }
            }
            else
            {
                if (!ClickUI)
                {
                    // Because MouseStart moves to the current position each frame, the delta is
                    // the movement since the previous frame, scaled by 0.1; a 30-pixel move sends
                    // 3, which HangarCamera doubles into 6 degrees of yaw.
                    Vector3 delta = Input.mousePosition - MouseStart;
                    _delta = new Vector2(delta.x * 0.1f, delta.y * 0.1f);
                    MouseStart = Input.mousePosition;

                    if (EventTouchMoved != null)
                    {
                        EventTouchMoved(_delta);
                    }
                }
            }
        }
        else
        {
            // The release event is raised once, on the first frame after any press ends, including
            // a press that began over UI.
            if (!FirstClick)
            {
                if (EventTouchReleased != null)
                {
                    EventTouchReleased();
                }
            }

            // Clearing the state here makes the next press start over with a fresh UI check and
            // start point.
            ClickUI = false;
            FirstClick = true;
            _delta = Vector3.zero;
        }
    }
}
