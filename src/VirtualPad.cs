/*
 * Turns touch or arrow-key input into a movement vector for the owning character and draws an
 * on-screen pad for it. LastUpdateInput handles the input side: it resets state, measures the
 * touch against the pad centre in GUI camera screen space, maps the angle to one of eight
 * directions, and stores either the snapped or the free unit vector in DeltaPosition, which
 * GetMovingDir returns. Any input also tries to switch the owner into user control. Update handles
 * the display each frame, choosing which DirPad and CursorPad children to show and where to place
 * the cursor from the state the input step left. Awake must run first because it finds those
 * children by path.
 */
using UnityEngine;

//####################################################################################################
// 仮想パッド
// - VirtualStickの機能を包含
public class VirtualPad : UserController
{
	// パッドの中心タイプ
	public enum PAD_CENTER_TYPE {
		/// <summary>
		/// A fixed pad is kept at its local origin every frame; a floating pad moves its centre to
		/// the point where a touch begins.
		/// </summary>
		PAD_CENTER_FIXED,
		PAD_CENTER_FLOATING,
	}
	
	// パッドの方向タイプ
	public enum PAD_DIR_TYPE {
		PAD_DIR_8,		// 8方向固定
		PAD_DIR_FREE,	// フリー方向
	}
	
	// パッドの見た目タイプ
	public enum PAD_DISPLAY_TYPE {
		PAD_DISPLAY_DIR,		// 方向のグラフィックを表示
		PAD_DISPLAY_CURSOR,		// カーソルのグラフィックを表示
		PAD_DISPLAY_DIR_CURSOR,	// 方向、カーソルのグラフィックを表示
		PAD_DISPLAY_NONE,		// グラフィックを表示しない
	}	
	
	// パッド方向
	public enum PAD_DIR {
		/// <summary>
		/// The first eight values double as indices into PadDirToCursorDir and ArrowChilds and as
		/// the child names looked up under DirPad; ComputeRegion returns only these eight or
		/// DIR_NONE.
		/// </summary>
		DIR_R,		//right
		DIR_UR,		//right-up
		DIR_U,		//upper
		DIR_UL,		//up-l
		DIR_L,		//left
		DIR_DL,		//left-down
		DIR_D,		//down
		DIR_DR,		//right-down
		DIR_MAX_8,	
		DIR_FREE,
		DIR_NONE,
	}
	
	// パッド方向に対応したカーソル方向
	Vector2[] PadDirToCursorDir = {
		new Vector2(1, 0),
		new Vector2(0.7f, 0.7f),
		new Vector2(0, 1),
		new Vector2(-0.7f, 0.7f),
		new Vector2(-1, 0),
		new Vector2(-0.7f, -0.7f),
		new Vector2(0, -1),
		new Vector2(0.7f, -0.7f),
	};
		
	//====================================================================================================
	// 外部や他のプレファブで設定可能なデータ
	public PAD_DIR_TYPE PadDirType = PAD_DIR_TYPE.PAD_DIR_FREE;						// パッドの方向種類
	public PAD_DISPLAY_TYPE PadDisplayType = PAD_DISPLAY_TYPE.PAD_DISPLAY_CURSOR;	// パッドに表示するもの
	
	// 中心決定タイプ
	public PAD_CENTER_TYPE PadCenterType = PAD_CENTER_TYPE.PAD_CENTER_FLOATING;
	// カーソル外周のリミットを有効にするか？
	public bool LimitedOutCircle = false;
	
	// 内円の丸印になるオブジェクト
	private GameObject InCirclePointObject;
	
	// 外円の丸印になるオブジェクト
	private GameObject OutCirclePointObject;
	
	// 矢印一塊のチャイルドを格納する配列
	private GameObject[] ArrowChilds = new GameObject[8];
		
	// パッドの裏板
	private GameObject PadBackboardObject;
		
