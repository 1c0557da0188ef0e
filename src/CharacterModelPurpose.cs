/// <summary>
/// Purposes for a character model, implicitly numbered 0 to 5 in order.
/// </summary>
public enum CharacterModelPurpose : int
{
	CHARACTER_SELECT,
	COMIC,
	RESULT_SCREEN_WINNER,
	CHALLENGE,
	UNLOCK_SCREEN,
	UNLOCK_SKIN_SCREEN
}
