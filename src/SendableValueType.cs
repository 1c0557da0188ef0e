/// <summary>
/// Marker kinds for sendable data: plain value, list start or separator, header open or close.
/// </summary>
public enum SendableValueType
{
	VALUE,
	LIST_START,
	LIST_SEPARATOR,
	HEADER_OPEN,
	HEADER_CLOSE
}
