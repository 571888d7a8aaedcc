using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 遊戲控制類別, 遊戲主畫面觸控事件的來源
/// </summary>
public class GameInput : MonoBehaviour
{
	/// <summary>
	/// 按鈕狀態種類, 應在 LateUpdate() callback 後更新
	/// </summary>
	public enum BUTTON_STATE
	{
		/// <summary>
		/// Values are indices only. Which list an event sits in, not this enum, decides how the
		/// queries below read it.
		/// </summary>
		BUTTON_DOWN = 0,
		BUTTON_PRESSED = 1,
		BUTTON_UP = 2,
	}
	
	/// <summary>
	/// 按鈕事件種類
	/// </summary>
	public enum TOUCH_EVENT_TYPE
	{
		/// <summary>
		/// BINDED marks a touch still held; only DOWN and UP entries go into the per-frame list.
		/// </summary>
		TOUCH_EVENT_BINDED = 0,
		TOUCH_EVENT_DOWN = 1,
		TOUCH_EVENT_UP = 2,
	};
	
	/// <summary>
	/// 按鈕事件
	/// </summary>
	public struct TouchEvent
	{
		/// <summary>
		/// 觸控事件種類
		/// </summary>
		public TOUCH_EVENT_TYPE EventType;
		
		/// <summary>
		/// 觸控原指標
		/// </summary>
		public int FingerId;
		
		/// <summary>
		/// 觸控區域按鈕名稱
		/// </summary>
		public string ButtonId;
		
		/// <summary>
		/// 觸控位置
		/// </summary>
		public Vector2 TouchedPosition;
		
		/// <summary>
		/// 觸控位置偏移量
		/// </summary>
		public Vector2 DeltaPosition;
		
		/// <summary>
		/// 最近一次觸控時間 (秒)
		/// </summary>
		public float TouchedTime;
		
		/// <summary>
		/// 上一次觸控事件和此次事件的時間差 (秒)
		/// </summary>
		public float DeltaTime;
		
		/// <summary>
		/// 事件擁有者 Id
		/// </summary>
		public int OwnerId;
		
		/// <summary>
		/// 是否代表實體觸控裝置
		/// 否的話表示是模擬觸控, 例如滑鼠按鍵作為輸入
		/// </summary>
		public bool TouchingDevice;
	}
	
	/// <summary>
	/// 遊戲輸入設定
	/// </summary>
	private GameInputSetting GameInputSettingObject;
	
	/// <summary>
	/// 產生自動遞增且不會重複的物件識別 Id (數字)
	/// </summary>
	private int GlobalGeneratedOwnerId;
	
	/// <summary>
	/// 遊戲輸入物件實體
	/// </summary>
	private static GameInput GameInputObject;
	
	/// <summary>
	/// 正在追蹤中的觸控事件
	/// </summary>
	private List<TouchEvent> BindedTouchedEvents = new List<TouchEvent>();
	
	/// <summary>
	/// 本幀的按下與放開按鈕事件
	/// </summary>
	private List<TouchEvent> UpDownEvents = new List<TouchEvent>();
	
	/// <summary>
	/// Lazily creates a GameObject carrying this component on first call, so every static getter
	/// below works without a scene setup. The instance is cached in a static field, so later calls
	/// reuse it.
	/// </summary>
	public static GameInput GetGameInput()
	{
		// 檢查以確保存在遊戲輸入物件實體
		if(GameInputObject == null)
		{
			// AddComponent runs Awake on the new object right away, before the setting lookup
			// below is assigned.
			GameObject GameInputGameObject = new GameObject("GameInput");
			GameInput Script = GameInputGameObject.AddComponent<GameInput>();
			
			GameInputObject = Script;
			if(GameInputObject != null)
			{
				// 初始化設定
				GameInputObject.GameInputSettingObject = GameInputSetting.GetGameInputSetting();
			}
		}
		
		return GameInputObject;
	}
	
