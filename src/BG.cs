using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The stage's background: its size and the camera's limits, its music, its stage blocks, its
/// light (normal or eclipse) and the goals or net of the modes that need them. A stage scene holds
/// one, made from the BG view; the state (normal, eclipse, heaven, black), the stage time and its
/// time scale are shared.
/// </summary>
public class BG : MonoBehaviour
{
	[Serializable]
	public struct ColorSetting
	{
		public bool enabled;
		public Color color;
	}

	[Serializable]
	public struct StageRenderSettings
	{
		public ColorSetting characterShadowColor;
	}

	[Serializable]
	public class EclipseEvent : UnityEvent<bool> { }

	private static BG current;
	public static float timeScale = 1f;
	public static float time;

	private static BGState state = BGState.NOT_SET;

	public bool is2D;
	public float fov = 30f;
	public float minPosZ = -9f;
	public float maxPosZ = -15f;
	public float maxPosY = 4f;
	public bool noLowLimitOnCam;
	public float maxOvershootHori = 1f;
	public float maxUndershootHori = 1f;
	public int[] stageOffsetInPixels = { 0, 0 };
	public int[] stageSizeInPixels = { 1200, 600 };
	public int[] volleyballNetSizeInPixels = { 20, 160 };
	public StageBlockArrangement[] stageBlocksArrangements;
	public AudioTrack[] audioTracks = new AudioTrack[0];
	public StageRenderSettings renderSettingsNormal;
	public StageRenderSettings renderSettingsEclipse;
	public EclipseEvent eclipseEvents = new EclipseEvent();
	public GameObject pfGoal;
	public GameObject pfVolleyballNet;
	public GameObject tfVisuals;

	/// <summary>The background of the loaded stage scene, made from the BG view when first asked for.</summary>
	public static BG instance
	{
		get {
			if (current == null) {
				GameObject ob = Instantiate(BundleHandler.LoadFromBundle<GameObject>(BundleType.GAME, "BG"));
				ob.name = "BG " + StageHandler.curStage;
				current = ob.GetComponent<BG>();
				current.is2D = StageHandler.curStage.ToString().EndsWith("_2D");
			}
			return current;
		}
	}

	private void Awake()
	{
		GameStates.CheckSingleton(this, ref current);
	}

	/// <summary>Starts the background of the loaded stage.</summary>
	public static void StartUp()
	{
		time = 0f;
		state = BGState.NOT_SET;
		SetState(BGState.NORMAL);
	}

	public static BGState GetState()
	{
		return state;
	}

	/// <summary>Changes the light of the stage; the eclipse events hear whether the eclipse is on.</summary>
	public static void SetState(BGState newState, bool force = false)
	{
		if (newState == state && !force) {
			return;
		}
		state = newState;
		instance.eclipseEvents.Invoke(state == BGState.ECLIPSE);
	}

	public static void FlipBGState()
	{
		SetState(state == BGState.ECLIPSE ? BGState.NORMAL : BGState.ECLIPSE);
	}

	public static void SetVisible(bool visible)
	{
		if (instance.tfVisuals != null) {
			instance.tfVisuals.SetActive(visible);
		}
	}

	/// <summary>Ends the match intro's camera move: the game camera takes over.</summary>
	public static void StopMatchIntro()
	{
		GameCamera.isBeingAnimed = false;
	}

	/// <summary>
	/// Places the goals at the stage's sides (strikers), or the net in its middle (volleyball) and
	/// gives the world their animations and the net's box.
	/// </summary>
	public void AddGoals(GameMode gameMode)
	{
		World world = World.instance;
		if (gameMode == GameMode.STRIKERS) {
			for (int side = 0; side < 2; side++) {
				GameObject goal = Instantiate(pfGoal, transform, false);
				goal.transform.position = new Vector3((float)(side == 0 ? world.stageMin.x : world.stageMax.x), (float)world.GetStageCenter().y, 0f);
				goal.transform.localScale = new Vector3(side == 0 ? 1f : -1f, 1f, 1f);
				world.goalAnim[side] = goal.GetComponent<BGAnimationPauseScript>();
			}
		}
		else if (gameMode == GameMode.VOLLEYBALL) {
			Vector2f size = new Vector2f(volleyballNetSizeInPixels[0], volleyballNetSizeInPixels[1]) * World.FPIXEL_SIZE;
			Vector2f center = new Vector2f(0, world.stageMin.y + size.y / 2);
			world.volleybalNetBox = new Boundsf(center, size);
			GameObject net = Instantiate(pfVolleyballNet, transform, false);
			net.transform.position = (Vector3)center;
			world.volleyballNetAnim = net.GetComponent<BGAnimationPauseScript>();
		}
	}

	private void Update()
	{
		time += Time.deltaTime * timeScale;
	}
}
