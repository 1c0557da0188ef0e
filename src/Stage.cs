/// <summary>
/// Stage identifiers; the 2D entries start at 20, leaving values 14 to 19 unassigned.
/// </summary>
public enum Stage
{
	NONE,
	START,
	TITLE,
	OUTSKIRTS,
	SEWERS,
	JUNKTOWN,
	CONSTRUCTION,
	FACTORY,
	SUBWAY,
	STADIUM,
	STREETS,
	POOL,
	ROOM21,
	BALLROOM,
	OUTSKIRTS_2D = 20,
	POOL_2D,
	SEWERS_2D,
	ROOM21_2D,
	STREETS_2D,
	SUBWAY_2D,
	FACTORY_2D
}
