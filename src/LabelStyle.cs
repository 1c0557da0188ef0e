/// <summary>
/// Label styles, holding only DEFAULT at 0.
/// </summary>
public enum LabelStyle : int
{
	DEFAULT	= 0
}
