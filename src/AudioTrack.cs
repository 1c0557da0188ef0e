/// <summary>
/// Numbers the music tracks 1 to 20, with MAX at 21 one past the last.
/// </summary>
public enum AudioTrack
{
	/// <summary>
	/// NONE at 0 is what an uninitialized AudioTrack field holds.
	/// </summary>
	NONE						= 0,
	SCREAM 						= 1,
	HEADBANGEREN 				= 2,
	RUINER 						= 3,
	KILLA_SWING 				= 4,
	DIAL_HOP 					= 5,
	URABON 						= 6,
	DECIBLE 					= 7,
	ORDINARY_DAYS 				= 8,
	ORDINARY_DAYS_V2 			= 9,
	BEVERLY_CHILLS				= 10,
	THUGGIN						= 11,
	X							= 12,
	CHAMPTHEM					= 13,
	DOMINATOR					= 14,
	WHIPZ						= 15,
	NASTY_LOVERS				= 16,
	SHRED						= 17,
	AINT_NOTHIN_LIKE_A_FUNKY_BEAT =	18,
	SNIBBIT						= 19,
	JUNGAAA						= 20,
	MAX 						= 21
}
