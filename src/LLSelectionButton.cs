using System;

/// <summary>
/// A button of a group of which one is selected (it keeps its hover looks): a click selects it, a
/// click on the selected one calls onClickWhenAlreadySelected instead. The group is the selection
/// buttons of the same screen with the same group number.
/// </summary>
public class LLSelectionButton : LLButton
{
	[NonSerialized]
	public ControlDelegate onClickWhenAlreadySelected;

	public int group;

	private bool selected;

	public void SetSelected(int playerNr = -1)
	{
		ScreenBase screen = GetComponentInParent<ScreenBase>();
		LLSelectionButton[] buttons = screen != null ? screen.GetComponentsInChildren<LLSelectionButton>(true) : new LLSelectionButton[0];
		foreach (LLSelectionButton button in buttons) {
			if (button != this && button.group == group && button.selected) {
				button.selected = false;
				button.UpdateLooks();
			}
		}
		selected = true;
		UpdateLooks();
	}

	public override void OnClick(int playerNr)
	{
		if (selected && onClickWhenAlreadySelected != null) {
			onClickWhenAlreadySelected(playerNr);
			return;
		}
		base.OnClick(playerNr);
		SetSelected(playerNr);
	}

	protected override bool ShowsHover()
	{
		return base.ShowsHover() || (selected && catchHover);
	}
}
