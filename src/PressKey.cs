/*
 * Runs the title screen's blinking press-any-key prompt as a singleton. If nobody presses anything
 * within 20 seconds, the game state switches to GAME for 45 seconds and this object then destroys
 * itself after returning to INTRO. The first button press stops that coroutine, aborts the current
 * state, initializes ranking and stats for the platform user, runs the platform's after-press
 * step, and opens the main menu unless that step declines. Both paths clear the static instance
 * before destroying the object.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class PressKey : KoroutineBehaviour
{
	public TMP_Text lbPressAnyKey;

	public static PressKey instance;

	private bool pressActive;

	private float timeAttract;

	private Coroutine coroutine;

	private const float DELAY_ATTRACT = 20f;

	private const float ATTRACT_DUR = 45f;

	private void Awake()
	{
		GameStates.CheckSingleton(this, ref instance);
		lbPressAnyKey.gameObject.SetActive(value: false);
	}

	private void Start()
	{
		timeAttract = Time.time + 20f;
		UpdateText();
		pressActive = true;
		lbPressAnyKey.gameObject.SetActive(value: true);
	}

	public void UpdateText()
	{
		TextHandler.SetText(lbPressAnyKey, "- " + TextHandler.Get("INTRO_PRESS_KEY") + " -");
	}

	private void Update()
	{
		((Behaviour)lbPressAnyKey).enabled = Time.time % 0.9f < 0.45f;
		((Component)this).transform.SetAsLastSibling();
		if (Time.time > timeAttract)
		{
			// Setting the time to MaxValue makes the attract coroutine start only once.
			timeAttract = float.MaxValue;
			coroutine = StartCoroutine(CAttract());
		}
		// Input is ignored before Start and again once CGoToMenu has begun, so one press cannot
		// start the menu transition twice.
		if (!pressActive)
		{
			return;
		}
		int joystickId;
		if (InputHandler.GetAnyButtonDown(out joystickId) || DebugSettings.instance.quickStartOnline)
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
				coroutine = null;
			}
			if (DebugSettings.instance.quickStartOnline)
			{
				// Quick start uses the first joystick's id instead of the id of a pressed button.
				joystickId = InputHandler.GetFirstJoystickId();
			}
			StartCoroutine(CGoToMenu(joystickId));
		}
	}

	private IEnumerator CGoToMenu(int joystickId)
	{
		pressActive = false;
		ScreenIntroTitle screen = UIScreen.GetScreen(ScreenType.INTRO) as ScreenIntroTitle;
		if (screen != null)
		{
			screen.Clear();
		}
		if (World.instance != null)
		{
			World.instance.gameCamera.SetUIOnly();
		}
		lbPressAnyKey.enabled = false;
		yield return StartCoroutine(GameStates.instance.CAbort());
		// Disabling the component stops Update, so the attract timer and the blinking stop during
		// the rest of the transition.
		base.enabled = false;
		GameStates.Set(GameState.NONE);
		GameStates.instance.Ranking.Init(Platform.current.GetUserId());
		GameStates.instance.Stats.Init(Platform.current.GetUserId());
		Debug.Log((object)("Button pressed on controller with rewired id " + joystickId));
		bool goToMenu = true;
		yield return StartKoroutine(Platform.current.KAfterPressKey(joystickId, delegate(bool res)
		{
			// The platform step can set goToMenu to false, and then no menu is opened, but the
			// object is still destroyed.
			goToMenu = res;
		}));
		if (goToMenu)
		{
			string err = string.Empty;
			string errCode = string.Empty;
			int errNumber = -1;
			Platform.current.ShowPossibleError(true, false, false, ref err, ref errCode, ref errNumber);
			GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.NONE, false, err, errCode, errNumber);
		}
		instance = null;
		Object.Destroy(base.gameObject);
	}

	private IEnumerator CAttract()
	{
		GameStates.Set(GameState.GAME);
		yield return new WaitForSeconds(45f);
		yield return StartCoroutine(GameStates.instance.CAbort());
		GameStates.Set(GameState.INTRO);
		instance = null;
		Object.Destroy(base.gameObject);
	}

	public static void Abort()
	{
		// The bool cast relies on Unity's object check, so an instance whose object was already
		// destroyed is skipped.
		if ((bool)instance)
		{
			Object.Destroy(instance.gameObject);
			instance = null;
		}
	}
}
