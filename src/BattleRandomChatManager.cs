/*
 * Every so often makes one living character that has chat lines speak a random line.
 * UpdateRandomChat is driven by the caller's deltaTime: the first call after each chat picks a
 * delay within TimeCycleRange, and later calls wait until the accumulated time reaches it, then
 * chat and start over. InitRandomChatManager must run first to load the eligible character names,
 * or chatting is skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleRandomChatManager : MonoBehaviour
{

	public Vector2 TimeCycleRange = Vector2.zero;

	/// <summary>
	/// True while a delay has been picked and is being waited out.
	/// </summary>
	bool Choosed = false;
	float ChoosedChatTime = 0.0f;

	bool Paused = false;
	float AccTime = 0.0f;

	List<string> RandomChatCharacters = null;

	public void InitRandomChatManager() {
		BattleRandomChatSchema battleRandomChatSchema = ManualFactory.GetFactory().FindPrefabComponent<BattleRandomChatSchema>("BattleRandomChatSchema");
		if(null == battleRandomChatSchema)
		{
			return;
		}

		RandomChatCharacters = battleRandomChatSchema.GatherRandomChatCharacters();
	}

	public void UpdateRandomChat(float deltaTime)
	{
		if(Paused)
		{
			return;
		}

		// Time keeps accumulating on the call that picks the delay, so that frame counts toward
		// it.
		AccTime += deltaTime;

		if(!Choosed)
		{
			ChooseRrandomChatTime();
			Choosed = true;
			return;
		}

		if(ChoosedChatTime <= AccTime)
		{
			ChatRandomCharacter();
			AccTime = 0.0f;
			Choosed = false;
			return;
		}

		return;
	}

	public void Pause(bool pause)
	{
		Paused = pause;
	}

	void ChooseRrandomChatTime()
	{
		// Float Random.Range may return either bound.
		ChoosedChatTime = Random.Range(TimeCycleRange.x, TimeCycleRange.y);
	}

	void ChatRandomCharacter()
	{
		if(null == RandomChatCharacters)
		{
			return ;
		}

		SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
		List<Character> characterList = spawnedCharacters.GetAllCharacters();

		List<Character> possibleSpeechSpawnedCharacters = new List<Character>();
		// Eligible characters are non-null, alive and have a CharacterInfoName in the schema's
		// character list.
		foreach(Character character in characterList)		
		{
			if(null == character)
			{
				continue;
			}

			if(true == character.IsDead())
			{
				continue;
			}

			if(-1 == RandomChatCharacters.FindIndex(x => x == character.CharacterGameData.CharacterInfoName))
			{
				continue;
			}

			possibleSpeechSpawnedCharacters.Add(character);
		}

		if(0 == possibleSpeechSpawnedCharacters.Count)
		{
			return;
		}

		// Choose from possibleSpeechSpawnedCharacters
		int nRnd = Random.Range(0, possibleSpeechSpawnedCharacters.Count);
		Character choosedCharacter = possibleSpeechSpawnedCharacters[nRnd];

		BattleRandomChatSchema battleRandomChatSchema = ManualFactory.GetFactory().FindPrefabComponent<BattleRandomChatSchema>("BattleRandomChatSchema");
		if(null == battleRandomChatSchema)
		{
			return;
		}

		// An empty string, as returned when nothing matches, means no speech.
		string randomText = battleRandomChatSchema.ChooseRandomChat(choosedCharacter.CharacterGameData.PrefabCharacterInfo);
		if( string.Empty == randomText )
		{
			return;
		}

		choosedCharacter.SpeakTalkText(randomText);		
	}
};
