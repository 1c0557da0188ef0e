/// <summary>
/// Names five box types, from MOVEBOX at 0 to OTHER at 4.
/// </summary>
public enum BoxType : int
{
	MOVEBOX				= 0,
	HITBOX				= 1,
	HURTBOX				= 2,
	BALLBOX				= 3,
	OTHER				= 4,
}
