/// <summary>
/// Variants DEFAULT to MODEL_ALT_CORPSE run 0 to 12, so _MAX, at 13, is their count.
/// </summary>
public enum CharacterVariant : int
{
	DEFAULT			= 0,
	ALT0			= 1,
	ALT1			= 2,
	ALT2			= 3,
	ALT3			= 4,
	ALT4			= 5,
	ALT5			= 6,
	ALT6			= 7,
	STATIC_ALT		= 8,
	MODEL_ALT		= 9,
	MODEL_ALT2		= 10,
	CORPSE			= 11,
	MODEL_ALT_CORPSE= 12,
	_MAX			= 13
}