	// 矢印の色
	public Color PressedArrowColor;
	public Color UnpressedArrowColor;
	// 矢印を非表示にするかどうか
	public bool HideUnpressedArrow;
	// カーソルを非表示にするかどうか
	public bool HideUnpressedCursor;

	/// <summary>
	/// Set by LastUpdateInput from the touch button and from the direction keys respectively; both
	/// are cleared at the start of each input pass.
	/// </summary>
	private bool VirtualPadIsDown = false;
	private bool KeyPadIsDown = false;

	/// <summary>
	/// Screen-space touch positions: where the current press began and where it is now;
	/// CursorTouchPosition drives the drawn cursor.
	/// </summary>
	Vector2 FirstTouchPosition = Vector2.zero;
	Vector2 CursorTouchPosition = Vector2.zero;
	Vector2 DeltaPosition = Vector2.zero;
	/// <summary>
	/// DIR_NONE when there is no touch or the touch lies inside the inner circle.
	/// </summary>
	PAD_DIR PadDir = PAD_DIR.DIR_NONE;
	
	// フロート方式の時のカーソルのトランスフォーム
	Transform FloatingCursorTransform;
	
	// 表示の有無
	bool VisiblePad = true;
	
	//====================================================================================================
	//====================================================================================================
	// 外部提供の関数
	//====================================================================================================
	//   ユーザ操作関数
	public override bool IsPressed()
	{
		// Reports a press from either source, so keyboard movement also counts as pressed.
		if(VirtualPadIsDown || KeyPadIsDown) {
			return true;
		}
		return false;
	}
	
	public Vector2 GetTouchedPosition()
	{
		// Screen position from GameInput for the button this pad reads.
		return GameInput.GetButtonPosition("VirtualPadButton");
	}
	
	public override Vector2 GetMovingDir()
	{
		// A unit vector for touches, or the summed key vector, which for two keys such as Right
		// and Up is (1, 1) and is not normalised.
		return DeltaPosition;
	}
	
	//   表示に関する関数
	
	// 表示の有無を設定する
	public override void SetVisible(bool visiblePad)
	{
		// The value is only stored here; while it is false Update stops changing the display, and
		// Start hides the backboard if it is already false at that point.
		VisiblePad = visiblePad;
	}
	
	//====================================================================================================
	//====================================================================================================
	// 内部処理のための関数
	//====================================================================================================
	//   基本
	
	//--------------------------------------------------
	// 初期化
	void Awake()
	{
		// IDを割り当てる
		EstablishChildId();
	}
	
	//--------------------------------------------------
	// 実効開始
	void Start()
	{
		// With hidden arrows, each arrow gets the pressed colour once and is deactivated;
		// SetActiveCursorPad then only toggles which arrow is active.
		if(HideUnpressedArrow) {
			//---------------
			// 非押下矢印非表示モードだったら
			for(int i=0; i<8; ++i) {
				if(ArrowChilds[i] == null) {
					continue;
				}
				
				SpriteRenderer renderer = (SpriteRenderer)ArrowChilds[i].GetComponent<Renderer>();
				if(renderer != null) {
					renderer.color = PressedArrowColor;
				}
				ArrowChilds[i].SetActive(false);
			}
		}
		
		// 裏板非表示
		if(!VisiblePad && PadBackboardObject != null) {
			PadBackboardObject.SetActive(false);
		}
	}
	
	//--------------------------------------------------
	// フレーム更新処理
	void Update()
	{
		// 表示パターン修正
		if(!VisiblePad) {
			return ;
		}
		
		// 位置補正
		if(PadCenterType == PAD_CENTER_TYPE.PAD_CENTER_FIXED) {
		  	// A fixed pad is snapped back to its parent's origin every frame.
		  	transform.localPosition = Vector3.zero;
		}
		
		// PAD_DISPLAY_NONE matches none of these branches, so no child nodes are toggled for it.
		if(PadDisplayType == PAD_DISPLAY_TYPE.PAD_DISPLAY_DIR) {
			UpdateDirVirtualPad();
		}
		else if(PadDisplayType == PAD_DISPLAY_TYPE.PAD_DISPLAY_CURSOR) {
			UpdateCursorVirtualPad();
		}
		else if(PadDisplayType == PAD_DISPLAY_TYPE.PAD_DISPLAY_DIR_CURSOR) {
			UpdateDirCursorVirtualPad();
		}
	}
	
