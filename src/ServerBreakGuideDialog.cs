using UnityEngine;

/// <summary>
/// Notice of a coming server maintenance; the owner fills GuideLine/GuideText from GuideTextFormat.
/// OK closes it.
/// </summary>
public class ServerBreakGuideDialog : DialogCloseSelf
{
	/// <summary>
	/// Text (or multi-language key text) with {0} for the time left and {1} for the duration.
	/// </summary>
	public string GuideTextFormat = string.Empty;
}
