/*
 * Buffers an AI-controlled player's inputs in two arrays indexed through InputAction's
 * action-to-index mapping: one for held values and one for new presses. Decision code fills them
 * with SetInput, and SubmitInput then sends every held value and each nonzero new press to
 * InputHandler for the body's player. ClearInput, SetNewInputToHold and ClearInputExceptJump reset
 * the buffers or carry values over between submits.
 */
using UnityEngine;
using System.Collections.Generic;

using BoxCollection = System.Collections.Generic.List<Box>;
using BoxTags = System.Collections.Generic.List<string>;

public class AI
{
	public int[] holdInput;
	public int[] newInput;

    public PlayerEntity body;

    public World world;
    public PowerupHandler powerupHandler;
    public PlayerEntity opponent;
    public BallEntity ball;
    public bool volleyball;
    public Team team;
    public bool teamMode;

    public AI()
    {
        holdInput = new int[InputAction.nGameActions];
        newInput = new int[InputAction.nGameActions];
    }

    /// <summary>
    /// newPress chooses which array is written, so the same action can keep a held value and also
    /// carry a separate new press.
    /// </summary>
    public void SetInput(int action, int value = 100, bool newPress = false)
    {
        int index = InputAction.ActionToIndex(action);
        if(newPress)
        {
            newInput[index] = value;
        }
        else
        {
            holdInput[index] = value;
        }
    }

	public void SubmitInput()
	{
        for(int index = 0; index < InputAction.nGameActions; index++)
        {
            int action = InputAction.IndexToAction(index);
            InputHandler.SetInput(body.player, action, holdInput[index], false);
            // Held values are always sent, zeros included, which releases actions no longer held;
            // a new press is sent only when its slot is nonzero.
            if(newInput[index] != 0)
            {
                InputHandler.SetInput(body.player, action, newInput[index], true);
            }
        }
	}

	public void ClearInput()
	{
		for(int index = 0; index < InputAction.nGameActions; index++)
        {
            newInput[index] = 0;
            holdInput[index] = 0;
        }
	}

	/// <summary>
	/// A pending press becomes the held value for the next submit and every new-press slot is
	/// emptied; held slots with no pending press keep their value.
	/// </summary>
	public void SetNewInputToHold()
    {
        for(int index = 0; index < InputAction.nGameActions; index++)
        {
            if (newInput[index] != 0) holdInput[index] = newInput[index];
			newInput[index] = 0;
        }
    }

	public void ClearInputExceptJump()
	{
        for(int index = 0; index < InputAction.nGameActions; index++)
		{
            int action = InputAction.IndexToAction(index);
			if (action != InputAction.JUMP) {
                newInput[index] = 0;
                holdInput[index] = 0;
			}
		}
	}
}
