using System;

/// <summary>
/// One line of dialogue in a comic panel: who says it and which of the comic's dialogue texts it
/// shows. The texts live in the Dialogue sheet under the comic's code ("12.pre"), one row per
/// Line number; dialogueLink.lineIndex is that number.
/// </summary>
[Serializable]
public struct ComicLine {

	[Serializable]
	public struct DialogueLink {
		public int lineIndex;
	}

	/// <summary>
	/// NONE shows the text without a name or portrait.
	/// </summary>
	public Speaker speaker;
	public DialogueLink dialogueLink;
}
