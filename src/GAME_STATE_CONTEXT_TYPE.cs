/// <summary>
/// Kind of game the stage's state context runs.
/// </summary>
public enum GAME_STATE_CONTEXT_TYPE
{
    GAME_STATE_CONTEXT_NONE,
    GAME_STATE_CONTEXT_STAGE,
    GAME_STATE_CONTEXT_TROOP_BATTLE,
}
