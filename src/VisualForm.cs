/// <summary>
/// Visual representation kinds: SPRITE at zero and MODEL at one.
/// </summary>
public enum VisualForm
{
	SPRITE,
	MODEL
}
