/*
 * Drives one puzzle block's display and motion. It keeps a block count, colors, an index id and a
 * special flag, and shows or hides children under "EffectController/Block" by path to pick slot
 * covers, count digits and backboards. Motion is set by MoveToPosition, may be changed by
 * RetargetPosition, and is advanced each frame by UpdateMovement. RunChainedEffect ties the
 * visuals together: it sets the count and effect backboards, tints the icons, then plays an
 * animation named from the chain count. Reset clears only the count and the reached flag, so
 * colors, id and special state survive reuse from the pool.
 */
using UnityEngine;

public class CombinePuzzleBlockContainer : MonoBehaviour {
	GameObject	PuzzleBlock;
	int			PuzzleBlockCount;

	bool	BlockIsSpecial;
	/// <summary>
	/// Picks which "Backboard" + id child is shown, and is the key the pool matches on.
	/// </summary>
	int		BlockIndexId;
	Color	BlockColor				= Color.white;
	Color	DimmedNumberColor		= Color.gray;
	Color	DimmedBlockColor		= Color.gray;
	const float	BlockWidth			= 90.0f;

	/// <summary>
	/// Once true, UpdateMovement does nothing. UpdateMovement never sets this itself; it only
	/// reports arrival through its out parameter, so the caller must call SetBlockReached.
	/// </summary>
	bool					BlockIsReached						= false;

	/// <summary>
	/// Kept from MoveToPosition so that RetargetPosition works out the direction from the first
	/// start point, not from where the block is now.
	/// </summary>
	Vector3	StartingBlockPoint		= Vector3.zero;
	Vector3	EndBlockPoint			= Vector3.zero;
	Vector3	MovingDirection			= Vector3.right;
	float	BlockScrollingSpeed		= 1f;

	public Sprite			NormalBlockCover;
	public Sprite			SpecialBlockCover;


	CombinePuzzleBlockEffectController	EffectController;

	/// <summary>
	/// COUNT shows one slot plus a digit for the chain count; FLOOR shows one slot per chained
	/// block, up to three.
	/// </summary>
	public enum BLOCK_CONTAINER_TYPE {
		BLOCK_CONTAINER_COUNT,
		BLOCK_CONTAINER_FLOOR
	};

	BLOCK_CONTAINER_TYPE				BlockContainerType;

	public void SetBlockContainerType(BLOCK_CONTAINER_TYPE blockContainerType) {
		BlockContainerType = blockContainerType;
	}

	public GameObject GetPuzzleBlock() {
		return PuzzleBlock;
	}

	public int GetPuzzleBlockCount() {
		return PuzzleBlockCount;
	}

	public bool IsBlockSpecial() {
		return BlockIsSpecial;
	}

	/// <summary>
	/// Does nothing if the slot, its "Cover" child or that child's SpriteRenderer is missing.
	/// </summary>
	public void SetBlockCoverSprite(int slot, Sprite sprite) {
		Transform	blockSlot = GetBlockSlot(slot);
		if(blockSlot == null) return;

		Transform	cover = blockSlot.Find("Cover");
		if(cover == null) return;

		SpriteRenderer	spriteRenderer	= cover.gameObject.GetComponent<SpriteRenderer>();
		if(spriteRenderer == null) return;

		spriteRenderer.sprite = sprite;
	}

	public void SetBlockIsSpecial(bool blockIsSpecial) {
		BlockIsSpecial	= blockIsSpecial;

		// Special blocks use only Slot0; normal blocks use Slot0 to Slot2.
		if(blockIsSpecial) {
			SetBlockCoverSprite(0, SpecialBlockCover);

		}else{

			for(int i=0; i<3; i++) {
				SetBlockCoverSprite(i, NormalBlockCover);
			}
		}
	}

	public void SetBlockIndexId(int blockIndexId) {
		BlockIndexId = blockIndexId;
	}

	public int GetBlockIndexId() {
		return BlockIndexId;
	}

	/// <summary>
	/// The dimmed colors are only stored here for later dimmed painting. The covers are tinted now,
	/// choosing one or three slots by BlockIsSpecial, so SetBlockIsSpecial should be called first.
	/// </summary>
	public void SetBlockColor(Color blockColor, Color blockDimmedColor, Color dimmedNumberColor) {
		BlockColor			= blockColor;
		DimmedBlockColor	= blockDimmedColor;
		DimmedNumberColor	= dimmedNumberColor;

		if(BlockIsSpecial) {
			PaintSkillCover(0, blockColor);

		}else{
			for(int i=0; i<3; i++) {
				PaintSkillCover(i, blockColor);
			}
		}
	}

