using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 스토리 정의에 필요한 데이터
/// </summary>
public class StorySchema : MonoBehaviour 
{
	/// <summary>
	/// 스토리 진행 시점
	/// </summary>
	public enum STORY_TYPE
	{
		Before,
		Enter,
		Boss,
		Exit,
		After,
	}

	[System.Serializable]
	public class StoryData
	{
		public string StoryId;
		public STORY_TYPE StoryType;
		public GameInfo.GameId GameId = new GameInfo.GameId();
	}
	public List<StoryData> StoryList = new List<StoryData>();

	/// <summary>
	/// 팩토리에 저장된 csutil prefab 정보를 가지고 주어진 타입의 스토리를 읽어옴. 기존 설정을 클리어 하고 새로 읽음.
	/// </summary>
	/// <param name="storageType">Storage type.</param>
	public void LoadFromCinemaFactory(CinemaPrefabInfo.STORAGE_TYPE storageType)
	{
		StoryList.Clear();
		List<PrefabInfo> finds = CinemaFactory.GetFactory().LoadAll();

		foreach (PrefabInfo prefabInfo in finds)
		{
			CinemaPrefabInfo cinemaPrefabInfo = prefabInfo.Prefab.GetComponent<CinemaPrefabInfo>();
			if (cinemaPrefabInfo == null)
			{
				continue;
			}
			
			if (cinemaPrefabInfo.StorageType != storageType)
			{
				continue;
			}
		
			StoryData storyData = cinemaPrefabInfo.ToStoryData();
			if (storyData == null)
			{
				continue;
			}
			
			StoryList.Add(storyData);
		}
	}

	/// <summary>
	/// storySchema 프리팹 이름으로 StoryData를 찾음
	/// </summary>
	/// <returns>The story.</returns>
	/// <param name="storyId">Story identifier.</param>
	public static StoryData FindStory(string schemaName, string storyId)
	{
		StorySchema storySchema = ManualFactory.GetFactory().FindPrefabComponent<StorySchema>(schemaName);
		// Returns the first match, or null. Duplicate ids in the schema hide each other.
		StoryData findData = storySchema.StoryList.Find(x => x.StoryId == storyId);
		return findData;
	}

	/// <summary>
	/// storySchema 프리팹 이름으로 StoryData를 찾음
	/// FindStory("battle / chapter / stage / type") 과 동일함
	/// </summary>
	/// <returns>The story.</returns>
	/// <param name="storyId">Story identifier.</param>
	public static StoryData FindStory(string schemaName, GameInfo.GameId gameId, STORY_TYPE storyType)
	{
		StorySchema storySchema = ManualFactory.GetFactory().FindPrefabComponent<StorySchema>(schemaName);
		// GameId and type together are expected to be unique; only the first match is used.
		StoryData findData = storySchema.StoryList.Find(x => x.StoryType == storyType && x.GameId.IsEqual(gameId) == true);
		return findData;
	}
}
