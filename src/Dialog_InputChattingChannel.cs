/*
 * Shows the typed chat channel number on the channel button's label, or the localized guide text
 * while the text is empty.
 */
using UnityEngine;

public class Dialog_InputChattingChannel : DialogBase {
	// Settings.
	public string ManualMatchingGuideText = string.Empty;

	public Dialog_InputChattingChannel() {
	}

	public void SetChannelText(string channelText) {
		if (channelText == string.Empty) {
			TextMeshSetter.SetText(transform
					, "ChannelInputButton/ChannelText"
					, MultiLanguage.ToText(gameObject, ManualMatchingGuideText));
		}
		else {
			TextMeshSetter.SetText(transform, "ChannelInputButton/ChannelText", channelText);
		}
	}
}
