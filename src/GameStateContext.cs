/*
 * Base MonoBehaviour for game-state logic: it holds an integer state and its owning GameStage, and
 * offers overridable hooks whose defaults do nothing or return neutral values. Only
 * ChangeGameState(int) has real behaviour, and it runs the exit hook, the state change and the
 * enter hook in that order.
 */
using UnityEngine;

public class GameStateContext : MonoBehaviour {

	protected int				GameState;

	protected GameStage			OwnerGame;


	virtual public void ChangeGameStateByExternal(string gameState)
	{
	}

	/// <summary>
	/// OnExitGameState runs while GameState still holds the old value and OnEnterGameState sees the
	/// new one; passing the current value still runs both hooks.
	/// </summary>
	public void ChangeGameState(int gameState)
	{
		OnExitGameState();
		GameState = gameState;
		OnEnterGameState();
	}

	virtual public void ChangeGameState(string gameState)
	{
	}

	public void SetOwnerGame(GameStage ownerGame)
	{
		OwnerGame = ownerGame;
	}

	virtual public void InitContext()
	{
	}

	virtual public void StartContext()
	{
	}

	virtual public void OnEnterGameState()
	{
	}

	virtual public void UpdateGameState()
	{
	}

	virtual public void OnExitGameState()
	{
	}

	virtual public void OnMainCharacterIsControlling()
	{
	}

	virtual public bool IsUserControllerbaleGameState()
	{
		return false;
	}

	virtual public bool IsSkillUsefulState()
	{
		return false;
	}

	virtual public GAME_STATE_CONTEXT_TYPE GetContextType()
	{
		return GAME_STATE_CONTEXT_TYPE.GAME_STATE_CONTEXT_NONE;
	}

	virtual public void OnCharacterIsDead(ulong attackerCharacterId, Character victimCharacter)
	{
	}

	virtual public void AddExperienceByCharacter(Character victimCharacter)
	{

	}

	virtual public void InitColliders()
	{
	}

	/// <summary>
	/// Both ratio defaults are 1.0, so multiplying by them leaves a value unchanged.
	/// </summary>
	virtual public float GetPowerRatioToHpRefactor()
	{
		return 1.0f;
	}

	virtual public float GetRangeAttackDistanceRatioRefactor()
	{
		return 1.0f;
	}

	virtual public bool IsFixedZeroWall()
	{
		return false;
	}

	virtual public bool HasDefenseRatioToDiffLevel()
	{
		return true;
	}

	virtual public Player FindEnemyPlayer()
	{
		return null;
	}

	virtual public void OnStageEventButton(GuiButton button)
	{

	}

	virtual public int GetStageEarningGold()
	{
		return 0;
	}

	virtual public int GetPartCount()
	{
		return 0;
	}

	virtual public Spawner GetSpawner()
	{
		return null;
	}
}
