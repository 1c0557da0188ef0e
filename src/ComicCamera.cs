/*
 * Builds the comic view's camera rig: one main camera on this object, plus two panels that each
 * have an objects camera and a background camera. These cameras render into RenderTextures that
 * RawImages of a ScreenStoryComic display. Create adds the GameObject and calls Init, which sets
 * up the main camera and four sub-cameras. InitializeRenderTextures has to follow, because it
 * binds textures to those cameras. activeCamIndex picks the panel that SetFov, GetTransform and
 * GetPosterize act on, while slide and shake coroutines move a panel's two images together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ComicCamera : KoroutineBehaviour
{
    private Camera camMain;
    /// <summary>
    /// Index 0 and 1 are the two panels. Each panel's objects and background cameras are children
    /// of camsTransform at the same index.
    /// </summary>
    private Camera[] camsBackground = new Camera[2];
    private Camera[] camsObjects = new Camera[2];
    private Transform[] camsTransform = new Transform[2];
    private RawImage[] backgroundRawImages = new RawImage[2];
    private RawImage[] objectsRawImages = new RawImage[2];
    /// <summary>
    /// For example, a screen 1920 pixels wide gives background textures 2630 pixels wide.
    /// </summary>
    const float BACKGROUND_WIDTH_FACTOR = 1.37f;

    public const string CAM_OBJECTS_PREFIX = "CamObjects";

    int activeCamIndex;
    /// <summary>
    /// VIEWPORT_CENTER is the offset that centres this size, (0.05, 0.175).
    /// </summary>
    private static readonly Vector2 VIEWPORT_SIZE = new Vector2(0.9f, 0.65f);
    private static readonly Vector2 VIEWPORT_CENTER = (Vector2.one - VIEWPORT_SIZE) * 0.5f;
    /// <summary>
    /// Measured in unscaled seconds.
    /// </summary>
    private static float SLIDE_DURATION = 0.35f;
    /// <summary>
    /// Handle of the running shake, so that starting a new shake can stop the old one.
    /// </summary>
    KoroutineBehaviour.KoroutineId kShake;

    private RenderTexture[] backgroundTextures;
    private RenderTexture[] objectTextures;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ReleaseRenderTextures();
    }

    internal void ReleaseRenderTextures()
    {
        // Does nothing before InitializeRenderTextures has run. Both arrays have the same length,
        // so one index covers both. Entries are set to null, so a second call skips them.
        if (backgroundTextures == null || objectTextures == null)
        {
            return;
        }
        for(int i = 0; i < backgroundTextures.Length; i++)
        {
            if (backgroundTextures[i] != null)
            {
                backgroundTextures[i].DiscardContents(true, true);
                backgroundTextures[i].Release();
                backgroundTextures[i] = null;
            }
            if (objectTextures[i] != null)
            {
                objectTextures[i].DiscardContents(true, true);
                objectTextures[i].Release();
                objectTextures[i] = null;
            }
        }
    }

    //The 'camera originate' GameObject is created at runtime, so we name it and attach the script here.
    public static ComicCamera Create()
    {
        // The Camera is added before Init because InitCamera fetches it with GetComponent. The
        // clear settings set here are replaced during Init and end up depth-only.
        ComicCamera gameCamera = new GameObject("comicCamera").AddComponent<ComicCamera>();

        Camera c = gameCamera.gameObject.AddComponent<Camera>();
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = Color.black;

        gameCamera.tag = "MainCamera";
        gameCamera.Init();
        return gameCamera;
    }

    //Has to be called by Create(), because within, the camera originator (this) creates CHILD cameras
    public void Init()
    {
        // Sets the main camera up as an orthographic UI camera. AddSubCameras relies on it in its
        // first iteration.
        InitCamera(gameObject, CamType.MAIN | CamType.UI);
        AddSubCameras();
        activeCamIndex = 0;
    }

    /// <summary>
    /// UI cameras are orthographic with size 720/2/100 = 3.6. Other cameras take BG.instance's
    /// field of view, and background cameras also get clip planes from 3 to 1200 and a disabled
    /// PostFXPosterize that GetPosterize returns. Position and scale are reset so each sub-camera
    /// sits exactly on its holder.
    /// </summary>
    void InitCamera(GameObject ob, CamType camType)
    {
        BG bgInstance = BG.instance;

        Camera c = ob.transform.GetComponent<Camera>();

        c.clearFlags = CameraClearFlags.Skybox;
        c.backgroundColor = Color.black;

        bool IS_UI = (camType & CamType.UI) != 0;

        c.orthographic = IS_UI;

        if ((camType & CamType.BG) != 0 && !IS_UI)
        {
            c.nearClipPlane = 3f;
            c.farClipPlane = 1200f;
        }

        if (IS_UI)
        {
            const float REF_DIV = 2f;
            c.orthographicSize = 720f / REF_DIV / 100f;
        }
        else if (camType != CamType.UI)
        {
            c.fieldOfView = bgInstance.fov;
        }

        if ((camType & CamType.BG) != 0)
        {
            PostFXPosterize comp = ob.AddComponent<PostFXPosterize>();
            comp.enabled = false;
        }

        ob.transform.localPosition = Vector3.zero;
        ob.transform.localScale = Vector3.one;
    }

    void AddSubCameras()
    {
        // Iteration 0 configures the main camera and creates the two holders. Iterations 1 and 2
        // make the objects cameras, and 3 and 4 make the background cameras. Iterations 1 and 3 go
        // under holder 0 and iterations 2 and 4 under holder 1, so each holder moves one panel's
        // pair.
        for (int i = 0; i < 5; i++)
        {
            GameObject ob;
            Camera cam;

            CamType camType = CamType.NONE;
            switch (i)
            {
                case 0: //Main cam
                    ob = this.gameObject;
                    camMain = cam = this.transform.GetComponent<Camera>();

                    UIScreen.SetActiveCamera(camMain);

                    camType = CamType.MAIN;

                    for (int camParent = 0; camParent < 2; camParent++)
                    {
                        //Now add two camera holders
                        Transform camHolder = new GameObject("SubCam" + camParent).transform;
                        camHolder.parent = transform;
                        camHolder.localPosition = Vector3.zero;
                        camHolder.localScale = Vector3.one;
                        camsTransform[camParent] = camHolder;
                    }


                    break;

                default: //Sub cams
                    ob = new GameObject();
                    ob.transform.parent = camsTransform[i == 1 || i == 3 ? 0 : 1];
                    cam = ob.AddComponent<Camera>();

                    if (i < 3) //object
                    {
                        cam.rect = new Rect(VIEWPORT_CENTER, VIEWPORT_SIZE);
                        camType = CamType.GAMEPLAY;    // not BG, do have backgroundcolor->use camtype differently
                        ob.name = CAM_OBJECTS_PREFIX + i;
                        camsObjects[i - 1] = cam;
                    }
                    else //background 
                    {
                        cam.rect = UIScreen.CalcCamViewport();          // default = full screen
                        camType = CamType.BG;
                        ob.name = "CamBackground" + i;
                        camsBackground[i - 3] = cam;
                    }
                    InitCamera(ob, camType);
                    break;
            }

            // Objects cameras clear to transparent so that their image can sit over the background
            // image. The main camera clears only depth, and background cameras keep the skybox
            // clear that InitCamera set.
            if (camType != CamType.BG)
            {
                if (camType == CamType.GAMEPLAY)    //not background, but yes to background color
                {
                    cam.clearFlags = CameraClearFlags.SolidColor;
                    cam.backgroundColor = Color.clear;
                    cam.allowHDR = false;
                }
                else
                {
                    cam.clearFlags = CameraClearFlags.Depth;
                }
            }

            switch (i)
            {
                case 0:
                    cam.cullingMask = 2080; //(1 << 5) | (1 << 11);
                    break;

                case 1:
                    cam.cullingMask = 1 << 8;
                    break;

                case 2:
                    cam.cullingMask = 1 << 12;
                    break;

                case 3:
                    cam.cullingMask = (1 << 0) | (1 << 13) | (1 << 14) | (1 << 15) | (1 << 16);
                    break;

                case 4:
                    cam.cullingMask = (1 << 0) | (1 << 13) | (1 << 14) | (1 << 15) | (1 << 16);
                    break;
            }

            // Depths run 0, −0.1 … −0.4, so the background cameras render first and the main
            // camera renders last.
            cam.depth = -0.1f * i;
        }
    }

    /// <summary>
    /// Needs Init to have run, since it binds textures to camsBackground and camsObjects. A
    /// QualitySettings antialiasing value of 0 is mapped to 1 sample, because a RenderTexture needs
    /// at least one.
    /// </summary>
    internal void InitializeRenderTextures(ScreenStoryComic screenStoryComic)
    {
        RenderTextureDescriptor renderTextureDescriptor = new RenderTextureDescriptor
        {
            dimension = UnityEngine.Rendering.TextureDimension.Tex2D,
            width = Screen.width,
            height = Screen.height,
            colorFormat = RenderTextureFormat.ARGB32,
            msaaSamples = QualitySettings.antiAliasing == 0 ? 1 : QualitySettings.antiAliasing,
            volumeDepth = 1,
            depthBufferBits = 24,
            sRGB = true,
            useMipMap = false,
        };

        backgroundRawImages = new RawImage[2];
        objectsRawImages = new RawImage[2];
        backgroundTextures = new RenderTexture[2];
        objectTextures = new RenderTexture[2];

        float objectsTexW = Screen.width;
        float objectsTexH = Screen.height;

        // Objects textures are grown to 16:9 and never shrunk: a narrower screen gets wider and a
        // wider screen gets taller. For example, 1600×1200 (deviation 0.75) becomes 2133 wide, and
        // 2560×1080 (deviation ≈1.333) becomes 1440 high.
        float targetRatio = 1280f / 720f;
        float currentRatio = objectsTexW / objectsTexH;
        float ratioDeviation = currentRatio / targetRatio;
        if (ratioDeviation < 1f)
        {
            objectsTexW /= ratioDeviation;
        }
        else if (ratioDeviation > 1f)
        {
            objectsTexH *= ratioDeviation;
        }

        for (int i = 0; i < 2; i++)
        {
            backgroundRawImages[i] = (i == 0 ? screenStoryComic.rawBackground0 : screenStoryComic.rawBackground1);
            objectsRawImages[i] = (i == 0 ? screenStoryComic.rawObjects0 : screenStoryComic.rawObjects1);

            //backgrounds render on a slightly bigger texture so panning isn't square
            renderTextureDescriptor.width = (int)(Screen.width * BACKGROUND_WIDTH_FACTOR);
            renderTextureDescriptor.height = Screen.height;
            backgroundTextures[i] = new RenderTexture(renderTextureDescriptor);
            backgroundTextures[i].name = camsBackground[i].name;
            camsBackground[i].targetTexture = backgroundTextures[i];
            backgroundRawImages[i].texture = backgroundTextures[i];
            backgroundRawImages[i].texture.wrapMode = TextureWrapMode.Clamp;
            backgroundRawImages[i].texture.filterMode = FilterMode.Bilinear;
            // Each image is rotated 180° about Y and Z and sized to the panel's share of a
            // 1280×720 layout, 1152×468.
            backgroundRawImages[i].rectTransform.rotation = Quaternion.Euler(0.0f, 180f, 180f);
            backgroundRawImages[i].rectTransform.sizeDelta = Vector2.Scale(new Vector2(1280f, 720f), VIEWPORT_SIZE);

            //objects render on the screen texture
            renderTextureDescriptor.width = (int)objectsTexW;
            renderTextureDescriptor.height = (int)objectsTexH;
            objectTextures[i] = new RenderTexture(renderTextureDescriptor);
            objectTextures[i].name = camsObjects[i].name;
            camsObjects[i].targetTexture = objectTextures[i];
            objectsRawImages[i].texture = objectTextures[i];
            objectsRawImages[i].texture.wrapMode = TextureWrapMode.Clamp;
            // Objects use point filtering, while backgrounds use bilinear filtering.
            objectsRawImages[i].texture.filterMode = FilterMode.Point;
            objectsRawImages[i].rectTransform.rotation = Quaternion.Euler(0.0f, 180f, 180f);
            objectsRawImages[i].rectTransform.sizeDelta = Vector2.Scale(new Vector2(1280f, 720f), VIEWPORT_SIZE);
            // Samples only the centred 0.88×0.63 region, starting at (0.06, 0.185). That is the
            // objects camera's 0.9×0.65 viewport minus a 0.01 border on every side.
            objectsRawImages[i].uvRect = new Rect((Vector2.one - (VIEWPORT_SIZE - Vector2.one * 0.02f)) * 0.5f, VIEWPORT_SIZE - Vector2.one * 0.02f);
        }
    }

    public void SetAllVisible(bool vis)
    {
        for (int i = 0; i < 2; i++)
        {
            SetVisible(i, vis);
        }
    }

    /// <summary>
    /// Turns a panel's two cameras on or off; its images stay as they are.
    /// </summary>
    public void SetVisible(int camIndex, bool vis)
    {
        camsBackground[camIndex].enabled = vis;
        camsObjects[camIndex].enabled = vis;
    }

    public void HidePanels()
    {
        // Hides all four panel images, but the cameras keep rendering.
        foreach (RawImage bg in backgroundRawImages)
        {
            bg.enabled = false;
        }
        foreach (RawImage objectImage in objectsRawImages)
        {
            objectImage.enabled = false;
        }
    }

    public void SetFov(float fov)
    {
        // A negative value restores BG.instance's field of view. Only the active panel's cameras
        // change.
        if (fov < 0)
        {
            fov = BG.instance.fov;
        }

        camsBackground[activeCamIndex].fieldOfView = fov;
        camsObjects[activeCamIndex].fieldOfView = fov;
    }

    public void SetActiveIndex(int camIndex)
    {
        activeCamIndex = camIndex;
    }

    public Transform GetTransform()
    {
        return camsTransform[activeCamIndex];
    }

    public PostFXPosterize GetPosterize()
    {
        return camsBackground[activeCamIndex].GetComponent<PostFXPosterize>();
    }

    /// <summary>
    /// Sets main viewport rect.
    /// </summary>
    /// <param name="rect">Normalized viewport rect.</param>
    public void SetMainViewport(Rect rect)
    {
        camMain.rect = rect;
    }

    public void SetViewPos(int camIndex, float pos)
    {
        // pos is measured in 1280-unit panel widths; for example, −0.5 gives anchoredPosition x =
        // −640.
        Vector2 viewPos = new Vector2(1280 * pos, 0);
        backgroundRawImages[camIndex].rectTransform.anchoredPosition = viewPos;
        objectsRawImages[camIndex].rectTransform.anchoredPosition = viewPos;
    }

    /// <summary>
    /// Moves a panel's images linearly over SLIDE_DURATION of unscaled time, so the slide still
    /// runs when the time scale is zero. Positions are mirrored for Japanese. The loop's last drawn
    /// step is below 1, so the final SetViewPos places the images exactly at posTo.
    /// </summary>
    public IEnumerator KSlideView(int camIndex, float posFrom, float posTo)
    {
        KoroutineId kId = SetFinalizer(() => { });
        try
        {
            if (TextHandler.Language == Language.JAPANESE){
                posFrom *= -1;
                posTo *= -1;
            }
            AudioHandler.PlaySfx(Sfx.COMIC_PAGE_TURN);
            float fLerp = 0;
            while (fLerp < 1)
            {
                float viewPosAnimX = Mathf.Lerp(posFrom, posTo, fLerp);
                Vector2 viewPos = new Vector2(1280 * viewPosAnimX, 0);
                backgroundRawImages[camIndex].rectTransform.anchoredPosition = viewPos;
                objectsRawImages[camIndex].rectTransform.anchoredPosition = viewPos;
                yield return null;
                fLerp += Time.unscaledDeltaTime / SLIDE_DURATION;
            }

            SetViewPos(camIndex, posTo);
        }
        finally
        {
            StopKoroutine(kId, true);
        }
    }

    /// <summary>
    /// Shakes the comic viewport. Basically, the algorithm has three losses: intensity over time (within duration), the value * a random value (maxed at 50%) of intensity and a random negativity multiplier
    /// </summary>
    public void StartViewportShake(float duration, float intensity, int pCameraIndex)
    {
        // Does nothing when screen shake is off in the settings. A running shake is stopped first,
        // so only one shake moves the images at a time.
        if (!GameSettings.mayScreenShake)
        {
            return;
        }
        if (kShake.IsRunning())
        {
            StopShake();
        }
        StartKoroutine(KViewportShake(pCameraIndex, intensity, duration), out kShake);
    }

    public void StopShake()
    {
        StopKoroutine(kShake, true);
    }

    private IEnumerator KViewportShake(int pCameraIndex, float intensity, float duration)
    {
        // The finalizer puts both of the panel's images back at the origin, but only while the
        // background image and its RectTransform still exist.
        KoroutineId kId = SetFinalizer(() =>
        {
            if (backgroundRawImages != null && backgroundRawImages[pCameraIndex] != null && backgroundRawImages[pCameraIndex].rectTransform != null && backgroundRawImages.Length > 0)
            {
                backgroundRawImages[pCameraIndex].rectTransform.anchoredPosition = Vector2.zero;
                objectsRawImages[pCameraIndex].rectTransform.anchoredPosition = Vector2.zero;
            }
        });

        try
        {
            float updateNext = 0f;
            // Intensity is scaled by 0.0225 and then by 1280 or 720 per axis. Intensity 1 at full
            // strength therefore moves the images up to 28.8 units horizontally and 16.2
            // vertically.
            intensity *= 0.0225f;
            // fLerp falls from 1 by deltaTime/duration and stops at 0.1, so the shake fades
            // linearly over about 0.9 × duration of scaled time. New offsets are drawn at most
            // every 0.03 s of real time, each with an even chance of half strength.
            for (float fLerp = 1; fLerp > 0.1f; fLerp -= Time.deltaTime / duration)
            {
                if (Time.realtimeSinceStartup > updateNext)
                {
                    updateNext = Time.realtimeSinceStartup + 0.03f;
                    float amount = intensity * fLerp * (Random.value > 0.5f ? 0.5f : 1f);
                    Vector2 offset = new Vector2((2 * Random.value - 1) * amount, (2 * Random.value - 1) * amount);
                    // When there is no main camera, the coroutine waits two frames before it
                    // applies the offset.
                    if (Camera.main == null)
                    {
                        yield return new WaitForFrames(2);
                    }
                    Vector2 viewPos = new Vector2(1280 * offset.x, 720 * offset.y);
                    backgroundRawImages[pCameraIndex].rectTransform.anchoredPosition = viewPos;
                    objectsRawImages[pCameraIndex].rectTransform.anchoredPosition = viewPos;
                }
                yield return null;
            }
        }
        finally
        {
            StopKoroutine(kId, true);
        }
    }
}
