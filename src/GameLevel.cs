/*
 * An empty MonoBehaviour component with no fields and no behavior of its own.
 */
using UnityEngine;

public class GameLevel : MonoBehaviour
{
	public GameLevel()
	{
	}
}
