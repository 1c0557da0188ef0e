using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text drawn with sprites: one image per character from the sprite sheet spriteSheet (digits
/// 0-9 at their index, then the characters of extraChars), spaced by charWidth and centred.
/// </summary>
public class LLImageText : LLControl
{
	public string spriteSheet = "_spriteNumbers";
	public string extraChars = ":";
	public float charWidth = 20f;

	private string text = string.Empty;
	private readonly List<Image> images = new List<Image>();

	public void Init()
	{
		SetText(text);
	}

	public void SetText(string str)
	{
		text = str ?? string.Empty;
		foreach (Image image in images) {
			Destroy(image.gameObject);
		}
		images.Clear();
		float x = -(text.Length - 1) * charWidth * 0.5f;
		foreach (char c in text) {
			int extra = extraChars.IndexOf(c);
			int index = c >= '0' && c <= '9' ? c - '0' : (extra >= 0 ? 10 + extra : -1);
			if (index >= 0) {
				images.Add(CreateImage(transform, Assets.GetGameSprite(spriteSheet, index), x, 0f));
			}
			x += charWidth;
		}
	}
}
