using UnityEngine;

/// <summary>
/// The menus' pictures that depend on a character, a speaker or a story event, found by name in
/// the menu bundle.
/// </summary>
public class MenuAssetLinks : ScriptableObject
{
	public string characterPortraitPrefix = "_spritePortrait";
	public string storyPortraitPrefix = "_spriteStoryPortrait";
	public string eventBoxPrefix = "_spriteEventBox";

	public Sprite GetCharacterSelectionPortrait(Character character, bool locked)
	{
		return Assets.GetMenuSprite(characterPortraitPrefix + character + (locked ? "Locked" : string.Empty));
	}

	public Sprite GetStoryCharacterPortrait(Speaker speaker)
	{
		return Assets.GetMenuSprite(storyPortraitPrefix + speaker);
	}

	public Sprite GetEventBox(EventCode eventCode)
	{
		return Assets.GetMenuSprite(eventBoxPrefix + eventCode);
	}

	public Sprite GetEventBoxHover(EventCode eventCode)
	{
		return Assets.GetMenuSprite(eventBoxPrefix + eventCode + "Hover");
	}
}
