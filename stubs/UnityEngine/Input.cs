// Stand-in for UnityEngine.Input and KeyCode. The keyboard is the program's standard input: each
// line is one frame and names the KeyCodes held in it, separated by spaces; an empty line is a
// frame with no key; "wait N" is N such frames; "#" starts a comment (a line holding only a
// comment is not a frame). After the last line no key
// is held. The mouse buttons are the keys Mouse0..Mouse2; the pointer does not move.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
		LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
		KeypadPageUp = 400, KeypadPageDown = 401
	}

	/// <summary>The keys held this frame and the last, read a line a frame from the key script.</summary>
	public static class Keyboard
	{
		private static TextReader reader;
		private static int waitFrames;
		private static HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> prev = new HashSet<KeyCode>();

		/// <summary>Reads the keys from this reader instead of standard input.</summary>
		public static void Use(TextReader script)
		{
			reader = script;
			waitFrames = 0;
		}

		public static bool IsHeld(KeyCode key) { return held.Contains(key); }
		public static bool WasHeld(KeyCode key) { return prev.Contains(key); }
		public static IEnumerable<KeyCode> Held { get { return held; } }
		public static bool AnyDown { get { foreach (KeyCode k in held) if (!prev.Contains(k)) return true; return false; } }

		internal static void NextFrame()
		{
			prev = held;
			held = new HashSet<KeyCode>();
			if (waitFrames > 0) {
				waitFrames--;
				return;
			}
			if (reader == null) {
				if (!Console.IsInputRedirected) return;
				reader = Console.In;
			}
			while (true) {
				string line = reader.ReadLine();
				if (line == null) return;
				int hash = line.IndexOf('#');
				string content = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
				// A line holding only a comment is not a frame.
				if (hash >= 0 && content.Length == 0) continue;
				string[] words = content.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 2 && words[0] == "wait") {
					int n;
					if (int.TryParse(words[1], out n) && n > 0) waitFrames = n - 1;
					return;
				}
				foreach (string w in words) {
					KeyCode k;
					if (Enum.TryParse(w, out k)) held.Add(k);
					else Console.Error.WriteLine("Key script: unknown key '" + w + "'");
				}
				return;
			}
		}
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return Keyboard.IsHeld(key); }
		public static bool GetKeyDown(KeyCode key) { return Keyboard.IsHeld(key) && !Keyboard.WasHeld(key); }
		public static bool GetKeyUp(KeyCode key) { return !Keyboard.IsHeld(key) && Keyboard.WasHeld(key); }
		public static bool anyKeyDown { get { return Keyboard.AnyDown; } }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		/// <summary>The engine's default axes: Horizontal and Vertical from the arrows and WASD, without smoothing.</summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName) {
				case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
				default: return 0f;
			}
		}
	}
}
