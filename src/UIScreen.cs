/*
 * Manages the game's UI through a static facade over one MonoBehaviour singleton. It keeps one
 * screen per layer in a fixed array and slides screens in and out. It also letterboxes cameras to
 * a 1280x720 ratio, and drives the loading screen, screen shake and debug HUD texts. Awake
 * registers the instance but leaves Update off until Init creates the UI root. Open runs the COpen
 * coroutine, which spawns the new screen and fills its slot. It clears every higher layer,
 * animates, then calls OnClose on the replaced screens. While a transition runs, Update skips
 * screen updates and SetFocus calls are deferred until it ends.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

using TMPro;

public class UIScreen : MonoBehaviour
{
	// =============================
	// members
	// =============================

	public const int MAX_LAYERS = 4;
	public const float BASE_RESOLUTION_X = 1280f;
	public const float BASE_RESOLUTION_Y = 720f;
	public const int LAYER_UBER = 3;

	public static Transform tfUIRoot;
	public static UIScreen instance;
	public static Camera activeCamera;
	public static bool blockGlobalInput;
	public static bool settingFocus;
	static ScreenBase[] currentScreens = new ScreenBase[MAX_LAYERS];
	static bool initialized = false;
	static bool inTransition = false;
	public static bool loadingScreenActive = false;
	static float timeStartLoadingScreen;

	// shake
	static bool isShaking = false;
	static Vector2 shakeOffset = Vector2.zero;

	// class
	public class WindowResizeEvent : UnityEvent<int, int>
	{
	}

	public static WindowResizeEvent windowResizeEvent = new WindowResizeEvent();

	// =============================
	// init
	// =============================

	void Awake()
	{
		if (instance != null) {
			Debug.LogError("UIScreen instance already exists!");
		}
		GameStates.CheckSingleton(this, ref instance);
		// Update stays off until Init has created the UI root, so CheckResolution and the screen
		// updates never run against a missing root.
		enabled = false;
	}

	public static void Init()
	{
		instance.CreateUIRootIfNeeded();
		instance.enabled = true;
	}

	// =============================
	// interface
	// =============================

	public static ScreenBase Open(ScreenType screenType, int layer, ScreenTransition transition, bool withSound = true)
	{
		// StartCoroutine runs COpen at once up to its first yield, and the layer slot is written
		// before any yield. So GetScreen returns the new screen here, or null when nothing was
		// spawned.
		instance.StartCoroutine(instance.COpen(screenType, layer, transition, withSound));
		return GetScreen(layer);
	}

	public static ScreenBase Open(ScreenType screenType, int layer)
	{
		return Open(screenType, layer, ScreenTransition.NONE);
	}

	public static ScreenBase Open(ScreenType screenType, ScreenTransition transition = ScreenTransition.NONE)
	{
		return Open(screenType, 0, transition);
	}

	public static void Close(int layer = 0, ScreenTransition transition = ScreenTransition.NONE)
	{
		// Closing is opening NONE in that layer. COpen empties that layer and every layer above
		// it, and calls OnClose on what was there.
		Open(ScreenType.NONE, layer, transition);
	}

	public static void Close(ScreenTransition transition)
	{
		Open(ScreenType.NONE, 0, transition);
	}

	public static void Close(ScreenBase screen, ScreenTransition transition = ScreenTransition.NONE)
	{
		if (screen == null) {
			return;
		}
		Open(ScreenType.NONE, screen.layer, transition);
	}

	void CreateUIRootIfNeeded()
	{
		// The static flag makes this run once per session; Init and every COpen call it.
		if (!initialized) {
			 // calls eventsys.awake first, and can destroy eventsys handler!
			EventSystem eventsys;
			eventsys = (EventSystem)FindObjectOfType(typeof(EventSystem));
			if (eventsys) {
				// The whole root hierarchy holding the found EventSystem is destroyed, not just
				// the component.
				GameObject.Destroy(eventsys.transform.root.gameObject);
			}
			GameObject spawned;
			spawned = Assets.SpawnUIBase("UIBase", false);
			tfUIRoot = spawned.transform;
			// The main root survives scene loads. The back root created below is not marked this
			// way, so it is spawned again on the next call after a scene change destroys it.
			DontDestroyOnLoad(tfUIRoot);
			initialized = true;
		}
	}

	// =============================
	// private
	// =============================
	static Transform tfUIRootBack;
	public static Transform GetUIBack()
	{
		if (tfUIRootBack == null) {
			GameObject spawned;
			spawned = Assets.SpawnUIBase("UIBase Back", true);
			tfUIRootBack = spawned.transform;
			tfUIRootBack.gameObject.layer = 9;
		}
		return tfUIRootBack;
	}

	static Transform tfUIRootUber;
	public static Transform GetUIUber()
	{
		if (tfUIRootUber == null) {
			GameObject spawned;
			spawned = Assets.SpawnUIBase("UIBase Uber", true);
			tfUIRootUber = spawned.transform;
			tfUIRootUber.gameObject.layer = 11;
			DontDestroyOnLoad(tfUIRootUber);
		}
		return tfUIRootUber;
	}

	IEnumerator COpen(ScreenType screenType, int layer, ScreenTransition transition, bool withSound = true)
	{
		CreateUIRootIfNeeded();

		// close debug console if we're switching menus
		if (layer == 0) {
			Debug.developerConsoleVisible = false;
		}

		// spawn new screen
		ScreenBase screenCurrent = null;
		GameObject res;
		res = Assets.SpawnScreen(screenType);
		if (res != null) {
			screenCurrent = res.GetComponent<ScreenBase>();
			// Only LAYER_UBER screens go under the uber root; every other layer shares tfUIRoot.
			screenCurrent.transform.parent = layer == LAYER_UBER ? GetUIUber() : tfUIRoot;
			screenCurrent.transform.localPosition = Vector3.zero;
			screenCurrent.transform.localRotation = Quaternion.identity;
			screenCurrent.transform.localScale = Vector3.one;
			screenCurrent.screenType = screenType;
			screenCurrent.layer = layer;
			screenCurrent.SetActive(true);

			// The previous occupant is read before the slot is overwritten below, so OnOpen gets
			// the type that was showing in this layer.
			ScreenBase oldScreen = GetScreen(layer);
			screenCurrent.OnOpen(oldScreen != null ? oldScreen.screenType : ScreenType.NONE);
			if (layer != -1) {
				Player.ForAll(delegate(Player player) {
					if (player.cursor != null) {
						player.cursor.BringToFront();
					}
				});
			}
		}

		// put this screen in the stack
		List<ScreenBase> oldScreens = new List<ScreenBase>(MAX_LAYERS);
		// Opening at a layer replaces it and drops all higher layers. For example, opening at
		// layer 1 while layers 1 and 2 are filled puts both into oldScreens and leaves only layers
		// 0 and 1 set.
		for (int i = layer; i < MAX_LAYERS; i++) {
			if (currentScreens[i] != null) {
				oldScreens.Add(currentScreens[i]);
			}
			currentScreens[i] = null;
		}
		currentScreens[layer] = screenCurrent;

		// start transition
		if (transition == ScreenTransition.MOVE_LEFT ||
		    transition == ScreenTransition.MOVE_RIGHT ||
		    transition == ScreenTransition.MOVE_UP ||
		    transition == ScreenTransition.MOVE_DOWN) {
			// The flag pauses screen DoUpdate and shake in Update and makes SetFocus wait until it
			// is cleared.
			inTransition = true;
			float dur = 0.15f;

			// For MOVE_LEFT, dir is 1: the new screen starts one width (1280) to the right and
			// slides to 0, while old screens move from 0 to -1280.
			float dir = (transition == ScreenTransition.MOVE_LEFT ||
			             transition == ScreenTransition.MOVE_DOWN) ? 1 : -1;
			RectTransform.Axis axis = (transition == ScreenTransition.MOVE_LEFT ||
			                           transition == ScreenTransition.MOVE_RIGHT) ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical;
			// f grows by deltaTime/0.15 each frame, so the slide lasts about 0.15 s, roughly 9
			// frames at 60 fps. The loop stops once f reaches 1, which may skip the exact end
			// pose.
			for (float f=0; f < 1; f += Time.deltaTime / dur) {
				SetScreenOffset(screenCurrent, axis, (1 - f) * dir);
				foreach (ScreenBase screen in oldScreens) {
					SetScreenOffset(screen, axis, dir * -f);
				}
				yield return null;
			}
			// Snaps the new screen to its exact rest position, since the last loop step can stop
			// short of f = 1.
			SetScreenOffset(screenCurrent, axis, 0);
			// The menu sound plays only for sliding transitions and only when the enum name
			// contains "MENU".
			if (screenType.ToString().Contains("MENU")) {
				if (withSound) {
					AudioHandler.PlaySfx(Sfx.MENU_SET);
				}
			}

			foreach (ScreenBase screen in oldScreens) {
				SetScreenOffset(screen, axis, dir * -1);
			}
			inTransition = false;
		}

		// close old screens
		foreach (ScreenBase screen in oldScreens) {
			if (screen != null) {
				screen.OnClose(screenType);
			}
		}
		yield break;
	}

	public static void SetFocus(LLClickable ctrl)
	{
		// During a slide the focus request is re-sent after the slide ends, and the ALL_CONTROL
		// check below applies then.
		if (inTransition) {
			instance.StartCoroutine(instance.CSetFocusAfterTransition(ctrl));
			return;
		}
		if (UIInput.uiControl != UIControl.ALL_CONTROL) {
			return;
		}
		UIInput.mainCursor.SetFocus(ctrl);
	}

	public static void SetFocus(int layer, string ctrlName)
	{
		if (inTransition) {
			instance.StartCoroutine(instance.CSetFocusAfterTransition(layer, ctrlName));
			return;
		}

		// Each control with a matching name gets focus in turn, so the last match wins. This
		// overload does not check UIInput.uiControl.
		List<LLClickable> listCtrls = new List<LLClickable>();
		GetScreen(layer).GetControls(ref listCtrls, true, null, null);
		foreach (LLClickable ctrl in listCtrls) {
			if (ctrl.name == ctrlName) {
				UIInput.mainCursor.SetFocus(ctrl);
			}
		}
	}

	IEnumerator CSetFocusAfterTransition(LLClickable ctrl)
	{
		// settingFocus stays true through the wait and one extra frame after focusing.
		settingFocus = true;
		while (inTransition) {
			yield return null;
		}

		if (ctrl != null) {
			SetFocus(ctrl);
		}
		yield return null; // takes a bit of time for InputManager.inputMode to switch

		settingFocus = false;
		yield break;
	}

	IEnumerator CSetFocusAfterTransition(int layer, string ctrlName)
	{
		settingFocus = true;
		while (inTransition) {
			yield return null;
		}

		SetFocus(layer, ctrlName);
		yield return null; // takes a bit of time for InputManager.inputMode to switch

		settingFocus = false;
		yield break;
	}

	/// <summary>
	/// f is measured in screen sizes: f = 1 puts the screen one base width (1280) or height (720)
	/// away. Only the chosen axis is changed.
	/// </summary>
	static void SetScreenOffset(ScreenBase screen, RectTransform.Axis axis, float f)
	{
		if (screen == null) {
			return;
		}
		Vector3 pos;
		pos = screen.transform.localPosition;
		if (axis == RectTransform.Axis.Horizontal) {
			pos.x = f * BASE_RESOLUTION_X;
		}
		if (axis == RectTransform.Axis.Vertical) {
			pos.y = f * BASE_RESOLUTION_Y;
		}
		screen.transform.localPosition = pos;
	}

	void Update()
	{
		// Resolution is checked every frame, even during a transition; everything below waits for
		// the slide to finish.
		CheckResolution();

		if (inTransition) {
			return;
		}
		AllActiveScreens(delegate(ScreenBase screen) { screen.DoUpdate(); });

		UpdateShake();

		// The deadline set by MaybeStartLoadingScreen. SetLoadingScreen resets it to
		// float.MaxValue, so it fires once per request.
		if (Time.realtimeSinceStartup > timeStartLoadingScreen) {
			SetLoadingScreen(true, false, StageHandler.GetRandomStage(true));
		}

		// SetDebugHud calls the delegate only while the "actions" HUD is enabled, so the message
		// list is built and aged out only then.
		SetDebugHud("actions", delegate {
			return GetDebugMessages();
		});
	}

	public static void AllActiveScreens(System.Action<ScreenBase> funcScreen)
	{
		// Walks from the top layer down, so higher screens act first; empty or inactive slots are
		// skipped.
		for (int i=MAX_LAYERS-1; i>=0; i--) {
			if (currentScreens[i] != null && currentScreens[i].isActive) {
				funcScreen(currentScreens[i]);
			}
		}
	}

	public static bool IsInTransition()
	{
		return inTransition;
	}

	public static void SpriteLoop(Image image, string spriteName, float durLoop, int nFrames, ref int framePrev)
	{
		// The 0.999 factor keeps the frame below nFrames. Example: durLoop 1 s, nFrames 4 and time
		// 2.6 give 0.6*3.996 = 2.40, so frame 2. The sprite is only reassigned when the frame
		// changes.
		int frame = Mathf.FloorToInt(((Time.time % durLoop) / durLoop) * (nFrames * 0.999f));
		if (frame != framePrev) {
			image.sprite = Assets.GetGameSprite(spriteName, frame);
			framePrev = frame;
		}
	}

	public static ScreenBase GetScreen(int layer)
	{
		if (layer < 0 || layer >= currentScreens.Length) {
			return null;
		}
		return currentScreens[layer];
	}

	public static ScreenBase GetScreen(ScreenType screenType)
	{
		for (int i=0; i < currentScreens.Length; i++) {
			ScreenBase screen;
			screen = GetScreen(i);
			if (screen != null && screen.screenType == screenType) {
				return screen;
			}
		}
		return null;
	}

	static float resolutionScale = 0.0f;

	public static float GetResolutionScale()
	{
		// Zero means CalcCamViewport has not run yet. SetActiveCamera forces CheckResolution,
		// which computes the value unless the UI root is missing, so this same call can return the
		// fresh scale.
		if (resolutionScale == 0.0f) {
			if (activeCamera == null) {
				SetActiveCamera();
				if (activeCamera == null) {
					Debug.Log("Cannot find active camera");
				}
			} else {
				Debug.LogWarning("Resolution scale is 0");
			}
		}
		return resolutionScale;
	}

	static Vector2 resolutionPrev = Vector2.zero;
	static bool fullScreenPrev = false;
	static void CheckResolution(bool forced=false)
	{
		// resolutionPrev starts at zero, so the first check that finds a camera and UI root always
		// applies the layout.
		if ((int)resolutionPrev.x != Screen.width ||
		    (int)resolutionPrev.y != Screen.height ||
		    fullScreenPrev != Screen.fullScreen ||
		    forced) {
			// Returning before the stored values update means the check is retried every frame
			// until the camera and root exist.
			if (activeCamera == null || tfUIRoot == null) {
				return;
			}

			// When the window just entered full screen, the configured resolution and refresh rate
			// are applied.
			if (Screen.fullScreen && !fullScreenPrev) {
				Resolution resolution = GetResolutionFromConfig();
				Screen.SetResolution(resolution.width, resolution.height, true, resolution.refreshRate);
			}
			fullScreenPrev = Screen.fullScreen;

			resolutionPrev = new Vector2(Screen.width, Screen.height);
			Rect viewportRect = CalcCamViewport();
			Camera[] cams = activeCamera.GetComponentsInChildren<Camera>();
			foreach (Camera cam in cams) {
				// Cameras whose names start with this prefix keep their own full-screen rect; all
				// others get the letterboxed one.
				if (cam.name.StartsWith("CamObjects")) {
					// these cameras should remain full screen
					continue;
				}
				cam.rect = viewportRect;
			}

			Canvas canvas = tfUIRoot.GetComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = activeCamera;
			canvas.planeDistance = 5;

			UIInput.UpdateCursorSize();
			windowResizeEvent.Invoke(Screen.width, Screen.height);
		}
	}

	static float ratioPrev;

	/// <summary>
	/// Fits the 16:9 base into the window and stores the UI scale. At 1280x1024 (ratio 1.25),
	/// height becomes 0.703 with a 0.148 margin above and below, and scale is 1.0. At 2560x1080
	/// (ratio 2.37), width becomes 0.75 with 0.125 margins, and scale is 1.5.
	/// </summary>
	public static Rect CalcCamViewport()
	{
		float idealRatio = BASE_RESOLUTION_X / BASE_RESOLUTION_Y;
		float current_width = Screen.width;
		float current_height = Screen.height;
		float current_ratio = current_width / current_height;
		Vector2 viewportSize = Vector2.one;
		if (current_ratio < idealRatio) { // current screen is taller than it is wide
			// letterbox top and bottom
			viewportSize.y = current_ratio / idealRatio;
			resolutionScale = current_width / BASE_RESOLUTION_X;
		} else { // current screen is wider than it is tall
			// letterbox left and right
			viewportSize.x = idealRatio / current_ratio;
			resolutionScale = current_height / BASE_RESOLUTION_Y;
		}
		ratioPrev = current_ratio;
		return new Rect(new Vector2((1 - viewportSize.x) * 0.5f, (1 - viewportSize.y) * 0.5f), viewportSize);
	}

	public static void UpdateToConfig()
	{
		// V-Sync
		bool vsync = SaveData.GetConfig(ConfigVar.VSYNC) != 0;
		if (Platform.current.enforceVsync) {
			vsync = true;
		}
		QualitySettings.vSyncCount = vsync ? 1 : 0;

		// Anti-aliasing
		int aa = 0;
		int msaaConfig = SaveData.GetConfig(ConfigVar.MSAA);
		// Config 0 to 3 map to 1, 2, 4 and 8 samples; any other value leaves 0.
		switch (msaaConfig) {
		case 0: aa = 1; break;
		case 1: aa = 2; break;
		case 2: aa = 4; break;
		case 3: aa = 8; break;
		}
		QualitySettings.antiAliasing = aa;

		// Shadow Res
		int shadowres = SaveData.GetConfig(ConfigVar.SHADOWRES);
		// The stored config number is cast directly to Unity's ShadowResolution enum.
		QualitySettings.shadowResolution = (ShadowResolution)shadowres;

		bool fullscreen = SaveData.GetConfig(ConfigVar.FULLSCREEN) != 0;
		Resolution resolution = GetResolutionFromConfig();

		// When a change is needed, a command-line resolution overrides the saved one.
		if (!resolution.Equals(Screen.currentResolution) || fullscreen != Screen.fullScreen) {
			if (CommandLine.overrideResolution) {
				Screen.SetResolution(CommandLine.screenWidth, CommandLine.screenHeight, CommandLine.fullScreen);
			} else {
				Screen.SetResolution(resolution.width, resolution.height, fullscreen, resolution.refreshRate);
			}
		}
	}

	public static Resolution GetResolutionFromConfig()
	{
		Resolution[] resolutions = Utility.GetAvailableResolutions();
		
		int width = SaveData.GetConfig(ConfigVar.RESOLUTION_WIDTH);
		int height = SaveData.GetConfig(ConfigVar.RESOLUTION_HEIGHT);
		int rr = SaveData.GetConfig(ConfigVar.RESOLUTION_RR);
		// Width, height and refresh rate are turned into an index into the available resolutions
		// list.
		int resolution = Utility.ResolutionToIndex(width, height, rr);
		return resolutions[resolution];
	}

	public static void SetActiveCamera(Camera cam = null)
	{
		// An explicit camera replaces the dummy camera if one was made earlier.
		if (cam != null) {
			if (obDummyCam != null) {
				Destroy(obDummyCam);
				obDummyCam = null;
			}
		}
		if (cam == null) {
			cam = Camera.main;
		}
		if (cam == null) {
			obDummyCam = new GameObject("Game Camera (dummy)");
			obDummyCam.tag = "MainCamera";
			cam = obDummyCam.AddComponent<Camera>();
			cam.backgroundColor = Color.black; // changed by BG later on
			// The dummy renders only layers 5 and 11; 11 is the layer given to the uber UI root.
			cam.cullingMask = 1 << 5 | 1 << 11;
		}
		// The replaced camera's whole GameObject is destroyed.
		if (activeCamera != null && activeCamera != cam) {
			Destroy(activeCamera.gameObject);
		}
		activeCamera = cam;
		// The camera stays off while a loading screen covers it; SetLoadingScreen turns it on
		// again.
		activeCamera.enabled = !loadingScreenActive;

		CheckResolution(true);
	}

	public static void MaybeStartLoadingScreen(float longerThan = 1.0f)
	{		
		// Only arms a deadline; Update shows the loading screen with a random stage if nothing
		// cancels it first.
		timeStartLoadingScreen = Time.realtimeSinceStartup + longerThan;
	}

	static GameObject obDummyCam;
	static GameObject obLoadingScreen;

	public static void SetLoadingScreen(bool active, bool overlay = false, Stage stage = Stage.NONE)
	{
		timeStartLoadingScreen = float.MaxValue;
		loadingScreenActive = active;
		BG.SetVisible(!active);
		Cursor.visible = !active && UIInput.cursorVisible;
		if (activeCamera == null && !active) {
			SetActiveCamera();
		}
		if (activeCamera != null) {
			// While loading, the game camera renders only in overlay mode; it is always enabled
			// once loading ends.
			activeCamera.enabled = (active == false ? true : overlay);
		}
		if (obLoadingScreen == null) {
			// The loading screen object is spawned lazily, and only when showing it.
			if (active) {
				obLoadingScreen = Assets.SpawnLoadingScreen();
				UpdateLoadingScreenText();
				DontDestroyOnLoad(obLoadingScreen);
			}
		}
		if (obLoadingScreen != null) {
			Camera cam;
			cam = obLoadingScreen.GetComponent<Camera>();
			cam.rect = CalcCamViewport();
			// In overlay mode the loading camera does not clear, so it draws over the game
			// camera's picture.
			if (overlay) {
				cam.clearFlags = CameraClearFlags.Nothing;
			} else {
				cam.clearFlags = CameraClearFlags.SolidColor;
			}
			Image background;
			background = obLoadingScreen.GetComponent<Loading>().backgroundImg;
			// With no stage, a black background with no sprite is shown.
			if (stage != Stage.NONE) {
				background.color = Color.white;
				background.sprite = Assets.GetStageBackground(stage);
			} else {
				background.color = Color.black;
				background.sprite = null;
			}
			obLoadingScreen.SetActive(loadingScreenActive);
		}
	}

	static void UpdateLoadingScreenText()
	{
		if (obLoadingScreen == null) {
			return;
		}
		obLoadingScreen.GetComponent<Loading>().UpdateText();
	}

	// =============================
	// screen shake
	// =============================
	static float timeShakeDone;
	static float timeNextShake;
	static float shakeIntensity;
	/// <summary>
	/// A new offset is chosen at most every 0.033 s (about 30 Hz). Each one has a 50% chance of
	/// half intensity, with each axis uniform in [-intensity, intensity]. Screens are moved to
	/// offset*100, so intensity 0.1 gives up to ±10 units. On the frame the shake ends, the zero
	/// offset still gets written to reset the screens.
	/// </summary>
	void UpdateShake()
	{
		if (isShaking) {
			if (Time.time > timeShakeDone) {
				isShaking = false;
				shakeOffset = Vector2.zero;
			} else if (Time.time < timeNextShake) {
				return;
			} else {
				float intensity;
				intensity = UnityEngine.Random.value > 0.5f ? shakeIntensity / 2.0f : shakeIntensity;
				shakeOffset.x = UnityEngine.Random.value * intensity * 2 - intensity;
				shakeOffset.y = UnityEngine.Random.value * intensity * 2 - intensity;
				timeNextShake = Time.time + 0.033f;
			}
			AllActiveScreens(delegate(ScreenBase screen) {
				screen.transform.localPosition = shakeOffset * 100f;
			});
		}
	}

	public static void StartShake(float duration, float intensity)
	{
		// With shaking turned off in settings, the call does nothing.
		if (!GameSettings.mayScreenShake) {
			return;
		}

		isShaking = true;
		timeShakeDone = Time.time + duration;
		shakeIntensity = intensity;
		shakeOffset = Vector2.zero;
	}

	public static void StopShake()
	{
		isShaking = false;
		shakeOffset = Vector2.zero;
	}

	// =============================
	// other stuff
	// =============================
	public static void SetDefaultFocus(LLCursor cursor)
	{
		bool focusSet = false;
		AllActiveScreens(
			delegate(ScreenBase screen) {
				if (focusSet) {
					return;
				}
				LLClickable ctrl;
				ctrl = screen.GetDefaultFocus(cursor);
				if (ctrl != null) {
					// Once a screen sets focus, lower screens are skipped, so the first screen
					// visited (the highest layer) wins.
					cursor.SetFocus(ctrl);
					focusSet = true;
					return;
				}
			}
		);
	}

	static List<string> debugMessages = new List<string>();
	static float lastDebugMessage;

	/// <summary>
	/// Joins the queued lines into one colored block with the last newline trimmed. The list is
	/// emptied once the last message is over 20 s old.
	/// </summary>
	static string GetDebugMessages()
	{
		string message = string.Empty;

		if (debugMessages.Count > 0) {
			message += "<#ffc0c0>";
			for (int i=0; i<debugMessages.Count; i++) {
				message += debugMessages[i] + '\n';
			}
			message = message.Substring(0, message.Length - 1) + "</color>";
		}
		if (lastDebugMessage < Time.time - 20) {
			debugMessages.Clear();
		}

		return message;
	}

	[System.Diagnostics.Conditional("LL_DEBUG")]
	public static void ShowDebugMessage(string txt)
	{
	}

	// =============================
	// Localization
	// =============================
	public static void RefreshTextCodes()
	{
		// Refreshes screens from the top layer down, then the loading screen text.
		for (int i=MAX_LAYERS-1; i>=-1; i--) {
			ScreenBase screen;
			screen = GetScreen(i);
			if (screen != null) {
				screen.UpdateText();
			}
		}
		UpdateLoadingScreenText();
	}

	/// <summary>
	/// Yields components of type T from the main, back and uber roots in that order. The back and
	/// uber roots are included only if they have been created.
	/// </summary>
	static IEnumerable EUIObs<T>()
	{
		foreach (T ob in tfUIRoot.GetComponentsInChildren<T>()) {
			yield return ob;
		}
		if (tfUIRootBack != null) {
			foreach (T ob in tfUIRootBack.GetComponentsInChildren<T>()) {
				yield return ob;
			}
		}
		if (tfUIRootUber != null) {
			foreach (T ob in tfUIRootUber.GetComponentsInChildren<T>()) {
				yield return ob;
			}
		}
	}

	// =============================
	// debug hud
	// =============================

	static RectTransform groupdebugHuds;
	static Dictionary<string, TMP_Text> dictDebugHuds = new Dictionary<string, TMP_Text>();
	public static void SetDebugHud(string hud, System.Func<string> funcText)
	{
		TMP_Text txt;
		// Only names registered with SetDebugHudEnabled are shown. A null entry means the name is
		// registered, but its text object has not been created yet.
		if (!dictDebugHuds.TryGetValue(hud, out txt)) {
			return;
		}
		if (txt == null) {
			GameObject obNew;
			// The shared container is made once under the uber root, stretched to fill it with
			// 5-unit margins, and stacks HUD texts vertically.
			if (groupdebugHuds == null) {
				obNew = new GameObject("debughuds");
				obNew.transform.SetParent(UIScreen.GetUIUber(), false);
				VerticalLayoutGroup group = obNew.AddComponent<VerticalLayoutGroup>();
				groupdebugHuds = obNew.GetComponent<RectTransform>();
				groupdebugHuds.anchorMin = new Vector2(0, 0);
				groupdebugHuds.anchorMax = new Vector2(1, 1);
				groupdebugHuds.offsetMin = new Vector2(5, 5);
				groupdebugHuds.offsetMax = new Vector2(-5, -5);
				group.childForceExpandHeight = false;
			}

			obNew = Assets.SpawnDebugHudUber();
			obNew.transform.SetParent(groupdebugHuds, false);
			obNew.transform.localScale = Vector3.one;
			obNew.transform.localPosition = new Vector3(-640 + 10, 360 - 4, 0);

			txt = obNew.GetComponent<TMP_Text>();
			dictDebugHuds[hud] = txt;
		}
		txt.text = funcText();
	}

	public static bool IsDebugHudEnabled(string hud)
	{
		return dictDebugHuds.ContainsKey(hud);
	}

	public static void SetDebugHudEnabled(string hud, bool enable)
	{
		// Enabling stores a null placeholder that SetDebugHud fills later. Disabling destroys the
		// text object and drops the name.
		if (enable) {
			if (!dictDebugHuds.ContainsKey(hud)) {
				dictDebugHuds.Add(hud, null);
			}
		} else {
			TMP_Text txt;
			if (dictDebugHuds.TryGetValue(hud, out txt)) {
				if (txt != null) {
					Destroy(txt.gameObject);
				}
				dictDebugHuds.Remove(hud);
			}
		}
	}
}
