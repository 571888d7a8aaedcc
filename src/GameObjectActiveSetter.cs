/*
 * Static helpers that switch GameObjects on or off, either directly or by first resolving a child
 * path with Transform.Find from a given root. The single-object overloads call SetActive only when
 * activeSelf differs from the requested state, and the path overloads do nothing when the root is
 * null. The "one child" variants first set every sibling to the opposite state and then set the
 * target, so the chosen object ends up differing from its siblings.
 */
using UnityEngine;

/// <summary>
/// 幫助設置物件 Visible 的輔助類別, 此類別所有函式都是靜態函式
/// </summary>
public class GameObjectActiveSetter
{
	/// <summary>
	/// 建構子
	/// </summary>
	public GameObjectActiveSetter()
	{
	}
	
	public static void SetActive
	(
		Transform transform,
		string path,
		bool active
	)
	{
		// 忽略不當引數
		if(transform == null)
		{
			return;
		}
		
		// Find returns null when the path does not exist, and the overload below then returns
		// without changing anything.
		Transform TargetRootTransform = transform.Find(path);
		GameObjectActiveSetter.SetActive(TargetRootTransform, active);
	}
	
	public static void SetActive
	(
		Transform targetTransform,
		bool active
	)
	{
		// 忽略不當引數
		if(targetTransform == null)
		{
			return;
		}
		
		// Checking activeSelf first skips SetActive when the state would not change.
		if(active != targetTransform.gameObject.activeSelf)
		{
			targetTransform.gameObject.SetActive(active);
		}
	}
	
	public static void SetActive
	(
		GameObject targetGameObject,
		bool active
	)
	{
		// 忽略不當引數
		if(targetGameObject == null)
		{
			return;
		}
		
		if(active != targetGameObject.activeSelf)
		{
			targetGameObject.SetActive(active);
		}
	}
	
	public static void SetActiveChildren
	(
		Transform transform,
		string path,
		bool active
	)
	{
		// 忽略不當引數
		if(transform == null)
		{
			return;
		}
		
		Transform TargetRootTransform = transform.Find(path);
		if(TargetRootTransform == null)
		{
			return;
		}
		
		GameObjectActiveSetter.SetActiveChildren(TargetRootTransform, active);
	}
	
	public static void SetActiveChildren
	(
		Transform targetTransform,
		bool active
	)
	{
		foreach(Transform OneChild in targetTransform)
		{
			// Each direct child gets the same state, without the unchanged-state check the
			// SetActive overloads make.
			OneChild.gameObject.SetActive(active);
		}
	}
	
	public static void SetActiveOneChildren
	(
		Transform transform,
		string path,
		bool active
	)
	{
		// 忽略不當引數
		if(transform == null)
		{
			return;
		}
		
		Transform TargetRootTransform = transform.Find(path);
		SetActiveOneChildren(TargetRootTransform, active);
	}
	
	/// <summary>
	/// 在已知的物件底下只會有一個子物件是 Active 的, 且為引數 << targetTransform >> 可能是倒數一階或二階
	/// </summary>
	public static void SetActiveOneChildren
	(
		Transform targetTransform,
		bool active
	)
	{	
		// 忽略不當引數
		if(targetTransform == null)
		{
			return;
		}
		
		if(targetTransform.parent != null)
		{
			// The target's siblings, including the target itself, are first set to the opposite
			// state, and the next call flips only the target. For example, active=true leaves the
			// target on and all its siblings off.
			SetActiveChildren(targetTransform.parent, !active);
		}
		
		SetActive(targetTransform, active);
	}
	
	public static void SetActiveOneChildrenWithPattern
	(
		Transform rootTransform,
		string patternPath,
		Transform targetTransform,
		bool active
	)
	{
		// 忽略不當引數
		if(rootTransform == null)
		{
			return;
		}
		
		foreach(Transform OneTransform in rootTransform)
		{
			Transform FindTransform = OneTransform.Find(patternPath);
			if(FindTransform == null)
			{
				continue;
			}
			
			// Each child's match under patternPath gets the opposite of active, unless that match
			// is targetTransform itself.
			bool FinalTargetActive = !active;
			if(FindTransform == targetTransform)
			{
				FinalTargetActive = active;
			}
			
			SetActive(FindTransform, FinalTargetActive);
		}
	}
}