	//--------------------------------------------------
	// カーソルモードの更新
	void UpdateCursorVirtualPad()
	{
		// 目的のノードをアクティブにする
		GameObjectActiveSetter.SetActive(transform, "CursorPad", true);
		// CursorPad and DirPad are shown one at a time in this mode.
		GameObjectActiveSetter.SetActive(transform, "DirPad", false);
		
		// A floating pad shows its body only while pressed, and a fixed pad always shows it. In
		// both cases the cursor shows while pressed or when HideUnpressedCursor is false, and
		// UpdateFloatingCursorPosition runs either way so a released cursor returns to the centre.
		if(PadCenterType == PAD_CENTER_TYPE.PAD_CENTER_FLOATING) {
			//---------------
			// 浮き方式では押下状態にしたときだけ表示する
			if(VirtualPadIsDown) {
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Body", true);
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Cursor", true);
				UpdateFloatingCursorPosition(VirtualPadIsDown);
			}
			else {
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Body", false);
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Cursor", !HideUnpressedCursor);
				UpdateFloatingCursorPosition(VirtualPadIsDown);
			}
		}
		else if(PadCenterType == PAD_CENTER_TYPE.PAD_CENTER_FIXED) {
			//---------------
			// 固定方式では常に表示する
			if(VirtualPadIsDown) {
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Body", true);
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Cursor", true);
				UpdateFloatingCursorPosition(VirtualPadIsDown);
			}
			else {
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Body", true);
				GameObjectActiveSetter.SetActive(transform, "CursorPad/Cursor", !HideUnpressedCursor);
				UpdateFloatingCursorPosition(VirtualPadIsDown);
			}
		}
	}

	//--------------------------------------------------
	// カーソルモードの表示方向切替
	//  - カーソルモード時には、方向レンダリング設定だけなので色付け処理を特別に実装。
	//    ５種類の内、どれか１つんだけ変える形で処理
	//    (変わるケースは重そうだが、そういうケースは考えないことにする。
	//     方向更新頻度は高くないとの仮定)
	void SetActiveCursorPad()
	{
		
		// Arrow i corresponds to PAD_DIR value i, so when PadDir is DIR_NONE no arrow matches and
		// all arrows are coloured unpressed or all are hidden.
		for(int i=0; i<8; ++i) {
			if(ArrowChilds[i] == null) {
				continue;
			}
			SpriteRenderer renderer = (SpriteRenderer)ArrowChilds[i].GetComponent<Renderer>();
			if(renderer == null) {
				continue;
			}
			if(!HideUnpressedArrow) {
				if(i == (int)PadDir) {
					renderer.color = PressedArrowColor;
				}
				else {
					renderer.color = UnpressedArrowColor;
				}
			}
			else {
				if(i == (int)PadDir) {
					// The activeSelf checks skip SetActive on arrows already in the wanted state.
					if(!ArrowChilds[i].activeSelf) {
						ArrowChilds[i].SetActive(true);
					}
				}
				else {
					if(ArrowChilds[i].activeSelf) {
						ArrowChilds[i].SetActive(false);
					}
				}
			}
		}
	}
	
	//--------------------------------------------------
	// 方向モードの更新
	void UpdateDirVirtualPad() 
	{
		GameObjectActiveSetter.SetActive(transform, "DirPad", true);
		GameObjectActiveSetter.SetActive(transform, "CursorPad", false);
		
		// Colours or shows the arrows for the current PadDir.
		SetActiveCursorPad();
	}
	
