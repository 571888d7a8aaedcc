/*
 * Empty MonoBehaviour with no fields or methods; it only supplies a component type.
 */
using UnityEngine;

public class ComputerUsers : MonoBehaviour {
}
