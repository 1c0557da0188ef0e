using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterModel : KoroutineBehaviour
{
    /* instantiated models which are no longer used in any UI screen are cached to avoid new instantiations */
    /* this is mainly useful for main menu screens like the character select screen or challenges screens   */
    private static List<ModelInstanceInfo> listModelInstances = new List<ModelInstanceInfo>();
    private Transform tfModel;				// mounting transform for character model (which is a prefab stored in RESOURCES/modelCHARACTER.prefab)

    /* character model loading is cached with KoroutineBehaviour.KoroutineId kSetCharacter!                                  */
    /* if SetCharacter() is called while characters are already loading, the character loading process is restarted         */
    /* SetCharacter can also be called before the previous SetCharacter() call is finished loading                        */
    /* if SetCharacter() is called a second (or more) time before the previous invocation has finished loading the model    */
    /* KSetCharacter() is finished immediately and succeeded SetCharacter() calls may assign wrong values to _curModel      */
    /* thus all concurrently running invocations of KSetCharacter() cause errors (particularly with null references)        */
    private KoroutineId         kSetCharacter;
    private GameObject 		_curModel;			// model prefab instantiated for the current character (decides what property is returned by curModel)
    private Animation 		anim; 				// animation player component on prefab that reads out animations straight from the attached animation clips
    private Character 		character = Character.NONE;	// character id of currently loaded character
    private CharacterVariant	characterVariant = CharacterVariant._MAX; // store the character variant so that the model can know which character type it is (main ort alt)
    /// <summary>
    /// Team outline renderers of the current model, rebuilt on every load.
    /// </summary>
    private List<Renderer>		teamOutlines = new List<Renderer>();
    private CharacterModelPurpose	purpose;			// usage of the character model so that requestee can define model behavior for their specific screen (e.g. unlock animations for unlockScreen)
    private string  		currentAnim = string.Empty;	// name of currently played animation
    private Transform 		camController;			// reference to the transform named "cameraController" contained in curModel
    private Transform 		lightController;		// reference to the transform named "lightController" contained in curModel
    private Transform 		FOVSlider;			// reference to the transform named "cameraController/FOVSlider" contained in curModel
    private CharacterPoseCamera	poseCam;			// reference to the camera component in the poseCam prefab instance
    private GameObject 		poseLight;			// reference to the poseLight prefab instance
    /// <summary>
    /// Normalized time 0..1 within currentAnim, advanced manually in Update.
    /// </summary>
    private floatf 			nTime;				// current position in the current animation
    private string  		modelName;			// name of currently in use model

    private static Dictionary<string,GameObject> dictModelPrefabs = new Dictionary<string, GameObject>(); // content cache for all loaded character prefabs
    private static bool preloadingModelsLogged = false; // whether preloading has been logged before (to allow preloading twice at game start but not log it twice)

    public GameObject	curModel {																	// character model that is the root transform for all character animations -
                get { return _curModel; }												// - this is, because animation components must either be on the same transform as the animated object -
            }																		// - or a child of it. Thus, having the prefab instance in an extra transform one level above the -
    // animated character prefab model allows the code to do animations as well as position the model in unity scenes.

    public ModelPreviewUI characterRenderer;

    void Awake() {
        tfModel             = GetComponent<Transform>();
    }

    /// <summary>
    /// Destroys every pooled instance whether inUse or not, so call only when no CharacterModel
    /// still shows one of them.
    /// </summary>
    public static void ClearInstancePool() {
        if(listModelInstances.Count>0) {
            foreach(ModelInstanceInfo info in listModelInstances) {
                Object.Destroy(info.gameObject);
            }
            listModelInstances.Clear();
        }
    }

    public void SetVisible(bool vis) {
        gameObject.SetActive(vis);
    }

    public void PlayCamAnim() {
        if(poseCam != null) poseCam.PlayAnim();
    }

    public void SetCharacterLobby(int _playerNr, Character _character, CharacterVariant _variant, bool flip) {
        // Reloads only when character or variant changes; a call with the same pair and a
        // different flip keeps the old pose and flip.
        if (character != _character || characterVariant != _variant) {
            // Stops the running load before starting another, since concurrent KSetCharacter runs
            // assign _curModel out of order.
            StopKoroutine(kSetCharacter, true);
            purpose = CharacterModelPurpose.CHARACTER_SELECT;			// set before starting KSetCharacter
            StartKoroutine(KSetCharacter(_character,_variant,true, 20 + _playerNr, null, flip), out kSetCharacter);
        }
    }

    public void SetCharacterResultScreen(int _playerNr, Character _character, CharacterVariant _variant) {
        StopKoroutine(kSetCharacter, true);
        purpose = CharacterModelPurpose.RESULT_SCREEN_WINNER;				// set before starting KSetCharacter
        StartKoroutine(KSetCharacter(_character,_variant,false, 20 + _playerNr, null, false), out kSetCharacter);
    }

    public void SetCharacterChallenge(int _playerNr, Character _character, CharacterVariant _variant, bool flip) {
        StopKoroutine(kSetCharacter, true);
        purpose = CharacterModelPurpose.CHALLENGE;					// set before starting KSetCharacter
        StartKoroutine(KSetCharacter(_character,_variant,false, 20 + _playerNr, null, flip), out kSetCharacter);
    }

    public void SetCharacterUnlockScreen(Character _character, CharacterVariant _variant, System.Action pOnCharacterLoaded = null) {
        StopKoroutine(kSetCharacter, true);
        purpose = CharacterModelPurpose.UNLOCK_SCREEN;					// set before starting KSetCharacter
        StartKoroutine(KSetCharacter(_character,_variant,true, 20, pOnCharacterLoaded, false), out kSetCharacter);
    }

    public void SetCharacterUnlockSkinsScreen(Character _character, CharacterVariant _variant, System.Action pOnCharacterLoaded = null) {
        StopKoroutine(kSetCharacter, true);
        purpose = CharacterModelPurpose.UNLOCK_SKIN_SCREEN;					// set before starting KSetCharacter
        StartKoroutine(KSetCharacter(_character,_variant,false, 20, pOnCharacterLoaded, false), out kSetCharacter);
    }

    public void SetCharacterComic(Character _character, CharacterVariant _variant, int layer) {
        StopKoroutine(kSetCharacter, true);
        purpose = CharacterModelPurpose.COMIC;						// set before starting KSetCharacter
        // COMIC may pass any layer; it returns before the layer is turned into a player number.
        StartKoroutine(KSetCharacter(_character,_variant,true,layer), out kSetCharacter);
    }

    public bool IsCharacterLoading() {
        return kSetCharacter.IsRunning();
    }

    /// <summary>
    /// layer also encodes the player number (20 + n) used for the team colour; useInstancePool both
    /// claims from and registers in the shared pool.
    /// </summary>
    private IEnumerator KSetCharacter(Character _character, CharacterVariant _variant, bool useInstancePool, int layer, System.Action callback = null, bool flip = false) {
        GameObject	prevModel = _curModel;
        // Finalizer for this load: if a previous model was replaced, it is hidden and its pool
        // entry freed for other CharacterModels. A load that ends without a model clears modelName
        // so the name check below does not skip the next load.
        KoroutineId kId = base.SetFinalizer(delegate {
            if(_curModel != prevModel && prevModel != null) {
                prevModel.SetActive(false);
                foreach(ModelInstanceInfo info in listModelInstances) {
                    if(info.gameObject == prevModel) {
                        info.inUse = false;
                    }
                }
            }
            if(_curModel == null) modelName = null;
        });
        try {
            // Stored before the first yield, so they already hold the requested values while the
            // model is still loading or if the load is stopped.
            character = _character;
            characterVariant = _variant;
            anim = null;

            ModelValues modelValues = Assets.GetCharacterModelValues(character, characterVariant);
            // Stays true for reused instances, whose renderer materials came from an earlier setup
            // and are destroyed before replacement; false right after Instantiate.
            bool hadMaterials = true;

            // The same model name keeps the current instance and only re-applies placement, layer
            // and materials below.
            if(modelName != modelValues.GetModelName()) {
                modelName = modelValues.GetModelName();

                /* destroy current model instance, if one is loaded */
                _curModel = null;
                // The pool is static and shared by all CharacterModel components; the first free
                // instance with the same model name is claimed.
                if(useInstancePool) {
                    foreach(ModelInstanceInfo info in listModelInstances) {
                        if(info.modelName == modelName && !info.inUse) {
                            _curModel = info.gameObject;
                            info.inUse = true;
                            break;
                        }
                    }
                }
                if(_curModel == null) {
                    GameObject prefab = null;
                    yield return StartKoroutine(KGetPrefab(this, modelValues, delegate(GameObject ob) { prefab = ob; }));
                    _curModel = Instantiate(prefab) as GameObject;
                    if(useInstancePool) {
                        listModelInstances.Add(new ModelInstanceInfo(_curModel,modelName));
                    }

                    // Outlines are added only to fresh instances; pooled ones already carry their
                    // outline copies, and adding again would duplicate them.
                    AddOutline(_curModel, character);
                    hadMaterials = false;
                }

                _curModel.SetActive(false);
            }

            /* Set character to stand in default pose (for results screen and character select) */
            Transform tf = _curModel.transform; 
            tf.SetParent(tfModel,false);
            tf.localPosition		= Vector2.zero;
            tf.localRotation		= Quaternion.identity;
            tf.localScale               = Vector3.one * modelValues.scale;
            teamOutlines.Clear();

            // Inactive renderers are included, so this pass also reaches a model whose root is
            // inactive, as after a model switch.
            ForAllRenderers(_curModel, delegate(Renderer r, bool isEffect) {
                if(isEffect) {
                    r.enabled       = false;
                } else {
                    // The layer must match the pose camera's and light's culling mask (1 << layer)
                    // for the model to show in the preview.
                    r.gameObject.layer = layer;

                    // Matches both the "teamOutline" and "modelOutline" copies made by AddOutline.
                    if(!r.gameObject.name.EndsWith("Outline")) {
                        /* only set the render texture used for the prieview windows if we are not prewarming the models */
                        /* second oart: disable model if we are not in any of the up three cases */
                        if(purpose == CharacterModelPurpose.UNLOCK_SCREEN || purpose == CharacterModelPurpose.CHARACTER_SELECT || purpose == CharacterModelPurpose.UNLOCK_SKIN_SCREEN) {
                            // On these screens the body is hidden until the character is unlocked
                            // and available, while outline renderers stay on.
                            r.enabled = Progress.IsUnlocked(character,-1) && Progress.IsAvaliableForUnlocking(character, _variant);
                        }

                        if(modelValues.HasMaterials()) {
                            Material[]	mats = r.materials;
                            for(int i=0; i<mats.Length; i++) {
                                if(hadMaterials) Object.Destroy(mats[i]);
                                mats[i] = modelValues.LoadMaterial(i,false);
                            }
                            r.materials	= mats;
                            // r.material is the first slot only, so just that slot gets the
                            // keyword.
                            r.material.EnableKeyword("_MENU_RENDER");
                        }
                    } else {
                        if(r.name.Contains("teamOutline")) {
                            teamOutlines.Add(r);
                        }

                        r.material.EnableKeyword("_MENU_RENDER");
                    }
                }
            }, true);

            if(purpose == CharacterModelPurpose.COMIC) {
                _curModel.SetActive(true);
                SetTeamOutlineActive(false);
                // COMIC ends here: no animation, pose camera or team colour, and the callback is
                // not invoked; the finally block still runs.
                yield break;
            } else {
                /* GAMEPLAY_MENU_INGAME, MENU_RESULT_SCREEN, MENU_WORLDMAP, MENU_PLAYERS, MENU_CHARACTER_SELECT  */
                /* "portrait", "portraitBlink", "pose1", "poseBlink", "", "intro1", "intro2", "outfitPose1"       */
                /* get the animation for manipulating the character appearance, placement and animation via values */

                /* is activte here because particleSystems did reset to startTime time, everytime we disabled the character and enabled it again */
                anim = _curModel.GetComponent<Animation>();			// store animation component of current model
                anim.Stop();							// stop animation that might be playing when model was disabled
                currentAnim = string.Empty;					// invalidate current animation name

                /* reveal character as soon as everything has been reset (hopefully) */
                _curModel.SetActive(true);

                // The requested flip is inverted for CROC and BOSS; RANDOM and the skin screen are
                // never flipped, whatever was requested.
                if(character == Character.CROC || character == Character.BOSS) {
                    flip = !flip;
                }
                if(character == Character.RANDOM) {
                    flip = false;
                }
                if(purpose == CharacterModelPurpose.UNLOCK_SKIN_SCREEN) {
                    flip = false;
                }

                if(purpose == CharacterModelPurpose.RESULT_SCREEN_WINNER) {
                    /* show character in FULLSHOT pose in results screen */
                    Play("fullshot");
                    InitCameraAndLight(layer,flip);
                    if(poseCam != null) poseCam.cam.rect = new Rect(0,0,1,1);
                    if(characterRenderer != null) characterRenderer.GrabCharacterPreview(poseCam.cam);
                } else if(purpose == CharacterModelPurpose.CHALLENGE) {
                    /* when the challenge screen animation window is shown the FULLSHOT pose is choosen */
                    Play("fullshot");
                    InitCameraAndLight(layer,flip);
                    if(poseCam != null) poseCam.cam.rect = new Rect(0,0,1,1);
                    if(characterRenderer != null) characterRenderer.GrabCharacterPreview(poseCam.cam);
                } else if(purpose == CharacterModelPurpose.UNLOCK_SCREEN) {
                    /* when the unlock screen animation window is shown the FULLSHOT pose is choosen */
                    Play("fullshot");
                    InitCameraAndLight(layer,flip);
                    if(poseCam != null) poseCam.cam.rect = new Rect(0,0,1,1);
                    if(characterRenderer != null) characterRenderer.GrabCharacterPreview(poseCam.cam);
                } else if(purpose == CharacterModelPurpose.UNLOCK_SKIN_SCREEN) {
                    /* when the unlock skins screen is shown */
                    Play("outfitPose1");
                    InitCameraAndLight(layer,flip);
                    if(poseCam != null) poseCam.cam.rect = new Rect(0,0,1,1);
                    if(characterRenderer != null) characterRenderer.GrabCharacterPreview(poseCam.cam);
                } else if(purpose == CharacterModelPurpose.CHARACTER_SELECT) {
                    /* when the character select screen animation window is shown the FULLSHOT pose is choosen */
                    Play("fullshot");
                    InitCameraAndLight(layer,flip);
                    if(characterRenderer != null) characterRenderer.GrabCharacterPreview(poseCam.cam);
                }

                // Lobby, result and challenge calls pass 20 + player number, so layer 23 maps back
                // to player 3; the unlock screens pass 20, that is player 0.
                int playerNr = layer - 20;
                // Team outlines show only outside the unlock screens and when the current game
                // mode enables them.
                SetTeamOutlineActive(purpose != CharacterModelPurpose.UNLOCK_SCREEN && purpose != CharacterModelPurpose.UNLOCK_SKIN_SCREEN && Rules.IsTeamOutlineEnabled(GameSettings.current.gameMode));
                SetTeamOutlineColor(Assets.GetTeamColor(Player.Get(playerNr).team, false));
            }

            // Reached only after a full non-COMIC setup; a stopped load never gets here.
            if(callback!=null) callback();
        } finally {
            StopKoroutine(kId, true);
        }
    }

    /// <summary>
    /// Loads each model prefab once and caches it by model name in the static dictionary; later
    /// calls return without waiting.
    /// </summary>
    private static IEnumerator KGetPrefab(KoroutineBehaviour caller, ModelValues modelValues, System.Action<GameObject> funcResult) {
        KoroutineId	kId = caller.SetFinalizer(null);
        try {
            GameObject prefab;
            string modelName = modelValues.GetModelName();

            if(!dictModelPrefabs.TryGetValue(modelName,out prefab)) {
                yield return caller.StartCoroutine(modelValues.CLoadModel(delegate(GameObject _model)
                {
                    prefab = _model;
                }));

                if(prefab == null) {
                    Debug.LogError("null prefab for " + modelValues.ToString());
                }

                // A null result is cached too, so a model that failed to load is not requested
                // again.
                dictModelPrefabs[modelName] = prefab;
            }

            // Preloading passes null and only fills the cache.
            if(funcResult!=null) funcResult(prefab);
        } finally {
            caller.StopKoroutine(kId, true);
        }
    }

    /// <summary>
    /// Hides or shows body renderers, inactive ones included; outlines stay visible, so only the
    /// outline remains when active. Does nothing without a model.
    /// </summary>
    public void SetSilhouette(bool pActive) {
        ForAllRenderers(curModel, delegate(Renderer r, bool isEffect) {
            if(!r.gameObject.name.EndsWith("Outline")) {
                r.enabled	= !pActive;
            }
        }, true);
    }

    /// <summary>
    /// The bool passed to funcAction is true when the renderer's name contains "Effect". A null
    /// object yields no calls.
    /// </summary>
    private static void ForAllRenderers(GameObject ob, System.Action<Renderer, bool> funcAction, bool includeInactive = false) {
        if(ob==null) return;

        Renderer[] rs	= ob.transform.GetComponentsInChildren<Renderer>(includeInactive);
        for(int i=0; i<rs.Length; i++) {
            funcAction(rs[i], rs[i].name.Contains("Effect"));
        }
    }

    /// <summary>
    /// If the model has renderers named with "Outline", each gets a "teamOutline" copy and both
    /// receive outline materials sized by FullshotOutlineSize x and y. Otherwise every non-effect
    /// renderer gets a "modelOutline" copy.
    /// </summary>
    private static void AddOutline(GameObject ob, Character pCharacter) {
        List<Renderer> outlineRenderers = new List<Renderer>();
        List<Renderer> teamOutlineRenderers = new List<Renderer>();
        ForAllRenderers(ob, delegate(Renderer r, bool skip) {
            if(r.name.Contains("Outline")) {
                outlineRenderers.Add(r);

                // Copies keep their world pose and sit beside the original; this loop runs over an
                // array taken beforehand, so it never visits them.
                GameObject teamOutline = Object.Instantiate(r.gameObject, r.transform.parent, true) as GameObject;
                teamOutline.name = "teamOutline";
                teamOutlineRenderers.Add(teamOutline.GetComponent<Renderer>());
            }
        }, false);

        if(outlineRenderers.Count > 0) {
            foreach(Renderer outlineRenderer in outlineRenderers) {
                Material[] mats = new Material[outlineRenderer.materials.Length];
                for(int i = 0; i < mats.Length; i++) {
                    mats[i] = Resources.Load<Material>("Materials/Characters/outlineMat");
                }

                outlineRenderer.materials = mats;

                if(Assets.FullshotOutlineSize.ContainsKey(pCharacter)) {
                    foreach(Material m in outlineRenderer.materials) {
                        // Reading materials after assigning them returns this renderer's own
                        // copies, so _Amount is set per renderer and the loaded asset stays
                        // unchanged.
                        m.SetFloat("_Amount", Assets.FullshotOutlineSize[pCharacter].x);
                    }
                }
            }

            foreach(Renderer outlineRenderer in teamOutlineRenderers) {
                Material[] mats = new Material[outlineRenderer.materials.Length];
                for(int i = 0; i < mats.Length; i++) {
                    mats[i] = Resources.Load<Material>("Materials/Characters/teamOutlineMat");
                    // maximumLOD belongs to the shader, not the material, so this changes it for
                    // every material using that shader.
                    mats[i].shader.maximumLOD = 100;
                }

                outlineRenderer.materials = mats;

                if(Assets.FullshotOutlineSize.ContainsKey(pCharacter)) {
                    foreach(Material m in outlineRenderer.materials) {
                        m.SetFloat("_Amount", Assets.FullshotOutlineSize[pCharacter].y);
                    }
                }
            }
        } else {
            GameObject model = ob;
            ForAllRenderers(model, delegate (Renderer r, bool skip) {
                if(skip) return;

                GameObject outlineInstance = Object.Instantiate(r.gameObject, r.transform.parent, true) as GameObject;
                // The name ends with "Outline", so later passes treat this copy as an outline, not
                // as body.
                outlineInstance.name = "modelOutline";
                // Precondition: every non-effect renderer here is a SkinnedMeshRenderer.
                SkinnedMeshRenderer outlineRenderer = outlineInstance.GetComponent<SkinnedMeshRenderer>();

                Material[] mats = new Material[r.materials.Length];
                for(int i = 0; i < mats.Length; i++) {
                    mats[i] = Resources.Load<Material>("Materials/Characters/outlineMat") as Material;
                }

                outlineRenderer.materials = mats;
            }, false);
        }
    }
    
    private void SetAnimSpeed(string clip, float speed) {
        if(anim==null || anim.GetClip(clip)==null) return;
        anim[clip].speed = speed;
    }

    private void LogAnims(Character character) {
        string s = "animations " + character.ToString() + ": " + anim.GetClipCount() + "\n";
        foreach(AnimationState state in anim) {
            s += " - " + state.clip.name + "\n";
        }
        Debug.Log(s);
    }

    void Update() {
        if(_curModel != null) {
            if(anim != null && currentAnim != string.Empty) {
                // Advances by 1/60 s of clip time per frame, not by frame time: a 2 s clip gains
                // 1/120 per frame and loops after 120 frames, so playback speed follows the frame
                // rate.
                nTime += floatf.one / (floatf)60 / (floatf)anim[currentAnim].length;
                if(nTime  >= floatf.one) nTime -= floatf.one;
                SetAnimTime(nTime);
            }

            // Outline shaders get the pose camera's FOV every frame.
            ForAllRenderers(_curModel, delegate (Renderer r, bool skip) {
                if(r.name.Contains("Outline") && poseCam != null) {
                    r.material.SetFloat("_FOV", poseCam.cam.fieldOfView);
                }
            }, false);
        }

        // While a PLAYERS screen exists, this runs every frame and sets the model's active state
        // from it, overriding the activation done by KSetCharacter.
        ScreenBase playerScreen = UIScreen.GetScreen(ScreenType.PLAYERS);
        if(playerScreen!=null && _curModel != null) {
            _curModel.SetActive(playerScreen.isActive);
        }
    }

    public void SetTeamOutlineActive(bool pActive) {
        foreach(Renderer r in teamOutlines) r.enabled = pActive;
    }

    public void SetTeamOutlineColor(Color pColor) {
        foreach(Renderer r in teamOutlines) r.material.SetColor("_Color", pColor);
    }

    /// <summary>
    /// Poses the model at normalized time t (0..1) of currentAnim; requires anim and a valid
    /// currentAnim. Playing, sampling and stopping keeps the Animation from advancing the pose
    /// itself.
    /// </summary>
    public void SetAnimTime(floatf t) {
        anim[currentAnim].normalizedTime = (float)t;
        anim.Play();        // otherwise sampling wouldn't work
        anim.Sample();
        anim.Stop();
    }

    /// <summary>
    /// Unknown clip names are ignored and leave currentAnim unchanged.
    /// </summary>
    public void Play(string animName) {
        if(anim==null || anim.GetClip(animName)==null) return;
        currentAnim		= animName;
        anim.clip		= anim[animName].clip;
        nTime                   = floatf.zero;
        SetAnimTime(nTime);
    }

    /// <summary>
    /// The camera and light are created once per CharacterModel and moved under the current model's
    /// controllers on each call; if either controller is missing it returns early and leaves them
    /// where they were.
    /// </summary>
    public void InitCameraAndLight(int layer, bool flip) {
        camController = null;
        lightController = null;
        // Only direct children of the model root are searched.
        foreach(Transform ch in _curModel.transform) {
            if(ch.name=="cameraController") {
                camController = ch;
                // Precondition: cameraController has at least one child; its first child is taken
                // as the FOV slider.
                FOVSlider = camController.GetChild(0);
            }
            else if(ch.name=="lightController") lightController = ch;
            if(camController!=null && lightController!=null) break;
        }
        if(camController==null || lightController==null) {
            Debug.LogError("no camController/lightController for fullshot in " + character);
            return;
        }

        if(poseCam == null) {
            poseCam = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("Prefabs/characterCamera"))).GetComponent<CharacterPoseCamera>();
        }
        // The mask follows the layer on every call. Example: layer 22 gives 1 << 22.
        poseCam.cam.cullingMask = 1 << layer;

        Transform tf = poseCam.transform;
        tf.parent                = camController;
        tf.localPosition	= Vector3.zero;
        tf.localRotation	= Quaternion.identity;
        // The slider's local z is stored negated: z = -80 gives 80, and the camera gets 80 *
        // 0.5625 = 45 degrees. Without a slider 100 is used, giving 56.25.
        float fov = FOVSlider==null ? 100 : (FOVSlider.localPosition.z * -1);
        poseCam.cam.fieldOfView = fov * 0.5625f;
        poseCam.FOV = fov * 0.5625f;
        poseCam.flipHorizontal = flip;

        if(poseLight == null) {
            poseLight = (GameObject) Object.Instantiate(Resources.Load<GameObject>("Prefabs/characterLight"));
        }

        tf = poseLight.transform;
        tf.parent		= lightController;
        tf.localPosition	= Vector3.zero;
        tf.localRotation	= Quaternion.identity;
        Light light = tf.GetComponent<Light>();
        // As the camera's, the light's mask follows the layer on every call.
        if(light!=null) light.cullingMask = 1 << layer;
    }

    public static IEnumerator KPreloadPrimaryModels(KoroutineBehaviour caller) {				// Primary models are the ones without a name suffix (alt and super variants have names with suffixes)
        KoroutineId kId = caller.SetFinalizer(null);
        try {
            float tt = Time.realtimeSinceStartup;
            // Walks the normal characters, KID up to, not including, _MAX_NORMAL; each needs model
            // values.
            for(Character character=Character.KID; character<Character._MAX_NORMAL; character++) {
                ModelValues mv = Assets.GetCharacterModelValues(character, CharacterVariant.DEFAULT);
                yield return caller.StartKoroutine(KGetPrefab(caller, mv, null));
            }
            // Only the secondary preload sets the flag, so this message repeats until that has run
            // once.
            if(!preloadingModelsLogged) {
                Debug.Log("Preloading primary models took " + (Time.realtimeSinceStartup - tt).ToString("0.0") + " s.");
            }
        } finally {
            caller.StopKoroutine(kId, true);
        }
    }

    public static IEnumerator KPreloadSecondaryModels(KoroutineBehaviour caller) {				// Primary models are the ones without a name suffix (alt and super variants have names with suffixes)
        KoroutineId kId = caller.SetFinalizer(null);
        try {
            float tt = Time.realtimeSinceStartup;
            for(Character character=Character.KID; character<Character._MAX_NORMAL; character++) {
                ModelValues mv = Assets.GetCharacterModelValues(character, CharacterVariant.MODEL_ALT);
                yield return caller.StartKoroutine(KGetPrefab(caller, mv, null));
            }
            if(!preloadingModelsLogged) {
                Debug.Log("Preloading secondary models took " + (Time.realtimeSinceStartup - tt).ToString("0.0") + " s.");
            }
            preloadingModelsLogged = true;
        } finally {
            caller.StopKoroutine(kId, true);
        }
    }



    /// <summary>
    /// Pool entry for a model instance; created inUse because the creating CharacterModel shows it
    /// right away.
    /// </summary>
    private class ModelInstanceInfo
    {
        public GameObject	gameObject;
        public string		modelName;
        public bool		inUse;

        public ModelInstanceInfo(GameObject o, string m) {
            gameObject	= o;
            modelName	= m;
            inUse		= true;
        }
    }
}
