/*
 * Training variant that spawns no ball and ignores deaths and departures. Its first GameStarted
 * call attaches a Tutorial component to the GameStates object, and the tutorialStarted flag keeps
 * later calls from adding another.
 */
using UnityEngine;

public class RulesTutorial : RulesTraining
{
	private bool tutorialStarted = false;

	public RulesTutorial() : base()
	{
	}

	//-- Virtual Functions
	protected override bool _CanHit(Team ballTeam, Team playerTeam)
	{
		return !(ballTeam == playerTeam);
	}

	protected override void _PlayerDied(PlayerEntity victim, PlayerEntity killer, ref int playerIdToServe)
	{
	}

	public override void PlayerLeft(bool disconnect)
	{
	}

	//-- Overriding Functions

	protected override void _GameStarted()
	{
		if (!tutorialStarted)
		{
			StartTutorial();
		}
	}

	public override bool ShouldSpawnBall()
	{
		return false;
	}

	private void StartTutorial()
	{
		tutorialStarted = true;
		GameObject go = GameStates.instance.gameObject;
		go.AddComponent<Tutorial>();
	}
}
