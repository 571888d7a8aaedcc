/*
 * Sets up the skill viewer scene in Awake, in a fixed order. The game id and cameras come first,
 * and both need a GameStage. Players for teams 0 and 1 are created next, then the stage is started
 * and the stage UIs are refreshed. The method also keeps the app running in the background,
 * creates a hidden VirtualPad controller registered as "UserController", and turns on sprite
 * shear.
 */
using UnityEngine;

public class SkillViewr : MonoBehaviour
{
	void Awake()
	{
		ApplicationConfig.ApplicationName = "SkillViewer";

		InitGameId();
		
		InitGameCamera();

		GameInfo gameInfo = GameInfo.GetGameInfo();
		
		InitPlayers();

		GameStage gameStage = GameStage.GetGameStage();
		gameStage.StartGameStage();


		StagePotionUi.StaticRefreshUi();
		StageSkillUis.StaticRefreshUi();

		Application.runInBackground = true;

		PrefabFactory prefabFactory  = PrefabFactory.GetFactory();
		GameObject controllerObj = prefabFactory.CreatePrefab( "VirtualPad" );
		SceneSystem.AddSystemObject( "UserController" , controllerObj );

		UserController userController = controllerObj.GetComponent<UserController>();
		userController.SetVisible ( false );

		SceneConfig sceneConfig = SceneConfig.GetSceneConfig();
		sceneConfig.SpriteIsShear = true;
	}





	private void InitGameId()
	{
		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();
		
		GameStage gameStage = GameStage.GetGameStage();
		if ( null == gameStage ) {
			return;
		}

		// An existing game id is kept, and the stage's TestGameId is used only when none is set.
		if ( null == gameId ) {
			GameInfo.SetCurrentGameId( gameStage.TestGameId.ToGameId() );
		}
	}

	private void InitGameCamera()
	{
		GameStage gameStage = GameStage.GetGameStage();
		if ( null == gameStage ) {
			return;
		}
		
		gameStage.InitCameras();
	}

	private void InitPlayers()
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		
		// team0
		PlayTeam team0 = playerManager.CreatePlayTeam( 0 );
		// CharacterSelector looks up this team 0 player id when it places its spawned character.
		Player player0 = team0.CreatePlayer( 100000000000 ) ;
		
		// team1
		PlayTeam team1 = playerManager.CreatePlayTeam( 1 );
		Player player1 = team1.CreatePlayer( 100000000001 );
	}
}
