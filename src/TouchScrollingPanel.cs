/*
 * Holds per-panel settings that TouchScroller reads: HeadHairSize narrows its clamp range,
 * PivotPosition offsets placement, and OriginalPositionType selects the origin used.
 */
using UnityEngine;

public class TouchScrollingPanel : MonoBehaviour {

	public float						    HeadHairSize;
	public ORIGINAL_POSITION_TYPE           OriginalPositionType;
	public Vector3						    PivotPosition = Vector3.zero;
    
	public Vector3 GetParentPivotPosition() {
		// Falls back to this object's position without a parent, and to the parent's position when
		// the parent has no PivotUi.
		if(transform.parent == null) {
			return transform.position;
		}
		PivotUi pivotUi = transform.parent.GetComponent<PivotUi>();
		if(pivotUi == null) {
			return transform.parent.position;
		}
		return pivotUi.GetPivotPosition();
	}
	
	public enum ORIGINAL_POSITION_TYPE {
		SCROLLER_POSITION = 0,		//スクローラーボタンの左上
		PARENT_PIVOT_POSITION,		//親の、PivotUiスクリプトの"LocalPivot"の位置
	};
}
