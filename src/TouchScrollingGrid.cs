/*
 * Places items in a grid under a child named ItemGroup. Items advance along DirectionType one line
 * at a time, with up to MaxPerLine items across each line. ItemDiretionBoundSize accumulates the
 * length of started lines and CurrentItemCount picks the cross-axis slot. When syncing is enabled,
 * that length plus the margin is pushed to the TouchScroller as its scrolling size.
 */
using UnityEngine;
using System.Collections.Generic;//追加

public class TouchScrollingGrid : MonoBehaviour {

	public const string ItemGroupName = "ItemGroup";

	public DIRECTION_TYPE 		 DirectionType;
	public TouchScroller         TouchScrollerComponent;						//指定した場合はスクロールできる領域のサイズを自動設定します
	public bool                  IsSyncScrollerScrollingBound;					//指定した場合はスクロールできる領域のサイズを自動設定します

	public Vector2               Margine = Vector2.zero;						//領域サイズに付加する余白
	public Vector2               GridSize = Vector2.zero;						//各グリッドの区画サイズ
	/// <summary>
	/// AddItem treats 0 as 1.
	/// </summary>
	public int                   MaxPerLine = 1;								//１列に表示可能な最大数

	/// <summary>
	/// Total length of all lines started so far along the direction.
	/// </summary>
	float ItemDiretionBoundSize = 0.0f;
	/// <summary>
	/// Number of counted items placed so far; selects the cross-axis slot within the current line.
	/// </summary>
	int   CurrentItemCount = 0;   //置く予定の数は考慮されない

	//アイテムグループを探す
	public Transform FindItemGroup(){
		//グループのTransform
		Transform groupTransform = transform.Find(ItemGroupName);
		// Created on demand and attached keeping its local transform, so later name lookups find
		// it.
		if(groupTransform == null){
			GameObject groupObject = new GameObject(ItemGroupName);

			groupObject.name = ItemGroupName;
			groupTransform = groupObject.transform;
			
			LocalTransformData.AttachKeepingLocal(groupTransform, transform);
		}
		return groupTransform;
	}
	//アイテム全部削除
	public void ClearItems(){
		ItemDiretionBoundSize = 0.0f;
		CurrentItemCount = 0;
		// Synced before the children are destroyed, so the scroller shrinks to just the margin
		// even if no group exists.
		SyncScrollerScrollingBound();
		Transform groupTransform = transform.Find(ItemGroupName);
		if(groupTransform == null){
			return;
		}
		int itemCount = groupTransform.childCount;
		for(int i = itemCount - 1; i > 0; --i){
			//背景スプライトは残す
			GameObject.Destroy(groupTransform.GetChild(i).gameObject);
		}
	}

	//追加
	public void AddItem(Transform itemTransform, float itemSize, bool incItemCount){
		if(itemTransform == null){
			return;
		}
		Transform groupTransform = transform.Find(ItemGroupName);
		if(groupTransform == null){
			GameObject groupObject = new GameObject(ItemGroupName);

			groupObject.name = ItemGroupName;
			groupTransform = groupObject.transform;

			LocalTransformData.AttachKeepingLocal(groupTransform, transform);
		}

		// This check runs after the group is ensured, so an item without PivotUi still leaves the
		// group created but is not placed.
		if(itemTransform.gameObject.GetComponent<PivotUi>() == null) {
			return;
		}

		int maxPerLine = MaxPerLine;
		if(maxPerLine == 0) {
			maxPerLine = 1;
		}

		// Example with grid 100 and MaxPerLine 3: items 0, 1 and 2 sit at offset 0, and the bound
		// becomes 100 after item 0. Item 3 starts a line at 100.
		bool startsLine = (CurrentItemCount % maxPerLine) == 0;
		float lineOffset = ItemDiretionBoundSize;
		if(!startsLine) {
			// Subtracting the item size returns to the current line's start. This relies on items
			// in a line sharing the size of its first item.
			lineOffset -= itemSize;
		}

		Vector3 localPosition = Vector3.zero;
		if(DirectionType == DIRECTION_TYPE.HORIZONTAL) {
			localPosition.x = lineOffset;
			localPosition.y = (CurrentItemCount % maxPerLine)*GridSize.y;
		}
		else if(DirectionType == DIRECTION_TYPE.VERTICAL) {
			localPosition.x = (CurrentItemCount % maxPerLine) * GridSize.x;
			localPosition.y = lineOffset;
		}

		PivotUi.AttachPivotTo(itemTransform.gameObject, groupTransform, localPosition);

		// A new line starts at the sum of all earlier line sizes along the direction.
		if(startsLine) {
			ItemDiretionBoundSize += itemSize;
		}
		// With false, the next item reuses the same slot, and a line start still adds its size.
		if(incItemCount) {
			CurrentItemCount++;
		}
		
		SyncScrollerScrollingBound();
	}

	float GetDirectionGridSize(){
		float gridSize = 0.0f;
		if(DirectionType == DIRECTION_TYPE.HORIZONTAL) {
			gridSize = GridSize.x;
		}
		else if(DirectionType == DIRECTION_TYPE.VERTICAL) {
			gridSize = GridSize.y;
		}
		return gridSize;
	}

	//追加
	public void AddItem(Transform itemTransform){
		AddItem(itemTransform, GetDirectionGridSize(), true);
	}

	//自動のスクロールボタンのサイズを合わせる
	public void SyncScrollerScrollingBound() {
		// Uses the float SetScrollingSize, which only changes scrollers of type VERTICAL or
		// HORIZONTAL.
		if(!IsSyncScrollerScrollingBound) {
			return;
		}
		if(TouchScrollerComponent == null) {
			return;
		}

		float size = ItemDiretionBoundSize;
		if(DirectionType == DIRECTION_TYPE.VERTICAL) {
			size += Margine.y;
		}
		else if(DirectionType == DIRECTION_TYPE.HORIZONTAL) {
			size += Margine.x;
		}
		TouchScrollerComponent.SetScrollingSize(size);
	}
	
	public enum DIRECTION_TYPE {
		VERTICAL,
		HORIZONTAL,
	}

}