	public void SetCountBackboard(int chainCount, bool activeBackboard) {
		if(BlockContainerType == BLOCK_CONTAINER_TYPE.BLOCK_CONTAINER_COUNT) {
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockSlot", false);
			// The digit group is shown only for chains longer than one; with a chainCount of 1
			// only the slot shows.
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockCount", 1 < chainCount);

			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockCount/Backboard_Normal", activeBackboard);
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockCount/Backboard_Dimmed", !activeBackboard);

			if(activeBackboard) {
				Transform backboards = transform.Find("EffectController/Block/BlockCount/Backboard_Normal");
				// If this node is missing, the count text and slot steps below are skipped too.
				if(backboards == null) return;

				foreach(Transform backboard in backboards) {
					backboard.gameObject.SetActive(backboard.name == "Backboard" + BlockIndexId);
				}
			}

			Transform	countText = transform.Find("EffectController/Block/BlockCount/CountText");
			if(countText != null) {
				if(activeBackboard) {
					SpriteUtil.PaintSpritesExceptAlpha(countText, Color.white);
				}else{
					SpriteUtil.PaintSpritesExceptAlpha(countText, DimmedNumberColor);
				}

				// Shows only the digit child whose name matches the count; for example, chainCount
				// 3 leaves only child "3" active.
				string	findingName = chainCount.ToString();
				foreach(Transform t in countText) {
					t.gameObject.SetActive(t.name == findingName);
				}
			}

			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockSlot", true);

			for(int i=0; i<3; i++) {
				Transform blockSlot = GetBlockSlot(i);
				if(blockSlot == null) continue;

				Transform	cover = blockSlot.Find("Cover");
				if(cover == null) continue;

				bool is_first = (i == 0) ? true : false;

				blockSlot.gameObject.SetActive(is_first);
				// Dimmed covers are painted with DimmedNumberColor. The active case does not
				// repaint them, so a dimmed tint stays until SetBlockColor paints the covers
				// again.
				if(!activeBackboard) {
					SpriteUtil.PaintSpritesExceptAlpha(cover, DimmedNumberColor);
				}
			}
			
		}else{
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockSlot", true);
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/BlockCount", false);

			for(int i=0; i<3; i++) {
				Transform blockSlot = GetBlockSlot(i);
				if(blockSlot == null) continue;

				Transform	cover = blockSlot.Find("Cover");
				if(cover == null) continue;

				// Slots below chainCount are shown; for example, chainCount 2 shows Slot0 and
				// Slot1, and 0 shows none.
				bool is_first = (i < chainCount) ? true : false;

				blockSlot.gameObject.SetActive(is_first);
				if(!activeBackboard) {
					SpriteUtil.PaintSpritesExceptAlpha(cover, DimmedNumberColor);
				}
			}
		}
	}

	/// <summary>
	/// Picks the effect group by the special flag, then switches its normal and dimmed backboards.
	/// Backboard_White and LineEffect are turned off on every call; LineEffect is tinted and
	/// rescaled below but stays inactive here.
	/// </summary>
	public void SetEffectBackboard(bool activeBackboard) {
		string	containerName = string.Empty;
		if(BlockIsSpecial) containerName = "SpecialBlock";
		else containerName = "NormalBlock";

		GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/SpecialBlock", BlockIsSpecial);
		GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/NormalBlock", !BlockIsSpecial);

		GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/" + containerName + "/Backboard_Normal", activeBackboard);
		GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/" + containerName + "/Backboard_Dimmed", !activeBackboard);

		GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/NormalBlock/Backboard_Normal/Backboard_White", false);
		GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/SpecialBlock/Backboard_Normal/LineEffect", false);

		if(activeBackboard) {
			Transform backboardAll = transform.Find("EffectController/Block/Effects/" + containerName + "/Backboard_Normal/Backboards");
			if(backboardAll == null) return;

			foreach(Transform backboard in backboardAll) {
				// Only "Backboard" + BlockIndexId stays on; for example, id 2 keeps "Backboard2".
				backboard.gameObject.SetActive(backboard.name == "Backboard" + BlockIndexId);
			}

			Transform	lineEffect = transform.Find("EffectController/Block/Effects/SpecialBlock/Backboard_Normal/LineEffect");
			if(lineEffect != null) {
				SpriteUtil.PaintSpritesExceptAlpha(lineEffect, BlockColor);
				lineEffect.localScale	= Vector3.one;
			}
		}

		// Not reached when the Backboards node is missing, because of the early return above.
		Transform	effectAll = transform.Find("EffectController/Block");
		effectAll.localScale	= Vector3.one;
	}

