using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button: a label and/or an image, coloured by state (default, hover, disabled), an optional
/// hover image and a scale-up while hovered; it sounds on hover and click.
/// </summary>
public class LLButton : LLClickable
{
	public TMP_Text lbText;
	public Image imButton;
	public Image hoverImage;

	public Color colDefault = Color.white;
	public Color colHover = Color.yellow;
	public Color colDisabled = Color.gray;
	public Color colOutline = Color.black;
	public float hoverScale = 0.1f;
	public bool soundHover = true;
	public bool soundClick = true;

	private bool red;
	private bool scaledUp;

	protected override void InitNeeded()
	{
		base.InitNeeded();
		UpdateLooks();
	}

	/// <summary>A button of an image alone, with its colours, placed under parent.</summary>
	public static LLButton CreateImageButton(Transform parent, Sprite sprite, Color colDefault, Color colHover)
	{
		Image image = LLControl.CreateImage(parent, sprite);
		LLButton button = image.gameObject.AddComponent<LLButton>();
		button.imButton = image;
		button.colDefault = colDefault;
		button.colHover = colHover;
		button.UpdateLooks();
		return button;
	}

	public void SetText(string str, int fontSize = -1)
	{
		if (lbText == null) {
			return;
		}
		TextHandler.SetText(lbText, str);
		if (fontSize > 0) {
			SetFontSize(fontSize);
		}
	}

	public void SetTextCode(string code)
	{
		SetText(TextHandler.Get(code));
	}

	public void SetSprite(Sprite sprite)
	{
		if (imButton != null) {
			imButton.sprite = sprite;
		}
	}

	public string GetText()
	{
		return lbText == null ? string.Empty : lbText.text;
	}

	public void SetFontSize(int fontSize)
	{
		if (lbText != null) {
			lbText.fontSize = fontSize;
		}
	}

	public void SetColorDefault(Color color)
	{
		colDefault = color;
		UpdateLooks();
	}

	public void SetColorHover(Color color)
	{
		colHover = color;
		UpdateLooks();
	}

	public void SetColorOutline(Color color)
	{
		colOutline = color;
		UpdateLooks();
	}

	/// <summary>Shows the label in red (a conflicting binding).</summary>
	public void SetRed(bool isRed)
	{
		red = isRed;
		UpdateLooks();
	}

	public override void OnClick(int playerNr)
	{
		if (soundClick) {
			AudioHandler.PlayMenuSfx(Sfx.MENU_CONFIRM);
		}
		base.OnClick(playerNr);
	}

	protected virtual bool ShowsHover()
	{
		return hovered && catchHover;
	}

	protected override void UpdateLooks()
	{
		bool hover = ShowsHover();
		Color color = !catchHover ? colDisabled : (hover ? colHover : colDefault);
		if (lbText != null) {
			lbText.color = red ? Color.red : color;
			lbText.outlineColor = colOutline;
		}
		if (imButton != null && lbText == null) {
			imButton.color = color;
		}
		if (hoverImage != null) {
			hoverImage.enabled = hover;
		}
		// The scale-up is undone by the same factor, so a scale set from outside stays.
		if (hover != scaledUp && hoverScale != 0f) {
			transform.localScale = transform.localScale * (hover ? 1f + hoverScale : 1f / (1f + hoverScale));
			scaledUp = hover;
		}
	}
}
