/*
 * Turns a cinema prefab's object name, split on underscores, into a GameId and a StoryData;
 * tutorial prefabs give null from both. Character-story names hold battle, difficulty, chapter and
 * stage in tokens 0 to 3, and ownerless-story names hold them one token later. ToStoryData reuses
 * ToGameId and reads the story type from the last token.
 */
using UnityEngine;

/// <summary>
/// Cinema 프리팹에 저장된 정보를 읽어옴
/// 캐릭터 스토리의 식별정보는 게임정보 식별자와 같음.
/// </summary>
public class CinemaPrefabInfo : MonoBehaviour
{
	public enum STORAGE_TYPE
	{
		TUTORIAL,
		CHARACTER_STORY,
		OWNERLESS_STORY,
	}
	public STORAGE_TYPE StorageType;

	/// <summary>
	/// cinema prefab info 정보를 GameId 포맷으로 변경함.
	/// </summary>
	/// <returns>The game identifier.</returns>
	public GameInfo.GameId ToGameId()
	{
		if (StorageType == STORAGE_TYPE.TUTORIAL)
		{
			return null;
		}
		GameInfo.GameId gameId = new GameInfo.GameId();
		string[] splitName = gameObject.name.Split('_');
		string shortBattleId = string.Empty;
		string gameDifficulty = string.Empty;
		string chapterId = string.Empty;
		string gameStage = string.Empty;
		if (StorageType == STORAGE_TYPE.CHARACTER_STORY)
		{
			// A name with fewer tokens than this layout needs throws IndexOutOfRangeException.
			shortBattleId = splitName[0];
			gameDifficulty = splitName[1];
			chapterId = splitName[2];
			gameStage = splitName[3];
		}
		else if (StorageType == STORAGE_TYPE.OWNERLESS_STORY)
		{
			shortBattleId = splitName[1];
			gameDifficulty = splitName[2];
			chapterId = splitName[3];
			gameStage = splitName[4];
		}

		ServerDefine.SHORT_BATTLE_ID shortBattleIdEnum = EnumTryParse.TryParse<ServerDefine.SHORT_BATTLE_ID>(typeof(ServerDefine.SHORT_BATTLE_ID), shortBattleId);
		LevelDesign.GAME_DIFFICULTY_TYPE gameDifficultyEnum = EnumTryParse.TryParse<LevelDesign.GAME_DIFFICULTY_TYPE>(typeof(LevelDesign.GAME_DIFFICULTY_TYPE), gameDifficulty);
		int gameStageIndexId = 0;
		// If the stage token is not a number, the result is null, and ToStoryData then stores a
		// null GameId.
		if (int.TryParse(gameStage, out gameStageIndexId) == false)
		{
			return null;
		}

		gameId.BattleId = shortBattleIdEnum.ToString() + "_battle";
		gameId.ChapterId = chapterId;
		gameId.Difficulty = gameDifficultyEnum;
		// The stage number in the name is 1-based, so a stage token of "3" becomes StageIndexId 2.
		gameId.StageIndexId = gameStageIndexId - 1;
		return gameId;
	}

	/// <summary>
	/// cinema prefab info 정보를 StorySchema.StoryData 정보로 변경함
	/// </summary>
	public StorySchema.StoryData ToStoryData()
	{
		if (StorageType == STORAGE_TYPE.TUTORIAL)
		{
			return null;
		}
		StorySchema.StoryData storyData = new StorySchema.StoryData();
		storyData.StoryId = gameObject.name;

		string[] splitName = gameObject.name.Split('_');
		// The type is always the final token, whatever the storage type, so the name must end with
		// a STORY_TYPE name.
		string storyTypeString = splitName[splitName.Length - 1];
		StorySchema.STORY_TYPE storyType = EnumTryParse.TryParse<StorySchema.STORY_TYPE>(typeof(StorySchema.STORY_TYPE), storyTypeString);
		storyData.StoryType = storyType;
		storyData.GameId = ToGameId();

		return storyData;
	}
}