	/// <summary>
	/// Icons are white when active and DimmedBlockColor when dimmed, on one slot for special blocks
	/// and three otherwise.
	/// </summary>
	void PaintSkillIcons(bool activeIcon) {
		if(BlockIsSpecial) {
			PaintSkillIcon(0, activeIcon);

		}else{
			for(int i=0; i<3;i++) {
				PaintSkillIcon(i, activeIcon);
			}
		}
	}

	void PaintSkillIcon(int slotIndex, bool activeIcon) {
		Transform	blockSlot = GetBlockSlot(slotIndex);
		if(blockSlot == null) return;

		Transform	blockIcon = blockSlot.Find("Block");
		if(blockIcon == null) return;

		if(activeIcon) {
			SpriteUtil.PaintSpritesExceptAlpha(blockIcon, Color.white);
		}else{
			SpriteUtil.PaintSpritesExceptAlpha(blockIcon, DimmedBlockColor);
		}
	}

	void PaintSkillCover(int slotIndex, Color color) {
		Transform	blockSlot = GetBlockSlot(slotIndex);
		if(blockSlot == null) return;

		Transform	blockCover = blockSlot.Find("Cover");
		if(blockCover == null) return;

		SpriteUtil.PaintSpritesExceptAlpha(blockCover, color);
	}

	public Color GetBlockColor() {
		return BlockColor;
	}

	/// <summary>
	/// Subtracts and returns what is left; for example, 5 minus 2 returns 3.
	/// </summary>
	public int PopHeadBlocks(int popingCount) {
		PuzzleBlockCount -= popingCount;
		return PuzzleBlockCount;
	}

	public void AddMergingBlocks(int mergingCount) {
		PuzzleBlockCount += mergingCount;
	}

	public void AddBlock() {
		PuzzleBlockCount++;
	}

	public Transform GetBlockSlots() {
		return transform.Find("EffectController/Block/BlockSlot");
	}

	public Transform GetBlockSlot(int blockIndex) {
		return transform.Find("EffectController/Block/BlockSlot/Slot" + blockIndex);
	}

	public void AttachBlockToSlot(int blockIndex, GameObject blockObject) {
		Transform	slot = GetBlockSlot(blockIndex);

		// Renaming it to "Block" is what lets PaintSkillIcon find the icon with Find("Block").
		LocalTransformData.AttachKeepingLocal(blockObject.transform, slot);
		blockObject.gameObject.name = "Block";
	}

	public void SetBlockReached(bool blockIsReached) {
		BlockIsReached = blockIsReached;
	}

	public bool IsBlockReached() {
		return BlockIsReached;
	}

	public string GetCurrentState() {
		string	log = "block count: " + PuzzleBlockCount + ", id: " + BlockIndexId;
		return log;
	}

	/// <summary>
	/// Moves the block to the start point at once. If the start equals the end, the direction is
	/// the zero vector, and the next UpdateMovement snaps to the end.
	/// </summary>
	public void MoveToPosition(Vector3 startingPosition, Vector3 endPosition, float blockScrollingSpeed) {
		StartingBlockPoint	= startingPosition;
		EndBlockPoint		= endPosition;
		MovingDirection		= (EndBlockPoint - StartingBlockPoint).normalized;
		BlockScrollingSpeed	= blockScrollingSpeed;

		transform.position	= startingPosition;
	}

	public void RetargetPosition(Vector3 endPosition, float plusBlockScrollingSpeed) {
		EndBlockPoint		= endPosition;
		MovingDirection		= (EndBlockPoint - StartingBlockPoint).normalized;
		// Speed can only go up; for example, a current speed of 4 with 3 passed in stays 4.
		BlockScrollingSpeed	= Mathf.Max(BlockScrollingSpeed, plusBlockScrollingSpeed);
	}

