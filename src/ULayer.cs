/// <summary>
/// Unity layer indices as integer constants. DEFAULT and WORLD_BACK share 0, and PLAYER0 to PLAYER3
/// map to 20 to 23. Values must stay within Unity's 0 to 31 layer range.
/// </summary>
public static class ULayer
{
	public const int DEFAULT = 0;

	public const int WORLD_BACK = 0;

	public const int UI_BACK = 9;

	public const int GAMEPLAY = 8;

	public const int UI_FRONT = 5;

	public const int LOADING_SCREEN = 10;

	public const int UBER_DIALOG = 11;

	public const int GAMEPLAY_ALT = 12;

	public const int DYNAMIC_SHADOWS = 13;

	public const int BACKGROUND1 = 14;

	public const int BACKGROUND2 = 15;

	public const int BACKGROUND3 = 16;

	public const int KO_CAM_BG = 17;

	public const int PLAYER0 = 20;

	public const int PLAYER1 = 21;

	public const int PLAYER2 = 22;

	public const int PLAYER3 = 23;
}
