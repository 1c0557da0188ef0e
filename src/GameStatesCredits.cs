/*
 * Shows the credits, reached from the main menu or at the end of the ladder or story. Entering
 * from anywhere but MENU loads the START stage behind a loading screen and stops background time,
 * and the background image comes from the menu's stage, picked at random when none is set. DONE
 * shows THANKS after a finished game or jumps back to a menu; leaving stops the music and clears
 * gameFinish.
 */
using System.Collections;
using UnityEngine;

public class GameStatesCredits : GameStatesBase {
	
	/// <summary>
	/// Set by the caller before entering, as the ladder's QUIT does, so that DONE opens THANKS.
	/// </summary>
	public static bool gameFinish;
	
	private ScreenCredits screenCredits;
	// Are we from the main menu.
	private bool fromMenu;
	
	public GameStatesCredits() {}
	
	public override IEnumerator CNewState(GameState oldState, GameState newState) {
		if (newState != GameState.CREDITS) {
			yield break;
		}
		
		UIScreen.SetLoadingScreen(true, false);
		
		// A menu entry (Credits in the options) returns to the options menu; the others, at the end
		// of the ladder or the story, return to the single-player menu.
		fromMenu = oldState == GameState.MENU;
		
		UIInput.SetControl(UIControl.NONE);
		
		if (oldState != GameState.MENU) {
			yield return StartCoroutine(StageHandler.CLoadStage(Stage.START, true, true));
			BG.timeScale = 0f;
		}
		
		screenCredits = UIScreen.Open(ScreenType.CREDITS) as ScreenCredits;
		if (GameStatesMenu.stageMenu == Stage.NONE) {
			GameStatesMenu.stageMenu = StageHandler.GetRandomStage(false);
		}
		screenCredits.imBackground.sprite = Assets.GetStageBackground( GameStatesMenu.stageMenu);
		
		UIScreen.SetLoadingScreen(false, false);
	}
	
	public override IEnumerator CExitState(GameState oldState, GameState newState) {
		AudioHandler.StopMusic();
		// Cleared on every exit so that a later visit from the menu returns to a menu.
		gameFinish = false;
		yield break;
	}
		
	public override IEnumerator CAbortState(GameState state) {
		if (screenCredits != null) screenCredits.Abort();
		yield break;
	}
	
	public override void UpdateState(GameState state) { }
	
	public override bool ProcessMsg(GameState state, Message message) {
		if (state != GameState.CREDITS) {
			return true;
		}
		
		switch (message.msg) {
		case Msg.DONE:
			// Abort.
			if (screenCredits != null) {
				screenCredits.Abort();
			}
			if (gameFinish) {
				UIScreen.Open(ScreenType.THANKS);
			}
			else {
				// A visit from MENU returns to the options menu; any other goes to the
				// single-player menu.
				GameStatesMenu.JumpTo(fromMenu ? ScreenType.MENU_OPTIONS:ScreenType.MENU_SINGLE, ScreenTransition.NONE, false);
			}
			break;
		
		case Msg.QUIT:
			GameStatesMenu.JumpTo(fromMenu ? ScreenType.MENU_OPTIONS:ScreenType.MENU_SINGLE, ScreenTransition.NONE, false);
			break;
		}
		
		
		return true;
	}
}
