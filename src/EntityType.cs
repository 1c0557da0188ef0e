/// <summary>
/// Entity types, with NO_TYPE at 0 as the default value.
/// </summary>
public enum EntityType : int
{
	NO_TYPE				= 0,
	PLAYER				= 1,
	BALL				= 2,
	ITEM				= 3,
	CORPSE				= 4,
	EFFECT				= 5,
	OTHER				= 6
}
