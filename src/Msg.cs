/// <summary>
/// Message codes, grouped in numbered blocks with gaps between them so that each kind of message
/// keeps its own range.
/// </summary>
public enum Msg : int
{
	NONE							= 0,

	/// <summary>
	/// Generic flow messages take 1 to 5.
	/// </summary>
	QUIT							= 1,
	BACK							= 2,
	START							= 3,
	DONE							= 4,
	ABORT							= 5,

	/// <summary>
	/// Menu selections take 10 to 39; SHOW_FIRST_TIME_PROMPT at 38 sits among them.
	/// </summary>
	SEL_ONLINE						= 10,
	SEL_VERSUS						= 11,
	SEL_SINGLE						= 12,
	SEL_OPTIONS						= 13,
	SEL_UNLOCKS						= 14,
	SEL_QUICKMATCH					= 15,
	SEL_HOSTGAME					= 16,
	SEL_CHALLENGE					= 17,
	SEL_STORY						= 18,
	SEL_TRAINING 					= 19,
	SEL_TUTORIAL 					= 20,
	SEL_BASIC						= 21,
	SEL_ADVANCED					= 22,
	SEL_CREDITS						= 23,
	SEL_ROYALE						= 24,
	SEL_1V1							= 25,
	SEL_TEAMS						= 26,
	SEL_VOLLEY						= 27,
	SEL_STRIKERS					= 28,
	SEL_GAME						= 29,
	SEL_INPUT						= 30,
	SEL_AUDIO						= 31,
	SEL_VIDEO						= 32,
	SEL_CHARACTERS					= 33,
	SEL_MODES						= 34,
	SEL_STAGES						= 35,
	SEL_SKINS						= 36,
	SEL_MUSICS						= 37,
	SHOW_FIRST_TIME_PROMPT			= 38,
	SEL_RANKED						= 39,

	/// <summary>
	/// Selections on a chosen item take 50 to 72, with 62 to 65 unused.
	/// </summary>
	SEL_CHAR						= 50,
	SEL_READY						= 51,
	SEL_EJECT						= 52,
	SEL_CPU							= 53,
	SEL_CPU_LEVEL					= 54,
	SEL_SKIN						= 55,
	SEL_TEAM						= 56,
	SEL_USER						= 57,
	SEL_MODE						= 58,
	SEL_RESET						= 59,
	SEL_SETTING						= 60,
	SEL_INVITE						= 61,
	SEL_STAGE						= 66,
	SEL_DEFAULT						= 67,
	SEL_APPLY						= 68,
	SEL_CONFIG						= 69,
	SEL_REMATCH						= 70,
	SEL_PLAYER						= 71,
	SEL_MUSIC						= 72,

	/// <summary>
	/// PLAY_MUSIC takes 73, directly after that block.
	/// </summary>
	PLAY_MUSIC						= 73,

	/// <summary>
	/// Hover messages take 90 to 94.
	/// </summary>
	HOVER_CHAR						= 90,
	HOVER_SKIN						= 91,
	HOVER_MODE						= 92,
	HOVER_STAGE						= 93,
	HOVER_MUSIC						= 94,

	/// <summary>
	/// In-game messages take 100 to 105.
	/// </summary>
	GAME_SPAWN_BALL					= 100,
	GAME_RESPAWN_DEAD_PLAYERS		= 101,
	GAME_PAUSE						= 102,
	GAME_TIMEOUT					= 103,
	GAME_ACTIVATE_KO_CAMERA			= 104,
	GAME_TIMER_OFF					= 105,

	/// <summary>
	/// MP messages take 120 to 128.
	/// </summary>
	MP_PLAYER_CREATED				= 120,
	MP_PLAYER_CATCH_UP				= 121,
	MP_START_SYNC					= 122,
	MP_OUT_OF_SYNC					= 123,
	MP_DISCONNECTED					= 124,
	MP_PLATFORM_DISCONNECTED		= 125,
	MP_SYNC_CONTINUE				= 126,
	MP_ALL_READY					= 127,
	MP_START_GAME					= 128,

	/// <summary>
	/// PEER messages take 152 to 163, with 157 unused.
	/// </summary>
	PEER_SEL_EJECT					= 152,
	PEER_CHANGE_SETTING				= 153,
	PEER_SET_SETTINGS				= 154,
	PEER_SEL_RESET					= 155,
	PEER_SEL_STAGE					= 156,
	PEER_GAME_STOP					= 158,
	PEER_NEXT_BURST					= 159,
	PEER_GAME_DONE					= 160,
	PEER_GAME_ABORT					= 161,
	PEER_REMATCH					= 162,
	PEER_LOBBY_STATE				= 163,

	/// <summary>
	/// COUNTDOWN messages take 170 to 173.
	/// </summary>
	COUNTDOWN_13					= 170,
	COUNTDOWN_DONE					= 171,
	COUNTDOWN_ASK					= 172,
	COUNTDOWN_REPLY					= 173,

	/// <summary>
	/// P2P messages take 180 to 191, with P2P_REJOIN alone at 195.
	/// </summary>
	P2P_ASK_JOIN					= 180,
	P2P_JOIN_ACCEPTED				= 181,
	P2P_JOIN_DENIED					= 182,
	P2P_PLAYER_JOINED				= 183,
	P2P_PING						= 184,
	P2P_PONG						= 185,
	P2P_READY						= 186,
	P2P_STATE_COMPARE				= 187,
	P2P_SOON_FRAME					= 188,
	P2P_TIME_ALIGN					= 189,
	P2P_TIMED						= 190,
	P2P_SYNC						= 191,
	P2P_REJOIN						= 195,

	/// <summary>
	/// IR messages take 230 to 232.
	/// </summary>
	IR_JOIN_INVITE					= 230,
	IR_HOST_PLAY_TOGETHER			= 231,
	IR_RESUME_FROM_TERMINATED		= 232
}