	//--------------------------------------------------
	// 方向+カーソルモードの更新
	void UpdateDirCursorVirtualPad()
	{
		GameObjectActiveSetter.SetActive(transform, "DirPad", true);
		GameObjectActiveSetter.SetActive(transform, "CursorPad", true);
		
		SetActiveCursorPad();
		
		// カーソル表示処理
		if(VirtualPadIsDown) {
			// In this mode the cursor body stays hidden; only the cursor is shown while pressed,
			// and it is centred again on release.
			GameObjectActiveSetter.SetActive(transform, "CursorPad/Body", false);
			GameObjectActiveSetter.SetActive(transform, "CursorPad/Cursor", true);
			UpdateFloatingCursorPosition(VirtualPadIsDown);
		}
		else {
			GameObjectActiveSetter.SetActive(transform, "CursorPad/Body", false);
			GameObjectActiveSetter.SetActive(transform, "CursorPad/Cursor", false);
			UpdateFloatingCursorPosition(VirtualPadIsDown);
		}
	}
	
	//--------------------------------------------------
	// 入力
	public override void LastUpdateInput()
	{
		// All input state is reset first, so a frame with no input, or one where the game state
		// blocks control, leaves DeltaPosition zero and both pressed flags false.
		DeltaPosition = Vector2.zero;
		PadDir = PAD_DIR.DIR_NONE;
		
		DeltaPosition = Vector3.zero;
		VirtualPadIsDown = false;
		KeyPadIsDown = false;
		
		GameStage gameStage = GameStage.GetGameStage();
		if(gameStage != null) {
			// Input is processed when no GameStage exists; when one exists, it must allow user
			// control.
			if(!gameStage.IsUserControllerbaleGameState()) {
				return;
			}
		}
		
		if(GameInput.GetButtonDown("VirtualPadButton")) {
			//---------------
			// 押した瞬間だったら
			Vector2 screenPosition = GameInput.GetButtonPosition("VirtualPadButton");
			// A new press sets both the origin and the cursor to the touch point. A floating pad's
			// centre moves there too, so the first frame's direction falls inside the dead zone
			// and DeltaPosition stays zero.
			FirstTouchPosition = screenPosition;
			CursorTouchPosition = screenPosition;
			if(PadCenterType == PAD_CENTER_TYPE.PAD_CENTER_FLOATING) {
				LocateVirtualPad(screenPosition);
			}
			Vector2 direction = ComputeDirection(screenPosition);
			PadDir = ComputeRegion(direction);
			// In 8-direction mode the snapped vector from PadDirToCursorDir is used; for example,
			// DIR_UR gives (0.7, 0.7), and DIR_NONE leaves DeltaPosition zero. Free mode passes
			// the normalised touch direction through unchanged.
			if(PadDirType == PAD_DIR_TYPE.PAD_DIR_8) {
				// 8方向固定にしている場合
				if(PadDir < PAD_DIR.DIR_NONE) {
					DeltaPosition = PadDirToCursorDir[ (int)PadDir ];
				}
			}
			else if(PadDirType == PAD_DIR_TYPE.PAD_DIR_FREE) {
				DeltaPosition = direction;
			}
			
			VirtualPadIsDown = true;
			TryToChangeUserControl();
			if(gameStage != null) {
				gameStage.OnMainCharacterIsControlling();
			}
		}
		else
		if(GameInput.GetButton("VirtualPadButton")) {
			//---------------
			// 押下中だったら
			Vector2 screenPosition = GameInput.GetButtonPosition("VirtualPadButton", GameInput.BUTTON_STATE.BUTTON_PRESSED);
			// While the press is held the pad centre stays where it was placed, so only the cursor
			// position and the direction are recomputed.
			CursorTouchPosition = screenPosition;
			Vector2 direction = ComputeDirection(screenPosition);
			PadDir = ComputeRegion(direction);
			if(PadDirType == PAD_DIR_TYPE.PAD_DIR_8) {
				// 8方向固定にしている場合
				if(PadDir < PAD_DIR.DIR_NONE) {
					DeltaPosition = PadDirToCursorDir[ (int)PadDir ];
				}
			}
			else if(PadDirType == PAD_DIR_TYPE.PAD_DIR_FREE) {
				DeltaPosition = direction;
			}
			
			VirtualPadIsDown = true;
			TryToChangeUserControl();
			if(gameStage != null) {
				gameStage.OnMainCharacterIsControlling();
			}
		}
		else {
			//---------------
			// キー入力から方向を得る。システムのデフォルトキーのみ
			// 優先権は十字入力が上
			Vector2 deltaPosition = Vector2.zero;
			// Keys are read only when there is no touch, and opposite keys cancel: Left plus Right
			// sums to (0, 0) but still counts as pressed.
			bool isKeyPadDown = false;
			if(GameInput.GetButton("Left")) {
				deltaPosition += new Vector2(-1, 0);
				isKeyPadDown = true;
			}
			if(GameInput.GetButton("Right")) {
				deltaPosition += new Vector2(1, 0);
				isKeyPadDown = true;
			}
			if(GameInput.GetButton("Up")) {
				deltaPosition += new Vector2(0, 1);
				isKeyPadDown = true;
			}
			if(GameInput.GetButton("Down")) {
				deltaPosition += new Vector2(0, -1);
				isKeyPadDown = true;
			}
			KeyPadIsDown = isKeyPadDown;
			if(isKeyPadDown) {
				DeltaPosition = deltaPosition;
				TryToChangeUserControl();
				if(gameStage != null) {
					gameStage.OnMainCharacterIsControlling();
				}
			}
		}
	}
	
