/*
 * Plays the "WaitLoading" clip by hand: it advances the clip's time by unscaled delta time each
 * frame and samples it, so the clip keeps moving even while time scale is zero.
 */
using UnityEngine;

public class WaitingServerDialog : MonoBehaviour
{
	private Animation WaitingAnimation = null;

	private void Awake()
	{
		WaitingAnimation = gameObject.GetComponent<Animation>();
	}

	private void Update()
	{
		if (WaitingAnimation == null) {
			return;
		}

		AnimationState waitLoadingState = WaitingAnimation["WaitLoading"];
		if (waitLoadingState != null ) {
			waitLoadingState.time += Time.unscaledDeltaTime;

			waitLoadingState.enabled = true;
			waitLoadingState.weight = 1;
			WaitingAnimation.Sample();
		}
	}
}
