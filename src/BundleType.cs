/// <summary>
/// Names the bundle types 1 to 8, with NONE at 0 as the default.
/// </summary>
public enum BundleType
{
	NONE				= 0,
	MENU				= 1,
	GAME				= 2,
	MODELS				= 3,
	CHARACTER			= 4,
	STAGE				= 5,
	MUSIC				= 6,
	SCRIPTABLE_OBJECTS	= 7,
	STORY				= 8,
}
