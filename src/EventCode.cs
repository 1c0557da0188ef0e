/// <summary>
/// Event codes run from 1 to 23 after NONE at 0.
/// </summary>
public enum EventCode : int
{
	NONE					= 0,

	INTRO					= 1,

	RENEGADES				= 2,
	CHALLENGER				= 3,
	TRI_GOVERNMENT			= 4,
	STREET_SHOWDOWN			= 5,
	CITYNETICS				= 6,
	MISTAKEN				= 7,
	OFFER					= 8,
	MIXTAPE					= 9,
	ENQUIRY					= 10,
	MEETING_OF_STYLES		= 11,
	TERRITORY				= 12,
	GETTING_UP				= 13,
	SQUAD					= 14,
	TESTS					= 15,
	BUSTIN_OUT				= 16,
	RIVALS					= 17,
	PAYBACK					= 18,
	SAFETY_LEAGUE			= 19,
	ROUND1_MATCH1			= 20,
	ROUND1_MATCH2			= 21,
	ROUND2					= 22,
	BOSS					= 23,
	/// <summary>
	/// _MAX has no written value, so it takes 24, one more than BOSS.
	/// </summary>
	_MAX
}
