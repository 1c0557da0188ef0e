/*
 * Keeps a fixed pool of World.MAX_BALLS ball entities that Init builds once, one per slot, from
 * the shared BallHandlerData; after that, balls are spawned, queried and retired by slot and never
 * created again. SpawnBall places and assigns a ball using the player who first lost the last
 * burst, while BurstEnds, SetAllBallDead and PowerupTimeUp act on the balls in bulk. Most queries
 * skip balls that are not actively in the match. Init must run before any other method, since
 * every method reads balls or ballHandlerData.
 */
using UnityEngine;

public class BallHandler : Handler
{
	public static BallHandler instance;

	public BallHandlerData ballHandlerData;

	/// <summary>
	/// Indexed by ballIndex and filled once in Init; every loop over MAX_BALLS assumes all slots
	/// are set.
	/// </summary>
	public BallEntity[] balls = new BallEntity[World.MAX_BALLS];

	void Awake()
	{
		GameStates.CheckSingleton<BallHandler>(this, ref instance);
	}

	public override void Init(object data) {
		holderTypeName = "Balls";

		base.Init(data);

		// Must be assigned before the CreateBall loop, which reads ballData[ballIndex] for each
		// slot.
		ballHandlerData = (data as BallHandlerData);

		// Default spawn point: the stage's horizontal centre, 2000*0.1 = 200 times FPIXEL_SIZE
		// below stageMax.y.
		ballHandlerData.ballSpawnPos = new Vector2f(world.GetStageCenter().x, world.stageMax.y - (floatf)(2000*0.1m) * World.FPIXEL_SIZE);

		for (int i = 0; i < World.MAX_BALLS; i++)
			CreateBall(i);
	}

	public void CreateBall(int ballIndex)
	{
		GameObject go = new GameObject("ball");

		BallEntity ball;
		// The match's ball type picks the entity subclass for every ball; any other value gets the
		// plain BallEntity.
		switch (GameSettings.current.ballType)
		{
		case BallType.BIG:
			ball = go.AddComponent<BigBallEntity>();
			break;
		case BallType.GRAVITY:
			ball = go.AddComponent<GravityBallEntity>();
			break;
		case BallType.BEACH:
			ball = go.AddComponent<BeachBallEntity>();
			break;
		default:
			ball = go.AddComponent<BallEntity>();
			break;
		}
		ball.Init(ballHandlerData.ballData[ballIndex]);

		// Only slot 0 keeps the state from its BallData; the other slots start NOT_INGAME until
		// spawned.
		if (ballIndex != 0)
		{
			ball.SetBallState(BallState.NOT_INGAME, HitstunState.NONE);
		}

		ball.ballIndex = ballIndex;

		balls[ballIndex] = ball;

		world.AddEntity(ball);

		ball.tf.parent = holder;
		ball.UpdateUnityTransform();
	}

	public BallEntity SpawnBall(int ballIndex = 0)
	{
		// The player who first lost the last burst decides the side and team of the ball; a player
		// no longer in the match counts as none.
		int playerIndex = PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst;
		if (playerIndex != World.NO_PLAYER_INDEX && !Player.Get(playerIndex).inMatch)
			playerIndex = World.NO_PLAYER_INDEX;

		// Cleared at once so the next spawn does not reuse the same losing player.
		PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;

		ballHandlerData.ballSpawnPos = new Vector2f(world.GetStageCenter().x, world.stageMax.y - (floatf)(2000*0.1m) * World.FPIXEL_SIZE);
		if (playerIndex != World.NO_PLAYER_INDEX)
		{
			// In these two modes the ball drops on the losing team's half, a fifth of the stage
			// width from centre: left for RED, right for any other team. With centre x 0 and width
			// 100, RED spawns at x -20.
			if (GameSettings.current.gameMode == GameMode.STRIKERS | GameSettings.current.gameMode == GameMode.VOLLEYBALL)
			{
				if (PlayerHandler.instance.GetPlayerEntity(playerIndex).playerData.team == Team.RED)
					ballHandlerData.ballSpawnPos.x = world.GetStageCenter().x - world.stageSize.x / 5;
				else
					ballHandlerData.ballSpawnPos.x = world.GetStageCenter().x + world.stageSize.x / 5;
			}
			balls[ballIndex].SetToTeam(PlayerHandler.instance.GetPlayerEntity(playerIndex).playerData.team);
		}
		else
		{
			ballHandlerData.ballSpawnPos = new Vector2f(world.GetStageCenter().x, world.stageMax.y - (floatf)(2000*0.1m) * World.FPIXEL_SIZE);
			balls[ballIndex].SetToTeam(Team.NONE);
		}

		balls[ballIndex].Spawn(playerIndex);
		return balls[ballIndex];
	}

	public bool NoBallsActivelyInMatch()
	{
		for(int i = 0; i < World.MAX_BALLS; i++)
			if (balls[i].IsActivelyInMatch())
				return false;

		return true;
	}

	public BallEntity GetClosestBall(Vector2f pos)
	{
		// With no active ball, minBall stays null.
		floatf minMag = floatf.MaxValue;
		BallEntity minBall = null;
		floatf mag;
		for(int i = 0; i < World.MAX_BALLS; i++)
		{
			if (!balls[i].IsActivelyInMatch())
				continue;

			mag = (balls[i].GetPosition() - pos).magnitude;
			if(mag < minMag)
			{
				minBall = balls[i];
				minMag = mag;
			}
		}
		return minBall;
	}
	
	public BallEntity GetBall(int ballIndex = 0)
	{
		// An index at or past the array end logs and returns null instead of throwing.
		if (ballIndex >= balls.Length)
		{
			Debug.Log("looking for too high ballIndex");
			return null;
		}

		return balls[ballIndex];
	}

