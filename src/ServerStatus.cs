/// <summary>
/// Server lifecycle states; NONE is zero, so unset fields read NONE.
/// </summary>
public enum ServerStatus
{
	NONE,
	STOPPED,
	INITED,
	STARTED
}