	/// <summary>
	/// 取得按鈕位置, 屬性請參考 GameInput.GetButtonPosition()
	/// </summary>
	/// <returns>返回 << Vector2.zero >> 代表沒有觸控事件</returns>
	private Vector2 PrivateGetButtonPosition
	(
		string buttonName
	)
	{
		// 按鈕事件是以類型 TOUCH_EVENT_UP 為最優先, 其次是 TOUCH_EVENT_DOWN, 最後才是 TOUCH_EVENT_BINDED
		// 因為被 TOUCH_EVENT_UP 事件發生過之後就不會再有 TOUCH_EVENT_DOWN 事件
		
		// 先嘗試找出使用者所指定類型的按鈕事件
		int EventIndex = UpDownEvents.FindIndex
		(x =>
			x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_UP
		);
		
		// An UP this frame wins over a held entry, because the held entry was removed when the UP
		// was recorded.
		if(EventIndex != -1)
		{
			return UpDownEvents[EventIndex].TouchedPosition;
		}
		
		EventIndex = BindedTouchedEvents.FindIndex
		(x =>
			x.ButtonId == buttonName
		);
		
		if(EventIndex != -1)
		{
			return BindedTouchedEvents[EventIndex].TouchedPosition;
		}
		
		// Vector2.zero is also a valid screen position (bottom-left), so callers cannot tell "no
		// event" from a touch at the origin.
		return Vector2.zero;
	}
	
