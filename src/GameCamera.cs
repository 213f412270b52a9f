/*
 * Orbit camera that plays an intro clip on its Animation component and raises EventIntroFinished
 * once the clip's time reaches its length.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class GameCamera : Orbitable
{
    [SerializeField]
    private AnimationClip _introAnim;

    public Action EventIntroFinished;

    private Animation animation;

	void Awake ()
	{
	    animation = GetComponent<Animation>();
	}

	void Update()
	{
	    // This is checked every frame, so the event is raised on each frame that the condition
	    // holds.
	    if (animation[_introAnim.name].time >= animation[_introAnim.name].length)
	    {
	        IntroFinised();
	    }
	}
    public void PlayIntro()
    {
        GetComponent<Animation>().Play(_introAnim.name);
    }

    public void IntroFinised()
    {
        if (EventIntroFinished != null)
        {
            EventIntroFinished.Invoke();
        }
    }
}
