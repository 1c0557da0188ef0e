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

	/// <summary>
	/// Each action uses two bits at 2*index: bit 0 is held and bit 1 is newly pressed. With index
	/// 3, held is 1&lt;&lt;6 and new-down is 2&lt;&lt;6.
	/// </summary>
	public static bool GetAction(int input, int action, bool newDown)
	{
		int num = InputAction.ActionToIndex(action);
		if (newDown)
		{
			return (input & 2 << 2 * num) != 0;
		}
		return (input & 1 << 2 * num) != 0;
	}

	public static int GetFromInputHandler(Player player)
	{
		int num = InputAction.nGameActions;
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			int action = InputAction.IndexToAction(i);
			if (InputHandler.GetInput(player, action, true))
			{
				// A new press sets both bits (3), so it also counts as held.
				num2 |= 3 << i * 2;
			}
			else if (InputAction.ActionHeldRelevant(action) && InputHandler.GetInput(player, action, false))
			{
				num2 |= 1 << i * 2;
			}
		}
		return num2;
	}

	public static FrameInput zero
	{
		get
		{
			return new FrameInput();
		}
	}

	public int CreatePrediction()
	{
		int num = InputAction.nGameActions;
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			int num3 = 1 << 2 * i;
			if ((this.input & num3) != 0 && InputAction.ActionHeldRelevant(InputAction.IndexToAction(i)))
			{
				num2 |= num3;
			}
		}
		return num2;
	}

	public static string InputToDesc(int input)
	{
		int num = InputAction.nGameActions;
		string text = string.Empty;
		for (int i = 0; i < num; i++)
		{
			// num2 > 1 means the new-down bit is set, shown with a "+" prefix.
			int num2 = input & 3 << i * 2;
			if (num2 > 0)
			{
				text = text + ((num2 > 1) ? "+" : string.Empty) + InputHandler.ActionToDesc(InputAction.IndexToAction(i)).ToUpper() + " ";
			}
		}
		return text;
	}

	public int input;
}
