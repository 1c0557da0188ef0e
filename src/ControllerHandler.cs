/*
 * Drives controller rumble: Rumble resolves the controller and checks the platform and settings,
 * then StartRumble turns the effect and force into a strength and runs one CRumble coroutine per
 * controller number. A new rumble on a controller stops the one already running there.
 */
using UnityEngine;
using System.Collections;

public class ControllerHandler : MonoBehaviour
{
	public static ControllerHandler instance;

	static Coroutine[] rumbleRoutines = new Coroutine[5];

	void Awake()
	{
		GameStates.CheckSingleton<ControllerHandler>(this, ref instance);
	}

	public static void Rumble(Player player, RumbleEffect rumbleEffect, floatf force)
	{
		Rumble(player.controller, rumbleEffect, force);
	}

	public static void Rumble(Controller controller, RumbleEffect rumbleEffect, floatf force)
	{
		// A rumble aimed at all controllers goes only to the last active one.
		if(controller.IsAll())
			controller = InputHandler.GetLastActiveController();

		if (controller.IsNone() || Platform.current.settingRumbleCapabilities == RumbleCapabilities.NONE || !GameSettings.mayRumble)
			return;

		instance.StartRumble(controller, rumbleEffect, force);
	}

	void StartRumble(Controller controller, RumbleEffect rumbleEffect, floatf force)
	{
		int playerNr = controller.GetNr(true);
		if (playerNr < 0)
			return;

		if (rumbleRoutines[playerNr] != null)
			StopCoroutine(rumbleRoutines[playerNr]);

		float rem;
		switch (rumbleEffect)
		{
			// Force is truncated to an int and then scaled so that 250 or more gives full
			// strength: 125 gives 0.5, and 124.9 gives 124/250 = 0.496. DAMAGED clamps to 0..1 and
			// DIE passes force unchanged.
			case RumbleEffect.HIT:
			case RumbleEffect.PITCH:
			case RumbleEffect.SMASH:
			//maximum shake at speed = 250
				rem = Mathf.Clamp01((int)force/250.0f);
				break;
			case RumbleEffect.DAMAGED:
				rem = Mathf.Clamp01((float)force);
				break;
			case RumbleEffect.DIE:
				rem = (float)force;
				break;
			default:
				rem = 0;
				break;
		}
		Rumble rumble = Platform.current.GetRumble(controller, rumbleEffect, rem);
		
		rumbleRoutines[playerNr] = StartCoroutine(CRumble(controller, rumble));
	}

	public IEnumerator CRumble(Controller controller, Rumble rumble)
	{
		float updatesPerSecond = 10.0f;
		float dStep = 1 / updatesPerSecond;


		float strengthFine = rumble.strengthFine;
		float strengthCoarse = rumble.strengthCoarse;
		float durFade = rumble.durFade;
		// Both strengths fall linearly to 0 in 0.1 s steps: with durFade 0.5, amount grows 0.2 per
		// step, giving five updates at 100, 80, 60, 40 and 20 percent. Without a fade there is a
		// single 0.1 s pulse.
		if (durFade > 0)
		{
			float amount = 0;
			while (amount < 1.0f)
			{
				float coarse = Mathf.Lerp(strengthCoarse, 0.0f, amount);
				float fine = Mathf.Lerp(strengthFine, 0.0f, amount);
				Platform.current.Rumble(controller, coarse, fine);
				yield return new WaitForSeconds(dStep);
				amount += dStep / durFade;
			}
		}
		else
		{
			Platform.current.Rumble(controller, strengthCoarse, strengthFine);
			yield return new WaitForSeconds(dStep);
		}

		// A coroutine that runs to the end switches the motors off and frees its slot.
		Platform.current.Rumble(controller, 0, 0);
		int playerNr = controller.GetNr(true);
		if (playerNr >= 0)
			rumbleRoutines[playerNr] = null;
	}
}

public struct Rumble
{
	public float strengthFine;
	public float strengthCoarse;
	public float durFade;

	/// <summary>
	/// The constructor takes fine before coarse, while Platform.current.Rumble takes coarse first.
	/// </summary>
	public Rumble(float _strengthFine, float _strengthCoarse, float _durFade)
	{
		strengthFine = _strengthFine;
		strengthCoarse = _strengthCoarse;
		durFade = _durFade;
	}
}
