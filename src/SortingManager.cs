/*
 * Keeps one shared list of SortingLayer components and returns them ordered by depth. The manager
 * object is created on first use, and each component registers itself when it wakes. Update
 * removes destroyed entries every two seconds; GetNoNullSortingLayers also removes them on demand.
 * GetNoNullSortedLayser builds a new list ordered from highest to lowest depth and leaves the
 * stored list untouched.
 */
using UnityEngine;
using System.Collections.Generic;

// 딕셔너리로 본거리와 sortingLayer등록해놓음. (ex- Player - (10, Player))

// GetNoNUllSortedLayers 함수 이용해서 SortingLayers 갱신(제거된 gameObject 제거) 및 본거리에 따라 정렬
public class SortingManager : MonoBehaviour 
{
    private struct SortingLayerStruct
    {
        public SortingLayer SortingLayer;
        public float Depth;
    }

    private static SortingManager SortingManagerObject;

    // 본 거리 list(y좌표 내림차순)
    private List<SortingLayer> SortingLayers = new List<SortingLayer>();

    // 2초에 한번씩 오브젝트 파괴 reset
    private float ReducingSortingLayersRemainedTime = ReducingSortingLayersTime;
    /// <summary>
    /// Interval, in seconds, between passes that remove destroyed entries.
    /// </summary>
    private const float ReducingSortingLayersTime = 2f;

    void Update()
    {
	    // The check comes before the countdown, so the first removal pass happens slightly more
	    // than two seconds after start.
	    if(ReducingSortingLayersRemainedTime < 0.0f)
	    {
		    ReduceSortingLayers();
		    ReducingSortingLayersRemainedTime = ReducingSortingLayersTime;
	    }

	    ReducingSortingLayersRemainedTime -= Time.deltaTime;
    }

	// sortingLayer 갱신해주는 함수
    private void ReduceSortingLayers()
    {
        // null인 floatingObject reduce(제거)
        for (int i = SortingLayers.Count - 1; i >= 0; i--)
        {
            // A destroyed Unity object compares equal to null. Walking the list backward keeps
            // RemoveAt from skipping the entry that shifts into the freed slot.
            if (SortingLayers[i] == null)
            {
                SortingLayers.RemoveAt(i);
            }
        }
    }

    public static SortingManager GetSortingManager()
    {
        if (SortingManagerObject == null)
        {
            GameObject sortManObject = new GameObject("SortingManager");
            SortingManagerObject = sortManObject.AddComponent<SortingManager>();
        }

        return SortingManagerObject;
    }


    // sortingLayer 변수 등록 함수
    public static void RegisterSortingLayer(SortingLayer sortingLayer)
    {
        SortingManager sortingManager = GetSortingManager();

        if (sortingManager == null)
        {
            return;
        }

        sortingManager.SortingLayers.Add(sortingLayer);
    }

    public List<SortingLayer> GetSortingLayers()
    {
        // Returns the live list, which may still hold destroyed entries until the next removal
        // pass.
        return SortingLayers;
    }

    public List<SortingLayer> GetNoNullSortingLayers()
    {
        ReduceSortingLayers();
        return SortingLayers;
    }

    public List<SortingLayer> GetNoNullSortedLayser()
    {
        // Capacity is reserved for every entry, including destroyed ones that will be skipped.
        List<SortingLayerStruct> sorting = new List<SortingLayerStruct>();
        sorting.Capacity = SortingLayers.Count;
        foreach (SortingLayer floatingObject in SortingLayers)
        {
            if (floatingObject != null)
            {
                SortingLayerStruct sortingLayerStruct = new SortingLayerStruct();
                sortingLayerStruct.SortingLayer = floatingObject;
                // Depth is world z plus VirtualDepth. For example, z 10 with VirtualDepth -3 gives
                // 7; depths 7, 12 and 5 come out in the order 12, 7, 5.
                sortingLayerStruct.Depth = floatingObject.gameObject.transform.position.z + floatingObject.VirtualDepth;

                sorting.Add(sortingLayerStruct);
            }
        }

        //내림차순
        sorting.Sort(delegate(SortingLayerStruct x, SortingLayerStruct y)
        {
            return y.Depth.CompareTo(x.Depth);
        });

        List<SortingLayer> result = new List<SortingLayer>(sorting.Count);
        for (int i = 0; i < sorting.Count; ++i)
        {
            result.Add(sorting[i].SortingLayer);
        }

        return result;
    }
}
