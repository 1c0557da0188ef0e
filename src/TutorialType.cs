/// <summary>
/// Tutorial variants: BASIC at zero and ADVANCED at one.
/// </summary>
public enum TutorialType
{
	BASIC,
	ADVANCED
}
