/// <summary>
/// Runs a spawn-in-place state for a character. On entry it makes the character unbeatable,
/// restarts the "Appear" animation, records that clip's length and stops movement. Each update adds
/// frame time, fades the avatar from the far approach color toward the near one, and hands back
/// Idle state params once the clip's length has passed. On exit it restores a white avatar,
/// optionally moves the object to the layer named in the params, and ends the unbeatable state. The
/// nested params class carries that layer name through JSON export and import.
/// </summary>
public class CharacterStateUnmovedSpawn : CharacterStateIdle
{
	//---------変数宣言---------//
	private CharacterStateUnmovedSpawnParams	ThisStateParams;			// ステートの変数群

	private float	AnimLength;		// 再生するアニメーション全体の長さ
	private float	AnimPlayingTime;					// アニメーションの再生時間		
	//---------変数宣言---------//
	
	
	/**
	\brief  ステートの開始時に最初に呼ばれる関数
	\return なし
	\param  なし
	*/
	public override CharacterState.CharacterStateParams OnEnterState()
	{
		// The cast is kept even when there is no owner, because OnExitState reads ExitLayerName
		// from it.
		ThisStateParams = (CharacterStateUnmovedSpawnParams)StateParams;
		
		if( null == StateManager.OwnerCharacter ) {
			return null;
		}
		
		// 無敵にする
		StateManager.OwnerCharacter.SetUnbeatable( true );
		
		// アニメーション
		StateManager.OwnerCharacter.PlayAnimation( "Appear" );
		// Jumping to time 0 restarts the clip, so the fade below lines up with a fresh play.
		StateManager.OwnerCharacter.JumpAnimationTo ("Appear", 0.0f);

		// If no animation or "Appear" clip is found, the length stays 0 and the first update at
		// once returns Idle.
		AnimLength = 0.0f;
		AnimPlayingTime = 0.0f;
		
		// アニメーションの長さを取得する
		UnityEngine.Animation anim = StateManager.OwnerCharacter.GetCharacterAnimation();
		if( null != anim ) {
			UnityEngine.AnimationState animState = anim[ "Appear" ];
			if( null != animState ) {
				AnimLength = animState.length;
			}
		}
		
		// 移動を止める
		StateManager.OwnerCharacter.CharacterMovement.Command_InternalStop();
		
		return null;
	}
	
	/**
	\brief  ステートの更新毎に呼ばれる関数
	\return なし
	\param  なし
	*/
	public override CharacterState.CharacterStateParams OnUpdateState()
	{
		// アニメーションの再生時間を足す
		AnimPlayingTime += UnityEngine.Time.deltaTime;

		// アニメーションの再生が終わったら
		if( AnimLength <= AnimPlayingTime ) {
			// Returning Idle params ends this state; null keeps it running.
			return CharacterStateIdle.MakeStateParams();
		}
		
		ChangeCharacterColor();
		
		// なにもしない
		return null;
	}

	/**
	\brief  ステートの終了時に呼ばれる関数
	\return なし
	\param  なし
	*/
	public override void OnExitState()
	{
		if( null == StateManager.OwnerCharacter ) {
			return;
		}
		
		// 色を戻す
		ChangeAvatarColor(UnityEngine.Color.white);
		
		// ステート終了したらダミーレイヤーから普通のレイヤーに戻す
		if( ThisStateParams.ExitLayerName != string.Empty ) {
			// Only a non-empty name from MakeStateParams changes the layer; NewStateParams leaves
			// it empty, so the layer is kept.
			int layer = UnityEngine.LayerMask.NameToLayer( ThisStateParams.ExitLayerName );
			StateManager.OwnerCharacter.gameObject.layer = layer;
		}
		
		// 無敵戻す
		StateManager.OwnerCharacter.SetUnbeatable( false );
	}

	private void ChangeCharacterColor()
	{
		Character character = StateManager.OwnerCharacter;
		if( null == character ) {
			return;
		}
		
		// 最終的に遷移する色
		UnityEngine.Color finalColor = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		if( AnimPlayingTime < AnimLength ) {		// アニメーションが再生終わってない場合
			
			// 時間比
			float rate = AnimPlayingTime / AnimLength;
			
			// Linear blend by elapsed share: with a 2-second clip at 0.5 seconds, the rate is
			// 0.25, giving 25% near color and 75% far color.
			finalColor = CharacterStateMoveToFightingPoint.ApproachedNearColor * rate +
			 CharacterStateMoveToFightingPoint.ApproachedFarColor * (1.0f - rate);
		}
		else {									// アニメーション終わっている場合
			// When time reaches the clip length, the color snaps to the near color.
			finalColor = CharacterStateMoveToFightingPoint.ApproachedNearColor;
		}
		
		ChangeAvatarColor(finalColor);
	}

	/**
	一時的にアバターの色を変更するためのメソッド
	*/
	private void ChangeAvatarColor(UnityEngine.Color color)
	{
		Character character = StateManager.OwnerCharacter;
		if (null == character) {
			return;
		}

		UnityEngine.GameObject avatar = character.FindAvatarGameObject ();
		if (null != avatar) {
			AvatarInfo avatarInfo = avatar.GetComponent<AvatarInfo> ();
			if (null != avatarInfo) {
				// 色を変える
				avatarInfo.PaintAvatar (color);
			}
		}
	}

	public override CHARACTER_AI_PATTERN GetClassAiPattern()
	{
		return CHARACTER_AI_PATTERN.AI_SPAWN_UNMOVED;
	}

	public static CharacterState.CharacterStateParams MakeStateParams( string exitLayerName )
	{
		CharacterStateUnmovedSpawnParams ret	= new CharacterStateUnmovedSpawnParams();
		ret.ExitLayerName						= exitLayerName;
		// The AI pattern matches GetClassAiPattern, so the params identify this state.
		ret.AiPattern							= CHARACTER_AI_PATTERN.AI_SPAWN_UNMOVED;
		return ret;
	}
	
	public static CharacterState.CharacterStateParams NewStateParams()
	{
		CharacterStateUnmovedSpawnParams ret	= new CharacterStateUnmovedSpawnParams();
		ret.AiPattern							= CHARACTER_AI_PATTERN.AI_SPAWN_UNMOVED;
		return ret;
	}

	public class CharacterStateUnmovedSpawnParams : CharacterState.CharacterStateParams
	{
		public string ExitLayerName = string.Empty;

		public override CharacterState.CharacterStateParams Duplicate()
		{
			return base.Duplicate();
		}

		public override JSONObject ExportToJsonObject( Character ownerCharacter )
		{
			JSONObject retJsonObj = base.ExportToJsonObject( ownerCharacter );
			
			// Written under the same key that ImportFromJsonObject reads, so the exit layer name
			// survives a round trip.
			retJsonObj.AddField( "ExitLayerName", ExitLayerName );
			
			return retJsonObj;
		}
		public override void ImportFromJsonObject( Character ownerCharacter, JSONObject jsonData )
		{
			base.ImportFromJsonObject( ownerCharacter, jsonData );
			
			jsonData.GetField( ref ExitLayerName, "ExitLayerName", string.Empty );
		}
	}
}
