/*
 * Shows a typed channel number on the channel button's label, or the localized
 * ManualMatchingGuideText when the text is empty.
 */
using UnityEngine;

public class Dialog_InputRaidChannel : DialogBase
{
	// Settings.
	public string ManualMatchingGuideText = string.Empty;

	public Dialog_InputRaidChannel() {
	}

	public void SetChannelText(string channelText) {
		if (channelText == string.Empty) {
			TextMeshSetter.SetText(transform, "ChannelButton/ChannelText"
					, MultiLanguage.ToText(gameObject, ManualMatchingGuideText));
		}
		else {
			TextMeshSetter.SetText(transform, "ChannelButton/ChannelText", channelText);
		}
	}
}
