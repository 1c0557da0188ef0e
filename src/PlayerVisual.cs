/// <summary>
/// Names of a player's visuals, as SetVisualModel and SetVisualSprite register them.
/// </summary>
public static class PlayerVisual
{
	public const string MAIN = "main";
}
