/*
 * Single-player menu screen. On open it wires each button to send its selection message to
 * GameStates with the clicking player's number, and shows the training and advanced tutorial
 * buttons only if Progress reports those modes unlocked. UpdateText applies text codes and font
 * sizes, and GetControls supplies the buttons with story as default focus.
 */
using UnityEngine;

public class ScreenMenuSingle : ScreenBase {
	public LLButton btChallenge;
	public LLButton btStory;
	public LLButton btTraining;
	public LLButton btTutorial;
	public LLButton btAdvancedTutorial;

	public override void OnOpen(ScreenType screenTypePrev) {
		base.OnOpen (screenTypePrev);
		
		btChallenge.onClick = delegate(int playerNr) {
			GameStates.Send (Msg.SEL_CHALLENGE, playerNr);
		};
		btStory.onClick = delegate(int playerNr) {
			GameStates.Send (Msg.SEL_STORY, playerNr);
		};
		btTraining.onClick  = delegate(int playerNr) {
			GameStates.Send (Msg.SEL_TRAINING, playerNr);
		};
		btTutorial.onClick  = delegate(int playerNr) {
			GameStates.Send (Msg.SEL_BASIC, playerNr);
		};
		btAdvancedTutorial.onClick = delegate(int playerNr) {
			GameStates.Send (Msg.SEL_ADVANCED, playerNr);
		};

		// Visibility is rechecked on every OnOpen call rather than set once.
		btTraining.SetActive (Progress.IsUnlocked (UnlockableMode.TRAINING));
		btAdvancedTutorial.SetActive (Progress.IsUnlocked (UnlockableMode.ADVANCED_TUTORIAL));
	}

	public override void UpdateText() {
		base.UpdateText ();

		int size = TextHandler.GetFontSize ("MENU_BTS_SINGLE");
		
		btChallenge.SetTextCode ("SINGLE_BT_CHALLENGE");
		btChallenge.SetFontSize (size);
		
		btTraining.SetTextCode ("SINGLE_BT_TRAINING");
		btTraining.SetFontSize (size);
		
		btTutorial.SetTextCode ("SINGLE_BT_TUTORIAL");
		btTutorial.SetFontSize (size);

		btStory.SetTextCode ("SINGLE_BT_STORY");
		btStory.SetFontSize (size);

		btAdvancedTutorial.SetTextCode ("SINGLE_BT_ADVANCED_TUTORIAL");
		// The advanced tutorial button replaces the shared menu size with one looked up under its
		// own text code.
		size = TextHandler.GetFontSize ("SINGLE_BT_ADVANCED_TUTORIAL");
		btAdvancedTutorial.SetFontSize (size);
	}

	public override void GetControls (ref System.Collections.Generic.List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor) {
		// Story is added first, the same button GetDefaultFocus returns.
		list.Add (btStory);
		list.Add (btChallenge);
		list.Add (btTraining);
		list.Add (btTutorial);
		list.Add (btAdvancedTutorial);
	}

	public override LLClickable GetDefaultFocus (LLCursor cursor) {
		return btStory;
	}
}
