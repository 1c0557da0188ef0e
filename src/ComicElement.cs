/// <summary>
/// Comic elements ACTOR, PROP and CAMERA, with NONE last at 3.
/// </summary>
public enum ComicElement
{
	ACTOR		= 0,
	PROP		= 1,
	CAMERA		= 2,
	NONE		= 3
}