	/// <summary>
	/// Switches the owner to user-controlled AI only from states that allow it; an owner that is
	/// dead, is not controllable or is already under user control is left alone.
	/// </summary>
	void TryToChangeUserControl()
	{
		if(OwnerCharacter == null) {
			return ;
		}
		
		if(OwnerCharacter.IsDead()) {
			// 死んでいるんだったら、何もしない
			return ;
		}
		if(!OwnerCharacter.IsControllable()) {
			// 操作できないんだったら、何もしない
			return ;
		}
		
		CharacterState state = OwnerCharacter.StateManager.GetCurrentState();
		CHARACTER_AI_PATTERN aiPattern = state.GetAiPattern();
		
		if(aiPattern == CHARACTER_AI_PATTERN.AI_USER_CONTROL) {
			// すでに操作中だったら、何もしない
			return;
		}
		
		// Idle, damage and the listed movement patterns can be interrupted; any other pattern
		// falls through to the skill check below.
		if(aiPattern == CHARACTER_AI_PATTERN.AI_IDLE
		|| aiPattern == CHARACTER_AI_PATTERN.AI_DAMAGE
		|| aiPattern == CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK
		|| aiPattern == CHARACTER_AI_PATTERN.AI_MOVE_TO
		|| aiPattern == CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE) {
			// ユーザ操作モードに移行できる状態（処理できる状態であれば、特殊条件を満たす必要は無い）
			OwnerCharacter.AiGoUserControl();
		}
		
		// A playing skill whose attached type is SKILL_ATTACHED_BASIC also allows the switch, even
		// when the AI pattern was not in the list above.
		Character.CharacterOwnedSkill ownedSkill = OwnerCharacter.GetPlayingOwnedSkill();
		if(ownedSkill != null) {
			// 攻撃スキルだったら切り替える
			if(ownedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BASIC) {
				OwnerCharacter.AiGoUserControl();
				return;
			}
		}
	
	}
	
	//--------------------------------------------------
	// 操作パッドの中心を確定する
	void LocateVirtualPad(Vector2 touchedPosition)
	{
		// Keeps the pad's current z, so only its x and y follow the touch.
		Vector3 touchedWorldPosition = TouchPositionToGuiWorld(touchedPosition, transform.position.z);
		transform.position = touchedWorldPosition;
	}
	
