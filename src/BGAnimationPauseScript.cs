using UnityEngine;

/// <summary>
/// An animated piece of the stage (a goal, the volleyball net): PlayCustom plays one of its
/// animations, and the animation follows the stage's time scale, so it stops while the stage is
/// paused.
/// </summary>
public class BGAnimationPauseScript : MonoBehaviour
{
	public Animation anim;

	public void PlayCustom(string animName, WrapMode wrapMode = WrapMode.Default)
	{
		if (anim == null) {
			return;
		}
		AnimationState state = anim[animName];
		if (state == null) {
			return;
		}
		state.wrapMode = wrapMode;
		state.time = 0f;
		anim.Play(animName);
	}

	private void Update()
	{
		if (anim == null) {
			return;
		}
		foreach (AnimationState state in anim) {
			state.speed = BG.timeScale;
		}
	}
}
