using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A page of option rows under tfBars, each offsetBars below the last; the cursor steps through
/// the rows and left/right changes the focused one. Apply sets the video settings.
/// </summary>
public class ScreenOptions : ScreenBase
{
	public Transform tfBars;
	public LLButton btApply;
	public OptionsBar pfBarButton;
	public OptionsBar pfBarToggle;
	public OptionsBar pfBarImageToggle;
	public OptionsBar pfBarSlider;
	public OptionsBarInputConfig pfBarInputConfig;

	/// <summary>
	/// NonSerialized keeps these out of scene and prefab data, so each instance starts with this
	/// offset and an empty list.
	/// </summary>
	[System.NonSerialized]
	public Vector3 offsetBars = new Vector3(0f, -42f, 0f);

	[System.NonSerialized]
	public List<OptionsBar> optionBars = new List<OptionsBar>();

	public override void OnOpen(ScreenType screenTypePrev)
	{
		// Apply hides itself once the config is applied, and it starts hidden on every open.
		btApply.onClick = delegate(int playerNr) {
			UIScreen.UpdateToConfig();
			btApply.gameObject.SetActive(false);
		};
		btApply.gameObject.SetActive(false);
		base.OnOpen(screenTypePrev);
	}

	public override void UpdateText()
	{
		btApply.SetTextCode("OPTIONS_BT_APPLY");
	}

	public OptionsBar AddBar(OptionsBarType barType, string text, Msg msg)
	{
		return AddBar(barType, text, ConfigVar.NONE, null, msg);
	}

	public OptionsBar AddBar(OptionsBarType barType, string text, ConfigVar configVar, List<string> enumValues = null)
	{
		return AddBar(barType, text, configVar, enumValues, Msg.NONE);
	}

	/// <summary>
	/// Toggle, enum and language bars share the toggle prefab; any type not listed gets the button
	/// prefab.
	/// </summary>
	private OptionsBar AddBar(OptionsBarType barType, string text, ConfigVar configVar, List<string> enumValues, Msg msg)
	{
		OptionsBar pf;
		switch (barType) {
		case OptionsBarType.TOGGLE:
		case OptionsBarType.ENUM:
		case OptionsBarType.ENUM_LANGUAGE:
			pf = pfBarToggle;
			break;
		case OptionsBarType.IMAGE_TOGGLE:
			pf = pfBarImageToggle;
			break;
		case OptionsBarType.SLIDER:
			pf = pfBarSlider;
			break;
		case OptionsBarType.INPUT_CONFIG:
			pf = pfBarInputConfig;
			break;
		default:
			pf = pfBarButton;
			break;
		}
		OptionsBar bar = Instantiate(pf, tfBars, false);
		bar.barType = barType;
		// Count is read before the Add below, so bar n sits at n times the offset: the third bar
		// at (0, -84, 0).
		bar.transform.localPosition = offsetBars * optionBars.Count;
		// With no values given, the bar keeps the prefab's enum list and size.
		if (enumValues != null) {
			bar.enumTextCodes = enumValues;
			bar.enumSize = enumValues.Count;
		}
		optionBars.Add(bar);
		bar.Init(text, configVar, msg);
		return bar;
	}

	/// <summary>
	/// The index is the order of adding; one out of range throws.
	/// </summary>
	public void SetBarText(int index, string text)
	{
		optionBars[index].SetText(text);
	}

	public void ResetAllToDefault()
	{
		foreach (OptionsBar bar in optionBars) {
			bar.ResetToDefault();
		}
	}

	public void AddController(InputConfigController inputConfigController)
	{
		foreach (OptionsBar bar in optionBars) {
			OptionsBarInputConfig barInput = bar as OptionsBarInputConfig;
			if (barInput != null) {
				barInput.AddController(inputConfigController);
			}
		}
	}

	public void RemoveController(InputConfigController inputConfigController)
	{
		foreach (OptionsBar bar in optionBars) {
			OptionsBarInputConfig barInput = bar as OptionsBarInputConfig;
			if (barInput != null) {
				barInput.RemoveController(inputConfigController);
			}
		}
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		foreach (OptionsBar bar in optionBars) {
			bar.GetControls(ref list, curFocus, cursor);
		}
		if (btApply.gameObject.activeSelf) {
			list.Add(btApply);
		}
	}

	public override bool DirectMove(Vector2 move, LLClickable curFocus, bool shouldMove)
	{
		// Only moves that lean horizontal are taken, ties included; others return false and are
		// left to the cursor.
		if (move.x == 0f || Mathf.Abs(move.y) > Mathf.Abs(move.x)) {
			return false;
		}
		foreach (OptionsBar bar in optionBars) {
			// Sliders react on every call, other bars only when shouldMove is set; the first bar
			// that handles it ends the search.
			if (bar.barType == OptionsBarType.SLIDER ? bar.DirectMove(move.x, curFocus) : (shouldMove && bar.DirectMove(move.x, curFocus))) {
				return true;
			}
		}
		return false;
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// Null when no bar offers focus or there are no bars.
		foreach (OptionsBar bar in optionBars) {
			LLClickable focus = bar.GetDefaultFocus(cursor);
			if (focus != null) {
				return focus;
			}
		}
		return null;
	}
}
