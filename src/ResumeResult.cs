/// <summary>
/// Resume results; RESUME is 0, so it is the default value.
/// </summary>
public enum ResumeResult : int
{
	RESUME		= 0,
	DONT_RESUME	= 1,
	OTHER_USER	= 2
}
