// Stand-in for the TextMeshPro plug-in (namespace TMPro): text components that keep their text, font and style; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	[Flags]
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

	public class TMP_FontAsset : ScriptableObject
	{
		private static TMP_FontAsset defaultFont;

		/// <summary>The font a new text gets, as the plug-in's settings would give it.</summary>
		internal static TMP_FontAsset Default
		{
			get {
				if (defaultFont == null) {
					defaultFont = CreateInstance<TMP_FontAsset>();
					defaultFont.name = "LiberationSans SDF";
				}
				return defaultFont;
			}
		}
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		private string content = string.Empty;
		public TMP_FontAsset font = TMP_FontAsset.Default;
		public Material fontSharedMaterial;
		public float fontSize = 36f;
		public float fontSizeMax = 72f;
		public bool enableAutoSizing;
		public FontStyles fontStyle;
		public Color32 outlineColor = new Color32(0, 0, 0, 255);

		public string text { get { return content; } set { content = value ?? string.Empty; } }
		public void SetText(string text) { this.text = text; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		private string content = string.Empty;
		public SubmitEvent onEndEdit = new SubmitEvent();

		public string text { get { return content; } set { content = value ?? string.Empty; } }
		/// <summary>Gives the field the keyboard: there is no text entry here, so nothing changes.</summary>
		public void ActivateInputField() { }
	}
}
