using UnityEngine;

/// <summary>
/// Plays the object's animation forward (opening) or backward (closing), from wherever it is.
/// </summary>
[RequireComponent(typeof(Animation))]
public class AnimationToggle : MonoBehaviour
{
	public void PlayForward()
	{
		Play(1f);
	}

	public void PlayBackward()
	{
		Play(-1f);
	}

	private void Play(float speed)
	{
		Animation animation = GetComponent<Animation>();
		if (animation.clip == null)
		{
			return;
		}
		AnimationState state = animation[animation.clip.name];
		bool playing = animation.IsPlaying(state.name);
		state.speed = speed;
		animation.Play(state.name);
		// A clip played backward from rest starts at its end.
		if (!playing)
		{
			state.time = speed < 0 ? state.length : 0f;
		}
	}
}
