/*
 * Builds and drives a layered set of four cameras under one root transform, and moves that root on
 * each update. Init runs InitCamera on the root and then AddSubCameras, which splits rendering
 * into front, gameplay, UI and background cameras by culling mask and depth and attaches the
 * post-effects. UpdateGameCamera is skipped while isBeingAnimed is set; otherwise it advances the
 * shake in cameraData, picks a zoomed-out or zoomed-in target from players, balls, powerups and
 * stage limits, and eases position toward it. Static fields let ResetCamera, StartWave and the
 * shake calls reach the single instance and its cameras.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameCamera : MonoBehaviour {

    public Vector3 targetPosition;
    public Vector3 position;
    public World world;
    public float minScroll;
    public float maxScroll;

	/// <summary>
	/// Wave effects on the gameplay, UI and background sub-cameras, filled by AddSubCameras;
	/// StartWave drives every entry.
	/// </summary>
	public static List<PostFXCircle> fxCircles;
	public static PostFXScanline fxScanline;
	/// <summary>
	/// The front camera's circle effect is kept apart from fxCircles, so StartWave does not reach
	/// it.
	/// </summary>
	public static PostFXCircle fxCircleOverUI;

	/// <summary>
	/// Times of the last three inverted waves accepted by StartWave, newest first, used to allow at
	/// most three inverted waves per second.
	/// </summary>
	static float timeInvertPrev1;
	static float timeInvertPrev2;
	static float timeInvertPrev3;

	public static GameCamera instance;
    static Camera camBack;
    public static Camera gameplayCam;
    public static Camera menuCam;
	static Camera camBase;

	public static Transform tfCamRoot;
	public static Transform camToLookAt;

	/// <summary>
	/// Shake state advanced by DoShake and set by StartShake, KeepShake and StopShake; its offset
	/// is added to the camera position.
	/// </summary>
	GameCameraData cameraData;

    /// <summary>
    /// Until ActivateMovement(true) is called, UpdateGameCamera leaves position unchanged and puts
    /// the root there without any shake offset.
    /// </summary>
    bool canMove = false;
	public static bool isBeingAnimed = false;

	/// <summary>
	/// Culling masks for sub-cameras 0 to 3 in AddSubCameras; SetUIOnly reuses the front mask.
	/// </summary>
	public const int CAM_MASK_FRONT = 2080;
	public const int CAM_MASK_GAME = 8448;
    public const int CAM_MASK_UI = 512;
    public const int CAM_MASK_BACK = 114689;

    void Awake()
    {
        GameStates.CheckSingleton<GameCamera>(this, ref instance);

		// Static handle to the root that ResetCamera and UpdateGameCamera move; the sub-cameras
		// are its children and follow it.
		tfCamRoot = GetComponent<Transform>();
    }

    /// <summary>
    /// Must run after Awake. InitCamera has to come before AddSubCameras because it clears camBack
    /// for a MAIN camera, and AddSubCameras then sets camBack to the background camera.
    /// </summary>
    public void Init(World setWorld, GameCameraData data)
    {
        InitCamera(gameObject, CamType.MAIN | CamType.UI);
        AddSubCameras();

		world = setWorld;

		position = transform.position;
		minScroll = 0;
		maxScroll = 0;

		camToLookAt = gameplayCam.transform;

		cameraData = data;
    }
    
	/// <summary>
	/// Configures a camera from its CamType flags. 2D stages and any UI camera become orthographic,
	/// perspective cameras take the stage's field of view, and the gameplay, background and main
	/// types each add their own setup. Flags are tested with &amp;, except GAMEPLAY, which needs an
	/// exact match.
	/// </summary>
	public static void InitCamera(GameObject ob, CamType camType) {
		BG bg = BG.instance;

		var cam = ob.GetComponent<Camera>();
		cam.clearFlags = CameraClearFlags.Skybox;
		cam.backgroundColor = Color.black;
		cam.allowHDR = false;

		// In 2D the camera sits at z = -10; in 3D it takes the stage's zoomed-out depth.
		float camPosZ = bg.is2D ? -10 : bg.maxPosZ;

		bool is2D = bg.is2D || ((camType & CamType.UI) != 0);
		cam.orthographic = is2D;

		if ((camType & CamType.BG) != 0 && !is2D) {
			cam.nearClipPlane = 0.5f;
			cam.farClipPlane = 1200;
		}

		if (is2D) {
			float dim = 2f;
			// (720 / 2) / 100 gives a half-height of 3.6 units.
			cam.orthographicSize = (720f/dim) / 100f;
			// This sets the world position, so a child sub-camera's zeroed local position is
			// replaced here.
			ob.transform.position = new Vector3(0, 0, camPosZ);
        }
        else if (camType != CamType.UI)
        {
            cam.fieldOfView = bg.fov;
        }

		if (camType == CamType.GAMEPLAY)
		{
			GameCamera.gameplayCam = cam;
			gameplayCam.nearClipPlane = 0.5f;
			gameplayCam.farClipPlane = 25;

			ob.AddComponent<PostFXPosterize>().enabled = false; 
		}

		if ((camType & CamType.BG) != 0)
		{
			var posterize = ob.AddComponent<PostFXPosterize>();
			GameCamera.fxScanline = ob.AddComponent<PostFXScanline>();
			posterize.enabled = false;
		}

        if ((camType & CamType.MAIN) != 0)
        {
            GameCamera.menuCam = cam;
            GameCamera.camBack = null;

            // MAIN overrides the earlier mode: the camera is always orthographic with a
            // half-height of 1.09, even on a 3D stage, while the field of view is still stored.
            cam.orthographic = true;
            cam.orthographicSize = 1.09f;
            cam.fieldOfView = bg.fov;

            UIScreen.SetActiveCamera(cam);
        }
    }

    /// <summary>
    /// Needs AddSubCameras to have set camBack and camBase first.
    /// </summary>
    public void SetFOV(float fov)
    {
        camBack.fieldOfView = fov;
        gameplayCam.fieldOfView = fov;
		camBase.fieldOfView = fov;
	}
	
	public void SetFarPlaneGameplay(float far) {
		gameplayCam.farClipPlane = far;
	}

	public float GetFov() {
		return gameplayCam.fieldOfView;
	}

    /// <summary>
    /// Turns the root camera into sub-camera 0 and creates children 1 to 3. Depth is -0.1 times the
    /// index, so the background camera (3, depth -0.3) renders first and the front camera (0, depth
    /// 0) renders last. Cameras 0 to 2 clear only depth, so each draws over the ones before it.
    /// </summary>
    void AddSubCameras()
    {
        fxCircles = new List<PostFXCircle>(4);

		camBase = GetComponent<Camera>();

        for (int i = 0; i < 4; i++)
        {
            GameObject subCamObj;
            Camera subCam;

            if (i == 0) {
                subCamObj = gameObject;
                subCam = camBase;
            } else {
                subCamObj = new GameObject("SubCam" + i);
                subCamObj.transform.parent = transform;
                subCamObj.transform.localPosition = Vector3.zero;
				subCamObj.transform.localScale = Vector3.one;
                subCam = subCamObj.AddComponent<Camera>();

                // Copies the viewport rect so every layer covers the same part of the screen.
                subCam.rect = camBase.rect;

                // Index 1 becomes GAMEPLAY, 2 stays UI and 3 becomes BG.
                CamType cType = CamType.UI;
                if (i == 1)
                    cType = CamType.GAMEPLAY;
                if (i == 3)
                    cType = CamType.BG;

                InitCamera(subCamObj, cType);
            }

			if (i < 3) {
				subCam.clearFlags = CameraClearFlags.Depth;
			}

            switch (i)
            {
            case 0:
                subCam.cullingMask = (int)GameCamera.CAM_MASK_FRONT;
                break;
            case 1:
                subCam.cullingMask = (int)GameCamera.CAM_MASK_GAME;
                break;
            case 2:
                subCam.cullingMask = (int)GameCamera.CAM_MASK_UI;
                break;
            case 3:
                subCam.cullingMask = (int)GameCamera.CAM_MASK_BACK;
                break;
            }
            subCam.depth = -0.1f * i;

			// The gameplay, UI and background cameras share the wave list, and only the gameplay
			// one distorts; the front camera gets its own distorting circle.
			if (i == 1 || i == 2 || i == 3) {
                PostFXCircle fx = subCamObj.AddComponent<PostFXCircle>();
				fx.doDistort = i == 1;
				fxCircles.Add(fx);
			} else if (i == 0) {
				fxCircleOverUI = subCamObj.AddComponent<PostFXCircle>();
				fxCircleOverUI.doDistort = true;
			}

			if (i == 2) { // UI cam
				// Renders the back UI canvas through this camera, at 5 units in front of it.
				Canvas c = UIScreen.GetUIBack().GetComponent<Canvas>();
				c.renderMode = RenderMode.ScreenSpaceCamera;
				c.worldCamera = subCam;
				c.planeDistance = 5f;
			}

			if (i == 3) {
				GameCamera.camBack = subCam;
			}
        }
    }

    /// <summary>
    /// Enables only cameras whose parent equals the root's parent and gives them the front mask,
    /// disabling all others. The root camera passes that test, so it stays on and its child cameras
    /// are turned off.
    /// </summary>
    public void SetUIOnly()
    {
        Camera[] subCams = GetComponentsInChildren<Camera>();

        for (int i = 0; i < subCams.Length; i++)
        {
			if (subCams[i].transform.parent == transform.parent) {
				subCams[i].enabled = true;
				subCams[i].cullingMask = (int)GameCamera.CAM_MASK_FRONT;
			} else {
				subCams[i].enabled = false;
			}
        }
    }

	public static Camera GetBackCam() {
		return camBack;
	}

	/// <summary>
	/// Detaches the root and places it at the zoomed-out focus point at the stage's zoomed-out
	/// depth, clamped in 2D. It also restores identity rotation, the stage field of view and the
	/// far plane of 25 that InitCamera sets. Clearing isBeingAnimed lets UpdateGameCamera move the
	/// camera again.
	/// </summary>
	public static void ResetCamera() {
		tfCamRoot.parent = null;

		Vector2 focus = instance.ZoomedOutFocusPoint();

		GameCamera inst = instance;
		Vector3 pos = new Vector3(focus.x, focus.y, BG.instance.maxPosZ);

		tfCamRoot.position = pos;
		inst.position = pos;
		

		if (BG.instance.is2D) {
            inst = GameCamera.instance;
			pos = GameCamera.instance.Clamp2D(new Vector3(focus.x, focus.y, BG.instance.maxPosZ));
			tfCamRoot.position = pos;
			inst.position = pos;
		}

		tfCamRoot.localRotation = Quaternion.identity;
        GameCamera.instance.SetFOV(BG.instance.fov);
        GameCamera.instance.SetFarPlaneGameplay(25);

		isBeingAnimed = false;
	}

	/// <summary>
	/// Called on each update. The zoomed-out branch runs when the focus is not on the powerup slot
	/// and any listed case holds: balls not ready for zoom, one player in play, a 2D stage, an
	/// active powerup, the slot kept in view, or tutorial or training mode. Otherwise the camera
	/// zooms on the slot or on the players and balls.
	/// </summary>
	public void UpdateGameCamera() {
		// Returning early also freezes the shake timer and leaves the root where the animation put
		// it.
		if (isBeingAnimed)
			return;

		DoShake();

		targetPosition = position;

		Vector3 p = position;

		if (canMove) {
			if (!PowerupHandler.instance.GetFocusIsOnPowerupSlot() &&
				(!BallHandler.instance.BallsAreInStateForZoom() || PlayerHandler.instance.PlayersInPlay() == 1 || BG.instance.is2D || !PowerupHandler.instance.PowerupIs(Powerup.NONE, PowerupPhase.ANY) || PowerupHandler.instance.GetKeepPowerupSlotInView() ||
                  GameSettings.current.gameMode == GameMode.TUTORIAL || GameSettings.current.gameMode == GameMode.TRAINING)) {
				
				//zoomed out
				Vector2 focus = ZoomedOutFocusPoint();
				this.targetPosition = (Vector3)focus;
				// Keeps the current depth, so the stage checks below size the view for where the
				// camera is now.
				this.targetPosition.z = position.z;

                if (BG.instance.is2D)
                {
                    this.targetPosition = this.Clamp2D(this.targetPosition);
                }
                else
                {
                    KeepFullStageInScreen();

                    // Runs after the full-stage check, so on x the overshoot limit wins when the
                    // two disagree.
                    LimitOvershootHori();
                }

                MoveFloatATowardsBWithSpeed(ref position.x, targetPosition.x, 5 * World.PIXEL_SIZE);
                MoveFloatATowardsBWithSpeed(ref position.y, targetPosition.y, 5 * World.PIXEL_SIZE);
                // Depth eases 10 percent per update toward the zoomed-out depth, while x and y use
                // the stepped easing.
                position.z = Mathf.Lerp(position.z, BG.instance.maxPosZ, 0.1f);

                p = new Vector3(position.x + (float)cameraData.shakeOffset.x, position.y + (float)cameraData.shakeOffset.y, position.z);

                // Clamping after adding the shake offset keeps a shaking 2D camera inside its
                // bounds.
                if (BG.instance.is2D)
                    p = Clamp2D(p);
			} else {
				Boundsf focusBounds;
				bool zoomOnSlot = PowerupHandler.instance.GetFocusIsOnPowerupSlot();
				if (zoomOnSlot) {
					focusBounds = PowerupHandler.instance.GetBoundsForCameraShowingPowerup();
				} else {
					focusBounds = GetFocusBounds();
				}
				// The powerup slot may be approached to half the usual nearest depth.
				CameraMoveZoomed(ref p, focusBounds, zoomOnSlot ? BG.instance.minPosZ / 2 : BG.instance.minPosZ);
			}
		}

        tfCamRoot.position = p;
	}

	/// <summary>
	/// Zoomed in: eases toward the centre of focusBounds, at the depth where the bounds just fill
	/// the view (their height or, on a narrow screen, their width), but never nearer the stage than
	/// minPosZ nor farther than the zoomed-out maxPosZ. The view is kept within the horizontal
	/// overshoot limit, and the shake offset is added to p as when zoomed out.
	/// </summary>
	void CameraMoveZoomed(ref Vector3 p, Boundsf focusBounds, float minPosZ) {
		Vector2 center = (Vector2)focusBounds.center;
		Vector2 size = (Vector2)focusBounds.size;
		float tanHalfFov = Mathf.Tan(gameplayCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		// With a 60 degree fov, tan is 0.577. Bounds 4 wide and 2 high at aspect 1.78 need 1.73
		// for the height and 1.95 for the width, so dist is 1.95.
		float dist = Mathf.Max(size.y * 0.5f / tanHalfFov, size.x * 0.5f / (tanHalfFov * gameplayCam.aspect));
		// Depths are compared as distances from the stage plane, whatever their sign.
		float far = Mathf.Abs(BG.instance.maxPosZ);
		// Min keeps near no greater than far, so the clamp range stays ordered.
		float near = Mathf.Min(Mathf.Abs(minPosZ), far);
		dist = Mathf.Clamp(dist, near, far);

		// Z takes the sign of maxPosZ, so the camera stays on the same side of the stage.
		targetPosition = new Vector3(center.x, center.y, BG.instance.maxPosZ < 0 ? -dist : dist);
		LimitOvershootHori();

		MoveFloatATowardsBWithSpeed(ref position.x, targetPosition.x, 5 * World.PIXEL_SIZE);
		MoveFloatATowardsBWithSpeed(ref position.y, targetPosition.y, 5 * World.PIXEL_SIZE);
		position.z = Mathf.Lerp(position.z, targetPosition.z, 0.1f);

		p = new Vector3(position.x + (float)cameraData.shakeOffset.x, position.y + (float)cameraData.shakeOffset.y, position.z);
	}

	/// <summary>
	/// Moves a toward b by 10 percent of the gap, or by speed when that step would be smaller, and
	/// never passes b. With speed 0.05: a = 0 toward b = 10 steps to 1; a = 9.7 steps to 9.75; a =
	/// 9.98 lands on 10. The ease therefore ends in a finite number of updates.
	/// </summary>
	void MoveFloatATowardsBWithSpeed(ref float a, float b, float speed) {
		float newA = Mathf.Lerp(a, b, 0.1f);
		if (Mathf.Abs(a-newA) > speed) {
			a = newA;
			return;
		}
		if (b > a) {
			a = a + speed;
			if (a > b)
				a = b;
		}
		if (b < a) {
			a = a - speed;
			if (a < b)
				a = b;
		}
	}

	/// <summary>
	/// Y is half a unit below the lower of the stage centre and maxPosY, or below maxPosY alone
	/// when noLowLimitOnCam is set. X is halfway between the players' average and the powerup slot
	/// while the slot must stay in view, and otherwise the x of GetAveragePositionPlusStageCenter.
	/// </summary>
	public Vector2 ZoomedOutFocusPoint() {
		Vector2 zoomOutArenaMin;
		zoomOutArenaMin = new Vector2();

		if (BG.instance.noLowLimitOnCam) {
			zoomOutArenaMin.y = BG.instance.maxPosY - 0.5f;
		} else {
			Vector2f sc = world.GetStageCenter();
			zoomOutArenaMin.y = (float)floatf.Min(sc.y, (floatf)BG.instance.maxPosY) - 0.5f;
		}

		if (PowerupHandler.instance.GetKeepPowerupSlotInView()) {
			Vector2f playersFocus = world.playerHandler.GetAveragePosition();
			zoomOutArenaMin.x = (float)(playersFocus.x + PowerupHandler.instance.GetPowerupSlotPos().x)/2;
		} else {
			zoomOutArenaMin.x = (float)world.playerHandler.GetAveragePositionPlusStageCenter().x;
		}
		
		return zoomOutArenaMin;
	}
	
	/// <summary>
	/// Takes the union of player and ball extents, pads it by 2 units on each side and clamps it to
	/// the stage, with the bottom allowed 0.15 below. For example, players at x 1 to 3 and balls at
	/// 2 to 6 give -1 to 8 before clamping.
	/// </summary>
	Boundsf GetFocusBounds() {
		floatf playerExtra = 2;
		floatf ballExtra = 2;
		Vector2f min = Vector2f.zero;
		Vector2f max = Vector2f.zero;

		Vector2f pMin = PlayerHandler.instance.GetMinPos();
		Vector2f pMax = PlayerHandler.instance.GetMaxPos();
		Vector2f bMin = BallHandler.instance.GetMinPos();
		Vector2f bMax = BallHandler.instance.GetMaxPos();
		
		min.x = floatf.Min(pMin.x, bMin.x);
		min.y = floatf.Min(pMin.y, bMin.y);
		max.x = floatf.Max(pMax.x, bMax.x);
		max.y = floatf.Max(pMax.y, bMax.y);
		
		min -= Vector2f.one*playerExtra;

        max.x += playerExtra;
        max.y += ballExtra;

        min.x = floatf.Max(min.x, world.stageMin.x);
        max.x = floatf.Min(max.x, world.stageMax.x);
        min.y = floatf.Max(min.y, world.stageMin.y - (floatf).15);
        max.y = floatf.Min(max.y, world.stageMax.y);
        
		max.y = world.stageMax.y - (floatf)16f*World.FPIXEL_SIZE;  // Stop from looking at what's behind
		
		Vector2f size = max - min;
		Boundsf bounds = new Boundsf((max+min) / 2, size);
		
		return bounds;
	}

	/// <summary>
	/// Moves targetPosition so the view, sized from its depth and the field of view, reaches past
	/// both stage edges, with x edges pulled in by maxUndershootHori. While the slot must stay in
	/// view, players and balls widen those edges. The upper and right checks run first, so the
	/// lower and left ones win when the view is too small for both.
	/// </summary>
	void KeepFullStageInScreen() {
        // Visible height at distance |z| is 2 times |z| times tan(fov/2); the width is that times
        // aspect.
        float unitToPixelFactor = 2 * Mathf.Abs(targetPosition.z) * Mathf.Tan(gameplayCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float halfCamH = unitToPixelFactor * 0.5f;
		float halfCamW = unitToPixelFactor * gameplayCam.aspect * 0.5f;

        float horzUnderShoot = BG.instance.maxUndershootHori;

        Vector2 min = new Vector2((float)World.instance.stageMin.x + horzUnderShoot, (float)World.instance.stageMin.y);
        Vector2 max = new Vector2((float)World.instance.stageMax.x - horzUnderShoot, (float)World.instance.stageMax.y);

        if (PowerupHandler.instance.GetKeepPowerupSlotInView()) {
            Vector2 pMin = (Vector2)PlayerHandler.instance.GetMinPos();
            Vector2 pMax = (Vector2)PlayerHandler.instance.GetMaxPos();
            Vector2 bMin = (Vector2)BallHandler.instance.GetMinPos();
            Vector2 bMax = (Vector2)BallHandler.instance.GetMaxPos();

            min.x = Mathf.Min(pMin.x, bMin.x, min.x);
            min.y = Mathf.Min(pMin.y, bMin.y, min.y);
            max.x = Mathf.Max(pMax.x, bMax.x, max.x);
            max.y = Mathf.Max(pMax.y, bMax.y, max.y);
		}
		if (targetPosition.y + halfCamH < max.y) {
			targetPosition.y = max.y - halfCamH;
		}
		if (targetPosition.y - halfCamH > min.y) {
			targetPosition.y = min.y + halfCamH;
		}

		if (targetPosition.x + halfCamW < max.x) {
			targetPosition.x = max.x - halfCamW;
		}
		if (targetPosition.x - halfCamW > min.x) {
			targetPosition.x = min.x + halfCamW;
		}
	}
	
	/// <summary>
	/// Keeps the view's sides within maxOvershootHori of the stage's sides. When the view is wider
	/// than that range, the left check runs last and wins.
	/// </summary>
	void LimitOvershootHori() {
        float unitToPixelFactor = 2 * Mathf.Abs(targetPosition.z) * Mathf.Tan(gameplayCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float halfCamW = unitToPixelFactor * gameplayCam.aspect * 0.5f;

		float max = (float)World.instance.stageMax.x + BG.instance.maxOvershootHori;
		float min = (float)World.instance.stageMin.x - BG.instance.maxOvershootHori;

		if (targetPosition.x + halfCamW > max) {
			targetPosition.x = max - halfCamW;
		}
		if (targetPosition.x - halfCamW < min) {
			targetPosition.x = min + halfCamW;
		}
    }


    #region Shake

    /// <summary>
    /// Advances the timer on every update but draws a new offset only on every second update, when
    /// the toggle is set; the offset holds in between. The end check also waits for a toggle
    /// update, so a shake can run one update past its duration.
    /// </summary>
    void DoShake()
    {
        if (cameraData.isShaking)
        {
            cameraData.shakeTimer += World.FDELTA_TIME;

			floatf intensity = cameraData.shakeIntensity;

			if (cameraData.shakeFrameToggle) {

				if (cameraData.shakeTimer > cameraData.shakeDuration)
				{
					cameraData.isShaking = false;

					cameraData.shakeOffset = Vector2f.zero;
				}
				else
				{
					if (cameraData.shakeDirection == Vector2f.zero) {
						// Undirected shake: each draw uses full or half intensity with even odds,
						// and each axis gets the random value times 2s minus s.
						floatf s = !(UnityEngine.Random.value > 0.5f) ? intensity / 2 : intensity;
						cameraData.shakeOffset.x = floatf.GetRandom() * s*2 - s;
						cameraData.shakeOffset.y = floatf.GetRandom() * s*2 - s;
					} else {
						// Directed shake: a random fraction of intensity along shakeDirection,
						// plus jitter of up to a quarter of intensity on each axis.
						floatf range = intensity / 4;
						Vector2f shakeDif = new Vector2f((floatf)UnityEngine.Random.value * (range*2) - range, (floatf)UnityEngine.Random.value * (range*2) - range);
						cameraData.shakeOffset = 
							(cameraData.shakeDirection * ((floatf)UnityEngine.Random.value * intensity)) + shakeDif;
					}
				}
			}

			cameraData.shakeFrameToggle = !cameraData.shakeFrameToggle;
        }

    }

    /// <summary>
    /// Clamps x and y only, leaving z as given. With a threshold of 640 by 360 pixels, the checks
    /// reduce to x within -0.5 to 0.5 and y within 360 pixels to 360 pixels plus 0.5.
    /// </summary>
    public Vector3 Clamp2D(Vector3 pos)
    {
        Vector2 threshold = new Vector2(640 * World.PIXEL_SIZE, 360 * World.PIXEL_SIZE);
        Vector2 camMin = new Vector2(-threshold.x - 0.5f, 0);
        Vector2 camMax = new Vector2(threshold.x + 0.5f, 720 * World.PIXEL_SIZE + 0.5f);

        if (pos.x + threshold.x > camMax.x)
        {
            pos.x = camMax.x - threshold.x;
        }
        if (pos.x - threshold.x < camMin.x)
        {
            pos.x = camMin.x + threshold.x;
        }

        if (pos.y + threshold.y > camMax.y)
        {
            pos.y = camMax.y - threshold.y;
        }
        if (pos.y - threshold.y < camMin.y)
        {
            pos.y = camMin.y + threshold.y;
        }

        return pos;
    }


    public void StartShake(floatf duration, floatf intensity)
    {
        StartShake(duration, intensity, Vector2f.zero);
    }

    /// <summary>
    /// Restarts the timer with a new duration but leaves intensity, direction and isShaking as they
    /// are, so it does not start a stopped shake.
    /// </summary>
    public void KeepShake(floatf newDuration)
    {
        cameraData.shakeDuration = newDuration;
        cameraData.shakeTimer = 0;
    }

    /// <summary>
    /// A new shake replaces the current one only if none is running or less than duration remains.
    /// For example, with 0.3 left, a duration of 0.5 restarts the shake, while 0.2 is dropped along
    /// with its intensity. Intensity is stored at 75 percent.
    /// </summary>
    public void StartShake(floatf duration, floatf intensity, Vector2f direction) {
		if (!GameSettings.mayScreenShake) {
			return;
		}
		
        if (!cameraData.isShaking || (cameraData.shakeDuration - cameraData.shakeTimer) < duration)
        {
            cameraData.isShaking = true;
            cameraData.shakeTimer = 0;
            cameraData.shakeDuration = duration;
            cameraData.shakeIntensity = intensity * (floatf).75;
            cameraData.shakeOffset = Vector2f.zero;
            cameraData.shakeFrameToggle = true;
			cameraData.shakeDirection = direction;
        }
    }

    public void StopShake()
    {
        cameraData.isShaking = false;
        cameraData.shakeTimer = cameraData.shakeDuration;
        cameraData.shakeOffset = Vector2f.zero;
    }
    
	/// <summary>
	/// Sends a wave to every camera in fxCircles. An inverted wave is made normal when flicker is
	/// off, or when the last three accepted inverted waves all fall within the past second. Only
	/// accepted inverted waves shift into the history.
	/// </summary>
	public static void StartWave(Vector2f fpos, bool inverted = false, floatf fInvertDuration = default(floatf)) {
		if (!GameSettings.mayFlicker) {
			inverted = false;
		}
		if (inverted) {
			// Avoid flickering if there are too many inverted waves.
			if (timeInvertPrev1 > Time.time-1f && timeInvertPrev2 > Time.time-1f && timeInvertPrev3 > Time.time-1f) {
				inverted = false;
			} else {
				timeInvertPrev3 = timeInvertPrev2;
				timeInvertPrev2 = timeInvertPrev1;
				timeInvertPrev1 = Time.time;
			}
		}
		foreach (var fx in fxCircles) {
			fx.StartWave(fpos, inverted, fInvertDuration);
		}
    }
    
	public static void StartGlitchWave(Vector2f fpos) {
		fxScanline.ActivateScan(fpos);
    }
    #endregion

    public void ActivateMovement(bool set)
    {
		// Turning movement on during the intro animation stops the intro through
		// BG.StopMatchIntro.
		if (set && isBeingAnimed) {
			BG.StopMatchIntro();
		}
        canMove = set;
    }
    
    /// <summary>
    /// Editor debug lines: gray verticals at the stage centre plus minScroll and plus maxScroll,
    /// drawn only for the gameplay camera while world.drawDebug is set. Init sets both offsets to
    /// 0.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!world.drawDebug)
        {
            return;
        }

        if (Camera.current != gameplayCam)
        {
            return;
        }

        float middle = (float)world.GetStageCenter().x;
        
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawLine(new Vector3(middle + minScroll, (float)world.stageMin.y, 0), new Vector2(middle + minScroll, (float)world.stageMax.y));
        }
        
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawLine(new Vector3(middle + maxScroll, (float)world.stageMin.y, 0), new Vector2(middle + maxScroll, (float)world.stageMax.y));
        }
    }
}

/// <summary>
/// Shake state owned by a GameCamera; Load copies every field from another instance.
/// </summary>
public class GameCameraData
{
    public bool isShaking;
	[System.NonSerialized]
	public floatf shakeTimer;
	[System.NonSerialized]
	public floatf shakeIntensity;
	[System.NonSerialized]
	public floatf shakeDuration;
	[System.NonSerialized]
	public Vector2f shakeDirection;
	[System.NonSerialized]
	public Vector2f shakeOffset;
    public bool shakeFrameToggle;

    public GameCameraData()
    {
        isShaking = false;
        shakeTimer = 0;
        shakeIntensity = 0;
        shakeDuration = 0;
        shakeDirection = Vector2f.zero;
        shakeFrameToggle = false;
    }
    
    public virtual void Load(GameCameraData l, bool saving)
    {
        isShaking = l.isShaking;
        shakeTimer = l.shakeTimer;
        shakeIntensity = l.shakeIntensity;
        shakeDuration = l.shakeDuration;
        shakeDirection = l.shakeDirection;
        shakeOffset = l.shakeOffset;
        shakeFrameToggle = l.shakeFrameToggle;
    }
}
