/// <summary>
/// Six match stat categories: local Played, Won and Lost, then their global counterparts.
/// </summary>
public enum StatMatchType
{
	Played,
	Won,
	Lost,
	Global_Played,
	Global_Won,
	Global_Lost
}
