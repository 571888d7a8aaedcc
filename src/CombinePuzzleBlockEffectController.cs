/*
 * Effect helper on the EffectController object. It spawns the effect prefabs listed by a named
 * child under "SpawningEffects", and can force the enabled animation states to their final frame.
 */
using UnityEngine;

public class CombinePuzzleBlockEffectController : AnimationControlNotifier {

	public void RunSpawningEffect(Vector3 position, string effectName) {
		var spawningEffect = FindSpawningEffects(effectName);
		if(spawningEffect == null) return;

		foreach(var effect in spawningEffect.SpawningEffects) {
			if(effect == null) continue;

			// Copies are created without a parent and placed at the given position.
			var effectObject = Instantiate(effect) as GameObject;
			effectObject.SetActive(true);
			effectObject.transform.position = position;
		}
	}

	public void JumpAnimationToEnd() {
		Animation animation = gameObject.GetComponent<Animation>();
		if(animation == null) return;

		foreach(AnimationState state in animation) {
			if((state != null) && (state.enabled)) {
				// Setting normalizedTime to 1 and then calling Sample applies the final pose at
				// once.
				state.normalizedTime = 1f;
			}
		}
		animation.Sample ();
	}

	public void OnEffectIsEnd(string nextEffectName) {
	}

	CombinePuzzleBlockSpawningEffect FindSpawningEffects(string effectName) {
		Transform	blockEffect = transform.Find("SpawningEffects/" + effectName);
		if(blockEffect == null) return null;

		return blockEffect.gameObject.GetComponent<CombinePuzzleBlockSpawningEffect>();
	}


}
