/// <summary>
/// Two box attack types: OTHER at 0, the default, and BUNT.
/// </summary>
public enum BoxAttackType : int
{
	OTHER			= 0,
	BUNT			= 1
}
