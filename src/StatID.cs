/// <summary>
/// Statistic identifiers with none at -1, so numMatchesPlayed is 0 and max is 72, which equals the
/// count of real stats and can serve as an array length. The local played, won and lost groups each
/// hold eleven per-character entries ending with RANDOM. The global won and lost groups hold ten,
/// without RANDOM. So an offset from one group's first entry does not land on the same character in
/// every group. Inserting or reordering entries shifts all later values and max.
/// </summary>
public enum StatID
{
	none = -1,
	numMatchesPlayed,
	numMatchesWon,
	numMatchesLost,
	currentVictoryStreak,
	highestVictoryStreak,
	numMatchesPlayed_KID,
	numMatchesPlayed_ROBOT,
	numMatchesPlayed_CANDY,
	numMatchesPlayed_BOOM,
	numMatchesPlayed_CROC,
	numMatchesPlayed_PONG,
	numMatchesPlayed_BOSS,
	numMatchesPlayed_COP,
	numMatchesPlayed_ELECTRO,
	numMatchesPlayed_SKATE,
	numMatchesPlayed_RANDOM,
	numMatchesWon_KID,
	numMatchesWon_ROBOT,
	numMatchesWon_CANDY,
	numMatchesWon_BOOM,
	numMatchesWon_CROC,
	numMatchesWon_PONG,
	numMatchesWon_BOSS,
	numMatchesWon_COP,
	numMatchesWon_ELECTRO,
	numMatchesWon_SKATE,
	numMatchesWon_RANDOM,
	numMatchesLost_KID,
	numMatchesLost_ROBOT,
	numMatchesLost_CANDY,
	numMatchesLost_BOOM,
	numMatchesLost_CROC,
	numMatchesLost_PONG,
	numMatchesLost_BOSS,
	numMatchesLost_COP,
	numMatchesLost_ELECTRO,
	numMatchesLost_SKATE,
	numMatchesLost_RANDOM,
	lastMatchCompleted,
	numOfDisconnects,
	global_NumMatchesPlayed,
	global_NumMatchesPlayed_KID,
	global_NumMatchesPlayed_ROBOT,
	global_NumMatchesPlayed_CANDY,
	global_NumMatchesPlayed_BOOM,
	global_NumMatchesPlayed_CROC,
	global_NumMatchesPlayed_PONG,
	global_NumMatchesPlayed_BOSS,
	global_NumMatchesPlayed_COP,
	global_NumMatchesPlayed_ELECTRO,
	global_NumMatchesPlayed_SKATE,
	global_NumMatchesPlayed_RANDOM,
	global_NumMatchesWon_KID,
	global_NumMatchesWon_ROBOT,
	global_NumMatchesWon_CANDY,
	global_NumMatchesWon_BOOM,
	global_NumMatchesWon_CROC,
	global_NumMatchesWon_PONG,
	global_NumMatchesWon_BOSS,
	global_NumMatchesWon_COP,
	global_NumMatchesWon_ELECTRO,
	global_NumMatchesWon_SKATE,
	global_NumMatchesLost_KID,
	global_NumMatchesLost_ROBOT,
	global_NumMatchesLost_CANDY,
	global_NumMatchesLost_BOOM,
	global_NumMatchesLost_CROC,
	global_NumMatchesLost_PONG,
	global_NumMatchesLost_BOSS,
	global_NumMatchesLost_COP,
	global_NumMatchesLost_ELECTRO,
	global_NumMatchesLost_SKATE,
	max
}