	/// <summary>
	/// Reads only the list that matches the requested state; an unknown state falls through to
	/// Vector2.zero.
	/// </summary>
	private Vector2 PrivateGetButtonPosition
	(
		string buttonName,
		BUTTON_STATE buttonState)
	{	
		// 過濾出符合 TOUCH_EVENT_DOWN 條件的按鈕事件
		if(buttonState == BUTTON_STATE.BUTTON_DOWN)
		{
			int EventIndex = UpDownEvents.FindIndex
			(x =>
				x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_DOWN
			);
			
			if(EventIndex != -1)
			{
				return UpDownEvents[EventIndex].TouchedPosition;
			}
		}
		// 過濾出符合 TOUCH_EVENT_BINDED 條件的按鈕事件
		else if(buttonState == BUTTON_STATE.BUTTON_PRESSED)
		{
			int EventIndex = BindedTouchedEvents.FindIndex
			(x =>
				x.ButtonId == buttonName
			);
			
			if(EventIndex != -1)
			{
				return BindedTouchedEvents[EventIndex].TouchedPosition;
			}
		}
		// 過濾出符合 TOUCH_EVENT_UP 條件的按鈕事件
		else if(buttonState == BUTTON_STATE.BUTTON_UP)
		{
			int EventIndex = UpDownEvents.FindIndex
			(x =>
				x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_UP
			);
			
			if(EventIndex != -1)
			{
				return UpDownEvents[EventIndex].TouchedPosition;
			}
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// 取得按鈕位置, 屬性請參考 GameInput.GetButtonPosition()
	/// </summary>
	/// <returns>返回 << 0 >> 代表沒有觸控事件</returns>
	private Vector2 PrivateGetButtonDeltaPosition
	(
		string buttonName
	)
	{
		// 按鈕事件是以類型 TOUCH_EVENT_UP 為最優先, 其次是 TOUCH_EVENT_DOWN, 最後才是 TOUCH_EVENT_BINDED
		// 因為被 TOUCH_EVENT_UP 事件發生過之後就不會再有 TOUCH_EVENT_DOWN 事件
		
		// 先嘗試找出使用者所指定類型的按鈕事件
		int EventIndex = UpDownEvents.FindIndex
		(x =>
			x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_UP
		);
		
		if(EventIndex != -1)
		{
			return UpDownEvents[EventIndex].DeltaPosition;
		}
		
		EventIndex = BindedTouchedEvents.FindIndex
		(x =>
			x.ButtonId == buttonName
		);
		
		if(EventIndex != -1)
		{
			return BindedTouchedEvents[EventIndex].DeltaPosition;
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// Same lookup order as the position queries: the UP event this frame first, then the held
	/// touch, else 0.
	/// </summary>
	private float PrivateGetButtonDeltaTime
	(
		string buttonName
	)
	{
		// 按鈕事件是以類型 TOUCH_EVENT_UP 為最優先, 其次是 TOUCH_EVENT_DOWN, 最後才是 TOUCH_EVENT_BINDED
		// 因為被 TOUCH_EVENT_UP 事件發生過之後就不會再有 TOUCH_EVENT_DOWN 事件
		
		// 先嘗試找出使用者所指定類型的按鈕事件
		int EventIndex = UpDownEvents.FindIndex
		(x =>
			x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_UP
		);
		
		if(EventIndex != -1)
		{
			return UpDownEvents[EventIndex].DeltaTime;
		}
		
		EventIndex = BindedTouchedEvents.FindIndex
		(x =>
			x.ButtonId == buttonName
		);
		
		if(EventIndex != -1)
		{
			return BindedTouchedEvents[EventIndex].DeltaTime;
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// 取得按鈕狀態為 BUTTON_DOWN 的事件
	/// </summary>
	private bool PrivateGetButtonDown
	(
		string buttonName
	)
	{
		// True only in the frame the press was recorded, because UpDownEvents is cleared in
		// LateUpdate.
		int EventIndex = UpDownEvents.FindIndex
		(x =>
			x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_DOWN
		);
		
		if(EventIndex == -1)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	/// <summary>
	/// 取得按鈕 "觸控事件", 通常應在 LateUpdate() callback 中呼叫此函式
	///
	/// 成功找到事件條件: 
	/// 1. 觸控按鈕名稱和設定一致
	/// 2. 觸控按鈕事件類型和設定一致
	/// </summary>
	/// <returns>
	/// true: 表示成功找到有按鈕事件
	/// false: 表示沒有按鈕事件
	/// </returns>
	public bool GetButtonEvent
	(
		string buttonName,
		TOUCH_EVENT_TYPE touchEventType,
		out TouchEvent touchEvent
	)
	{
		// 這是提供給 out touchEvent 的數值
		touchEvent.EventType = TOUCH_EVENT_TYPE.TOUCH_EVENT_BINDED;
		// Every field is set first, because C# requires an out struct to be fully assigned before
		// returning false.
		touchEvent.FingerId = 0;
		touchEvent.ButtonId = string.Empty;
		touchEvent.TouchedPosition = Vector2.zero;
		touchEvent.DeltaPosition = Vector2.zero;
		touchEvent.TouchedTime = Time.unscaledTime;
		touchEvent.DeltaTime = 0.0f;
		touchEvent.OwnerId = -1;
		touchEvent.TouchingDevice = false;
		
		int EventIndex = UpDownEvents.FindIndex
		(x =>
			x.ButtonId == buttonName && x.EventType == touchEventType
		);
		
		if(EventIndex == -1)
		{
			return false;
		}
		else
		{
			// Returns the first match only; if two sources hit the same button, later ones are
			// hidden.
			touchEvent = UpDownEvents[EventIndex];
			return true;
		}
	}
	
	/// <summary>
	/// 取得按鈕事件列表
	/// </summary>
	public List<TouchEvent> GetButtonUpDownEvents()
	{
		// Returns the live list, not a copy; callers that change it change what every later query
		// sees this frame.
		return UpDownEvents;
	}
	
	public bool HasButtonEvent
	(
		string buttonName
	)
	{
		// Matches any event type, so this is true for down, held or released on this frame.
		int ButtonEventIndex = UpDownEvents.FindIndex(x =>
			x.ButtonId == buttonName
		);
		
		if(ButtonEventIndex != -1)
		{
			return true;
		}
		
		ButtonEventIndex = BindedTouchedEvents.FindIndex(x =>
			x.ButtonId == buttonName
		);
		
		if(ButtonEventIndex != -1)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 將自身原有的按鈕事件自該列表移除
	/// </summary>
	public void RemoveOwnerButtonEvents
	(
		int eventOwnerId
	)
	{
		// Walks backwards so RemoveAt does not shift entries that are still to be checked. It only
		// scans the per-frame list; held entries are not touched.
		for(int i = UpDownEvents.Count-1; i >= 0; --i)
		{
			if(UpDownEvents[i].OwnerId == eventOwnerId)
			{
				UpDownEvents.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// 產生自動遞增且不會重複的物件識別 Id (數字)
	/// </summary>
	public int GenerateOwnerId()
	{
		// Pre-increment means the first id handed out is 1, which keeps it apart from the -1 given
		// to events with no owner.
		++GlobalGeneratedOwnerId;
		return GlobalGeneratedOwnerId;
	}
	
	/// <summary>
	/// 取得按鈕狀態為 BUTTON_UP 的事件
	/// </summary>
	private bool PrivateGetButtonUp
	(
		string buttonName
	)
	{
		int EventIndex = UpDownEvents.FindIndex
		(x =>
			x.ButtonId == buttonName && x.EventType == TOUCH_EVENT_TYPE.TOUCH_EVENT_UP
		);
		
		if(EventIndex == -1)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	/// <summary>
	/// 取得按鈕事件
	/// </summary>
	private bool PrivateGetButton
	(
		string buttonName
	)
	{
		int EventIndex = BindedTouchedEvents.FindIndex
		(x =>
			x.ButtonId == buttonName
		);
		
		if(EventIndex == -1)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	public TouchRegion GetTouchedRegion
	(
		Vector2 touchedPosition
	)
	{
		GuiRegionManager RegionManager = GuiRegionManager.GetGuiRegionManager();
		if(RegionManager == null)
		{
			return null;
		}
		
		Vector3 MousePosition = new Vector3(touchedPosition.x, touchedPosition.y, 0.0f);
		Camera GuiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		
		if(GuiCamera == null)
		{
			return null;
		}
		
		// Walks from last to first, so a region registered later wins where regions overlap.
		for(int i = RegionManager.Regions.Count - 1; i >= 0; --i)
		{
			GameObject RegionGameObject = RegionManager.Regions[i].RegionObject;
			if(RegionGameObject == null)
			{
				continue;
			}
			
			TouchRegion TouchRegionComponent = RegionGameObject.GetComponent<TouchRegion>();
			if(TouchRegionComponent == null)
			{
				continue;
			}
			
			if(TouchRegionComponent.ActiveRegion == false)
			{
				continue;
			}
			
			// 取得外圍方框
			Bounds TouchRegionBounds = TouchRegionComponent.GetRegionBounds();
			
			// 發射射線
			Ray TouchRay = GuiCamera.ScreenPointToRay(MousePosition);
			
			// The ray is rebuilt on every pass though it does not change. The test uses the
			// region's world-space Bounds along the GUI camera's ray.
			if(TouchRegionBounds.IntersectRay(TouchRay) == true)
			{
				// 找到被觸控的按鈕名稱
				// 1. 若為觸碰輸入, 當按下時會對應到 Input.touches[0].fingerId
				// 2. 當手指移動時, Input.touches[0].fingerId 可能不會改變, 
				//    因此需要追蹤事件時更靠著 FingerId 識別, 
				//    並以目前傳來的主畫面座標做為觸控位置
				
				return TouchRegionComponent;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// 是否目前正處理觸控或滑鼠輸入
	/// </summary>
	private bool IsBindedTouch
	(
		int fingerId
	)
	{
		// 是否有在處理相同來源的觸控
		// 每一個觸控都會分配一個獨一無二的觸控 Id (fingerId)
		int TargetIndex = GetBindedTouch(fingerId);
		
		if(TargetIndex == -1)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	/// <summary>
	/// 取得正在處理的觸控 Index
	/// </summary>
	/// <returns>返回 << -1 >> 代表沒有正在處理的觸控事件</returns>
	private int GetBindedTouch
	(
		int fingerId
	)
	{
		// 是否有在處理相同來源的觸控
		// 每一個觸控都會分配一個獨一無二的觸控 Id (fingerId)
		int TargetIndex = BindedTouchedEvents.FindIndex
		(x =>
			x.FingerId == fingerId
		);
		
		return TargetIndex;
	}
	
	/// <summary>
	/// 此函式將來源 (滑鼠按鍵, 或是觸碰) 以按鈕類型, 作為索引新增一個可追蹤的事件
	/// 以函式引數 fingerId 區別不同的觸碰輸入
	/// </summary>
	private int BindTouchedEvents
	(
		int fingerId,
		string buttonId,
		Vector2 touchedPosition,
		bool touchingDevice
	)
	{
		TouchEvent TouchEventContainer;
		
		TouchEventContainer.EventType = TOUCH_EVENT_TYPE.TOUCH_EVENT_BINDED;
		TouchEventContainer.FingerId = fingerId;
		TouchEventContainer.ButtonId = buttonId;
		TouchEventContainer.TouchedPosition = touchedPosition;
		TouchEventContainer.DeltaPosition = Vector2.zero;
		TouchEventContainer.TouchedTime = Time.unscaledTime;
		TouchEventContainer.DeltaTime = 0.0f;
		TouchEventContainer.OwnerId = -1;
		TouchEventContainer.TouchingDevice = touchingDevice;
		
		BindedTouchedEvents.Add(TouchEventContainer);
		
		// The new entry is always appended, so its index is Count - 1.
		return BindedTouchedEvents.Count - 1;
	}
	
	/// <summary>
	/// 是否有由實體觸控裝置輸入事件
	/// </summary>
	private bool HasTouchingDeviceInput()
	{
		int EventIndex = BindedTouchedEvents.FindIndex
		(x =>
			x.TouchingDevice == true
		);
		
		if(EventIndex != -1)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 翻譯實體觸控輸入成為遊戲內的觸控事件
	///
	/// 實體觸控輸入是指透過觸碰螢幕所產生的事件
	/// </summary>
	private void TranslateTouchToGameInput()
	{
		// 每一個手指都可以造成觸碰動作
		// 
		// 这里获取当前触发点的数量
		for (int nIndex = 0; nIndex < Input.touchCount; ++nIndex) 
		{
			// A finger already being tracked is ignored on Began, so one fingerId keeps at most
			// one held entry.
			Touch OneTouch = Input.GetTouch(nIndex);
			
			if (OneTouch.phase == TouchPhase.Began) 
			{
				// 檢查以向前追蹤觸控 (手指觸碰螢幕) 事件
				bool IsBinded = IsBindedTouch(OneTouch.fingerId);
				if(IsBinded == false)
				{
					// 找出被觸控的主畫面區域, 如果沒有則不追蹤此次觸控事件
					TouchRegion TouchedRegion = GetTouchedRegion(OneTouch.position);
					
					if(TouchedRegion != null)
					{
						// 進行追蹤
						int TrackingIndex = BindTouchedEvents(OneTouch.fingerId, TouchedRegion.InputButtonName, OneTouch.position, true);
						
						// 記錄第一次觸碰螢幕的事件
						TouchEvent OneEvent = BindedTouchedEvents[TrackingIndex];
						// The DOWN copy is taken after binding, so it has the same FingerId,
						// ButtonId and position as the held entry.
						OneEvent.EventType = TOUCH_EVENT_TYPE.TOUCH_EVENT_DOWN;
						
						UpDownEvents.Add(OneEvent);
					}
				}
				else
				{
					// 正在追蹤其他觸控事件中, 不理會此觸控事件
				}
			}
			// 由觸碰螢幕移動手指, 將會產生此事件
			else if (OneTouch.phase == TouchPhase.Moved) 
			{
				// 檢查以向前追蹤觸控 (手指觸碰螢幕) 事件
				int TrackingIndex = GetBindedTouch(OneTouch.fingerId);
				if(TrackingIndex != -1)
				{
					// 只修改要追蹤的觸控事件
					TouchEvent OneEvent = BindedTouchedEvents[TrackingIndex];
					
					// 更新最近一次觸控事件資訊
					OneEvent.DeltaPosition = OneTouch.deltaPosition;
					// Touch deltas come from Unity here, while the mouse path computes them
					// itself.
					OneEvent.TouchedPosition = OneTouch.position;
					OneEvent.TouchedTime = Time.unscaledTime;
					OneEvent.DeltaTime = OneTouch.deltaTime;
					
					// 回寫已修改過的事件
					BindedTouchedEvents[TrackingIndex] = OneEvent;
				}
			}
			else if (OneTouch.phase == TouchPhase.Ended || OneTouch.phase == TouchPhase.Canceled) 
			{
				// 檢查以向前追蹤觸控 (手指觸碰螢幕) 事件
				int TrackingIndex = GetBindedTouch(OneTouch.fingerId);
				if(TrackingIndex != -1)
				{
					// 記錄最後一次觸碰螢幕的事件
					TouchEvent OneEvent = BindedTouchedEvents[TrackingIndex];
					
					OneEvent.DeltaPosition = OneTouch.deltaPosition;
					OneEvent.TouchedPosition = OneTouch.position;
					OneEvent.TouchedTime = Time.unscaledTime;
					OneEvent.DeltaTime = OneTouch.deltaTime;
					OneEvent.EventType = TOUCH_EVENT_TYPE.TOUCH_EVENT_UP;
					
					// 終結最後一次觸控事件
					UpDownEvents.Add(OneEvent);
					// The UP copy is queued before removal, so for this frame the release is still
					// visible to the UP and position queries.
					BindedTouchedEvents.RemoveAt(TrackingIndex);
				}
			}
		}
	}
	
	/// <summary>
	/// 清除單指輸入事件
	///
	/// <note>
	/// 單指輸入指非實際觸控裝置 (手指碰觸螢幕) 的真實輸入
	/// 以滑鼠模擬作為此輸入為例
	/// </note>
	/// </summary>
	private void ClearSingleInputToGameInput()
	{
		if(BindedTouchedEvents != null)
		{
			for(int i = BindedTouchedEvents.Count-1; i >= 0; --i)
			{
				if(BindedTouchedEvents[i].TouchingDevice == false)
				{
					// 不是手指碰觸螢幕所產生的事件則須移除
					BindedTouchedEvents.RemoveAt(i);
				}
			}
		}
		
		if(UpDownEvents != null)
		{
			for(int i = UpDownEvents.Count-1; i >= 0; --i)
			{
				if(UpDownEvents[i].TouchingDevice == false)
				{
					// 不是手指碰觸螢幕所產生的事件則須移除
					UpDownEvents.RemoveAt(i);
				}
			}
		}
	}
	
	/// <summary>
	/// 翻譯單指輸入成為遊戲內的觸控事件
	///
	/// <note>
	/// 單指輸入指非實際觸控裝置 (手指碰觸螢幕) 的真實輸入
	/// 以滑鼠模擬作為此輸入為例
	/// </note>
	/// </summary>
	private void TranslateSingleInputToGameInput()
	{
		// 輔助模擬讀取單指觸控事件
		if(GameInputSettingObject != null)
		{
			// 先讀取滑鼠按鍵的輸入映射, 再讀取鍵盤按鍵的輸入映射
			for(int i = 0; i < GameInputSettingObject.MouseInputButtonNames.Count; ++i)
			{
				// Mouse ids start at 10000 and key ids at 2000, so they do not clash with small
				// touch fingerIds in the shared binding list. They also do not clash with each
				// other while there are fewer than 8000 key names.
				int BindingId = GameInputSettingObject.MouseInputButtonIndexToId(i);
				TranslateMouseInputToGameInput(GameInputSettingObject.MouseInputButtonNames[i], BindingId);
			}
			
			for(int i = 0; i < GameInputSettingObject.KeyInputButtonNames.Count; ++i)
			{
				int BindingId = GameInputSettingObject.KeyInputButtonIndexToId(i);
				TranslateKeyInputToGameInput(GameInputSettingObject.KeyInputButtonNames[i], BindingId);
			}
		}
	}
	
	/// <summary>
	/// 翻譯滑鼠 (鍵) 輸入成為遊戲內的觸控事件
	/// </summary>
	private void TranslateMouseInputToGameInput
	(
		string inputButtonName,
		int inputBindingId
	)
	{
		// This stays empty unless a press lands on a region. Hold and release events reuse the
		// ButtonId stored when the press was bound.
		string EventButtonName = string.Empty;
		Vector2 MousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		if(Input.GetButtonDown(inputButtonName))
		{
			// 找出被觸控的主畫面區域, 如果沒有則不追蹤此次觸控事件
			TouchRegion TouchedRegion = GetTouchedRegion(MousePosition);
			
			if(TouchedRegion != null)
			{
				// 成功找到, 將輸入事件區域名稱改為事先設定的區域名稱
				// 如果使用者按下對應的按鈕, 將可以得知按的區域資訊
				EventButtonName = TouchedRegion.InputButtonName;
			}
			else
			{
				// A click outside every region is dropped, so no press is bound and later hold or
				// release frames find nothing to update.
				return;
			}
		}
		
		// 直接模擬滑鼠 (鍵) 輸入成為觸控事件
		TranslateSingleInputToGameInput(inputButtonName, EventButtonName, inputBindingId, MousePosition, Time.unscaledTime);
	}
	
	/// <summary>
	/// 翻譯鍵盤輸入成為遊戲內的觸控事件
	/// </summary>
	private void TranslateKeyInputToGameInput
	(
		string inputButtonName,
		int inputBindingId
	)
	{
		// 直接模擬鍵盤輸入成為觸控事件
		TranslateSingleInputToGameInput(inputButtonName, inputButtonName, inputBindingId, Vector2.zero, Time.unscaledTime);
	}
	
	/// <summary>
	/// 翻譯單指輸入成為遊戲內的觸控事件
	/// </summary>
	private void TranslateSingleInputToGameInput
	(
		string inputButtonName,
		string eventButtonName,
		int inputBindingId,
		Vector2 touchedPosition,
		float touchedTime
	)
	{
		// 每一個輸入都會以註冊的 BindingID 區分來源
		// 經由引數 inputBindingId 傳進來, 正常應不會出現兩個以上輸入來源是相同
		
		if(Input.GetButtonDown(inputButtonName))
		{
			// 檢查以向前追蹤觸控 (手指觸碰螢幕) 事件
			bool IsBinded = IsBindedTouch(inputBindingId);
			// Touch fingerIds and these binding ids share one lookup, so a fingerId equal to a
			// binding id would block this source.
			if(IsBinded == false)
			{
				// 進行追蹤
				int TrackingIndex = BindTouchedEvents(inputBindingId, eventButtonName, touchedPosition, false);
				
				// 記錄第一次觸碰螢幕的事件
				TouchEvent OneEvent = BindedTouchedEvents[TrackingIndex];
				OneEvent.EventType = TOUCH_EVENT_TYPE.TOUCH_EVENT_DOWN;
				
				UpDownEvents.Add(OneEvent);
			}
			else
			{
				// 正在追蹤其他觸控事件中, 不理會此觸控事件
			}
		}
		else if(Input.GetButton(inputButtonName))
		{
			// 檢查以向前追蹤觸控 (手指觸碰螢幕) 事件
			int TrackingIndex = GetBindedTouch(inputBindingId);
			if(TrackingIndex != -1)
			{
				// 只修改要追蹤的觸控事件
				TouchEvent OneEvent = BindedTouchedEvents[TrackingIndex];
				
				// 更新最近一次觸控事件資訊
				OneEvent.DeltaPosition = touchedPosition - OneEvent.TouchedPosition;
				OneEvent.TouchedPosition = touchedPosition;
				// Computed before TouchedTime is overwritten; the order matters, or the delta
				// would always be 0.
				OneEvent.DeltaTime = touchedTime - OneEvent.TouchedTime;
				OneEvent.TouchedTime = touchedTime;
				
				// 回寫已修改過的事件
				BindedTouchedEvents[TrackingIndex] = OneEvent;
			}
		}
		else if(Input.GetButtonUp(inputButtonName))
		{
			// 檢查以向前追蹤觸控 (手指觸碰螢幕) 事件
			int TrackingIndex = GetBindedTouch(inputBindingId);
			if(TrackingIndex != -1)
			{
				// 記錄最後一次觸碰螢幕的事件
				TouchEvent OneEvent = BindedTouchedEvents[TrackingIndex];
				
				// 更新最近一次觸控事件資訊
				OneEvent.DeltaPosition = touchedPosition - OneEvent.TouchedPosition;
				OneEvent.TouchedPosition = touchedPosition;
				OneEvent.DeltaTime = touchedTime - OneEvent.TouchedTime;
				OneEvent.TouchedTime = touchedTime;
				
				// 終結最後一次觸控事件
				OneEvent.EventType = TOUCH_EVENT_TYPE.TOUCH_EVENT_UP;
				
				UpDownEvents.Add(OneEvent);
				// After RemoveAt, TrackingIndex no longer refers to this event.
				BindedTouchedEvents.RemoveAt(TrackingIndex);
			}
		}
	}
	
	/// <summary>
	/// 本次幀註冊 Monobehaviour GameObject 時的第一個 LateUpdate() 由引擎呼叫的回叫函式
	/// </summary>
	public void LateUpdate()
	{
		// 初始化按鈕事件緩衝區, 避免紀錄到重複資訊
		InitializeEventBuffer();
	}
	
	/// <summary>
	/// Empty callback that is never called from this class.
	/// </summary>
	public void LateUpdateInput()
	{
	}
	
	/// <summary>
	/// 為了積極反應使用者輸入, 此函式必須被遊戲層主迴圈呼叫
	/// </summary>
	public void TranslateInput()
	{
		// 轉譯觸控為遊戲內的輸入狀態
		TranslateTouchToGameInput();
		// Mouse and keys stand in for a finger only while no real touch is held.
		if(HasTouchingDeviceInput()) ClearSingleInputToGameInput(); else TranslateSingleInputToGameInput();
	}
	
	/// <summary>
	/// 初始化按鈕事件緩衝區
	/// </summary>
	private void InitializeEventBuffer()
	{
		// Clearing in LateUpdate means that down and up events are only visible to code that runs
		// after TranslateInput and before LateUpdate in the same frame.
		UpDownEvents.Clear();
	}
	
	/// <summary>
	/// 取得按鈕位置, 以按鈕名稱作為索引
	/// </summary>
	/// <returns>返回 << Vector2.zero >> 代表沒有正在處理的觸控事件</returns>
	public static Vector2 GetButtonPosition
	(
		string buttonName
	)
	{
		// Each static getter may create the input object as a side effect.
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			// 讀取按鈕事件是以類型 TOUCH_EVENT_UP 為最優先, 其次是 TOUCH_EVENT_DOWN, 最後才是 TOUCH_EVENT_BINDED
			// 因為被 TOUCH_EVENT_UP 事件發生過之後就不會再有 TOUCH_EVENT_DOWN 事件
			return GameInputObject.PrivateGetButtonPosition(buttonName);
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// 取得按鈕位置, 以按鈕名稱作為索引
	/// </summary>
	/// <returns>返回 << Vector2.zero >> 代表沒有正在處理的觸控事件</returns>
	public static Vector2 GetButtonPosition
	(
		string buttonName,
		GameInput.BUTTON_STATE buttonState
	)
	{
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			// 讀取按鈕事件是依引數 buttonState 指定的狀態
			return GameInputObject.PrivateGetButtonPosition(buttonName, buttonState);
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// 取得按鈕 DeltaPosition, 以按鈕名稱作為索引
	///
	/// DeltaPosition: 觸控滑動偏移量
	/// </summary>
	/// <returns>返回 << Vector2.zero >> 代表沒有正在處理的觸控事件</returns>
	public static Vector2 GetButtonDeltaPosition
	(
		string buttonName
	)
	{
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			return GameInputObject.PrivateGetButtonDeltaPosition(buttonName);
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// 取得按鈕 DeltaTime, 以按鈕名稱作為索引
	///
	/// DeltaTime: 指在兩幀間的累積時間花費
	/// </summary>
	/// <returns>返回 << 0 >> 代表沒有正在處理的觸控事件</returns>
	public static float GetButtonDeltaTime
	(
		string buttonName
	)
	{
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			return GameInputObject.PrivateGetButtonDeltaTime(buttonName);
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// 取得按鈕 BUTTON_DOWN 事件
	/// </summary>
	public static bool GetButtonDown
	(
		string buttonName
	)
	{
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			return GameInputObject.PrivateGetButtonDown(buttonName);
		}
		
		return false;
	}
	
	/// <summary>
	/// 取得按鈕 BUTTON_UP 事件
	/// </summary>
	public static bool GetButtonUp
	(
		string buttonName
	)
	{
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			return GameInputObject.PrivateGetButtonUp(buttonName);
		}
		
		return false;
	}
	
	/// <summary>
	/// 取得按鈕事件
	/// </summary>
	public static bool GetButton
	(
		string buttonName
	)
	{
		GameInput GameInputObject = GetGameInput();
		if(GameInputObject != null)
		{
			return GameInputObject.PrivateGetButton(buttonName);
		}
		
		return false;
	}
}
