/*
 * Plays the intro sequence and then shows the title. Unless logos are skipped, it shows a
 * glitching logo on a quad in front of the menu camera, then an optional Unity logo image, then a
 * video clip. After that it starts a looping sprite animation and shows the title with a press-key
 * prompt. CIntro chains these steps, keeping the chain in coroutine1 and the running step in
 * coroutine2, so Abort can stop both. A button press seen in DoUpdate sets abortLogo, which each
 * logo step resets when it starts showing and polls to cut itself short.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class ScreenIntroTitle : ScreenBase
{
	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
		// The Unity logo stays hidden unless KShowUnity turns it on.
		this.imUnity.enabled = false;
		// The chain is kept in a field so that Abort can stop it.
		this.coroutine1 = base.StartCoroutine(this.CIntro());
	}

	public override void UpdateText()
	{
		if (PressKey.instance != null)
		{
			PressKey.instance.UpdateText();
		}
	}

	public override void DoUpdate()
	{
		base.DoUpdate();
		if (InputHandler.GetAnyButtonDown())
		{
			// This only sets a flag; the logo steps poll it, and the title step ignores it.
			this.abortLogo = true;
		}
	}

	private IEnumerator CIntro()
	{
		if (this.imPressKeyBar != null)
		{
			this.imPressKeyBar.enabled = false;
		}
		// The static skipLogos or the debug quick-start flag jumps straight to the loop and the
		// title.
		if (!ScreenIntroTitle.skipLogos && !DebugSettings.instance.quickStartOnline)
		{
			// Yielding a Coroutine waits for it to finish; each step sets coroutine2 back to null
			// itself when it ends.
			yield return this.coroutine2 = base.StartCoroutine(this.CShowTRLogo());
			if (Platform.current.showUnityLogo)
			{
				// This step runs through StartKoroutine with a finalizer that hides imUnity and
				// clears coroutine2.
				yield return this.coroutine2 = this.StartKoroutine(this.KShowUnity());
			}
			yield return this.coroutine2 = base.StartCoroutine(this.CShowBlazeLogo());
		}
		// This loop is kept in no field, so Abort does not stop it.
		base.StartCoroutine(this.CBlazeLogoLoop());
		yield return this.coroutine2 = base.StartCoroutine(this.CShowTitle());
		this.coroutine1 = null;
		yield break;
	}

	private IEnumerator CShowBlazeLogo()
	{
		// The flag is cleared here, so a press that cut an earlier logo short does not also skip
		// this video.
		this.abortLogo = false;
		VideoPlayer videoPlayer = this.rawVideo.gameObject.GetComponent<VideoPlayer>();
		// The player is created on the first run and reused afterwards, so this setup happens only
		// once.
		if (videoPlayer == null)
		{
			videoPlayer = this.rawVideo.gameObject.AddComponent<VideoPlayer>();
			videoPlayer.source = VideoSource.VideoClip;
			videoPlayer.playOnAwake = false;
			videoPlayer.waitForFirstFrame = true;
			videoPlayer.isLooping = false;
			videoPlayer.renderMode = VideoRenderMode.RenderTexture;
			// The cast requires rawVideo's texture to be a RenderTexture.
			videoPlayer.targetTexture = (RenderTexture)this.rawVideo.texture;
			videoPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;
			videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
			videoPlayer.clip = BundleHandler.LoadFromBundle<VideoClip>(BundleType.MENU, "BlazeLogo", false);
			videoPlayer.controlledAudioTrackCount = 1;
		}
		// The audio source is reassigned on every run, including runs that reuse the player.
		videoPlayer.SetTargetAudioSource(0, AudioHandler.GetSFXAudioSource());
		videoPlayer.Prepare();
		// This polls once per frame with no timeout until the clip is prepared.
		while (!videoPlayer.isPrepared)
		{
			yield return null;
		}
		this.rawVideo.enabled = true;
		videoPlayer.Play();
		// Playback gets half a second to start before isPlaying is polled.
		yield return new WaitForSeconds(0.5f);
		while (videoPlayer.isPlaying)
		{
			if (this.abortLogo)
			{
				videoPlayer.Stop();
				break;
			}
			yield return null;
		}
		// The title background appears as the video hides, and CBlazeLogoLoop fades it out.
		this.imTitleBG.enabled = true;
		this.rawVideo.enabled = false;
		this.coroutine2 = null;
		yield break;
	}

	private IEnumerator CBlazeLogoLoop()
	{
		int i = 0;
		while (true)
		{
			// Alpha drops by 0.4 per tick, for example 1 to 0.6 to 0.2 to -0.2, and then stops
			// changing because it is no longer above zero.
			if (this.imTitleBG.color.a > 0f)
			{
				UnityEngine.UI.Image image = this.imTitleBG;
				image.color -= new Color(0f, 0f, 0f, 0.4f);
			}
			// The index wraps around the sprite array, so the animation repeats forever.
			this.imTitle.sprite = this.texturesBlazeLoop[i % this.texturesBlazeLoop.Length];
			i++;
			// Frames advance at half the glitch rate: with glitchFps 20, each frame lasts 0.1 s.
			yield return new WaitForSeconds(2f / this.glitchFps);
		}
	}

	private IEnumerator CShowTitle()
	{
		AudioHandler.PlayMusicMenu();
		this.imTitle.enabled = true;
		this.imBackground.enabled = true;
		AudioHandler.PlayAnnounce(Sfx.ANN_LETHAL_LEAGUE);
		this.coroutine2 = null;
		// The prompt is created on each call and parented to the UI root, not to this screen.
		GameObject obPressKey = UnityEngine.Object.Instantiate<GameObject>(this.pfPressKey);
		if (this.imPressKeyBar != null)
		{
			this.imPressKeyBar.enabled = true;
		}
		Transform tfBar = obPressKey.transform;
		tfBar.position = this.tfPressKey.transform.position;
		// Passing true keeps the world position copied from tfPressKey; scale and rotation are
		// then reset.
		tfBar.SetParent(UIScreen.tfUIRoot, true);
		tfBar.localScale = Vector3.one;
		tfBar.localRotation = Quaternion.identity;
		yield return null;
		yield break;
	}

	private IEnumerator CShowTRLogo()
	{
		yield return new WaitForSeconds(0.1f);
		this.abortLogo = false;
		// A quad is built at runtime as a child of the menu camera, put on layer 5, and stripped
		// of its collider.
		GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		quad.transform.SetParent(GameCamera.menuCam.transform, false);
		quad.name = "Quad";
		quad.layer = 5;
		UnityEngine.Object.Destroy(quad.GetComponent<MeshCollider>());
		MeshRenderer quadRenderer = quad.GetComponent<MeshRenderer>();
		quadRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		quadRenderer.receiveShadows = false;
		quadRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		quadRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		quadRenderer.material = Assets.GetMaterial("Old/Stages/bgMat");
		// The quad is sized to 1280×720 pixels in world units, shrunk to a third, and placed 16.5
		// units ahead of the camera.
		quadRenderer.transform.localScale = new Vector3(1280f * World.PIXEL_SIZE, 720f * World.PIXEL_SIZE, 1f);
		quadRenderer.transform.localScale *= 0.333f;
		quadRenderer.transform.localPosition = new Vector3(0f, 0f, 16.5f);
		// A copy 0.1 units further back, with the black material, acts as a backdrop.
		GameObject bgQuad = UnityEngine.Object.Instantiate<GameObject>(quad, quad.transform.parent, false);
		bgQuad.transform.localPosition += new Vector3(0f, 0f, 0.1f);
		bgQuad.GetComponent<MeshRenderer>().material = Assets.GetMaterial("Old/Stages/blackMat");
		quadRenderer.material.mainTexture = this.textureNoGlitch;
		ScreenBase scr0 = UIScreen.GetScreen(0);
		// If another screen is open by now, the step ends here and both quads are removed.
		if (scr0 == null || scr0.screenType != ScreenType.INTRO)
		{
			UnityEngine.Object.Destroy(quad);
			UnityEngine.Object.Destroy(bgQuad);
			this.coroutine2 = null;
			yield break;
		}
		AudioHandler.PlaySfx(Sfx.INTRO_GLITCH1);
		// The frame is set before the abort check, so the current frame still shows before the
		// loop breaks.
		for (int i = 0; i < this.texturesGlitch1.Length; i++)
		{
			quadRenderer.material.mainTexture = this.texturesGlitch1[i];
			if (this.abortLogo)
			{
				break;
			}
			yield return new WaitForSeconds(1f / this.glitchFps);
		}
		quadRenderer.material.mainTexture = this.textureNoGlitch;
		if (!this.abortLogo)
		{
			// This waits glitchWait seconds by summing deltaTime, checking for an abort every
			// frame.
			for (float f = 0f; f < this.glitchWait; f += Time.deltaTime)
			{
				if (this.abortLogo)
				{
					break;
				}
				yield return null;
			}
		}
		if (!this.abortLogo)
		{
			AudioHandler.PlaySfx(Sfx.INTRO_GLITCH2);
			for (int i = 0; i < this.texturesGlitch2.Length; i++)
			{
				quadRenderer.material.mainTexture = this.texturesGlitch2[i];
				if (this.abortLogo)
				{
					break;
				}
				yield return new WaitForSeconds(1f / this.glitchFps);
			}
		}
		UnityEngine.Object.Destroy(quadRenderer.gameObject);
		UnityEngine.Object.Destroy(bgQuad);
		// The trailing pause shrinks to 0.3 s when the logo was aborted.
		yield return new WaitForSeconds((!this.abortLogo) ? this.glitchWaitEnd : 0.3f);
		this.coroutine2 = null;
		yield break;
	}

	private IEnumerator KShowUnity()
	{
		// The delegate hides imUnity and clears coroutine2; the id returned here is passed to
		// StopKoroutine at the end.
		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer(delegate
		{
			this.imUnity.enabled = false;
			this.coroutine2 = null;
		});
		yield return new WaitForSeconds(0.5f);
		this.abortLogo = false;
		this.imUnity.enabled = true;
		// The logo shows for up to 1.5 s, or less if the player presses a button.
		float timeDone = Time.time + 1.5f;
		while (Time.time < timeDone && !this.abortLogo)
		{
			yield return null;
		}
		this.imUnity.enabled = false;
		yield return new WaitForSeconds((!this.abortLogo) ? 0.8f : 0.3f);
		this.StopKoroutine(kId, true);
		yield break;
	}

	/// <summary>
	/// This hides the title images and enables the press-key bar.
	/// </summary>
	public void Clear()
	{
		if (this.imPressKeyBar != null)
		{
			this.imPressKeyBar.enabled = true;
		}
		this.imTitle.enabled = false;
		this.imBackground.enabled = false;
	}

	/// <summary>
	/// This stops the chain and its current step; the sprite loop and any press-key prompt already
	/// created are left running.
	/// </summary>
	public void Abort()
	{
		if (this.coroutine1 != null)
		{
			base.StopCoroutine(this.coroutine1);
			this.coroutine1 = null;
		}
		if (this.coroutine2 != null)
		{
			base.StopCoroutine(this.coroutine2);
			this.coroutine2 = null;
		}
	}

	public GameObject pfPressKey;

	public Transform tfPressKey;

	public Image imTitle;

	public Image imPressKeyBar;

	public Image imUnity;

	public Image imBackground;

	public Image imTitleBG;

	public RawImage rawVideo;

	public RawImage rawVideoSwitch;

	public float glitchWait;

	public float glitchWaitEnd;

	public float glitchFps;

	public Texture2D textureNoGlitch;

	public Texture2D[] texturesGlitch1;

	public Texture2D[] texturesGlitch2;

	public Sprite[] texturesBlazeLoop;

	private bool abortLogo;

	private bool playingVideo;

	private Coroutine coroutine1;

	private Coroutine coroutine2;

	public static bool skipLogos;
}