	public BallEntity GetFreeBall()
	{
		// Returns the lowest slot in STANDBY or DEAD, or null when every ball is busy.
		for(int i = 0; i < World.MAX_BALLS; i++)
			if(balls[i].ballData.ballState == BallState.STANDBY || balls[i].ballData.ballState == BallState.DEAD)
				return balls[i];

		return null;
	}

	public BallEntity GetBallByEntityID(int entityID)
	{
		return world.GetEntity(entityID) as BallEntity;
	}

	/// <summary>
	/// Kills every slot, NOT_INGAME balls included; BurstEnds only touches balls actively in the
	/// match.
	/// </summary>
	public void SetAllBallDead()
	{
		for(int i = 0; i < World.MAX_BALLS; i++) {
			balls[i].SetBallState(BallState.DEAD, HitstunState.NONE);
			balls[i].CreateDeadBallEffect();
		}
	}

	public void LoadedState()
	{
		for (int i = 0; i < World.MAX_BALLS; i++)
			balls[i].LoadedState();
	}
	
	public Vector2f GetBallSpawnPos()
	{
		Vector2f spawnPos = ballHandlerData.ballSpawnPos;
		// Blocks are tested in list order with inclusive bounds; a point inside one moves to 16
		// times FPIXEL_SIZE below that block's min.y, and later blocks test the moved point.
		foreach (Boundsf boundsf in world.stageBlockList)
			if (spawnPos.x <= boundsf.max.x)
				if (spawnPos.x >= boundsf.min.x)
					if(spawnPos.y <= boundsf.max.y)
						if (spawnPos.y >= boundsf.min.y)
							spawnPos.y = boundsf.min.y - 16*World.FPIXEL_SIZE;

		return spawnPos;
	}
	
	public bool BallsAreInStateForZoom()
	{
		if (!PowerupHandler.instance.PowerupIs(Powerup.NONE))
			return false;

		// Gives up as soon as a second ball outside NOT_INGAME is found; the checks below look
		// only at slot 0, even when no ball is in the match.
		int ballsInMatch = 0;
		foreach (BallEntity ballEntity in balls)
		{
			if (ballEntity.ballData.ballState != BallState.NOT_INGAME)
				ballsInMatch++;
			if (ballsInMatch > 1)
				return false;
		}
		
		//this assumption is acceptable when we only have one ball in match
		BallEntity ball = balls[0];
		BallState ballState = ball.ballData.ballState;
		HitstunState hitstunState = ball.ballData.hitstunState;
		// A bunted ball, or one in BUNT_STUN, allows zoom only while flying upwards
		// (flyDirection.y above 0).
		if(ballState == BallState.BUNTED || hitstunState == HitstunState.BUNT_STUN)
		{
			//when we bunt the first ball in the air, there shouldn't be a zoom. When we launch the ball while we're grabbing it, there can be a zoom
			if (ball.ballData.flyDirection.y <= 0)
				return false;
		}
		else if (ballState == BallState.HITSTUN)
		{
			switch (hitstunState)
			{
			case HitstunState.GRAB_BUNT_STUN:
			case HitstunState.DIE_STUN:
			case HitstunState.PITCH_STUN:
				break;
			default:
				return false;
			}
		}
		//let balls stick to player hand
		else if (ballState != BallState.BUNTED && ball.IsStickingToPlayer() == false)
			return false;

		// Reaching here means slot 0 is bunted upward, in an allowed stun, or sticking to a
		// player.
		return true;
	}

	public void BurstEnds()
	{
		// For each active ball: dead-ball effect, SafelyStop, then DEAD, with a shockwave added
		// only while a powerup is set.
		foreach (BallEntity ball in balls)
			if (ball.IsActivelyInMatch())
			{
				ball.CreateDeadBallEffect();
				ball.SafelyStop();
				ball.SetBallState(BallState.DEAD, HitstunState.NONE);

				// create an effect indicating the powerup was destroyed
				if(!PowerupHandler.instance.PowerupIs(Powerup.NONE))
					EffectHandler.instance.CreateSpecialShockwaveEffect(ball.GetPosition());
			}
	}

	public void PowerupTimeUp()
	{
		AudioHandler.PlaySfx(Sfx.DEFLECT);
		
		foreach (BallEntity ball in balls)
		{
			if (ball.IsActivelyInMatch())
				ball.PowerupTimeUp();
		}
	}

	public Vector2f GetMinPos()
	{
		return GetExtremePos(true);
	}

	public Vector2f GetMaxPos()
	{
		return GetExtremePos(false);
	}

	/// <summary>
	/// x and y are taken separately, so the result need not be one ball's position; min starts both
	/// at 1000 and shrinks, max starts at -1000 and grows. With no active ball, the stage centre is
	/// returned.
	/// </summary>
	public Vector2f GetExtremePos(bool min)
	{
		Vector2f minPos;
		if(min)
			minPos = new Vector2f(1000, 1000);
		else
			minPos = new Vector2f(-1000, -1000);
		
		int n = 0;
		foreach (BallEntity ball in balls)
		{
			if (!ball.IsActivelyInMatch())
				continue;
			n++;

			if (min)
				minPos.x = floatf.Min(ball.GetPosition().x, minPos.x);
			else
				minPos.x = floatf.Max(ball.GetPosition().x, minPos.x);
			
			if (min)
				minPos.y = floatf.Min(ball.GetPosition().y, minPos.y);
			else
				minPos.y = floatf.Max(ball.GetPosition().y, minPos.y);
		}

		if (n == 0)
			return World.instance.GetStageCenter();

		return minPos;
	}
}
