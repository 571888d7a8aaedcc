/*
 * Static helpers that apply a state to the GuiButton on a target, returning quietly when the root,
 * the found child or the component is null. Overloads taking a root and a path resolve the child
 * with Transform.Find and then forward to the Transform overload. GameObject overloads forward
 * through .transform. The group helpers switch one button on and turn the others off.
 */
using UnityEngine;

public class GuiButtonSetter
{
	public static void	SetButtonEnable( Transform transform, string path, bool enableButton )
	{
		if( null == transform ) return;
		// Find takes a relative path under transform, so a missing child becomes null and is
		// ignored by the forwarded call.
		Transform targetButtonTransform = transform.Find(path);
		SetButtonEnable( targetButtonTransform, enableButton );
	}

	public static void	SetButtonEnable( Transform targetTransform, bool enableButton )
	{
		if( null == targetTransform ) return;
		GuiButton guiButton = targetTransform.gameObject.GetComponent<GuiButton>();
		if( null == guiButton ) return;
		guiButton.SetButtonEnable(enableButton);
	}

	public	static void	SetButtonEnable( GameObject targetGameObject, bool enableButton )
	{
		if( null == targetGameObject ) return;
		SetButtonEnable( targetGameObject.transform, enableButton );
	}

	public static void	SetButtonUserExtendedId( Transform transform, string path, string 	extendedId )
	{
		if( null == transform ) return;
		Transform targetButtonTransform = transform.Find(path);
		SetButtonUserExtendedId( targetButtonTransform, extendedId );
	}

	public static void	SetButtonUserExtendedId( Transform targetTransform, string extendedId )
	{
		if( null == targetTransform ) return;
		GuiButton guiButton = targetTransform.gameObject.GetComponent<GuiButton>();
		if( null == guiButton ) return;
		guiButton.UserExtendId = extendedId;
	}

	public	static void	SetButtonUserExtendedId( GameObject targetGameObject, string extendedId )
	{
		if( null == targetGameObject ) return;
		SetButtonUserExtendedId( targetGameObject.transform, extendedId );
	}
	
	public static void	SetSwitchedState( Transform transform, string path, bool	switchedState )
	{
		if( null == transform ) return;
		Transform targetButtonTransform = transform.Find(path);
		SetSwitchedState( targetButtonTransform, switchedState );
	}

	public static void	SetSwitchedState( Transform targetTransform, bool switchedState )
	{
		if( null == targetTransform ) return;
		GuiButton guiButton = targetTransform.gameObject.GetComponent<GuiButton>();
		if( null == guiButton ) return;
		guiButton.SetSwitchedState( switchedState );
	}
	
	// 형제그룹에서 하나씩의 버튼만 ON/OFF시킴. 
	public static void	SetSwitchedStateOneChildren( Transform transform, string path, bool active )
	{
		if( null == transform ) return;
		Transform targetButtonTransform = transform.Find(path);
		SetSwitchedStateOneChildren( targetButtonTransform, active );
	}

	// 형제그룹에서 하나씩의 버튼만 ON/OFF시킴. 
	public static void SetSwitchedStateOneChildren( Transform targetTransform, bool switchedState )
	{
		if( null == targetTransform ) return;
		
		// Every child of the parent, the target included, is first set to the opposite state. The
		// target is then set last. For example, with switchedState true and siblings A, B and the
		// target, all three go off, then the target goes on. Without a parent, only the target is
		// set.
		if( null != targetTransform.parent )
		{
			foreach( Transform childButton in targetTransform.parent)
			{
				SetSwitchedState( childButton, !switchedState );
			}
		}
		
		SetSwitchedState( targetTransform, switchedState );
	}
	
	// 형제 버튼 중 켜진버튼을 찾아 반환한다.
	public static GuiButton	FindSwitchedButton( Transform transform, string path )
	{
		if( null == transform ) return null;
		
		Transform switchedButtonRegion = transform.Find(path);
		if( null == switchedButtonRegion ) return null;
		
		// Only direct children of the found region are checked. The first switched one in child
		// order is returned, even if several are switched.
		foreach( Transform childButton in switchedButtonRegion)
		{
			GuiButton targetButton = childButton.gameObject.GetComponent<GuiButton>();
			if( null == targetButton ) continue;
			if( targetButton.ButtonIsSwitched == true )
			{
				return targetButton;
			}
		}
		
		return null;
	}

	// 하나의 Parent 안에 자식들 중 패턴을 찾아 그 곳에 ON/OFF를 설정한다.
	public static void	SetSwitchedStateOneChildrenWithPattern(Transform rootTransform, string patternPath, Transform targetTransform, bool switched)
	{
		if( null == rootTransform ) return;
		
		// Each child of the root is searched for patternPath, and children without it are skipped.
		// The match equal to targetTransform gets switched, and every other match gets the
		// opposite.
		foreach( Transform children in rootTransform)
		{
			Transform pattern = children.Find(patternPath);
			if( null == pattern ) continue;
			
			bool setSwitched = !switched;
			
			if( pattern == targetTransform )
			{
				setSwitched = switched;
			}
			
			SetSwitchedState( pattern, setSwitched );
		}
	}
}
