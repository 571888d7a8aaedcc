using UnityEngine;

public class SortingLayer : MonoBehaviour
{
    // VirtualDepth를 이용해서 깊이를 조정함(기존 z축 Depth 값을 이용하지 않음)
    public float VirtualDepth;

    // SortType 총 3단계로 구성되어있음
    public enum SORT_TYPE
    {
        SORT_ONESELF,              // 자기 자신
        SORT_CHILDREN,             // 한 단계 아래 자식
        SORT_DESCENDANT,           // 모든 자손들(자식의 자식의 자식...)
    }

    public SORT_TYPE SortType;

    // Sorting Layer를 부여하기 위한 키워드
    public string SortingLayerName = string.Empty;

    // z축 위치가 아닌 순서 번호를 부여할 지(카메라로부터 가까운거부터 순번), 
    public bool NumberingSortingOrder = true;

    bool isCharacterSortingLayer;

    // sortingManager 등록, needs to be disabled since manual sorting system will do that
    void Awake()
    {
        SortingManager.RegisterSortingLayer(this);
        // The component is turned off because SortingManager drives the sorting; registration
        // happens before that, in Awake.
        enabled = false;
    }

    // sorting 위해 계산. 설정된 값에 따라 오브젝트의 sortingorder와 renderer의 sortingOrder 변경
    public int SetSortingLayer(int sortingOrder)
    {
        // 자기 자신
        if (SortType == SORT_TYPE.SORT_ONESELF)
        {
            // gameObject도 renderer를 갖고 있을 경우 그 renderer도 정렬
            if (GetComponent<Renderer>() != null)
            {
                // 현재 gameObject 정렬(rendering 하는 순서 결정) 
                SetRendererSortingOrder(GetComponent<Renderer>(), sortingOrder);

                sortingOrder++;
            }
        }
        // 한 단계 아래 자식
        else if (SortType == SORT_TYPE.SORT_CHILDREN)
        {
            // childObject의 모든 renderer 정렬
            foreach (Transform child in transform)
            {
                if (child.gameObject.GetComponent<Renderer>() != null)
                {
                    SetRendererSortingOrder(child.gameObject.GetComponent<Renderer>(), sortingOrder);
                }
            }

            sortingOrder++;
        }
        // 자식의 자식
        else if (SortType == SORT_TYPE.SORT_DESCENDANT)
        {
            // 자식들 재귀로 정렬
            RecursiveSort(transform, sortingOrder);

            sortingOrder++;
        }

        return sortingOrder;
    }

    /// <summary>
    /// The whole subtree shares one sortingOrder value rather than one per renderer.
    /// </summary>
    private void RecursiveSort(Transform targetTransform, int sortingOrder)
    {
		// 정렬한 오브젝트의 자식 중 renderer를 또 갖고 있을 경우 그것도 같은 기준으로 정렬.
        if (targetTransform.gameObject.GetComponent<Renderer>() != null)
        {
            SetRendererSortingOrder(targetTransform.gameObject.GetComponent<Renderer>(), sortingOrder);
        }
        
        foreach (Transform child in targetTransform)
        {
            RecursiveSort(child, sortingOrder);
        }
    }

	// 특정 renderer 정렬.
	// sortingLayerName이 설정되어있으면 설정된 sortingLayerName을 attribute로 설정.
    // NumberingSortingOrder true면 카메라로부터 가까운 순서에 따라 sortingOrder 결정.
    private void SetRendererSortingOrder(Renderer renderer, int sortingOrder)
    {
        // An empty name leaves the renderer's current sorting layer unchanged.
        if (SortingLayerName != string.Empty)
        {
            renderer.sortingLayerName = SortingLayerName;
        }

        if (NumberingSortingOrder)
        {
            renderer.sortingOrder = sortingOrder;
        }
    }

    public void SetAsCharacterSortingLayer(bool sortingLayerIsAttachedToCharacter)
    {
        isCharacterSortingLayer = sortingLayerIsAttachedToCharacter;
    }

    public bool IsCharacterSortingLayer()
    {
        return isCharacterSortingLayer;
    }
}
