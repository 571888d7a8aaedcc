/*
 * Every frame, mirrors this object to match the facing of the skill's owner character. A flipped
 * owner gets a 180 degree y rotation and an x scale of -1; otherwise rotation and scale are reset.
 * Nothing changes while there is no owner object or owner character.
 */
using UnityEngine;

public class SkillEffectFlip : MonoBehaviour
{
	public GameObject OwnerSkillObject = null;

	void Update()
	{
        if (OwnerSkillObject != null) {
            Skill skill = OwnerSkillObject.GetComponent<Skill>();
            Character character = skill.GetOwnerCharacter();
            if (character != null)
            {
                if (character.IsFlipped())
                {
                    transform.localRotation = Quaternion.Euler(0, 180, 0);
                    transform.localScale = new Vector3(-1, 1, 1);
                }else
                {
                    transform.localRotation = Quaternion.identity;
                    transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }
	}
}
