/// <summary>
/// Four busy states, from NONE at 0 through FAILED at 3.
/// </summary>
public enum BusyState : int
{
	NONE 		= 0,
	BUSY		= 1,
	DONE		= 2,
	FAILED		= 3
}
