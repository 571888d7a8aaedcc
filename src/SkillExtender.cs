/*
 * Holds inspector data only: a prefab to fire and a probability value.
 */
using UnityEngine;

public class SkillExtender : MonoBehaviour
{
	public GameObject FireOnPrefab;
	public float AttackExtendersProbability = -1.0f;
}
