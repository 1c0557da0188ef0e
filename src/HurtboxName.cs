/// <summary>
/// Hurtbox names 0 to 2, then NONE at 3 and MAX at 4.
/// </summary>
public enum HurtboxName : int
{
	NORMAL			= 0,
	HALF_CROUCH		= 1,
	CROUCH			= 2,
	NONE			= 3,
	MAX				= 4
}