	//--------------------------------------------------
	// タッチされた位置から方向を得る
	Vector2 ComputeDirection(Vector2 touchedPosition)
	{
		Vector3 touchedScreenPosition = new Vector3(touchedPosition.x, touchedPosition.y, 0);
		
		//+++++++++++++
		// カメラ
		Camera camera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		// Without the GUI camera or the inner-circle marker there is nothing to measure against,
		// so no direction is reported.
		if(camera == null) {
			return Vector2.zero;
		}
		
		//+++++++++++++
		// ワークの中心座標を得る
		if(InCirclePointObject == null) {
			return Vector2.zero;
		}
	
		// ワールド位置のバーチャルパッドをスクリーン位置に変換する
		Vector3 centerScreenPosition = camera.WorldToScreenPoint(transform.position);
		
		// 方向点の位置をスクリーン位置に変換する
		Vector3 directionScreenPosition = camera.WorldToScreenPoint(InCirclePointObject.transform.position);
		
		// 内部円の半径を計算
		centerScreenPosition.z = 0;
		directionScreenPosition.z = 0;
		// The inner radius is the on-screen distance from the pad centre to the InCirclePoint
		// child, so it follows the pad's scale and the camera.
		float inRadius = (directionScreenPosition-centerScreenPosition).magnitude;
		
		// 中心とタッチされた位置から方向を算出する
		Vector2 direction = touchedPosition - new Vector2(centerScreenPosition.x, centerScreenPosition.y);
		float touchedRadius = direction.magnitude;
		// Touches inside the inner circle form a dead zone, and normalising the zero vector gives
		// zero, which ComputeRegion turns into DIR_NONE. For example, with an inner radius of 20
		// pixels, a touch 30 pixels right of centre returns (1, 0).
		if(touchedRadius < inRadius) {
			// 触れている半径が１半径以下だったら、動いていないものとする。
			direction = Vector2.zero;
		}
		return direction.normalized;
	}
	
	//--------------------------------------------------
	// ベクトルからパッド方向を計算する
	PAD_DIR ComputeRegion(Vector2 direction)
	{
		if(direction == Vector2.zero) {
			// 指定方向がなかったら
			return PAD_DIR.DIR_NONE;
		}
		
		Vector3 direction3f = new Vector3(direction.x, direction.y, 0);
		// The cross product with +x has a z equal to minus the y component, so a positive z means
		// the direction points below the x axis; the unsigned angle from Vector3.Angle is then
		// mirrored to give a counter-clockwise angle from 0 to 360 degrees.
		Vector3 relativeDirectionDir3f = Vector3.Cross(direction3f, new Vector3(1, 0, 0));
		float relativeDirectionRadian = Vector3.Angle(direction3f, new Vector3(1, 0, 0));
		if(0 < relativeDirectionDir3f.z) {
			relativeDirectionRadian = 360 - relativeDirectionRadian;
		}
		
		// 求めた角度から、16分割した方向を求める
		int regionSec16 = (int)(relativeDirectionRadian / (360.0f/16.0f));
		regionSec16 += 1;
		if(16 <= regionSec16) regionSec16 = 0;
		
		// 求めた角度から、8分割した方向を求める
		PAD_DIR dir = (PAD_DIR)(regionSec16 / 2);
		return dir;
	}
	
	void OnDrawGizmos()
	{
		// Draws the inner-circle dead zone around the pad as a wire sphere in the editor.
		Transform inTransform = transform.Find("InCirclePoint");
		if(inTransform != null) {
			float radius = (transform.position - inTransform.transform.position).magnitude;
			Gizmos.DrawWireSphere(transform.position, radius);	
		}
	}
	
