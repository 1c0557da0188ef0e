/// <summary>
/// Reactions to a session change, with IGNORE as the zero default.
/// </summary>
public enum SessionChangedReaction
{
	IGNORE,
	UPDATE_SESSION,
	SMARTMATCHED
}
