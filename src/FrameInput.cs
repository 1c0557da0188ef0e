/// <summary>
/// Packs one player's actions for one frame into an int, with two bits per action index: the low
/// bit means held and the high bit means newly pressed. GetFromInputHandler builds this mask from
/// live input and GetAction reads it back. CreatePrediction keeps only the held bits, and
/// InputToDesc turns the mask into text.
/// </summary>
public class FrameInput : FrameObject
{
	public FrameInput()
	{
		this.input = 0;
	}

	public FrameInput(int _frame, int _input)
	{
		this.frame = _frame;
		this.input = _input;
	}

	public static bool GetAction(int input, int action, bool newDown)
	{
		int actionIndex = InputAction.ActionToIndex(action);
		if (newDown)
		{
			// The pressed bit sits one above the held bit; for index 3 the pressed bit is 2 << 6 =
			// 128 and the held bit is 1 << 6 = 64.
			return (input & 2 << 2 * actionIndex) != 0;
		}
		return (input & 1 << 2 * actionIndex) != 0;
	}

	public static int GetFromInputHandler(Player player)
	{
		int actionCount = InputAction.nGameActions;
		int inputBits = 0;
		for (int i = 0; i < actionCount; i++)
		{
			int action = InputAction.IndexToAction(i);
			if (InputHandler.GetInput(player, action, true))
			{
				// A new press sets both bits (3), so a pressed action also reads as held.
				inputBits |= 3 << i * 2;
			}
			else if (InputAction.ActionHeldRelevant(action) && InputHandler.GetInput(player, action, false))
			{
				// Held-only is recorded just for actions where ActionHeldRelevant is true; other
				// actions stay 0 unless newly pressed.
				inputBits |= 1 << i * 2;
			}
		}
		return inputBits;
	}

	public static FrameInput zero
	{
		get
		{
			// Each read returns a fresh instance, so callers may set its frame without affecting
			// any other FrameInput.
			return new FrameInput();
		}
	}

	public int CreatePrediction()
	{
		int actionCount = InputAction.nGameActions;
		int predictedInput = 0;
		for (int i = 0; i < actionCount; i++)
		{
			int heldBit = 1 << 2 * i;
			// Pressed bits are dropped. For example, input 3 at index 0 predicts 1 when that
			// action's hold is relevant, and 0 otherwise.
			if ((this.input & heldBit) != 0 && InputAction.ActionHeldRelevant(InputAction.IndexToAction(i)))
			{
				predictedInput |= heldBit;
			}
		}
		return predictedInput;
	}

	public static string InputToDesc(int input)
	{
		int actionCount = InputAction.nGameActions;
		string text = string.Empty;
		for (int i = 0; i < actionCount; i++)
		{
			// actionBits > 1 means the new-down bit is set, shown with a "+" prefix.
			int actionBits = input & 3 << i * 2;
			if (actionBits > 0)
			{
				text = text + ((actionBits > 1) ? "+" : string.Empty) + InputHandler.ActionToDesc(InputAction.IndexToAction(i)).ToUpper() + " ";
			}
		}
		return text;
	}

	public int input;
}
