/*
 * Plays a story event's comic as a series of panels shown through two alternating camera slots,
 * and also works as an in-game editor for those panels. The static SetEvent and SetEventResult
 * pick the event and comic type (pre-match, no-match or post-match) before the state opens.
 * CNewState then loads the comic, the stage and a pool of character models, and either runs KShow
 * or opens edit mode. KSetPanel builds one panel's actors and props under a root for its slot, and
 * KShow steps through the panels, moving to the next dialogue line on each click and sliding views
 * in and out. In edit mode, EditModeUpdate copies camera and model changes back into the panel
 * data every frame, and HandleEditInput turns keys into edits; the static console methods act on
 * the instance saved when the state was entered.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class GameStatesStoryComic: GameStatesBase {
	
		
	
	//forced event - testing in editor only: scene transitions back to storygrid if false in inspector - test boss comics by changing inspector: defaultEventCode = EventCode.BOSS
	public EventCode defaultEventCode = EventCode.RENEGADES;
	/// <summary>
	/// Read only when the state starts with no previous state; POSTMATCH here also marks the event
	/// as won.
	/// </summary>
	public ComicType defaultComicType;

	/// <summary>
	/// Written only by SetEvent and read by IsBossEvent, CNewState and the edit status text. Being
	/// static, it is already set when the state is entered.
	/// </summary>
	public static StoryEvent storyEvent { get; private set; }

	/// <summary>
	/// Seconds a line must stay on screen before a click can advance it, used when a panel's
	/// duration is negative. The edit status shows it greyed out in that case.
	/// </summary>
	const float PANEL_DURATION_DEFAULT = 0.3f;

	/// <summary>
	/// Static so that other states can set it through SetEvent/SetEventResult before this state
	/// exists; ProcessMsg passes it back to the story grid.
	/// </summary>
	static EventResult eventResult;
	static ComicType comicType;

	/// <summary>
	/// Set in CNewState; every console method dereferences it, so they work only after the state
	/// has been entered.
	/// </summary>
	static GameStatesStoryComic instance;

	ScreenStoryComic screenStoryComic;

	ComicCamera comicCamera;
	bool editMode;

	Comic curComic;
	string[] curLines;
	ComicPanel curPanel;
	/// <summary>
	/// Set by KeypadEnter in the editor to preview from that panel. While it is set, the Msg.START
	/// sent at the end of the show returns to the editor on this panel instead of leaving the
	/// state.
	/// </summary>
	ComicPanel returnToPanel;

	/// <summary>
	/// Index of the dialogue line shown within curPanel; KSetPanel and the end of each KShow panel
	/// reset it to 0.
	/// </summary>
	int curLine;
	/// <summary>
	/// Rebuilt by every KSetPanel; maps each actor and prop of the current panel to its scene
	/// object, and EditModeUpdate reads the transforms back through these maps.
	/// </summary>
	Dictionary<ComicActor, CharacterModel> curActorModels;
	Dictionary<ComicProp, GameObject> curPropModels;
	ComicActor curActor;
	ComicProp curProp;
	Animation curAnim;

	Transform tfComic;
	/// <summary>
	/// One root per camera slot, indexed by panel index % 2. Only the incoming panel's slot is
	/// rebuilt, so the other slot keeps its objects while the views slide.
	/// </summary>
	Transform[] tfPanelObjects = new Transform[2];

	/// <summary>
	/// Handles kept so that SetPanel, SetEditMode and CExitState can stop a running panel setup or
	/// show.
	/// </summary>
	KoroutineBehaviour.KoroutineId kSetPanel;
	KoroutineBehaviour.KoroutineId kShow;

	ComicElement elementSelected;

	public static bool IsBossEvent() {
		return storyEvent!=null && storyEvent.eventCode==EventCode.BOSS;
	}

    /// <summary>
    /// Sets the event that this comic sequence should represent
    /// </summary>
    /// <param name="_storyEvent"></param>
	public static void SetEvent(StoryEvent _storyEvent) {
		// Resets the result to NONE and picks PREMATCH, or NOMATCH when the event has no match.
		// Call it before SetEventResult, because it overwrites comicType.
		storyEvent = _storyEvent;
		eventResult = EventResult.NONE;
		comicType = ComicType.PREMATCH;
		if (!_storyEvent.isMatchEvent) {
			comicType = ComicType.NOMATCH;
		}
	}

    /// <summary>
    /// Set the result of the event as WON, LOST, ABORTED, or null (standard)
    /// </summary>
    /// <param name="_result"></param>
	public static void SetEventResult(EventResult _result) {
		// Any result, including NONE, switches to the POSTMATCH comic.
		eventResult = _result;

		comicType = ComicType.POSTMATCH;
	}

    public override System.Collections.IEnumerator CNewState(GameState oldState, GameState newState) {
        if (newState != GameState.STORY_COMIC) {
			yield break;
		}
        // Console methods reach this object through the static instance.
        instance = this;

		// The story asset is loaded lazily and then kept on GameStates.
		if (GameStates.instance.story == null) {
			GameStates.instance.story = BundleHandler.LoadFromBundle<Story>(BundleType.STORY, "Story");
		}

		// Started directly, setup default values
		if (oldState == GameState.NONE) {
			// FillEvents runs before GetEvent so that the lookup has events to search.
			GameStatesStoryGrid.FillEvents();
			SetEvent(GameStatesStoryGrid.GetEvent(defaultEventCode));
			if (defaultComicType == ComicType.POSTMATCH) {
				SetEventResult(EventResult.WON);
			}
			storyEvent.ApplyToPlayersAndSettings(0);
		}

		// A lost or aborted match shows no comic; Msg.START goes through ProcessMsg, which passes
		// the stored result back to the story grid.
		if (eventResult == EventResult.LOST || eventResult == EventResult.ABORTED) {
			GameStates.Send(Msg.START);
			yield break;
		}

		bool startInEditMode = false;

		// Holding the cheat button forces the post-match comic of the same event.
		if (Platform.current.CheatButton2Held()) {
			comicType = ComicType.POSTMATCH;
		}

		curComic = GameStates.instance.story.GetComic(storyEvent.eventCode, comicType);
		// With no comic, curLines becomes an empty array instead of null, so later calls can pass
		// it along without a check.
		curLines = curComic != null ? TextHandler.GetDialogueLines(curComic.eventCode, curComic.comicType) : new string[0];
		// A missing or empty comic skips straight to Msg.START, unless the state starts in edit
		// mode.
		if (curComic == null || curComic.panels.Count == 0) {
			if (!startInEditMode) {
				GameStates.Send(Msg.START);
				yield break;
			}
		}

		// The loading screen covers the stage load and the building of the model pool, and is
		// hidden after a fixed 1.5 s wait.
		UIScreen.SetLoadingScreen(true);

		// set up the stage again, because we have to
		Stage stage = GameSettings.current.stage;
		// The stage is reloaded only when a different one is loaded.
		if (StageHandler.gameStageLoaded != stage) {
			yield return StartCoroutine(StageHandler.CLoadStage(stage, false, false));
			StageHandler.gameStageLoaded = stage;
		}

		comicCamera = ComicCamera.Create();
		tfComic = new GameObject("Comic").transform;

		screenStoryComic = UIScreen.Open(ScreenType.STORY_COMIC, ScreenTransition.NONE) as ScreenStoryComic;
		screenStoryComic.SetEvent(storyEvent);

		comicCamera.InitializeRenderTextures(screenStoryComic);
		// The listener is removed again in CExitState.
		UIScreen.windowResizeEvent.AddListener(OnWindowResize);

		BG.timeScale = 0;

		// Holds one model per distinct character and variant across all panels, keyed as "Model
		// {character}_{variant}". CreateCharacter reuses these, so an actor that appears in five
		// panels is built once.
		modelsPool = new Dictionary<string, CharacterModel>();

		foreach (ComicPanel panel in curComic.panels) {
			foreach (ComicActor actor in panel.actors) {
				string modelName = string.Format("Model {0}_{1}", actor.character, actor.variant);
				if (modelsPool.ContainsKey(modelName)) {
					continue;
				}
				GameObject modelPool = new GameObject(modelName);
				modelPool.transform.parent = tfComic;
				CharacterModel charModel = modelPool.AddComponent<CharacterModel>();
				charModel.enabled = false;
				int uCamIndex = curComic.GetPanelIndex(curPanel) % 2;
				charModel.SetCharacterComic(actor.character, actor.variant, uCamIndex == 0 ? 8 : 12);
				// Pooled models are parked 1000 units below the comic root until a panel places
				// them.
				charModel.transform.localPosition = Vector3.down * 1000;
				modelsPool.Add(modelName, charModel);
			}
		}

		yield return new WaitForSeconds(1.5f);
		UIScreen.SetLoadingScreen(false);
		UIInput.SetControl(UIControl.NONE);

		// Edit-mode start: an empty comic is created and added to the story when none exists, and
		// the frame wait lets the screen settle before panel 0 is opened.
		if (startInEditMode) {
			if (curComic == null) {
				curComic = new Comic(storyEvent.eventCode, comicType);
				curLines = new string[0];
				GameStates.instance.story.comics.Add(curComic);
				SetDirty();
			}
			yield return null;
			SetEditMode(true);
			yield return StartKoroutine(KSetPanel(curComic.GetPanel(0)), out kSetPanel);
		} else {
			StartShow();
		}
	}

	public override System.Collections.IEnumerator CExitState(GameState oldState, GameState newState) {
		// Both coroutines build and move objects under tfComic, so they are stopped before that
		// root is destroyed.
		StopKoroutine(kSetPanel, true);
		StopKoroutine(kShow, true);

		if (tfComic != null) {
			// Pooled models and slot roots are parented under tfComic, and props under the slot
			// roots, so this one destroy removes them all.
			UnityEngine.Object.Destroy(tfComic.gameObject);
		}

		UIScreen.windowResizeEvent.RemoveListener(OnWindowResize);
		yield break;
	}

	public override System.Collections.IEnumerator CAbortState(GameState state) {
		yield break;
	}

	/// <summary>
	/// Render textures depend on the window size, so they are released and rebuilt for the new
	/// size.
	/// </summary>
	void OnWindowResize(int pWidth, int pHeight) {
		comicCamera.ReleaseRenderTextures();
		comicCamera.InitializeRenderTextures(screenStoryComic);
	}

	void StartShow() {
		AudioHandler.PlayMusicInComic(curComic.music);
		StartKoroutine(KShow(), out kShow);
	}

	IEnumerator KShow() {
		// kId is passed to StartKoroutine for panel setups and slides, and the finally block stops
		// it however KShow exits.
		KoroutineBehaviour.KoroutineId kId = SetFinalizer(() => {
		});
		try {
			int nPanels = curComic.panels.Count;

			// set panel viewpos to fully hidden
			for (int i = 0; i < 2; i++) {
				comicCamera.SetViewPos(i, 1);
			}

			// -1 means no duration chosen yet; any negative value falls back to
			// PANEL_DURATION_DEFAULT.
			float dur = -1f;

			for (int i = 0; i < nPanels; i++) {
				// Only the first panel is set up and slid in here; each later panel is set up at
				// the end of the previous iteration.
				if (i == 0) {
					// set the panel but don't start yet
					yield return StartKoroutine(kId, KSetPanel(curComic.GetPanel(0)), out kSetPanel);

					// show main panel
					yield return StartKoroutine(kId, comicCamera.KSlideView(0, 1, 0));

					// start the first panel
					dur = curPanel.duration;
				}

				// default to current panel duration
				if (dur < 0f) {
					dur = PANEL_DURATION_DEFAULT;
				}

				// Time until we allow the lines to change
				float startTime = Time.realtimeSinceStartup;
				// t is the earliest real time at which a click may advance the line. Real time
				// keeps counting even when Time.timeScale is zero.
				float t = startTime + dur;
				// Runs while lines remain; the curLine == 0 test keeps a panel with no lines on
				// screen until one click. With 2 lines, clicks move curLine 0→1→2 and the loop
				// ends.
				while (curLine < curComic.GetPanel(i).lines.Count || curLine == 0) {
                    // SetLine receives the seconds since the current line started.
                    UpdateLines(curComic.GetPanel(i), Time.realtimeSinceStartup - startTime);

                    if (UIInput.HasClicked(Controller.all) && Time.realtimeSinceStartup > t) {
						AudioHandler.PlaySfx(Sfx.COMIC_NEXT_LINE);

						t = Time.realtimeSinceStartup + dur;
						startTime = Time.realtimeSinceStartup;
						curLine++;
						// After advancing, the new line is drawn with an elapsed time of 0, and
						// the timer restarts from this click.
						UpdateLines(curComic.GetPanel(i));
					}

					yield return null;
				}

				curLine = 0;
				// Taken before the next panel is set, so this duration times the lines of the
				// following iteration.
				dur = curPanel.duration;

				// But the shake stops outside!
				comicCamera.StopShake();

				// Start the next panel if there is one
				if (i < nPanels - 1) {
					comicCamera.SetAllVisible(false);
					comicCamera.SetViewPos((i + 1) % 2, 1);
					StartKoroutine(kId, KSetPanel(curComic.GetPanel(i + 1)), out kSetPanel);

					// slide in next panel
					StartKoroutine(kId, comicCamera.KSlideView((i + 1) % 2, 1, 0));
				}

				// slide out this panel
				yield return StartKoroutine(kId, comicCamera.KSlideView(i % 2, 0, -1));

				// start shake #2
				if (curPanel.shake != null && curPanel.shake.duration != 0) {
					comicCamera.StartViewportShake(curPanel.shake.duration, curPanel.shake.intensity, (i + 1) % 2);
				}
			}

			// After the last panel, the views and texts are cleared and the stage is reloaded
			// before Msg.START hands control to ProcessMsg.
			comicCamera.HidePanels();
			screenStoryComic.lbTitle.text = string.Empty;
			screenStoryComic.lbLines.text = string.Empty;

			Stage stage = GameSettings.current.stage;
			yield return StartCoroutine(StageHandler.CLoadStage(stage, false, false));
			StageHandler.gameStageLoaded = stage;

			GameStates.Send(Msg.START);
		} finally {
			StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// Stops any panel setup still running so that two setups never fill the model maps at the same
	/// time, and turns mouse look off for the new panel.
	/// </summary>
	void SetPanel(ComicPanel panel) {
		if (kSetPanel.IsRunning()) {
			StopKoroutine(kSetPanel, true);
		}

		mouseLook = false;
		StartKoroutine(KSetPanel(panel), out kSetPanel);
	}

	/// <summary>
	/// A null panel hides every slot and clears the actor selection. Otherwise the panel's slot is
	/// its index % 2, and only that slot is made visible.
	/// </summary>
	IEnumerator KSetPanel(ComicPanel panel) {
		KoroutineBehaviour.KoroutineId kId = SetFinalizer(() => {
		});
		try {
			curLine = 0;
			curPanel = panel;
			// Fresh maps for this panel; the old entries are dropped, and any objects that were
			// not pooled die with the slot root destroyed below.
			curActorModels = new Dictionary<ComicActor, CharacterModel>();
			curPropModels = new Dictionary<ComicProp, GameObject>();

			if (curPanel == null) {
				comicCamera.SetAllVisible(false);
				SetActor(null);
			} else {
				int camIndex = curComic.GetPanelIndex(curPanel) % 2;
				comicCamera.SetAllVisible(false);
				comicCamera.SetVisible(camIndex, true);

				// Reparent all model pool objects to root object to begin placement into respective empty objects
				foreach (CharacterModel charModel in modelsPool.Values) {
					charModel.transform.parent = tfComic;
					charModel.transform.localPosition = Vector3.down * 1000;
				}

				// Clear old character root object transforms
				if (tfPanelObjects[camIndex] != null) {
					UnityEngine.Object.Destroy(tfPanelObjects[camIndex].gameObject);
				}
				tfPanelObjects[camIndex] = new GameObject("PanelObjects" + camIndex).transform;
				tfPanelObjects[camIndex].parent = tfComic;

				// select camera
				comicCamera.SetActiveIndex(camIndex);
				Transform camTransform = comicCamera.GetTransform();

				// update camera panel
				camTransform.position = curPanel.cameraPos;
				camTransform.rotation = curPanel.cameraRot;
				comicCamera.SetFov(curPanel.cameraFov);

				// Setup posterize
				if (curPanel.posterize != null && curPanel.posterize.IsUsed()) {
					PostFXPosterize posterize = comicCamera.GetPosterize();
					posterize.enabled = true;
					curPanel.posterize.SetValuesOnComponent(posterize);
				} else {
					comicCamera.GetPosterize().enabled = false;
				}

				UpdateSceneView();

				// Create models
				int nActors = curPanel.actors.Count;
				ComicActor actor = null;
				for (int i = 0; i < nActors; i++) {
					actor = curPanel.actors[i];
					curActorModels.Add(actor, CreateCharacter(actor));
				}
				int nProps = curPanel.props.Count;
				ComicProp prop = null;
				for (int i = 0; i < nProps; i++) {
					prop = curPanel.props[i];
					curPropModels.Add(prop, CreateProp(prop));
				}
				yield return null;

				// Update animations
				for (int i = 0; i < nActors; i++) {
					UpdateElementAnim(curPanel.actors[i]);
				}
				// With no actors, actor stays null and the selection is cleared.
				if (nActors > 0) {
					actor = curPanel.actors[0];
				}
				SetActor(actor);
				for (int i = 0; i < nProps; i++) {
					UpdateElementAnim(curPanel.props[i]);
				}
				if (nProps > 0) {
					prop = curPanel.props[0];
				}
				// SetProp runs after SetActor and also writes curAnim, so after a panel change
				// curAnim follows the first prop, or is null when the panel has no props.
				SetProp(prop);

				// lines
				if (editMode) {
					comicCamera.SetViewPos(camIndex, 0);
					comicCamera.SetViewPos(1 - camIndex, 1);
					UpdateLinesInstant(curPanel);
				}
			}

			UpdateSelection();			
		} finally {
			StopKoroutine(kId, true);
		}
	}

	void UpdateLines(ComicPanel panel, float t = 0) {
		screenStoryComic.SetLine(panel.lines, curLines, curLine, t);
	}

	/// <summary>
	/// Passes an elapsed time of 1000 s instead of 0.
	/// </summary>
	void UpdateLinesInstant(ComicPanel panel, float t = 1000f) {
		screenStoryComic.SetLine(panel.lines, curLines, curLine, t);
	}

	void UpdateSceneView() {
	}

	/// <summary>
	/// curActor must be a key in curActorModels; otherwise the dictionary indexer throws.
	/// </summary>
	void SetActor(ComicActor actor) {
		curActor = actor;
		if (curActor == null) {
			curAnim = null;
		} else {
			CharacterModel charModel = curActorModels[curActor];			
			curAnim = (charModel as CharacterModel).GetComponentInChildren<Animation>();
		}
	}

	/// <summary>
	/// A prop missing from the map is logged; curProp is still set, but curAnim keeps its old
	/// value.
	/// </summary>
	void SetProp(ComicProp prop) {
		curProp = prop;
		if (curProp == null) {
			curAnim = null;
		} else if (curPropModels.ContainsKey(curProp)) {
			GameObject go = curPropModels[curProp];
			curAnim = go.GetComponentInChildren<Animation>();
		} else {
			Debug.LogError("prop not in list");
		}
	}

	/// <summary>
	/// Actors go on to clip setup; the prop branch only looks up its Animation and returns.
	/// </summary>
	void UpdateElementAnim(ComicThing thing) {
		Animation anim;
		if (thing.element == ComicElement.ACTOR) {
			CharacterModel charModel = curActorModels[(ComicActor)thing];
			anim = charModel.GetComponentInChildren<Animation>();
		} else {
			GameObject go = curPropModels[(ComicProp)thing];
			anim = go.GetComponentInChildren<Animation>();
			return;
		}

		if (anim == null) {
			return;
		}

		// Disable auto play and set clip
		foreach (AnimationState state in anim) {
			state.speed = 0f;
		}

		// Clip fallback order is the stored name, then "idle", then the first state. A fallback
		// resets the stored time to 0 and marks the data dirty; otherwise the saved animTime is
		// applied.
		SetAnimClip(anim, thing.animName);

		if (anim.clip == null) {
			SetAnimClip(anim, "idle");
			if (anim.clip == null) {
				SetAnimClip(anim, 0);
			}
			anim[anim.clip.name].time = 0f;
			thing.animTime = 0f;

			SetDirty();
		} else {
			anim[anim.clip.name].time = thing.animTime;
		}
	}

    public override void UpdateState(GameState state) {
		if (editMode) {
			EditModeUpdate();
		} else {
			// During playback, any button sends Msg.DONE.
			if (InputHandler.GetAnyButtonDown()) {
				GameStates.Send(Msg.DONE);
			}
		}
	}

	/// <summary>
	/// Messages for other states are ignored. START moves PREMATCH to the game intro, NOMATCH to
	/// the grid as WON, and POSTMATCH to the grid with the stored result, unless a preview started
	/// from the editor is waiting to return. BACK returns to the grid as ABORTED.
	/// </summary>
	public override bool ProcessMsg(GameState state, Message message) {
		if (state != GameState.STORY_COMIC) {
			return true;
		}

		switch (message.msg) {
		case Msg.START:
			if (!editMode) {
				if (returnToPanel == null) {
					if (comicType == ComicType.PREMATCH) {
						GameStates.Set(GameState.GAME_INTRO);
					} else if (comicType == ComicType.NOMATCH) {
						GameStatesStoryGrid.SetEventResult(EventResult.WON);
						GameStates.Set(GameState.STORY_GRID);
					} else {
						GameStatesStoryGrid.SetEventResult(eventResult);
						GameStates.Set(GameState.STORY_GRID);
					}
				} else {
					SetEditMode(true);
				}
			}
			break;
		case Msg.BACK:
			GameStatesStoryGrid.SetEventResult(EventResult.ABORTED);
			GameStates.Set(GameState.STORY_GRID);
			break;
		}

		return true;
	}

	void SetEditMode(bool _editing) {
		editMode = _editing;
		screenStoryComic.SetEditMode(_editing);

		// Music is started in both modes and then stopped again when entering the editor.
		AudioHandler.PlayMusic();

		if (editMode) {
			elementSelected = ComicElement.NONE;

			AudioHandler.StopMusic();
			StopKoroutine(kShow, true);

			// On entering the editor, the preview's start panel is reopened; otherwise the panel
			// before the current one is opened. A show stopped at index 2 reopens index 1, and
			// index 0 stays 0.
			if (returnToPanel != null) {
				SetPanel(returnToPanel);
				returnToPanel = null;
			} else if (curComic != null && curPanel != null ) {
				int i = curComic.GetPanelIndex(curPanel);
				if (i > 0) {
					i--;
				}
				SetPanel(curComic.GetPanel(i));
			}
		} else {
			// Leaving the editor restores the normal viewport and replays the show from the first
			// panel.
			comicCamera.SetMainViewport(UIScreen.CalcCamViewport());
			StartShow();
		}
	}

	/// <summary>
	/// Filled by the O key from the camera's posterize component and applied by the P key.
	/// </summary>
	ComicPosterize clipBoardPosterize;


	void EditModeUpdate() {
		// Nothing is read or written while a panel setup runs, because the model maps may be half
		// built.
		if (kSetPanel.IsRunning()) {
			return;
		}

		comicCamera.SetMainViewport(new Rect(0, 0, 1, 1));

		StringBuilder sb = new StringBuilder(100);
		sb.Append(storyEvent.eventCode.ToString() + "/" + comicType.ToString()+", Panel: ");
		if (curPanel == null) {
			sb.Append("None; use numpad + to add one");
		} else {
			sb.Append((curComic.GetPanelIndex(curPanel) + 1) + "/" + curComic.panels.Count);
			sb.Append(" Dur: ");
			// A negative duration is shown as the default, greyed out with rich-text color tags.
			if (curPanel.duration < 0) {
				sb.Append("<color=#a0a0a0>" + PANEL_DURATION_DEFAULT.ToString("0.0") + "</color>");
			} else {
				sb.Append(curPanel.duration.ToString("0.0"));
			}

			if (elementSelected == ComicElement.CAMERA) {
				sb.Append("\nSelected: Camera");
			} else if (elementSelected == ComicElement.PROP) {
				sb.Append("\nSelected: ");
				if (curProp == null) {
					sb.Append("None; use console to add one");
				} else {
					sb.Append(curProp.name);
					if (curAnim != null) {
						if (curAnim.clip == null) {
							sb.Append("\nNo animation");
						} else {
							string animName = curAnim.clip.name;
							float tAnim = curAnim[animName].time;
							sb.Append("\n" + animName + " " + tAnim.ToString("0.00"));
						}
					}
				}
			} else {
				sb.Append("\nSelected: ");
				if (curActor == null) {
					sb.Append("None; use console to add one");
				} else {
					sb.Append(curActor.character.ToString());
					if (curAnim != null) {
						if (curAnim.clip == null) {
							sb.Append("\nNo animation");
						} else {
							string animName = curAnim.clip.name;
							float tAnim = curAnim[animName].time;
							sb.Append("\n" + animName + " " + tAnim.ToString("0.00"));
						}
					}
				}
			}
		}
		screenStoryComic.UpdateEditStatus(sb.ToString());

		// collect camera position changes
		if (curPanel != null) {
			Transform camTransform = comicCamera.GetTransform();
			Vector3 pos = camTransform.position;
			Quaternion rot = camTransform.rotation;
			PostFXPosterize posterize = comicCamera.GetPosterize();
			bool changed = false;
			// Posterize values are copied when the panel uses them or the component is on, so
			// switching it on in the inspector is enough to save it.
			if (curPanel.posterize.IsUsed()) {
				posterize.enabled = true;
				curPanel.posterize.CopyValuesFromComponent(posterize);
				changed = true;
			} else {
				if (posterize.enabled) {
					curPanel.posterize.CopyValuesFromComponent(posterize);
					changed = true;
				}
			}
			if (curPanel.cameraPos != pos || curPanel.cameraRot != rot) {
				curPanel.cameraPos = pos;
				curPanel.cameraRot = rot;
				UpdateSceneView();
				changed = true;
			}
			if (changed) {
				SetDirty();
			}
		}

		// collect character position changes
		if (curActorModels != null) {
			foreach (KeyValuePair<ComicActor, CharacterModel> kv in curActorModels) {
				ComicActor charData = kv.Key;
				Transform charTransform = kv.Value.transform;

				Vector3 charPos = charTransform.localPosition;
				Quaternion charRot = charTransform.localRotation;
				if (charData.pos != charPos || charData.rot != charRot) {
					charData.pos = charPos;
					charData.rot = charRot;
					SetDirty();
				}
			}
		}
		if (curPropModels != null) {
			foreach (KeyValuePair<ComicProp, GameObject> kv in curPropModels) {
				ComicProp prData = kv.Key;
				Transform prTransform = kv.Value.transform;

				Vector3 prPos = prTransform.localPosition;
				Quaternion prRot = prTransform.localRotation;
				if (prData.pos != prPos || prData.rot != prRot) {
					prData.pos = prPos;
					prData.rot = prRot;
					SetDirty();
				}
			}
		}

		// While the console is open, keys are not handled, so typing does not trigger edits.
		if (ScreenConsole.consoleOpen) {
			return;
		}

		HandleEditInput();
	}

	void HandleEditInput() {
		// get current panel info
		int panelIndex = -1;
		// With no panel, panelIndex is -1 and nPanels is 0; PageDown then opens panel 0 when any
		// panel exists.
		int nPanels = 0;
		Transform camTransform = null;
		if (curPanel != null) {
			panelIndex = curComic.GetPanelIndex(curPanel);
			nPanels = curComic.panels.Count;

			camTransform = comicCamera.GetTransform();
		}

		// Editing keys
		if (Input.GetKeyDown(KeyCode.Escape)) {
			SetEditMode(false);
			GameStates.ClearMessages();
			GameStates.Send(Msg.BACK);
		}
		if (Input.GetKeyDown(KeyCode.PageDown) && panelIndex < curComic.panels.Count - 1) {
			SetPanel(curComic.GetPanel(panelIndex + 1));
		}
		if (Input.GetKeyDown(KeyCode.PageUp) && panelIndex > 0) {
			SetPanel(curComic.GetPanel(panelIndex - 1));
		}
		// New panels are appended with one actor for each player of the event.
		if (Input.GetKeyDown(KeyCode.KeypadPlus)) {
			ComicPanel newPanel = new ComicPanel();
			curComic.panels.Add(newPanel);
			storyEvent.ForAllPlayers(delegate (EventPlayerInfo pi) {
				ComicActor actor = new ComicActor(pi.character, pi.variant);
				newPanel.actors.Add(actor);
			});
			SetPanel(newPanel);
			SetDirty();
		}
		if (curPanel != null) {
			if (Input.GetKeyDown(KeyCode.KeypadEnter)) {
				returnToPanel = curPanel;
				SetEditMode(false);
			}
			if (Input.GetKeyDown(KeyCode.KeypadMinus)) {
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
					// Deleting the last panel steps the selection back one; for 3 panels, deleting
					// index 2 opens index 1.
					curComic.panels.RemoveAt(panelIndex);
					if (panelIndex == nPanels - 1) {
						panelIndex--;
					}
					SetPanel(curComic.GetPanel(panelIndex));
					SetDirty();
				}
			}
			if (Input.GetKeyDown(KeyCode.O) && comicCamera.GetPosterize().enabled ) {
				clipBoardPosterize = new ComicPosterize();
				clipBoardPosterize.CopyValuesFromComponent(comicCamera.GetPosterize());
				Debug.Log("copying");
			}
			if (Input.GetKeyDown(KeyCode.P) && clipBoardPosterize != null) {
				clipBoardPosterize.SetValuesOnComponent(comicCamera.GetPosterize());
				curPanel.posterize.CopyValuesFromComponent(comicCamera.GetPosterize());
				Debug.Log("pasting");
			}
			// The clone is inserted right after the current panel, or appended when the current
			// panel is last.
			if (Input.GetKeyDown(KeyCode.V)) {
				// clone
				ComicPanel newPanel = new ComicPanel(curPanel);
				if (panelIndex == nPanels - 1) {
					curComic.panels.Add(newPanel);
				} else {
					curComic.panels.Insert(panelIndex + 1, newPanel);
				}
				SetPanel(newPanel);
				SetDirty();
			}
			// && binds tighter than ||, so each key has its own bounds check. After a swap the
			// panel is rebuilt, because its index % 2 slot may have changed.
			if (Input.GetKeyDown(KeyCode.KeypadDivide) && panelIndex > 0 || Input.GetKeyDown(KeyCode.KeypadMultiply) && panelIndex < nPanels - 1) {
				int iRel = Input.GetKeyDown(KeyCode.KeypadDivide) ? -1 : 1;
				ComicPanel tmp = curComic.panels[panelIndex + iRel];
				curComic.panels[panelIndex + iRel] = curPanel;
				curComic.panels[panelIndex] = tmp;
				SetPanel(curPanel);
				SetDirty();
			}
			// Mouse-look angles are seeded from the camera's current Euler angles so that the
			// camera does not jump when look starts.
			if (Input.GetKeyDown(KeyCode.C)) {
				mouseLook = !mouseLook;

				Vector3 rot;
				Quaternion rotLocal = camTransform.localRotation;
				rot = rotLocal.eulerAngles;
				rotY = rot.y;
				rotX = rot.x;

				elementSelected = ComicElement.CAMERA;
				UpdateSelection();
			}

			// Brackets cycle through the actors, or the props while Shift is held, wrapping at
			// both ends; with 3 actors, [ at index 0 goes to 2. With nothing selected, the first
			// one is taken.
			if (Input.GetKeyDown(KeyCode.LeftBracket) || Input.GetKeyDown(KeyCode.RightBracket)) {
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
					// props
					int nProps = curPanel.props.Count;
					int propIndex;
					if (curProp == null) {
						propIndex = 0;
					} else {
						propIndex = curPanel.GetPropIndex(curProp);
						if (Input.GetKeyDown(KeyCode.LeftBracket)) {
							propIndex--;
						} else {
							propIndex++;
						}
						if (propIndex < 0) {
							propIndex = nProps - 1;
						}
						if (propIndex >= nProps) {
							propIndex = 0;
						}
					}
					ComicProp newProp = curPanel.GetProp(propIndex);
					if (newProp != null) {
						SetProp(newProp);
					}
					elementSelected = ComicElement.PROP;
					UpdateSelection();
				} else {
					// characters
					int nActors = curPanel.actors.Count;
					int actorIndex;
					if (curActor == null) {
						actorIndex = 0;
					} else {
						actorIndex = curPanel.GetActorIndex(curActor);
						if (Input.GetKeyDown(KeyCode.LeftBracket)) {
							actorIndex--;
						} else {
							actorIndex++;
						}
						if (actorIndex < 0) {
							actorIndex = nActors - 1;
						}
						if (actorIndex >= nActors) {
							actorIndex = 0;
						}
					}
					ComicActor newActor = curPanel.GetActor(actorIndex);
					if (newActor != null) {
						SetActor(newActor);
					}
					elementSelected = ComicElement.ACTOR;
					UpdateSelection();
				}
			}
		}

		// movement
		Vector3i vinput = Vector3i.zero;
		if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.Q)) {
			vinput.y -= 1;
		}
		if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.E)) {
			vinput.y += 1;
		}
		if (Input.GetKey(KeyCode.LeftArrow)) {
			vinput.x -= 1;
		}
		if (Input.GetKey(KeyCode.RightArrow)) {
			vinput.x += 1;
		}
		if (Input.GetKey(KeyCode.End)) {
			vinput.z -= 1;
		}
		if (Input.GetKey(KeyCode.Home)) {
			vinput.z += 1;
		}
		// Shift multiplies the speed by 4 and Ctrl divides it by 4, so holding both gives the base
		// speed of 1 unit per second per axis.
		Vector3 velocity = vinput;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			velocity *= 4;
		}
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
			velocity /= 4;
		}
		if (elementSelected == ComicElement.CAMERA && curPanel != null) {
			// Camera vars
			float dFov = 0;
			if (Input.GetKey(KeyCode.B)) {
				curPanel.cameraFov = BG.instance.fov;
			}
			if (Input.GetKey(KeyCode.N)) {
				dFov = 10f * Time.deltaTime;
			}
			if (Input.GetKey(KeyCode.M)) {
				dFov = -10f * Time.deltaTime;
			}
			// A negative cameraFov is first replaced by BG.instance.fov, so N/M change it from
			// that value at 10 degrees per second.
			if (dFov != 0 && curPanel.cameraFov < 0) {
				curPanel.cameraFov = BG.instance.fov;
			}
			curPanel.cameraFov += dFov;
			comicCamera.SetFov(curPanel.cameraFov);

			if (mouseLook) {
				CamMouseLook(camTransform);
			}

			// Arrow keys move the camera along world axes; CamMouseLook's WASD moves it along the
			// camera's own axes.
			if (vinput != Vector3i.zero) {
				camTransform.position += velocity * Time.deltaTime;
			}

			UpdateSceneView();
		}

		ComicThing thing = null;
		if (elementSelected == ComicElement.ACTOR && curActor != null) {
			thing = curActor;
		} else if (elementSelected == ComicElement.PROP && curProp != null) {
			thing = curProp;
		}
		if (thing != null) {
			// The selected model moves in local space, and EditModeUpdate copies the new position
			// into its data.
			if (vinput != Vector3i.zero) {
				Transform tTransform = thing.element == ComicElement.ACTOR ? curActorModels[(ComicActor)thing].transform : curPropModels[(ComicProp)thing].transform;
				tTransform.localPosition += velocity * Time.deltaTime;
			}
			if (Input.GetKeyDown(KeyCode.Minus)) {
				if (thing.element == ComicElement.ACTOR) {
					// Remove
					int iThing = curPanel.GetActorIndex(curActor);
					if (iThing >= 0 || iThing < curPanel.actors.Count) {
						// Pooled models are parked below the comic root for reuse instead of
						// destroyed; models built on the fly are destroyed. The selection then
						// moves to the element now at the same index, or to the previous one if
						// the last was removed.
						CharacterModel removedModel = curActorModels[curActor];
						if (modelsPool.ContainsValue(removedModel)) {
							removedModel.transform.parent = tfComic;
							removedModel.transform.localPosition = Vector3.down * 1000;
						} else {
							UnityEngine.Object.Destroy(removedModel.gameObject);
						}
						curActorModels.Remove(curActor);
						curPanel.actors.RemoveAt(iThing);
						if (iThing == curPanel.actors.Count) {
							iThing--;
						}
						SetActor(curPanel.GetActor(iThing));
						SetDirty();
					}
				} else {
					int iThing = curPanel.GetPropIndex(curProp);
					if (iThing >= 0 || iThing < curPanel.props.Count) {
						UnityEngine.Object.Destroy(curPropModels[curProp].gameObject);
						curPropModels.Remove(curProp);
						curPanel.props.RemoveAt(iThing);
						if (iThing == curPanel.props.Count) {
							iThing--;
						}
						SetProp(curPanel.GetProp(iThing));
						SetDirty();
					}
				}
			}

			if (curAnim != null) {
				// Animation
				if (Input.GetKeyDown(KeyCode.Comma) || Input.GetKeyDown(KeyCode.Period)) {
					int iAnimClip = GetCurAnimIndex();
					iAnimClip += Input.GetKeyDown(KeyCode.Comma) ? 1 : -1;
					int nClip = curAnim.GetClipCount();
					if (iAnimClip < 0) {
						iAnimClip = nClip - 1;
					}
					if (iAnimClip >= nClip) {
						iAnimClip = 0;
					}
					SetAnimClip(curAnim, iAnimClip);
					thing.animName = curAnim.clip.name;

					SetDirty();
				}
				// Semicolon scrubs back and quote scrubs forward at half speed, wrapping into the
				// clip length. With length 2, time 0.01 and a frame of 0.04 backwards, t becomes
				// -0.01 and then 1.99.
				if (Input.GetKey(KeyCode.Semicolon) || Input.GetKey(KeyCode.Quote)) {
					if (curAnim.clip != null) {
						AnimationState anim = curAnim[curAnim.clip.name];
						if (anim != null && anim.length > 0) {
							float t = anim.time + Time.deltaTime * (Input.GetKey(KeyCode.Semicolon) ? -0.5f : 0.5f);
							while (t < 0f) {
								t += anim.length;
							}
							while (t > anim.length) {
								t -= anim.length;
							}
							anim.time = t;
							thing.animTime = t;

							SetDirty();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Scales mouse axis input into degrees per second; rotX and rotY accumulate pitch and yaw
	/// between frames.
	/// </summary>
	public float mouseSensitivity = 100.0f;
	float rotY = -1;
	float rotX = -1;
	bool mouseLook;

	void CamMouseLook(Transform camTransform) {
		Vector2 input = Vector2.zero;
		if (Input.GetKey(KeyCode.S)) {
			input.y -= 1;
		}
		if (Input.GetKey(KeyCode.W)) {
			input.y += 1;
		}
		if (Input.GetKey(KeyCode.A)) {
			input.x -= 1;
		}
		if (Input.GetKey(KeyCode.D)) {
			input.x += 1;
		}
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			input *= 4;
		}
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
			input /= 4;
		}
		camTransform.position += input.x * camTransform.right * Time.deltaTime;
		camTransform.position += input.y * camTransform.forward * Time.deltaTime;

		float mouseX = Input.GetAxis("Mouse X");
		// Mouse Y is negated so that moving the mouse up tilts the camera up. The rotation is
		// rebuilt from the accumulated angles with zero roll.
		float mouseY = -Input.GetAxis("Mouse Y");

		rotY += mouseX * mouseSensitivity * Time.deltaTime;
		rotX += mouseY * mouseSensitivity * Time.deltaTime;

		Quaternion localRotation = Quaternion.Euler(rotX, rotY, 0.0f);
		camTransform.localRotation = localRotation;
	}

	void UpdateSelection() {
	}

	/// <summary>
	/// Returns the clip's position in the states' enumeration order, which the comma/period cycling
	/// uses, or -1 when it is not found.
	/// </summary>
	int GetCurAnimIndex() {
		if (curAnim == null) {
			return -1;
		}
		int i = 0;
		foreach (AnimationState anim in curAnim) {
			if (anim.clip == curAnim.clip) {
				return i;
			}
			i++;
		}
		return -1;
	}

	/// <summary>
	/// An out-of-range index leaves the clip unchanged.
	/// </summary>
	void SetAnimClip(Animation anim, int animIndex) {
		if (anim == null) {
			return;
		}
		int i = 0;
		foreach (AnimationState clipState in anim) {
			if (i == animIndex) {
				SetAnimClip(anim, clipState.clip);
				return;
			}
			i++;
		}
	}

	void SetAnimClip(Animation anim, string clipName) {
		if (anim == null) {
			return;
		}
		SetAnimClip(anim, anim.GetClip(clipName));
	}

	/// <summary>
	/// Play followed by Sample applies the clip's pose at once; because the state speeds are 0, the
	/// pose stays where it was sampled.
	/// </summary>
	void SetAnimClip(Animation anim, AnimationClip c) {
		if (anim == null) {
			return;
		}
		anim.clip = c;
		anim.Play();
		anim.Sample();
	}

	// CONSOLE METHODS
	public static string ConsoleSpawnActor(Character character, CharacterVariant variant) {
		if (instance.curPanel == null) {
			return "No panel active to spawn into";
		}

		ComicActor model = new ComicActor(character, variant);
		// Spawning runs as a coroutine so that the new model gets one frame before its animation
		// is set, as in KSetPanel.
		instance.StartCoroutine(instance.CSpawn(model));
		return "Spawned " + model.character + " " + model.variant;
	}
	public static string ConsoleSpawnProp(List<string> vars) {
		if (instance.curPanel == null) {
			return "No panel active to spawn into";
		}

		// Drops the "prop" token, takes the next entry as the model name, and turns off
		// "outlineoff" if present. The rest goes to ComicProp: ["prop","crate","outlineoff","red"]
		// gives name crate, no outline, ["red"].
		vars.Remove("prop");
		string propName = vars[0];
		vars.RemoveAt(0);
		bool outline = true;
		if (vars.Contains("outlineoff")) {
			outline = false;
			vars.Remove("outlineoff");
		}

		ComicProp model = new ComicProp(propName, vars, outline);
		instance.StartCoroutine(instance.PSpawn(model));
		return "Spawned " + model.name;
	}

	IEnumerator CSpawn(ComicActor actor) {
		instance.curPanel.actors.Add(actor);
		instance.curActorModels.Add(actor, instance.CreateCharacter(actor));
		yield return null;
		instance.UpdateElementAnim(actor);
		instance.SetActor(actor);
	}
	IEnumerator PSpawn(ComicProp prop) {
		instance.curPanel.props.Add(prop);
		instance.curPropModels.Add(prop, instance.CreateProp(prop));
		yield return null;
		instance.UpdateElementAnim(prop);
		instance.SetProp(prop);
	}

	public static string ConsoleScreenShakeSet(float duration, float intensity) {
		ComicPanel panel = instance.curPanel;
		if (panel == null) {
			return "No panel active to add shake to";
		}

		panel.shake = new ComicScreenShake(duration, intensity);
		instance.SetDirty();
		return "Added Screen Shake '" + duration + "," + intensity + "'";
	}

	public static string ConsoleLineClear() {
		ComicPanel panel = instance.curPanel;
		if (panel == null) {
			return "No panel active to clear lines of";
		}

		panel.lines.Clear();
		instance.curLine = 0;
		instance.UpdateLinesInstant(panel);
		instance.SetDirty();
		return "Cleared lines";
	}

	public static string ConsoleScreenShakeRemove() {
		ComicPanel panel = instance.curPanel;
		if (panel == null) {
			return "No panel active to remove lines of";
		}

		if (panel.shake == null) {
			return "No screen shake to remove";
		}

		panel.shake = null;
		instance.SetDirty();
		return "Removed screenshake";
	}

	public static string ConsoleSetLineNum(int lineNum) {
		ComicPanel panel = instance.curPanel;
		if (panel == null) {
			return "No panel active to set line number of";
		}

		// Valid line numbers run from 0 to the count minus 1; a panel with no lines always gets
		// this message.
		if (lineNum < 0 || lineNum >= panel.lines.Count) {
			return "line number should be between 0 and " + (panel.lines.Count - 1);
		}

		instance.curLine = Mathf.Max(lineNum, 0);
		instance.UpdateLinesInstant(panel);
		return "Set line number to " + (lineNum >= 0 ? lineNum.ToString() : "0");

	}

	// Supporting
	Dictionary<string, CharacterModel> modelsPool;

	/// <summary>
	/// A pooled model is reused and moved into the current slot's root; an unknown
	/// character/variant is built on the fly and not added to the pool. Layer 8 is used for even
	/// panel indices and 12 for odd ones.
	/// </summary>
	CharacterModel CreateCharacter(ComicActor actor) {
		Character character = actor.character;
		CharacterVariant variant = actor.variant;
		string modelName = string.Format("Model {0}_{1}", character, variant);

		GameObject modelPool;
		CharacterModel charModel;
		if (modelsPool.ContainsKey(modelName)) {
			charModel = modelsPool[modelName];
			modelPool = (charModel as MonoBehaviour).gameObject;
		} else {
			Debug.LogWarning(string.Format("Unable to find model <b>{0}</b> in models pool, instancing on the fly", modelName));
			modelPool = new GameObject(modelName);
			charModel = modelPool.AddComponent<CharacterModel>();
			charModel.enabled = false;
		}

		int panelIndex = curComic.GetPanelIndex(curPanel) % 2;
		modelPool.transform.parent = tfPanelObjects[panelIndex];
		charModel.SetCharacterComic(character, variant, panelIndex == 0 ? 8 : 12);
		charModel.transform.localPosition = actor.pos;
		charModel.transform.localRotation = actor.rot;

		return charModel;
	}

	/// <summary>
	/// Always builds a new object under the current slot root. Renderers get layer 8 or 12 by slot,
	/// and posterizedAndInBG overrides that with layer 14.
	/// </summary>
	GameObject CreateProp(ComicProp prop) {
		string modelName = prop.name;

		GameObject modelPool = new GameObject("Model " + modelName);
		int panelIndex = curComic.GetPanelIndex(curPanel) % 2;
		modelPool.transform.parent = tfPanelObjects[panelIndex];

		AnimatableEntity ae = modelPool.AddComponent<AnimatableEntity>();
		ae.ComicInit(modelPool.transform);
		ae.SetVisualModel("main", ModelValues.StoryModel(modelName, prop.mats.ToArray()), prop.outline, false);
		foreach (Renderer r in modelPool.transform.GetComponentsInChildren<Renderer>(true)) {
			r.gameObject.layer = panelIndex == 0 ? 8 : 12;
			if (prop.posterizedAndInBG) {
				r.gameObject.layer = 14;
			}
		}

		modelPool.transform.localPosition = prop.pos;
		modelPool.transform.localRotation = prop.rot;

		return modelPool;
	}

	void SetDirty() {
	}
}
