/*
 * Keeps one lazily created component that counts unscaled seconds while the local player has a
 * non-empty Facebook id, and reports the shared event as on once that count passes one week plus
 * 300 seconds. InitSharedEventItemPastTime seeds the counter, and Update adds to it each frame.
 */
using UnityEngine;

public class AttackOnFacebookItemsUpdator : MonoBehaviour
{
    private static AttackOnFacebookItemsUpdator AttackOnFacebookItemsInstance;
    private float SharedEventItemPastTime;

    public AttackOnFacebookItemsUpdator()
    {
    }

    public static AttackOnFacebookItemsUpdator GetAttackOnFacebookItemsUpdator()
    {
        if (AttackOnFacebookItemsInstance == null)
        {
            GameObject gameObject = new GameObject("AttackOnFacebookItems");
            AttackOnFacebookItemsInstance = gameObject.AddComponent<AttackOnFacebookItemsUpdator>();
            AttackOnRootSingletone.AttachSingletoneObject(gameObject);
        }
        return AttackOnFacebookItemsInstance;
    }

    void Update()
    {
        UserData myUserData = GameInfo.GetMyUserData();
        if (myUserData.DbFacebook.facebook_id != string.Empty)
        {
            // Unscaled time keeps counting while Time.timeScale is zero or changed. With no
            // Facebook id linked, the counter stays frozen at its last value.
            SharedEventItemPastTime += Time.unscaledDeltaTime;
        }
    }

    public void InitSharedEventItemPastTime(float sharedEventItemPastTime)
    {
        SharedEventItemPastTime = sharedEventItemPastTime;
    }

    public static bool IsSharedEventOn()
    {
        UserData myUserData = GameInfo.GetMyUserData();
        if (myUserData.DbFacebook.facebook_id == string.Empty)
        {
            return false;
        }
        AttackOnFacebookItemsUpdator instance = AttackOnFacebookItemsUpdator.GetAttackOnFacebookItemsUpdator();
        // 60*60*24*7 is 604800 seconds, and adding 300 gives 605100. A counter of 605000 still
        // returns false, and 605101 returns true.
        float sharedEventItemsTime = 60.0f * 60.0f * 24.0f * 7.0f;
        sharedEventItemsTime += 300.0f;

        if (sharedEventItemsTime < instance.SharedEventItemPastTime)
        {
            return true;
        }
        return false;
    }
}