	//--------------------------------------------------
	// ノードの名前データからIDを割り当てる	
	void EstablishChildId()
	{
		// パッドを割り当てる
		Transform inCircleTransform = transform.Find("InCirclePoint");
		Transform outCircleTransform = transform.Find("OutCirclePoint");
		FloatingCursorTransform = transform.Find("CursorPad/Cursor");
		// Arrow children are found by the enum names, for example DirPad/DIR_UR for index 1; a
		// missing child leaves a null slot, which the arrow loops skip.
		for(int i=0; i<8; ++i) {
			PAD_DIR padDir = (PAD_DIR)i;
			Transform childTransform = transform.Find("DirPad/" + padDir.ToString());
			if(childTransform == null) {
				continue;
			}
			ArrowChilds[i] = childTransform.gameObject;
		}
		Transform backTransform = transform.Find("DirPad/Backboard");
		
		
		// それぞれを本体に保存していく
		if(inCircleTransform  != null) {
			InCirclePointObject = inCircleTransform.gameObject;
		}
		if(outCircleTransform  != null) {
			OutCirclePointObject = outCircleTransform.gameObject;
		}
		if(backTransform != null) {
			PadBackboardObject = backTransform.gameObject;
		}
	}
	
	//--------------------------------------------------
	// ワールド座標のzを指定して、タッチ位置をGUIのワールド座標に変換する
	Vector3 TouchPositionToGuiWorld(Vector2 touchPosition, float z) {
		Camera camera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
		// The screen point is converted with z 0, and the world z is then forced to the caller's
		// value so the point lies on the pad's plane.
		Vector3 touchedWorldPosition = camera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, 0));
		touchedWorldPosition.z = z;
		return touchedWorldPosition;
	}
	
	//--------------------------------------------------
	// フロート位置の操作カーソルの座標を更新する
	void UpdateFloatingCursorPosition(bool padIsDown)
	{
		if(FloatingCursorTransform == null) {
			return ;
		}
		
		// When released, the cursor sits at the pad centre. When pressed, it follows the touch,
		// and if LimitedOutCircle is set and the OutCirclePoint child exists, it is clamped to the
		// outer circle.
		if(!padIsDown){ 
			FloatingCursorTransform.transform.position = transform.position;
		}
		else if(!LimitedOutCircle || OutCirclePointObject == null) {
			// 押下されてれば、タッチ位置を反映する
			Vector3 touchedWorldPosition = TouchPositionToGuiWorld(CursorTouchPosition, transform.position.z);
			FloatingCursorTransform.transform.position = touchedWorldPosition;
		}
		else {
			//=============
			// 外周リミットで、制御カーソル座標を更新する。
			Camera camera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
			Vector3 touchScreenPosition = new Vector3(CursorTouchPosition.x, CursorTouchPosition.y, 0);
			
			// ワールド位置の操作円をスクリーン位置に変換する
			Vector3 centerScreenPosition = camera.WorldToScreenPoint(transform.position);
			
			// ワールド位置の外周円位置をスクリーン位置に変換する
			Vector3 outCircleScreenPosition = camera.WorldToScreenPoint(OutCirclePointObject.transform.position);
			
			// 外部円の半径を計算
			centerScreenPosition.z = 0;
			outCircleScreenPosition.z = 0;
			// The outer radius is measured on screen like the inner one, from the centre to
			// OutCirclePoint.
			float outCircleRadius = (outCircleScreenPosition - centerScreenPosition).magnitude;
			
			float touchedRadius = (touchScreenPosition-centerScreenPosition).magnitude;
			if(touchedRadius < outCircleRadius) {
				Vector3 touchedWorldPosition = TouchPositionToGuiWorld(CursorTouchPosition, transform.position.z);
				FloatingCursorTransform.transform.position = touchedWorldPosition;
			}
			else {
				// 半径の向こう側なら、外周に制御カーソルを移動
				Vector3 touchVector = Vector3.Normalize(touchScreenPosition-centerScreenPosition) * outCircleRadius;
				Vector2 cursorScreenPosition = new Vector2(centerScreenPosition.x + touchVector.x, centerScreenPosition.y + touchVector.y);
				Vector3 cursorWorldPosition = TouchPositionToGuiWorld(cursorScreenPosition, transform.position.z);
				FloatingCursorTransform.transform.position = cursorWorldPosition;
			}
		}
	}

}
//####################################################################################################
