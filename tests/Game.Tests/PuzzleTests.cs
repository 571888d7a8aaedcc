using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Combine puzzle: the stand-alone puzzle scene, the block pipe as the battle drives it
/// (that pipe's layout is built here), and the simulated puzzle player.
/// </summary>
public class PuzzleTests
{
	static readonly string[] Trees = { "SkillTree_Knight", "SkillTree_Archer", "SkillTree_Magician" };

	/// <summary>
	/// A pipe under parent laid out as its prefab is (slots BlockPositions/Block0.. along x, a container
	/// prefab with its effect root and block slot), holding the three starting heroes' main skill trees
	/// (character ids 1, 2, 3, no characters).
	/// </summary>
	static CombinePuzzleBlockPipe Pipe(Transform parent, int slots)
	{
		GameObject container = new GameObject("PuzzleBlockContainer");
		Menus.Child(container, "EffectController/Block/BlockSlot/Slot0");
		container.AddComponent<CombinePuzzleBlockContainer>();
		container.SetActive(false);
		GameObject pipeObject = new GameObject("PuzzleBlockPipe");
		pipeObject.transform.parent = parent;
		for (int i = 0; i < slots; i++)
			Menus.Child(pipeObject, "BlockPositions/Block" + i).transform.position = new Vector3(i * 100, 0, 500);
		CombinePuzzleBlockPipe pipe = pipeObject.AddComponent<CombinePuzzleBlockPipe>();
		pipe.FullPipeBlockCount = slots;
		pipe.StartingPuzzleBlockCount = 3;
		pipe.PuzzleBlockContainerPrefab = container;
		pipe.DefaultNormalPuzzleBlockPrefab = new GameObject("Block");
		pipe.BlockButtonSize = new Vector3(90, 90, 10);
		pipe.BlockColors = new List<Color> { Color.red, Color.green, Color.blue };
		for (int i = 0; i < Trees.Length; i++)
			pipe.AddPuzzleSkillTree(null, (ulong)(i + 1), new CharacterInfo.SkillTreeData { SkillTreeName = Trees[i] }, null);
		return pipe;
	}

	/// <summary>The block counts of the containers in the pipe (the pool's active ones).</summary>
	static List<int> Blocks()
	{
		return Object.FindObjectOfType<CombinePuzzleBlockContainerPool>().ActiveContainers.Select(x => x.GetPuzzleBlockCount()).ToList();
	}

	/// <summary>The stand-alone puzzle scene (its shipped scene file, as `dotnet run --project stubs/Player -- CombinePuzzle` loads it) fills the pipe; `tap PuzzleButton` breaks the head container (not while breaking is paused) and new blocks come.</summary>
	[Fact]
	public void PuzzleSceneFillsThePipeAndATapBreaksTheHeadBlock()
	{
		using (new StandInClient())
		{
			Random.seed = 1;
			StandInPlayer.Program.RegisterScenes();
			Engine.LoadScene("CombinePuzzle");
			for (int i = 0; i < 10; i++)
				Engine.RunFrame(0.1f);
			Assert.Equal(5, Blocks().Sum());
			Assert.All(Blocks(), x => Assert.InRange(x, 1, Trees.Length));
			Assert.Contains("PuzzleBlockContainerPool: \"2\"", Views.Screen());

			List<int> before = Blocks();
			CombinePuzzleBlockPipe pipe = Object.FindObjectOfType<CombinePuzzleBlockPipe>();
			pipe.PauseBreakingBlock(true);
			Views.Tap("PuzzleButton");
			Assert.Equal(before, Blocks());
			pipe.PauseBreakingBlock(false);
			Views.Tap("PuzzleButton");
			Assert.Equal(before.Skip(1), Blocks());
			for (int i = 0; i < 20; i++)
				Engine.RunFrame(0.1f);
			Assert.True(Blocks().Sum() > before.Skip(1).Sum());
		}
	}

	/// <summary>The leader holds twice a member's share of the deck; a new leader takes it over.</summary>
	[Fact]
	public void LeaderWeightsTheDeckAndANewLeaderTakesItOver()
	{
		using (new StandInClient())
		{
			CombinePuzzleBlockPipe pipe = Pipe(null, 8);
			pipe.InitializeBlockDeck(0);
			Assert.Equal(new[] { 10, 5, 5 }, Enumerable.Range(0, 3).Select(i => pipe.RandomDeck.Count(x => x == i)));

			pipe.SetLeaderCharacter(3);
			Assert.Equal(new[] { 5, 5, 10 }, Enumerable.Range(0, 3).Select(i => pipe.RandomDeck.Count(x => x == i)));
		}
	}

	/// <summary>Skill_Block: extra blocks fill only the free slots, then merge into runs no longer than the team.</summary>
	[Fact]
	public void DirectBlocksFillFreeSlotsAndMergeUpToTheTeamSize()
	{
		using (new StandInClient())
		{
			CombinePuzzleBlockPipe pipe = Pipe(null, 4);
			pipe.InitializePuzzleBlockPipe();
			pipe.InitializeBlockDeck(0);
			pipe.PauseGeneratingBlock(true);

			pipe.GenerateDirectPuzzleBlock(2, 10);
			Assert.Equal(new[] { 1, 1, 1, 1 }, Blocks());
			for (int i = 0; i < 20; i++)
				pipe.UpdatePuzzleBlockPipe(0.1f);

			Assert.Equal(new[] { 1, 3 }, Blocks().OrderBy(x => x));
		}
	}

	/// <summary>The simulated player fires a chain once its goal of blocks is collected, and surplus blocks count toward the next goal.</summary>
	[Fact]
	public void SimulatedPlayerChainsAtItsGoalAndCarriesTheSurplus()
	{
		CombinePuzzleAutoGenSetting.ChainCharacterBlockGoal alwaysTwo = new CombinePuzzleAutoGenSetting.ChainCharacterBlockGoal();
		alwaysTwo.ChainBlockProbabilities = new List<float> { -1f, 2f };
		CombinePuzzleAutoGen.BlockStatus status = new CombinePuzzleAutoGen.BlockStatus();
		status.AddNewBlock(null);

		Assert.Equal(0, status.PopChainedBlockCount(alwaysTwo));
		for (int i = 0; i < 4; i++)
			status.AddNewBlock(null);
		Assert.Equal(2, status.PopChainedBlockCount(alwaysTwo));
		Assert.Equal(2, status.PopChainedBlockCount(alwaysTwo));
		Assert.Equal(0, status.PopChainedBlockCount(alwaysTwo));
		Assert.Equal(1, status.CombinedBlockCount);
	}
}
