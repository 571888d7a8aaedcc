/*
 * Plays queued event objects one at a time. The static spawn methods create an event from a prefab
 * name or prefab object and queue it; queuing deactivates it. A lazily created "EventCommander"
 * GameObject activates only the head of the list each frame and drops it once it has been
 * destroyed. So each event starts only after the previous one's GameObject is gone.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventCommander : MonoBehaviour
{
    /// <summary>
    /// Shared by all callers; Unity's null check also makes it recreate the commander after the old
    /// object is destroyed.
    /// </summary>
    private static GameObject EventCommanderObject = null;

	List<GameObject> EventObjects = new List<GameObject>();

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
    {
        // one or zero is meaningful
        if ( 0 < EventObjects.Count )
        {
            GameObject eventGameObject = EventObjects[0];
            // A destroyed GameObject compares equal to null, which is how a finished event is
            // removed from the front.
            if (eventGameObject == null)
            {
                EventObjects.RemoveAt(0);
            }
            else if (eventGameObject.activeSelf == false)
            {
                // Reactivates the head event on any frame it is found inactive, including when
                // something else has switched it off.
                eventGameObject.SetActive(true);
            }
        }
	}

	void AddEvent(GameObject eventGameObject)
	{
		// Kept inactive until it reaches the front of the queue.
		eventGameObject.SetActive(false);
		EventObjects.Add(eventGameObject);
	}

	static EventCommander GetEventCommander()
	{
		if ( EventCommanderObject == null )
		{
			// find event commander
            EventCommanderObject = new GameObject("EventCommander");
            EventCommanderObject.AddComponent<EventCommander>();
		}

		// ok commander is exist
		if ( EventCommanderObject != null )
		{
			EventCommander eventCommander = EventCommanderObject.GetComponent<EventCommander>();
			return eventCommander;
		}

		return null;
	}

    public static GameObject SpawnPrefabEvent(string prefabEventName)
    {
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        GameObject eventObject = prefabFactory.CreatePrefab(prefabEventName);
        if (eventObject != null)
        {
            // Only a successfully created prefab is queued; a null result is returned without
            // queuing.
            StaticAddEvent(eventObject);
        }
        return eventObject;
    }

    public static GameObject SpawnPrefabEvent(GameObject prefabEventObject)
    {
        GameObject eventObject = Object.Instantiate(prefabEventObject) as GameObject;
        if (eventObject != null)
        {
            StaticAddEvent(eventObject);
        }
        return eventObject;
    }

    public static void StaticAddEvent(GameObject eventGameObject)
    {
		// Creates the commander on first use, so callers need no setup.
		EventCommander eventCommander = GetEventCommander();
		eventCommander.AddEvent( eventGameObject );
    }
}