	public void UpdateMovement(float deltaTime, out bool reachedEventIsOccured) {

		reachedEventIsOccured = false;
		if(BlockIsReached) return;

		// For example, a speed of 100 with deltaTime 0.1 gives a step of 10. If 8 units are left
		// along the direction, the block snaps to the end and reports arrival; if 25 are left, it
		// moves 10.
		float movingDistance = BlockScrollingSpeed * deltaTime;

		Vector3 directionToEnd		= EndBlockPoint - transform.position;
		// This is the distance left along the moving direction. It becomes zero or negative once
		// the block is at or past the end, which also triggers the snap.
		float	overshootUnitOnAxis	= Vector3.Dot(MovingDirection, directionToEnd);

		if(overshootUnitOnAxis <= movingDistance) {
			transform.position			= EndBlockPoint;
			reachedEventIsOccured		= true;
			
		}else{
			transform.position			= transform.position + MovingDirection * movingDistance;
		}
	}

	/// <summary>
	/// The lookup is cached after it succeeds; while no controller is found, each call searches
	/// again.
	/// </summary>
	CombinePuzzleBlockEffectController GetEffectController() {
		if(EffectController == null) {
			Transform	effectController = transform.Find("EffectController");
			if(effectController != null) {
				EffectController = effectController.gameObject.GetComponent<CombinePuzzleBlockEffectController>();
			}
		}
		return EffectController;
	}

	public void RunAttachedEffect(string effectAnimationName) {
		CombinePuzzleBlockEffectController	controller = GetEffectController();
		if(controller != null) {
			Animation anim = controller.gameObject.GetComponent<Animation>();
			if(anim != null) {
				// StopAll stops every other clip on this Animation before the named clip plays.
				anim.Play(effectAnimationName, PlayMode.StopAll);
			}
		}
	}

	public void RunChainedEffect(int chainCount, bool dimmed) {
		// Both backboards are set before the icons are painted and the animation starts.
		SetCountBackboard(chainCount, !dimmed);
		SetEffectBackboard(!dimmed);

		PaintSkillIcons(!dimmed);

		RunAttachedEffect(MakeChainedEffectName(chainCount, dimmed));
	}

	/// <summary>
	/// For example, a special block with chain 2, dimmed, gives "BlockPuzzle_SpecialBlock2_Dimmed".
	/// </summary>
	public string MakeChainedEffectName(int chainCount, bool dimmed) {
		string	effectName = string.Empty;

		if(BlockIsSpecial) effectName = "BlockPuzzle_SpecialBlock" + chainCount;
		else effectName = "BlockPuzzle_Block" + chainCount;

		if(dimmed) {
			effectName += "_Dimmed";
		}

		return effectName;
	}

	/// <summary>
	/// Applies one color to the count backboard and to the effect backboard of this block's kind,
	/// skipping any node or renderer that is missing.
	/// </summary>
	void PaintBackboardColor(Color backboardColor) {

		Transform	backboard = transform.Find("EffectController/Block/BlockCount/Backboard");
		Transform	effectBackboard = null;
		if(!BlockIsSpecial) {
			effectBackboard = transform.Find("EffectController/Block/Effects/NormalBlock/Backboard");
		}else{
			effectBackboard = transform.Find("EffectController/Block/Effects/SpecialBlock/Backboard");
		}

		if(backboard != null) {
			SpriteRenderer spriteRenderer = backboard.gameObject.GetComponent<SpriteRenderer>();
			if(spriteRenderer != null) {
				spriteRenderer.color = backboardColor;
			}
		}

		if(effectBackboard != null) {
			SpriteRenderer spriteRenderer = effectBackboard.gameObject.GetComponent<SpriteRenderer>();
			if(spriteRenderer != null) {
				spriteRenderer.color = backboardColor;
			}
		}
	}

	/// <summary>
	/// Hides the effect group for this block's kind, then spawns "Block_Explosion" at the BlockSlot
	/// position.
	/// </summary>
	public void RunExplosionEffect() {
		if(BlockIsSpecial) {
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/SpecialBlock", false);
		}else{
			GameObjectActiveSetter.SetActive(transform, "EffectController/Block/Effects/NormalBlock", false);
		}

		CombinePuzzleBlockEffectController	controller = GetEffectController();
		if(controller != null) {
			controller.RunSpawningEffect(GetBlockSlots().position, "Block_Explosion");
		}
	}

	/// <summary>
	/// Leaves the id, colors and special flag unchanged.
	/// </summary>
	public void Reset() {
		PuzzleBlockCount		 = 0;
		BlockIsReached			 = false;
	}
}
