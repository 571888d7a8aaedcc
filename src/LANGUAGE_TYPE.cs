/// <summary>
/// The languages the game's texts come in, named by their three-letter codes (GameInfo.Language);
/// TypeCount is the number of languages.
/// </summary>
public enum LANGUAGE_TYPE
{
    kor,
    eng,
    jpn,
    TypeCount,
}
