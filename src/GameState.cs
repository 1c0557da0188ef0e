/// <summary>
/// The states of the game's state machine (GameStates). A resume record stores the state as a
/// byte; NONE, the default, is no state at all.
/// </summary>
public enum GameState
{
	NONE,
	INTRO,
	TITLE,
	MENU,
	QUIT,
	LOBBY_LOCAL,
	LOBBY_ONLINE,
	LOBBY_CHALLENGE,
	LOBBY_STORY,
	LOBBY_TRAINING,
	LOBBY_TUTORIAL,
	GAME_INTRO,
	GAME,
	GAME_PAUSE,
	GAME_RESULT,
	CHALLENGE_LADDER,
	CHALLENGE_LOST,
	STORY_GRID,
	STORY_COMIC,
	OPTIONS_GAME,
	OPTIONS_INPUT,
	OPTIONS_AUDIO,
	OPTIONS_VIDEO,
	CREDITS,
	UNLOCKS
}
