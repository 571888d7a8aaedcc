/*
 * Decides how an object owned by a character goes away, reporting through the out flag whether the
 * caller should destroy it. A null owner or object just leaves the flag true.
 */
using UnityEngine;

public class DestroyPolicy
{
	public static void DoPolicy(GameObject destroyingObject, Character ownerCharacer, out bool shouldBeDestroy )
	{
		shouldBeDestroy = true;

		if ( ownerCharacer == null || destroyingObject == null )
		{
			return;
		}

		{
			EffectOnObject effectOnObject = destroyingObject.GetComponent<EffectOnObject>();
			// A destroy-time effect is fired, but the flag stays true, so the object is still
			// destroyed.
			if ( effectOnObject != null && effectOnObject.EffectOnUsage == EffectOnObject.EFFECT_ON_USAGE.DESTROY_EFFECT_ON )
			{
				effectOnObject.EffectOn( ownerCharacer );
				return;
			}
		}

		{
			AnimationControlNotifier animationNotifier = destroyingObject.GetComponent<AnimationControlNotifier>();
			if ( animationNotifier != null && animationNotifier.HasLabel("vanish") )
			{
				animationNotifier.EventGoto("vanish");
				// Clearing the flag leaves removal to the "vanish" animation instead of the
				// caller.
				shouldBeDestroy = false;
				return;
			}
		}
	}
}
