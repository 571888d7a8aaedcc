/// <summary>
/// Puzzle chain kind of a character. Its values are only numbers that the character data and
/// CombinePuzzleAutoGenSetting match on; the data gives them by number.
/// </summary>
public enum CHAIN_CHARACTER_TYPE
{
}
