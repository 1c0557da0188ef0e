/// <summary>How a selection is pressed.</summary>
public enum PressAction
{
	CLICK
}
