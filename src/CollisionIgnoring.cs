/*
 * Makes physics ignore collisions between this object's collider and each listed object's
 * collider, as well as the collider of the character that owns the skill on SkillObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollisionIgnoring : MonoBehaviour {
	public List< GameObject > IgnoreObjects;
	public GameObject SkillObject;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Runs on every enable, so the ignore pairs are set again each time the object is activated.
	/// Nothing happens if this object has no Collider.
	/// </summary>
	void OnEnable()
	{
		if( gameObject.GetComponent< Collider >() != null )
		{
			foreach( GameObject ig in IgnoreObjects )
			{
				if( ig != null )
				{
					Physics.IgnoreCollision( ig.GetComponent< Collider >(), gameObject.GetComponent< Collider >() );
				}
			}
			
			if( SkillObject != null )
			{
				Skill Skill = SkillObject.GetComponent< Skill >();
				if( Skill != null )
				{
					Character OwnerCharacter = Skill.GetOwnerCharacter();
					if( OwnerCharacter != null )
					{
						if( OwnerCharacter.GetComponent< Collider >() != null )
						{
							Physics.IgnoreCollision( OwnerCharacter.GetComponent< Collider >(), gameObject.GetComponent< Collider >() );
						}
					}
				}
			}
		}
	}
}
