/*
 * Holds one slow scale value, 1.0 by default, set on the component.
 */
using UnityEngine;

public class StageVictorySlowEvent : MonoBehaviour
{
    public float SlowScale = 1.0F;
}
