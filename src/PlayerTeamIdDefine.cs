/// <summary>
/// Team id constants: -1 is undefined, user teams start at 0, and unshared teams start at 10000.
/// </summary>
public class PlayerTeamIdDefine
{
	public const int UndefinedTeam = (-1);
	public const int UserTeamBase = 0;
	public const int UserTeam0 = 0;
	public const int UserTeam1 = 1;

	public const int UnsharedTeamBase = 10000;
	public const int UnsharedTeam0 = 10000;
	public const int UnsharedTeam1 = 10001;
}
