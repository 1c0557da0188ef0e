// Stand-in for the SoundsGood audio plug-in (namespace MelenitasDev.SoundsGood): the game only names the namespace (its files import it and call nothing from it), so nothing plays.
namespace MelenitasDev.SoundsGood
{
	/// <summary>Holds the namespace: the game calls no member of the plug-in.</summary>
	internal static class SoundsGood { }
}
