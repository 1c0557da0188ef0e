/// <summary>
/// Three comic types, implicitly numbered 0, 1 and 2.
/// </summary>
public enum ComicType : int
{
	PREMATCH,
	POSTMATCH,
	NOMATCH
}
