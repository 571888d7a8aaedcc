/*
 * Moves a scrolled object in response to touch drags, using a three-state machine (UNTOUCH,
 * TOUCHED, SCROLLING) that CheckUiInput advances from GameInput events. A press records the touch
 * position. When the accumulated finger travel exceeds a threshold, pending button presses in the
 * region are cancelled and the drag start is captured. Update then calls LocateScrollingGroup
 * every frame. While dragging, it sets ScrollingPoint to its value at drag start plus the drag
 * converted to world units. After release, it applies a decaying velocity taken from recent drag
 * samples. ScrollingPoint is clamped into the scrolling bounds, and the object is placed at origin
 * plus pivot plus ScrollingPoint.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TouchScroller : MonoBehaviour {

	//スクローラーの領域の設定用
	public string ScrollingTouchControllerId;
	/// <summary>
	/// Local to this transform. GetLeftTopPosition uses min.x and max.y of this box as the corner
	/// where scrolled content is anchored.
	/// </summary>
	public Vector3 ScrollerButtonBoundMin;		//スクローラーの領域の開始地点
	public Vector3 ScrollerButtonBoundMax;		//スクローラーの領域の終了地点
	
	//スクローラー内の実物の移動の設定用
	public string			  PanelRegion;				//スクローラーの領域のPanelの名前
	public GameObject         ScrollingGroup;			//スクロールして動く実物のオブジェクト
	public SCROLLING_TYPE     ScrollingType;			//スクロールして動く実物の移動種別
	public bool				  StrictScrollingBound;		//スクロールの移動可能エリア制限を厳格に扱うか

	/// <summary>
	/// Multiplies the world-space offset both while dragging and during inertia, so 2.0 moves the
	/// content twice as far as the finger.
	/// </summary>
	public float			  ScrollingFactor = 1.0f;
	public Vector3            ScrollingBoundMin = Vector3.zero;		//スクロールの移動可能エリアの開始座標
	public Vector3            ScrollingBoundMax = Vector3.zero;		//スクロールの移動可能エリアの終了座標
	/// <summary>
	/// Copied from the panel's HeadHairSize in SetScrollingTouchButton. During clamping it raises
	/// min.x (HORIZONTAL, FREE) and lowers max.y (VERTICAL, FREE).
	/// </summary>
	float ScrollingTailHairSize = 0.0f;								//スクローラーの領域と実物のオブジェクトのサイズの差分
	Vector3 ScrollingOriginPoint = Vector3.zero;					//スクロールして動く実物の原点
	Vector3 ScrollingPoint       = Vector3.zero;					//スクロールして動く実物の現在地
	/// <summary>
	/// Drag offsets are added to this snapshot, not to the current point, so each dragging frame
	/// computes an absolute position from the drag start.
	/// </summary>
	Vector3 ScrollingPointTouchedPosition = Vector3.zero;			//スクロールしはじめたときのスクロール実物の位置
	/// <summary>
	/// Compared against cumulative travel in GameInput position units, so small back-and-forth
	/// jitter adds up and can also start a scroll.
	/// </summary>
	float   DeviceScrollingDetermineSize = 10.0f;	//スクロール開始と判定する感度
	TouchScrollerButtonDelegate ButtonDelegate;
	TouchScrollingPanel TouchScrollingPanelComponent = null;

	//タッチ操作の状態
	TOUCH_STATE TouchState;
	Vector2     DeviceTouchedPosition;
	Vector2     DeviceMovedPosition;
	float       DeviceMovedDistance;
	Vector2     DeviceScrollingStartPosition;

	//スワイプ終了後の慣性付きスクロールの状態
	struct ScrollingPosition {
		public Vector2 Position;
		public float PositionTime;
	}
	/// <summary>
	/// Holds samples at least 0.02 s apart and at most 0.5 s old. It is used only to estimate the
	/// release velocity.
	/// </summary>
	List<ScrollingPosition> ScrollingPositions = new List<ScrollingPosition>();
	Vector2					ScrollingVelocity  = Vector2.zero;
	/// <summary>
	/// Linear deceleration in input units per second per second. For example, a release speed of
	/// 3000 stops after 3000 / 1500 = 2 seconds.
	/// </summary>
	float					ScrollingDragForce = 1500.0f;

	/// <summary>
	/// Lets a group assigned in the inspector be snapped into place before the first frame.
	/// </summary>
	void Awake() {
		if(ScrollingGroup != null) {
			SetScrollingTouchButton(ScrollingGroup);
		}
    }
	
	/// <summary>
	/// The clamped result takes effect on the next LocateScrollingGroup call, which repositions the
	/// object.
	/// </summary>
	public void ResetScrollingPoint() {
		ScrollingPoint = Vector3Util.Clamp(ScrollingOriginPoint, ScrollingBoundMin, ScrollingBoundMax);
	}

	/// <summary>
	/// Not clamped here. LocateScrollingGroup clamps only when StrictScrollingBound is set or
	/// nothing is touched.
	/// </summary>
	public void SetScrollingPoint(Vector3 scrollingPoint) {
		ScrollingPoint = scrollingPoint;
	}

	public Vector3 GetScrollingPoint() {
		return ScrollingPoint;
	}

	public void ResetScrollingVelocity() {
		ScrollingVelocity = Vector2.zero;
	}

	/// <summary>
	/// MANUAL skips automatic positioning entirely. CheckUiInput is not called from here.
	/// </summary>
	void Update() {
		if(PanelRegion != string.Empty) {
			if(ScrollingType != SCROLLING_TYPE.MANUAL) {
				LocateScrollingGroup(PanelRegion);
			}
		}
	}

	public void SetTouchScrollerButtonDelegate(TouchScrollerButtonDelegate buttonDelegate) {
		ButtonDelegate = buttonDelegate;
	}

	//スワイプ終了後の慣性付きスクロール
	void AddScrollingPosition(Vector2 scrollingPosition) { 
		// Unscaled time keeps sampling and inertia working while Time.timeScale is zero.
		float positionTime = Time.unscaledTime;
		bool  addPosition  = false;
		if(0 < ScrollingPositions.Count) {
			if( 0.02f < (positionTime - ScrollingPositions[ScrollingPositions.Count-1].PositionTime) ) {
				addPosition = true;
			}
		}
		else {
			addPosition = true;
		}
		// 0.02秒間隔に入力情報記録する。0.02秒以内に連続して入力された時は無視される。
		if (addPosition) {
			ScrollingPosition sp = new ScrollingPosition();
			sp.Position     = scrollingPosition;
			sp.PositionTime = positionTime;
			ScrollingPositions.Add(sp);
		}

		// 記録時間をオーバーしたら、古いデータを削除
		for(int i=ScrollingPositions.Count-1; i>=0; --i) {
			if (0.5f < (positionTime - ScrollingPositions[i].PositionTime) ) {
				ScrollingPositions.RemoveAt(i);
			}
		}

		// 移動時間と移動距離から、Velocityを決定
		if( 2 <= ScrollingPositions.Count ) {
			Vector2 dist  = ScrollingPositions[ScrollingPositions.Count-1].Position     - ScrollingPositions[0].Position;
			float   time  = ScrollingPositions[ScrollingPositions.Count-1].PositionTime - ScrollingPositions[0].PositionTime;
			ScrollingVelocity = dist / time;
		}
		else {
			ScrollingVelocity = Vector2.zero;
		}
	}

	//スワイプ終了後の慣性付きスクロールを終了
	void ClearScrollingPosition() { 
		// Called on every TOUCHED frame, so a fresh press stops any inertia that is still running.
		ScrollingPositions.Clear();
		ScrollingVelocity = Vector2.zero;
	}

	//タッチ操作のチェック~制御
	public void CheckUiInput() {
		//  マウスボタン//タッチ操作 ここから
		GameInput gameInputDevice = GameInput.GetGameInput();
		// The order matters. Input is translated first, then the touch state is updated, which may
		// cancel the region's button press. The region's GUI buttons are checked only after that.
		gameInputDevice.TranslateInput();

		//スクローラー用のタッチ操作をチェック
		CheckScrollingTouchInput(PanelRegion);
		bool scrollingIsStarting;
		//スクローラー用のタッチ操作を更新
		UpdateScrollingTouchInput(PanelRegion, out scrollingIsStarting);

		//スクロールを開始した位置を保存
		if(scrollingIsStarting) {
			ScrollingPointTouchedPosition = ScrollingPoint;
		}

		//スクローラーの領域内のUI操作チェック//反応
		CheckPanulUiInput();
		//  マウスボタン//タッチ操作 ここまで
	}
	bool CheckPanulUiInput() {
		// The bool result is ignored by CheckUiInput. Button events reach the delegate through
		// OnButton.
		return GuiManager.CheckGuiInput(PanelRegion, OnButton);
	}
	void OnButton(GuiButton guiButton, bool buttonDown, System.Object paramObject) {
		if(ButtonDelegate != null) {
			// Passes this scroller as the first argument so one delegate can serve several
			// scrollers. Without a delegate, events are dropped.
			ButtonDelegate(this, guiButton, buttonDown, paramObject);
		}
	}

	/// <summary>
	/// Snaps the object only when it carries a TouchScrollingPanel. Otherwise the object is just
	/// stored, and ScrollingTailHairSize keeps its previous value.
	/// </summary>
	public void SetScrollingTouchButton(GameObject scrollingTouchButtonObject) {
		ScrollingGroup = scrollingTouchButtonObject;
		//ScrollingTouchButtonObject読替え
		if(ScrollingGroup != null) {
			//移動する実物
			TouchScrollingPanelComponent = ScrollingGroup.GetComponent<TouchScrollingPanel>();
			if(TouchScrollingPanelComponent != null) {
				ScrollingTailHairSize = TouchScrollingPanelComponent.HeadHairSize;
				Vector3 pivotPosition = TouchScrollingPanelComponent.PivotPosition;
				ScrollingGroup.transform.position = (GetScrollingGroupOrigin (TouchScrollingPanelComponent) + pivotPosition) + ScrollingPoint;
			}
		}
	}

	/// <summary>
	/// Local box. OnDrawGizmosSelected offsets it by transform.position to draw it in world space.
	/// </summary>
	public Bounds GetScrollerLocalBounds() {
		Bounds bounds = new Bounds();
		bounds.SetMinMax(ScrollerButtonBoundMin, ScrollerButtonBoundMax);
		return bounds;
	}

	public Bounds GetScrollingLocalBounds() {
		Bounds bounds = new Bounds();
		bounds.SetMinMax(ScrollingBoundMin, ScrollingBoundMax);
		return bounds;
	}

	void OnDrawGizmosSelected() {
		Bounds scrollerBounds = GetScrollerLocalBounds();
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(transform.position + scrollerBounds.center, scrollerBounds.extents * 2.0f);
		Vector3 scrollingBoundsSize = ScrollingBoundMax - ScrollingBoundMin;
		Gizmos.color = Color.yellow;
		// The yellow box has the scrolling range's size but is centred on ScrollingPoint, not on
		// the range itself.
		Gizmos.DrawWireCube(ScrollingPoint, scrollingBoundsSize);
	}

	public TouchScrollingPanel GetScrollingTouchButtonComponent() {
		return TouchScrollingPanelComponent;
	}

	//スクロールして動く実物を、ユーザー操作より移動
	void LocateScrollingGroup(string regionButtonName) {
		Camera guiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		if(guiCamera == null) {
			return;
		}
		TOUCH_STATE state = GetTouchState ();
		if (state == TOUCH_STATE.SCROLLING) {
			// The offset is measured from DeviceScrollingStartPosition, captured when the
			// threshold was crossed, so the sub-threshold travel does not make the content jump.
			Vector2 delta = GetScrollingDelta(PanelRegion);
			Vector2 localPosDelta = ScreenSizeToWorldSize(delta, guiCamera);
			ScrollingPoint.x = ScrollingPointTouchedPosition.x + (localPosDelta.x * ScrollingFactor);
			ScrollingPoint.y = ScrollingPointTouchedPosition.y + (localPosDelta.y * ScrollingFactor);
			// Samples raw input positions, so ScrollingVelocity is in input units per second. It
			// is converted to world units only when inertia is applied.
			AddScrollingPosition(GetCurrentPosition(regionButtonName));
		}
		else if (state == TOUCH_STATE.TOUCHED) {
			ClearScrollingPosition();
		}
		else if(state == TOUCH_STATE.UNTOUCH) {
			GuiManager guiManager = GuiManager.GetGuiManager();
			if(guiManager == null) {
				return;
			}
			// While a region button is held, this returns before inertia, clamping and placement
			// for the frame.
			if(guiManager.FindPressedButton(regionButtonName) != null) {
				return;
			}
			// This is the speed decrement for this frame, not a time. At 60 fps it is about 1500 ×
			// 0.0167 = 25, so a speed of 600 becomes 575 and any speed under 25 stops.
			float deltaTime = Time.unscaledDeltaTime * ScrollingDragForce;
			if( ScrollingVelocity.magnitude < deltaTime ) {
				ScrollingVelocity = Vector2.zero;
			}
			else {
				float decelaration = ScrollingVelocity.magnitude - deltaTime;
				ScrollingVelocity = ScrollingVelocity.normalized * decelaration;
			}
			Vector2 move = ScrollingVelocity * Time.unscaledDeltaTime;
			Vector2 localPosDelta = ScreenSizeToWorldSize(move, guiCamera);
			ScrollingPoint.x = ScrollingPoint.x + (localPosDelta.x * ScrollingFactor);
			ScrollingPoint.y = ScrollingPoint.y + (localPosDelta.y * ScrollingFactor);
		}

		if(ScrollingType == SCROLLING_TYPE.HORIZONTAL) {
			ScrollingPoint.y = 0.0f;
		}
		if(ScrollingType == SCROLLING_TYPE.VERTICAL) {
			ScrollingPoint.x = 0.0f;
		}
		// While a finger is down and the bound is not strict, the point may overshoot. On the
		// first untouched frame it is snapped back inside.
		if(StrictScrollingBound || (state == TOUCH_STATE.UNTOUCH)) {
			Vector3 scrollingBoundMin = ScrollingBoundMin;
			Vector3 scrollingBoundMax = ScrollingBoundMax;
			
			if( (ScrollingType == SCROLLING_TYPE.HORIZONTAL) || (ScrollingType == SCROLLING_TYPE.FREE) ) {
				// Example: a horizontal range of x -500..0 with hair 40 becomes -460..0.
				scrollingBoundMin.x = scrollingBoundMin.x + ScrollingTailHairSize;
			}
			if( (ScrollingType == SCROLLING_TYPE.VERTICAL) || (ScrollingType == SCROLLING_TYPE.FREE) ) {
				scrollingBoundMax.y = scrollingBoundMax.y - ScrollingTailHairSize;
			}

			//Max - Min の座標が反転しないように
			scrollingBoundMin = Vector3Util.Clamp(scrollingBoundMin, ScrollingBoundMin, ScrollingBoundMax);
			// If the hair exceeds the range, the trimmed edge is pinned to the opposite bound,
			// collapsing the range to a point instead of inverting it.
			scrollingBoundMax = Vector3Util.Clamp(scrollingBoundMax, ScrollingBoundMin, ScrollingBoundMax);

			//リミットをスクロールの移動可能エリア内に補正
			ScrollingPoint = Vector3Util.Clamp(ScrollingPoint, scrollingBoundMin, scrollingBoundMax);
		}

		//スクロールして動く実物を移動
		if(ScrollingGroup != null) {
			Vector3 pivotPosition = Vector3.zero;
			if(TouchScrollingPanelComponent != null) {
				pivotPosition = TouchScrollingPanelComponent.PivotPosition;
			}
			Vector3 destPosition = (GetScrollingGroupOrigin (TouchScrollingPanelComponent) + pivotPosition) + ScrollingPoint;
			// Writes the transform only when the position actually changes.
			if(ScrollingGroup.transform.position != destPosition) {
				ScrollingGroup.transform.position = destPosition;
			}
		}
	}
	
	/// <summary>
	/// An orthographic camera shows 2 × orthographicSize world units vertically. For example, size
	/// 5, aspect 16:9 and a 1920×1080 screen give 10 × 17.78 world units, so 100 pixels map to
	/// about 0.926 on each axis.
	/// </summary>
	Vector2 ScreenSizeToWorldSize(Vector2 screenSize, Camera guiCamera) {
		float ortho_height =  guiCamera.orthographicSize * 2.0f;
		float ortho_width  = ortho_height * guiCamera.aspect;
		Vector2 worldSize = Vector2.zero;
		worldSize.x = ortho_width  / Screen.width  * screenSize.x;
		worldSize.y = ortho_height / Screen.height * screenSize.y;
		return worldSize;
	}

	public Vector3 GetLeftTopPosition() {
		// Keeps transform.position.z and adds the box's left x and top y.
		return (transform.position + new Vector3(ScrollerButtonBoundMin.x, ScrollerButtonBoundMax.y, 0.0f));
	}

	public Vector3 GetScrollingGroupOrigin(TouchScrollingPanel touchScrollingPanel) {

		TouchScrollingPanel.ORIGINAL_POSITION_TYPE   positionType = TouchScrollingPanel.ORIGINAL_POSITION_TYPE.SCROLLER_POSITION;
		// A null panel falls back to the scroller's top-left corner.
		if( (touchScrollingPanel != null) && (touchScrollingPanel.OriginalPositionType == TouchScrollingPanel.ORIGINAL_POSITION_TYPE.PARENT_PIVOT_POSITION) ) {
			positionType = TouchScrollingPanel.ORIGINAL_POSITION_TYPE.PARENT_PIVOT_POSITION;
		}

		Vector3 origin = Vector3.zero;
		if(positionType == TouchScrollingPanel.ORIGINAL_POSITION_TYPE.SCROLLER_POSITION) {
			origin = GetLeftTopPosition();
		}
		else if(positionType == TouchScrollingPanel.ORIGINAL_POSITION_TYPE.PARENT_PIVOT_POSITION) {
			origin = touchScrollingPanel.GetParentPivotPosition();
		}
		return origin;
	}

	public bool CheckScrollingTouchInput(string regionButtonName) {
		GuiManager touchManager = GuiManager.GetGuiManager();
		if(touchManager == null) {
			return false;
		}
		// A region blocked by a focus-only button changes no state, and the method returns false.
		if(touchManager.IsBlockedRegionByFocusingOnlyButton(regionButtonName)) {
			return false;
		}

		GameInput gameInputDevice = GameInput.GetGameInput();
		GameInput.TouchEvent touchDown;
		// A down event is checked first, so if down and up arrive in the same frame, the state
		// becomes TOUCHED.
		if(gameInputDevice.GetButtonEvent(regionButtonName, GameInput.TOUCH_EVENT_TYPE.TOUCH_EVENT_DOWN, out touchDown)) {
			TouchState = TOUCH_STATE.TOUCHED;
			DeviceTouchedPosition = GameInput.GetButtonPosition(regionButtonName);
			// Resets the travel accumulators so each press measures its threshold from zero.
			DeviceMovedPosition = DeviceTouchedPosition;
			DeviceMovedDistance = 0.0f;

			CDebug.Log("TOUCH_STATE.TOUCHED");
			return true;
		}
		GameInput.TouchEvent touchUp;
		if(gameInputDevice.GetButtonEvent(regionButtonName, GameInput.TOUCH_EVENT_TYPE.TOUCH_EVENT_UP, out touchUp)) {
			TouchState = TOUCH_STATE.UNTOUCH;

			CDebug.Log("TOUCH_STATE.UNTOUCH");
			return true;
		}
		return false;
	}
	
	public void UpdateScrollingTouchInput(string regionButtonName, out bool scrollingIsStarting) {
		scrollingIsStarting = false;
		switch (TouchState) {
			case TOUCH_STATE.UNTOUCH:
				break;

			case TOUCH_STATE.TOUCHED: {
					Vector2 touchedPosition = GameInput.GetButtonPosition(regionButtonName);
					// Zeroing the off-axis component stops vertical jitter from starting a
					// horizontal scroll, and vice versa.
					Vector2 movedDistance   = DeviceMovedPosition - touchedPosition;

					if(ScrollingType == SCROLLING_TYPE.HORIZONTAL) {
						movedDistance.y = 0.0f;
					}
					if(ScrollingType == SCROLLING_TYPE.VERTICAL) {
						movedDistance.x = 0.0f;
					}
					float distance = movedDistance.magnitude;

					// Example with the default threshold of 10: per-frame moves of 4, 4 and 3
					// total 11, so scrolling starts on the third frame.
					DeviceMovedDistance += distance;
					DeviceMovedPosition = touchedPosition;
					bool isOverScrollingDistance = IsOverScrollingDistance (DeviceMovedDistance);
					if (isOverScrollingDistance) {
						GuiManager.CancelButtonDown(regionButtonName);
						scrollingIsStarting = true;
						TouchState = TOUCH_STATE.SCROLLING;
						DeviceScrollingStartPosition = GameInput.GetButtonPosition (regionButtonName);

						CDebug.Log("TOUCH_STATE.SCROLLING");
					}
				}
				break;

			case TOUCH_STATE.SCROLLING:
				break;
		}
	}
	
	bool IsOverScrollingDistance(float distance) {
		// Strictly greater, so exactly 10 does not start a scroll.
		if( DeviceScrollingDetermineSize < distance ) {
			return true;
		}
		return false;
	}
	
	public Vector2 GetCurrentPosition(string regionButtonName) {
		Vector2 currentPosition = GameInput.GetButtonPosition(regionButtonName);
		return currentPosition;
	}

	public Vector2 GetScrollingDelta(string regionButtonName) {
		// Returns zero outside SCROLLING, so callers may use it in any state.
		if( TouchState == TOUCH_STATE.SCROLLING ) {
			Vector2 currentPosition = GameInput.GetButtonPosition(regionButtonName);
			Vector2 scrollingDelta = currentPosition - DeviceScrollingStartPosition;
			return scrollingDelta;
		}
		else {
			return Vector2.zero;
		}
	}
	
	public TOUCH_STATE GetTouchState() {
		return TouchState;
	}

	//スクローラーの顔についているうぶ毛以下の大きさの場合の対応用
	public enum SCROLLING_HAIR_TYPE {
		HEAD = 0,			//頭のうぶ毛
		TAIL = 1,			//お尻のうぶ毛
		ALL  = 2,			//頭もお尻もする
	}

	/// <summary>
	/// Content grows upward from min.y for VERTICAL and leftward from max.x for HORIZONTAL. FREE
	/// and MANUAL bounds are unchanged.
	/// </summary>
	public void SetScrollingSize(float scrollingSize) {
		if(ScrollingType == SCROLLING_TYPE.VERTICAL){
			ScrollingBoundMax.y = ScrollingBoundMin.y + scrollingSize; 
		}
		else if(ScrollingType == SCROLLING_TYPE.HORIZONTAL){
			ScrollingBoundMin.x = ScrollingBoundMax.x - scrollingSize; 
		}
	}

	public void SetScrollingSize(Vector2 scrollingSize) {
		// Unlike the float overload, FREE updates both axes.
		if((ScrollingType == SCROLLING_TYPE.VERTICAL) || (ScrollingType == SCROLLING_TYPE.FREE)) {
			ScrollingBoundMax.y = ScrollingBoundMin.y + scrollingSize.y;
		}
		if((ScrollingType == SCROLLING_TYPE.HORIZONTAL) || (ScrollingType == SCROLLING_TYPE.FREE)) {
			ScrollingBoundMin.x = ScrollingBoundMax.x - scrollingSize.x;
		}
	}

	public bool IsOutOfScrollerBounds() {
		float presentHeadHairSize = 0.0f;
		TouchScrollingPanel touchScrollingPanelComponent = GetScrollingTouchButtonComponent();
		if(touchScrollingPanelComponent != null) {
			presentHeadHairSize = touchScrollingPanelComponent.PivotPosition.y;
		}
		float scrollerSize = GetScrollerLocalBounds().size.y;
		float boundSize = GetScrollingLocalBounds().size.y;
		float min = (-scrollerSize);
		// True while content remains below the scroller window, that is, before the scroll
		// point reaches the tail.
		float max = ScrollingPoint.y - boundSize;
		// Example: scroller height 400, bound height 1000, point.y 300 gives 300 − 1000 = −700 <
		// −400, so true. Point.y 700 gives −300, so false.
		if(max < min){
			return true;
		}
		return false;
	}

	public bool IsFittedScrollerBounds(float epsilon) {
		float presentHeadHairSize = 0.0f;
		TouchScrollingPanel touchScrollingPanelComponent = GetScrollingTouchButtonComponent();
		if(touchScrollingPanelComponent != null) {
			presentHeadHairSize = touchScrollingPanelComponent.PivotPosition.y;
		}
		float scrollerSize = GetScrollerLocalBounds().size.y;
		float boundSize = GetScrollingLocalBounds().size.y;
		float min = (-scrollerSize);
		float max = ScrollingPoint.y - boundSize;
		// The same test as IsOutOfScrollerBounds, but the shortfall must exceed epsilon.
		if(max < (min - epsilon)){
			return true;
		}
		return false;
	}

	public void SetScrollingPointAsFittingToTailBounds() {
		//現在のヘッドパルトのサイズを含んだ領域の高さ
		TouchScrollingPanel touchScrollingPanelComponent = GetScrollingTouchButtonComponent();
		float scrollerSize = GetScrollerLocalBounds().size.y;
		float boundSize    = GetScrollingLocalBounds().size.y;
		// Example: bound 1000, pivot y 20, scroller 400 gives y = 580, which is then clamped along
		// with the other axes.
		ScrollingPoint.y = boundSize - touchScrollingPanelComponent.PivotPosition.y - scrollerSize;
		ScrollingPoint   = Vector3Util.Clamp(ScrollingPoint, ScrollingBoundMin, ScrollingBoundMax);
	}

	public enum SCROLLING_TYPE {
		VERTICAL   = 0,			//縦方向スクロール
		HORIZONTAL = 1,			//横方向スクロール
		FREE       = 2,			//自由
		MANUAL     = 3,			//スクローラーが直接スクロールの実物の位置を変える
	};

	public enum TOUCH_STATE {
		UNTOUCH = 0,
		TOUCHED,
		SCROLLING,
	};
}
