/// <summary>
/// Save data sections, numbered from ALL at zero through SLOWFLUSH at seven.
/// </summary>
public enum SaveDataPart
{
	ALL,
	PROGRESS,
	INPUT,
	CONFIG,
	RESUMESTATE,
	RESUMESTATE_USERID,
	RESUMESTATE_USERID_CLEAR,
	SLOWFLUSH
}
