/*
 * Keeps every registered GUI object in one list and also sorts buttons and touch regions into
 * per-type lists. Once per unscaled second, entries whose objects were destroyed are pruned.
 * CheckGuiInput handles a button up or down in a named region: it casts a ray from the GuiCamera,
 * finds the intersecting active buttons, and picks the first by depth order. It then sends the
 * events to that button and to the caller's delegate. A focus-only button can narrow the
 * candidates to itself, or block every region up to a configured index in
 * GuiRegionManager.Regions.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiManager:MonoBehaviour
{
	public enum GUI_TYPE
	{
		GUI_BUTTON = 0,
		GUI_TOUCH_REGION,

		GUI_TYPE_MAX,
	}
	
	private List<GameObject>	GuiObjects = new List<GameObject>();
	/// <summary>
	/// One list per GUI_TYPE value below GUI_TYPE_MAX. The array elements start null, so the
	/// constructor must fill them before AddGui or pruning uses them.
	/// </summary>
	private List<GameObject>[]	GuiTypeObjects = new List<GameObject>[(int)GUI_TYPE.GUI_TYPE_MAX];
	private GuiButton	        FocusingOnlyButton = null;
	private string              FocusingOnlyButtonBlockedRegion = string.Empty;
	private int                 FocusingOnlyButtonBlockedRegionIndex = -1;
	private bool                InputIsEnabled = true;

	private const float			ShirinkInterval = 1.0f;
	private float				ShirinkTime = 0;

    private static GuiManager GuiManagerObject;

    public GuiManager()
    {
		for( int i = 0; i < (int)GUI_TYPE.GUI_TYPE_MAX; i++ )
		{
			GuiTypeObjects[i] = new List< GameObject >();
		}
	}
	
    public void Update()
    {
		// Unscaled delta keeps pruning running while Time.timeScale is 0.
		ShirinkTime -= Time.unscaledDeltaTime;
		if( ShirinkTime <= 0 )
		{
			ShirinkGuiObjects();
			ShirinkTime = ShirinkInterval;
		}
    }
    
    private void ShirinkGuiObjects()
    {
		// Going backwards keeps RemoveAt from skipping the entry that shifts into the removed
		// slot. The Unity == null check also catches destroyed objects.
		for(int i = GuiObjects.Count - 1;i >= 0; --i)
		{
			if( GuiObjects[i] == null )
			{
				GuiObjects.RemoveAt(i);
			}
		}
		
		for( int guiTypeIndex = 0 ; guiTypeIndex < (int)GUI_TYPE.GUI_TYPE_MAX ; guiTypeIndex++ )
		{
			List<GameObject> typeObjects = GuiTypeObjects[guiTypeIndex];
			if( null == typeObjects ) continue;
			
			for(int i = typeObjects.Count - 1;i >= 0; --i)
			{
				if( typeObjects[i] == null )
				{
					typeObjects.RemoveAt(i);
				}
			}
		}
    }

    // Scene에서 적용되는 Gui 버튼들을 처리하거나 판단하기 위해서는, 이 원소를 꼭 사용해야 한다.
    static public GuiManager GetGuiManager()
    {
		// The object is created on the first call, and later calls return the cached component.
		if( GuiManagerObject == null )
		{
			GameObject guiManager = new GameObject("GuiManager");
			GuiManager newObject = guiManager.AddComponent<GuiManager>();
			GuiManagerObject = newObject;
		}

		return GuiManagerObject;
	}
	
	static public void SetInputIsEnabled(bool enableInput)
	{
		GetGuiManager().InputIsEnabled = enableInput;
	}

	static public bool IsInputEnabled()
	{
		return GetGuiManager().InputIsEnabled;
	}
	
	private GUI_TYPE GetGuiType(GameObject guiObject)
	{
		// GuiButton is checked first, so an object with both components counts as a button.
		if(null != guiObject.GetComponent<GuiButton>() )
		{
			return GUI_TYPE.GUI_BUTTON;
		}
		else if(null != guiObject.GetComponent<TouchRegion>() )
		{
			return GUI_TYPE.GUI_TOUCH_REGION;
		}
		// GUI_TYPE_MAX marks an object with neither component. AddGui then keeps it only in the
		// full list.
		return GUI_TYPE.GUI_TYPE_MAX;
	}
    
    public void AddGui(GameObject guiObject)
    {
		GuiObjects.Add(guiObject);
		GUI_TYPE guiType = GetGuiType(guiObject);
		if( GUI_TYPE.GUI_TYPE_MAX != guiType )
		{
			GuiTypeObjects[ (int)guiType ].Add(guiObject);
		}
	}

	public List< GameObject > GetAllGuiObjects()
	{
		// Returns the live list itself, not a copy, so changes by the caller affect the registry.
		return GuiObjects;
	}

	public List< GameObject > GetGuiObjects( GUI_TYPE guiType )
	{
		return GuiTypeObjects[ (int)guiType ];
	}

    public void SortGuiObjects( List<GameObject> guidObjects )
	{
		guidObjects.Sort( BasicCompare.CompareGameObjectDepth );
	}
	
	// GUI 버튼 만들때 설정 할 수 있는 region값으로 GUI 버튼을 찾아 리스트로 반환함.
	public List< GuiButton > FindButtonsInRegion( string regionName )
	{
		List<GameObject> buttonObjects = GuiTypeObjects[(int)GUI_TYPE.GUI_BUTTON];
		
		List< GuiButton > sameRegionButtons = new List< GuiButton >();
		
		foreach( GameObject guiObject in buttonObjects )
		{
			if( guiObject == null ) continue;
			GuiButton button = guiObject.GetComponent<GuiButton>();
			if( null == button ) continue;
			// Region matching is an exact string comparison against the button's RegionId.
			if( button.RegionId == regionName )
			{
				sameRegionButtons.Add(button);
			}
		}
		return sameRegionButtons;
	}

	// 지정된 region의 버튼 중 PRESSED 상태의 버튼을 반환한다.
	public GuiButton	FindPressedButton(string regionButtonName)
	{
		List< GuiButton > sameRegionButtons = FindButtonsInRegion(regionButtonName);
		foreach( GuiButton button in sameRegionButtons )
		{
			if( button.CurrentButtonState == BUTTON_STATE.PRESSED )
			{
				return button;
			}
		}
		return null;
	}
    
    static public bool CheckGuiInput( string regionButtonName, GuiButtonDelegate guiButtonDelegate )
    {
		return CheckGuiInput(regionButtonName, guiButtonDelegate, (object)null);
	}
	
    static public bool CheckGuiInput( string regionButtonName, GuiButtonDelegate guiButtonDelegate, object paramObject )
    {
		GameInput gameInput = GameInput.GetGameInput();
		// Input is translated on every check, before the enabled flag is tested.
		gameInput.TranslateInput();
		
		GuiManager guiManager = GetGuiManager();
		if( null == guiManager ) return false;
		
		if( guiManager.InputIsEnabled == false ) return false;

		// The check stops unless this region had a button up or a button down.
		if( false == GameInput.GetButtonUp(regionButtonName) &&
			false == GameInput.GetButtonDown(regionButtonName)	)
			return false;
			
		Vector2 pos = GameInput.GetButtonPosition(regionButtonName);
		
		Camera guiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		if( null == guiCamera ) return false;
		
		Vector3 pos3 = new Vector3(pos.x, pos.y, 0);
		
		Ray ray = guiCamera.ScreenPointToRay(pos3);
		
		GuiButton focusingOnlyButton = null;
		// If the focus-only button belongs to this region, only it is tested. If it does not, a
		// blocked region is rejected, and any other region is handled normally.
		if( null != guiManager.FocusingOnlyButton )
		{
			if( guiManager.FocusingOnlyButton.RegionId == regionButtonName )
			{
				focusingOnlyButton = guiManager.FocusingOnlyButton;
			}
			else if( guiManager.IsBlockedRegionByFocusingOnlyButton(regionButtonName) == true )
			{
				return false;
			}
		}
		
		List< GuiButton > sameRegionButtons = null;
		if( null != focusingOnlyButton )
		{
			sameRegionButtons = new List< GuiButton >();
			sameRegionButtons.Add(focusingOnlyButton);
		}
		else
		{
			sameRegionButtons = guiManager.FindButtonsInRegion(regionButtonName);
		}

		List< GuiButton > intersectButtons = new List< GuiButton >();

		foreach( GuiButton button in sameRegionButtons )
		{
			if( button == null ) continue;
			
			// 활성화된 버튼만 입력에 의한 판단을 한다.
			if( button.gameObject.activeInHierarchy == false ) continue;
			// Only buttons active in the hierarchy whose bounds the camera ray hits are kept.
			bool bIntersect = button.IsIntersect(ray, guiCamera);
			if( bIntersect == true )
			{
				intersectButtons.Add(button);
			}
		}
			
		bool bProcessed = false;
		GuiButton topButton = null;
		
		if( 0 < intersectButtons.Count )
		{
			intersectButtons.Sort((x, y)=>BasicCompare.CompareGameObjectDepth(x.gameObject, y.gameObject));
			// The top button is the element that CompareGameObjectDepth orders first.
			topButton = intersectButtons[0];

			// The result is true whenever any button is hit, even if that button later refuses the
			// event.
			bProcessed = true;
		}
		
		List< GameInput.TouchEvent > touchEvent = gameInput.GetButtonUpDownEvents();
		if( null == touchEvent ) return bProcessed;
			
		// The loop iterates over a copy, so callbacks that change the input's event list don't
		// disturb it.
		List< GameInput.TouchEvent > upDownEventList = new List<GameInput.TouchEvent>(touchEvent);
		foreach( GameInput.TouchEvent eTouchType in upDownEventList )
		{
			if( GameInput.TOUCH_EVENT_TYPE.TOUCH_EVENT_DOWN == eTouchType.EventType )
			{
				if( null != topButton )
				{
					// The delegate and the button's own delegate list fire only when OnButtonDown
					// accepts the press.
					if( topButton.OnButtonDown() == true )
					{
						topButton.SetEventPosition(pos.x, pos.y);
						guiButtonDelegate(topButton, true, paramObject);
						topButton.OnButtonDelegateList(true);
					}
				}
			}
			else
			{
				// 겹쳐진 버튼에 Up 이벤트 알림
				if( null != topButton )
				{
					if( topButton.OnButtonUp() == true )
					{
						topButton.SetEventPosition(pos.x, pos.y);
						guiButtonDelegate(topButton, false, paramObject);
						topButton.OnButtonDelegateList(false);
					}
				}
				
				// 눌러지지 않은 region버튼에 touch Eventup 알림
				foreach( GuiButton button in sameRegionButtons )
				{
					if( button == null ) continue;

					button.SetEventPosition(pos.x, pos.y);
					button.OnMouseButtonUpByCancel();
				}
			}
		}

		return bProcessed;
	}
	
	static public void CancelButtonDown(string regionButtonName)
	{
		GuiManager gui = GetGuiManager();
		if( null == gui ) return;
		
		List< GuiButton > sameRegionButtons = gui.FindButtonsInRegion(regionButtonName);
		foreach( GuiButton button in sameRegionButtons )
		{
			if( button == null ) continue;
			button.OnMouseButtonUpByCancel();
		}
	}

    public void SetFocusingOnlyButton(GuiButton focusingOnlyButton, string focusingOnlyButtonBlockedRegion)
    {
        FocusingOnlyButton = focusingOnlyButton;
        FocusingOnlyButtonBlockedRegion = focusingOnlyButtonBlockedRegion;
		
		GuiRegionManager guiRegionManager = GuiRegionManager.GetGuiRegionManager();
		// A blocked region that is not in Regions gives index -1.
		FocusingOnlyButtonBlockedRegionIndex = guiRegionManager.Regions.FindIndex(x => x.RegionId == focusingOnlyButtonBlockedRegion);
    }
    
    public void RemoveFocusingOnlyButton()
    {
        FocusingOnlyButton = null;
        FocusingOnlyButtonBlockedRegion = string.Empty;
		FocusingOnlyButtonBlockedRegionIndex = -1;
	}
	
    public bool IsBlockedRegionByFocusingOnlyButton(string regionId)
    {
		if( null == FocusingOnlyButton ) return false;
		if( FocusingOnlyButtonBlockedRegion == string.Empty ) return false;
		
		GuiRegionManager guiRegionManager = GuiRegionManager.GetGuiRegionManager();
		int regionIndex = guiRegionManager.Regions.FindIndex(x => x.RegionId == regionId );

		// Every region at or before the blocked index is blocked. For example, with index 2,
		// regions 0 to 2 are blocked and 3 is not. A region missing from Regions gets -1 and is
		// blocked too.
		if( regionIndex <= FocusingOnlyButtonBlockedRegionIndex )
		{
			return true;
		}

		return false;
    }
    
    public bool IsCenterAvailableRegionButton( GuiButton button )
    {
		Bounds bounds = button.GetGuiBounds();
		
		Camera guiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		
		Vector3 screenPos = guiCamera.WorldToScreenPoint(bounds.center);
		
		GameInput gameInput = GameInput.GetGameInput();
		
		// The button counts as available when the touch region under its bounds' centre on screen
		// belongs to the button's own RegionId.
		TouchRegion touchRegion = gameInput.GetTouchedRegion(new Vector2(screenPos.x, screenPos.y));
		if( touchRegion == null ) return false;
		
		return ( touchRegion.InputButtonName == button.RegionId );
	}
}
