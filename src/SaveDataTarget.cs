/// <summary>
/// Save destination options, with SKIP_WHEN_OFFLINE as the zero default value.
/// </summary>
public enum SaveDataTarget
{
	SKIP_WHEN_OFFLINE,
	MACHINE_WHEN_OFFLINE,
	MACHINE
}
