/*
 * Forecasts when and where ball 0 first overlaps each tracked box: every AI player's hurtboxes and
 * swing, bunt, grab and smash boxes, plus one goal box per team in STRIKERS and VOLLEYBALL. The
 * ball is stepped along a straight line in sub-frame increments while each box advances by its own
 * per-frame step and gravity. The first overlap writes a frame count and position into that box's
 * CImpactPrediction, which stays readable through Get until the next Execute rebuilds everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallPrediction
{
	private struct BallTrajectory
	{
		public Vector2f position;
		public Vector2f direction;
		public Box box;
		public floatf speed;
		public BallState ballState;
		public floatf hitstunTimer;
	}

	static BallTrajectory ballTrajectory;
	/// <summary>
	/// againstBoxes holds boxes in insertion order up to nAgainstBoxes, while predictions is
	/// indexed by GetPredictionKey, so slots for boxes never added stay null.
	/// </summary>
	static AgainstBox[] againstBoxes = new AgainstBox[MAX_AGAINST_BOXES];
	static CImpactPrediction[] predictions = new CImpactPrediction[MAX_AGAINST_BOXES];
	static int nAgainstBoxes;
	const int MAX_AGAINST_BOXES = 72;
	static floatf stageLeft;
	static floatf stageRight;
	static floatf stageTop;
	static floatf stageBottom;

	/// <summary>
	/// A struct, so edits made to a copy must be written back into againstBoxes; cprediction is a
	/// class reference, so writes through a copy still reach the object held in predictions.
	/// </summary>
	struct AgainstBox
	{
		public bool removed;
		public Boundsf bounds;
		public Vector2f boxStep;
		public bool onGround;
		public bool gravityOff;
		public floatf grav;
		public floatf gravUp;
		public floatf gravMax;
		public floatf jumpPower;
		public bool isHurtBox;
		public int maxFrames;
		public CImpactPrediction cprediction;

		public Vector2f movement;
		public Vector2f boxPosOrig;

		public AgainstBox(AgainstBoxType _boxType, Box _box, PlayerEntity _playerEntity)
		{
			removed = false;
			bounds = _box.bounds;

			if(_playerEntity != null)
			{
				// Velocity times frame time gives the distance the box moves per simulated frame.
				boxStep = _playerEntity.playerData.velocity * World.FDELTA_TIME;
				onGround = _playerEntity.OnGround();
				gravityOff = _playerEntity.playerData.gravityOff;
				grav =  _playerEntity.gravityForce;
				gravUp =  _playerEntity.gravityForceUp;
				gravMax =  _playerEntity.maxGravity;
				jumpPower =  _playerEntity.jumpPower;
			}
			else
			{
				// Without a player, as for goal boxes, the box never moves and gets no gravity.
				boxStep = Vector2f.zero;
				onGround = gravityOff = false;
				grav = gravUp = gravMax = jumpPower = 0;
			}

			switch(_boxType)
			{
				case AgainstBoxType.HURT_CURRENT:
				case AgainstBoxType.HURT_STAND:
				case AgainstBoxType.HURT_CROUCH:
				case AgainstBoxType.GOAL_0:
				case AgainstBoxType.GOAL_1:
				case AgainstBoxType.GOAL_2:
				case AgainstBoxType.GOAL_3:
					isHurtBox = true;
					break;
				case AgainstBoxType.HIT_RIGHT_SWING:
				case AgainstBoxType.HIT_LEFT_SWING:
				case AgainstBoxType.HIT_BUNT_RIGHT:
				case AgainstBoxType.HIT_BUNT_LEFT:
				case AgainstBoxType.HIT_BUNT_RIGHT_TOP:
				case AgainstBoxType.HIT_BUNT_LEFT_TOP:
				case AgainstBoxType.HIT_SMASH_TOP:
				case AgainstBoxType.HIT_DOWN_SWING:
				case AgainstBoxType.GRAB_RIGHT:
				case AgainstBoxType.GRAB_LEFT:
				case AgainstBoxType.HIT_KICKFLIP:
					isHurtBox = false;
					break;
				default:
					isHurtBox = false;
					Debug.LogError("Don't know " + _boxType);
					break;
			}
			// A box is dropped once the frame count reaches maxFrames, so hits are recorded only
			// at counts below it, for example 0 to 6 for bunts, 0 to 29 for goals and 0 to 10 for
			// the rest.
			switch(_boxType)
			{
				case AgainstBoxType.HIT_BUNT_RIGHT:
				case AgainstBoxType.HIT_BUNT_LEFT:
					maxFrames = 7;
					break;
				case AgainstBoxType.GOAL_0:
				case AgainstBoxType.GOAL_1:
				case AgainstBoxType.GOAL_2:
				case AgainstBoxType.GOAL_3:
					maxFrames = 30;
					break;
				default:
					maxFrames = 11;
					break;
			}

			cprediction = new CImpactPrediction();

			movement = Vector2f.zero;
			boxPosOrig = bounds.center;
		}

		public floatf ApplyGravityPrediction(floatf velocityY)
		{
			return MovableEntity.ApplyGravityPrediction(velocityY, gravityOff, grav, gravUp, gravMax, jumpPower, onGround);
		}
	}

	/// <summary>
	/// Rebuilds all boxes and predictions from scratch; stage bounds are cached before Predict
	/// because the clamping helpers read them.
	/// </summary>
	public static void Execute(List<PlayerAI> playerAIList)
	{
		for(int i = 0; i < MAX_AGAINST_BOXES; i++)
        {
			predictions[i] = null;
        }
		for(int i = 0; i < MAX_AGAINST_BOXES; i++)
        {
			againstBoxes[i].removed = true;
        }

		nAgainstBoxes = 0;

        // Outside these two modes no goal box is added, so Get reports no hit for goal types.
        if (GameSettings.current.gameMode == GameMode.STRIKERS || GameSettings.current.gameMode == GameMode.VOLLEYBALL)
		{
			AddGoalBoxes(playerAIList);
		}

        for (int i = 0; i < playerAIList.Count; i++)
        {
            AddPlayer(playerAIList[i]);
        }

        stageLeft = World.instance.stageMin.x;
        stageRight = World.instance.stageMax.x;
        stageTop = World.instance.stageMax.y;
        stageBottom = World.instance.stageMin.y;

        InitBallTrajectory(BallHandler.instance.GetBall(0));

        Predict();
	}

	/// <summary>
	/// Draws the rectangle with corners va and vb as four lines for one frame, only while AI debug
	/// gizmos are on.
	/// </summary>
	static void DrawDebug(Vector2f va, Vector2f vb, Color col)
	{
		if(!DebugSettings.instance.AIDebugGizmosOn)
		{
			return;
		}
		float z = 0;
		Vector3 a = new Vector3((float)va.x, (float)va.y, z);
		Vector3 b = new Vector3((float)va.x, (float)vb.y, z);
		Vector3 c = new Vector3((float)vb.x, (float)vb.y, z);
		Vector3 d = new Vector3((float)vb.x, (float)va.y, z);
		Debug.DrawLine(a, b, col, 0, false);
		Debug.DrawLine(b, c, col, 0, false);
		Debug.DrawLine(c, d, col, 0, false);
		Debug.DrawLine(d, a, col, 0, false);
	}

	/// <summary>
	/// Each distinct team among the AI bodies gets one goal box typed GOAL_0 plus the team number,
	/// added without a player so its key is the type times four.
	/// </summary>
	static void AddGoalBoxes(List<PlayerAI> playerAIList)
	{
		List<Team> teams = new List<Team>(4);

        for (int i = 0; i < playerAIList.Count; i++)
        {
            PlayerAI aiPeer = playerAIList[i];
            PlayerEntity opponentEntity = aiPeer.body;
			Team oppTeam = opponentEntity.GetTeam();
			if(teams.Contains(oppTeam))
			{
				continue;
			}
			teams.Add(oppTeam);
        }

		for(int i = 0; i < teams.Count; i++)
		{
			Team team = teams[i];
			Box goalBox = World.instance.GetGoalBox(team);
			AddBox(AgainstBoxType.GOAL_0 + (int)team, null, goalBox);
		}
	}

    static void AddPlayer(PlayerAI ai)
    {
        PlayerEntity entity = ai.body;

	    AddBox(AgainstBoxType.HURT_CURRENT, entity, entity.GetCurrentlyActiveHurtbox());
	    AddBox(AgainstBoxType.HURT_STAND, entity, entity.hurtboxes["NORMAL_HURTBOX"]);
        AddBox(AgainstBoxType.HURT_CROUCH, entity, entity.hurtboxes["CROUCH_HURTBOX"]);
        AddBox(AgainstBoxType.HIT_SMASH_TOP, entity, entity.hitboxes["SMASH_TOP_HITBOX"]);
        AddBox(AgainstBoxType.HIT_DOWN_SWING, entity, entity.hitboxes["DOWN_AIR_HITBOX"]);

        if(entity.player.character == Character.ROBOT)
            {
                AddBox(AgainstBoxType.HIT_KICKFLIP, entity, entity.hitboxes["KICKFLIP"]);
            }

        Vector2f position = entity.GetPosition();

		// One copy is placed to the player's left and registered, then moved to the right and
		// registered again, giving a box per facing from one hitbox.
		Box box = CopyBox(entity.hitboxes["NEUTRAL_HITBOX"]);
        box.SetPosition(position, Side.LEFT);
        AddBox(AgainstBoxType.HIT_LEFT_SWING, entity, box);
		box.SetPosition(position, Side.RIGHT);
        AddBox(AgainstBoxType.HIT_RIGHT_SWING, entity, box);

		box = CopyBox(entity.hitboxes["BUNT_HITBOX"]);
		box.SetPosition(position, Side.LEFT);
        AddBox(AgainstBoxType.HIT_BUNT_LEFT, entity, box);
		box.SetPosition(position, Side.RIGHT);
        AddBox(AgainstBoxType.HIT_BUNT_RIGHT, entity, box);

		box = CopyBox(entity.hitboxes["BUNT_HITBOX2"]);
		box.SetPosition(position, Side.LEFT);
        AddBox(AgainstBoxType.HIT_BUNT_LEFT_TOP, entity, box);
		box.SetPosition(position, Side.RIGHT);
        AddBox(AgainstBoxType.HIT_BUNT_RIGHT_TOP, entity, box);

		box = CopyBox(entity.hitboxes["GRAB_HITBOX"]);
		box.SetPosition(position, Side.LEFT);
        AddBox(AgainstBoxType.GRAB_LEFT, entity, box);
		box.SetPosition(position, Side.RIGHT);
        AddBox(AgainstBoxType.GRAB_RIGHT, entity, box);
    }

	/// <summary>
	/// The copy keeps position, local position and size but is a separate MOVEBOX, so AddPlayer's
	/// side placement acts on it and not on the player's hitbox.
	/// </summary>
	public static Box CopyBox(Box b)
	{
		return new Box(b.GetPosition(), b.localPosition, b.bounds.size, BoxType.MOVEBOX, false);
	}

    static void AddBox(AgainstBoxType boxType, PlayerEntity playerEntity, Box box)
    {
		// A null box is skipped, leaving its prediction slot null so Get reports no hit.
		if(box == null)
		{
			return;
		}

		AgainstBox agstBox = new AgainstBox(boxType, box, playerEntity);
		againstBoxes[nAgainstBoxes++] = agstBox;
		predictions[GetPredictionKey(boxType, playerEntity)] = agstBox.cprediction;
	}

	/// <summary>
	/// Packs type and player index as type times four plus index; a type value of 3 for player 2
	/// gives key 14, and the overload below turns 14 back into 3 and 2 by division and remainder.
	/// </summary>
	static int GetPredictionKey(AgainstBoxType boxType, PlayerEntity playerEntity)
	{
		if(playerEntity == null)
		{
			return (int)boxType * 4;
		}
		return (int)boxType * 4 + playerEntity.playerIndex;
	}

	static void GetPredictionKey(int key, out AgainstBoxType boxType, out int playerIndex)
	{
		boxType = (AgainstBoxType)(key / 4);
		playerIndex = key % 4;
	}

	/// <summary>
	/// Returns the stored prediction, or a fresh no-hit one with int.MaxValue frames when that box
	/// was not registered in the last Execute.
	/// </summary>
	public static ImpactPrediction Get(AgainstBoxType boxType, PlayerEntity playerEntity)
    {
        CImpactPrediction predictionFromHitbox = predictions[GetPredictionKey(boxType, playerEntity)];
        if (predictionFromHitbox == null)
        {
            ImpactPrediction prediction = new ImpactPrediction();
            prediction.SetNoHit();
            return prediction;
        }
        return predictionFromHitbox.prediction;
    }

	static void InitBallTrajectory(BallEntity ball)
	{
        ballTrajectory.direction = ball.ballData.flyDirection;
		// Bunted balls follow the direction of their actual velocity rather than the fly
		// direction.
		if(ball.ballData.ballState == BallState.BUNTED)
		{
            ballTrajectory.direction = ball.ballData.velocity.normalized;
        }
        ballTrajectory.position = ball.GetPosition();
        ballTrajectory.box = new Box(ball.GetPosition(), Vector2f.zero, ball.hitbox.bounds.size, BoxType.BALLBOX, true);
        ballTrajectory.ballState = ball.ballData.ballState;
        if (ball.ballData.ballState == BallState.HITSTUN)
        {
            // After a player's hit the path uses the last hitter's probable aim, and the remaining
            // hitstun becomes a wait before the ball starts moving.
            if (ball.InHitstunByAPlayer())
            {
                ballTrajectory.direction = PlayerHandler.instance.GetPlayerEntity(ball.ballData.lastHitterIndex).ProbableAimDirection();
            }
            ballTrajectory.hitstunTimer = ball.RemainingHitstunTime();
        }
        else
        {
            ballTrajectory.hitstunTimer = 0;
        }

        // Serving or ready balls get zero speed, so Predict keeps the ball at its start position.
        if (ballTrajectory.ballState == BallState.SERVE || ballTrajectory.ballState == BallState.SERVE_TO_STICK || ballTrajectory.ballState == BallState.READY)
        {
            ballTrajectory.speed = 0;
        }
        else if (ball.ballData.ballState == BallState.BUNTED)
        {
            ballTrajectory.speed = ball.ballData.velocity.magnitude;
        }
        else
        {
            ballTrajectory.speed = ball.GetFlySpeed();
        }
	}

    static void Predict()
    {
		// A separate box is moved along the path so ballTrajectory keeps the start point.
		Box predictionBallBox = new Box(ballTrajectory.position, Vector2f.zero, ballTrajectory.box.bounds.size, BoxType.BALLBOX, true);
		floatf maxDistPerFrame = World.instance.stageSize.x + World.instance.stageSize.y;
        // stepPerIt is the distance per frame, capped at stage width plus height; sample spacing
        // is at most the ball's width. With step 0.5 and width 0.2, distanceLeft reaches 0.6 after
        // three samples, so the next iteration counts frame 1, leaves 0.1 and samples at 0.6.
        floatf stepPerIt = floatf.Min(ballTrajectory.speed * World.FDELTA_TIME, maxDistPerFrame);
        floatf denStepPerIt = floatf.Min(stepPerIt, ballTrajectory.box.bounds.size.x);

        floatf hitstunTimer = ballTrajectory.hitstunTimer;

        int ticker = 0;
        floatf distanceLeft = 0;
        bool doPrediction = false;
        bool exit = false;

        // Stops at CombatAI.MAX_PREDICTION_DISTANCE, when every box has expired, or when the ball
        // leaves the stage.
        for(floatf distanceTicker = 0 ; distanceTicker < CombatAI.MAX_PREDICTION_DISTANCE; )
        {
            // A frame passes once the ball covers a frame step, or on every iteration during
            // hitstun while the ball stays put. At zero speed the condition always holds and
            // distance never grows, so only box expiry or the stage check ends the loop.
            if (distanceLeft >= stepPerIt || hitstunTimer > 0)
            {
                doPrediction = true;
                distanceLeft = distanceLeft >= stepPerIt ? distanceLeft - stepPerIt : 0;
                ticker++;
                bool shouldExit = true;
                for (int i = nAgainstBoxes - 1; i >= 0; i--)
                {
                    if (againstBoxes[i].removed)
                        continue;
					
                    if (ticker >= againstBoxes[i].maxFrames)
                    {
                        againstBoxes[i].removed = true;
						// Only a removed box at the end shrinks the count; removed boxes elsewhere
						// stay in place and are skipped by their flag.
						if(i == nAgainstBoxes - 1)
						{
							nAgainstBoxes--;
						}
                        continue;
                    }

                    shouldExit = false;
                }

                if (shouldExit)
                {
                    break;
                }
            }

            if(hitstunTimer <= 0)
            {
                if (stepPerIt != 0)
                {
                    predictionBallBox.SetPosition(ballTrajectory.position + ballTrajectory.direction * distanceTicker, Side.NONE);
                }

                // When the sample crosses the stage it is clamped back, still tested against
                // boxes, and the boxes still advance before the loop breaks.
                exit = StageLimitationForProjection(predictionBallBox);

                {
				    for (int i = nAgainstBoxes - 1; i >= 0 ; i--)
				    {
						AgainstBox agstBox = againstBoxes[i];

                        if (agstBox.removed)
                            continue;
                        // The first overlap records the sample position and current frame count,
                        // then removes the box so later samples cannot overwrite it.
                        if (predictionBallBox.bounds.Intersects(agstBox.bounds))
                        {
                            agstBox.cprediction.prediction.hitPos = predictionBallBox.GetPosition();
                            agstBox.cprediction.prediction.numFramesUntilImpact = ticker;
                            againstBoxes[i].removed = true;
						    if(i == nAgainstBoxes - 1)
						    {
							    nAgainstBoxes--;
						    }
                            continue;
                        }
				    }
                }
            }

            if(doPrediction)
            {
                for (int i = 0; i < nAgainstBoxes; i++)
                {
                    AgainstBox curBox = againstBoxes[i];
                    if(curBox.removed)
                        continue;
                    Vector2f boxStep = curBox.boxStep;
                    if (boxStep != Vector2f.zero)
                    {
						bool isHurtBox = curBox.isHurtBox;
						// Hurtboxes move even when grounded and are clamped to the stage; other
						// boxes move only when airborne and are not clamped.
						bool startsOnGround = isHurtBox;

                        if (isHurtBox || !curBox.onGround)
                        {
                            curBox.movement += boxStep;
                            curBox.bounds.center = curBox.boxPosOrig + curBox.movement;

							if(startsOnGround)
							{
								StageLimitationForProjection(ref curBox.bounds);
							}
                        }
                    }
                    if (!curBox.gravityOff && !curBox.onGround)
                    {
                        // The step is turned back into a velocity with FPS, passed through the
                        // player's gravity rules and scaled back into next frame's step.
                        boxStep.y = curBox.ApplyGravityPrediction(boxStep.y * World.FPS) * World.FDELTA_TIME;
                        curBox.boxStep = boxStep;
                    }
                    // curBox is a copy, so it is written back for the movement and new step to
                    // persist.
                    againstBoxes[i] = curBox;
                }

                // Hitstun counts down one frame time per counted frame; distance starts advancing
                // once it runs out.
                if (hitstunTimer > 0) hitstunTimer -= World.FDELTA_TIME;
                doPrediction = false;
            }

            if(exit)
            {
                break ;
            }

            if(hitstunTimer <= 0)
            {
                distanceTicker += denStepPerIt;
                distanceLeft += denStepPerIt;
            }
        }

	}

    /// <summary>
    /// Pulls a box crossing a side edge back inside, but moves it vertically only when it lies
    /// wholly below the bottom or above the top; returns whether it moved.
    /// </summary>
    static bool StageLimitationForProjection(Box box)
    {
        bool limited = false;
        Vector2f position = box.GetPosition();

        if (box.bounds.max.x > stageRight)
        {
            position.x = stageRight - box.bounds.extents.x;
            limited = true;
        }
        else if (box.bounds.min.x < stageLeft)
        {
            position.x = stageLeft + box.bounds.extents.x;
            limited = true;
        }

        if (box.bounds.max.y < stageBottom)
        {
            position.y = stageBottom + box.bounds.extents.y;
            limited = true;
        }
        else if (box.bounds.min.y > stageTop)
        {
            position.y = stageTop - box.bounds.extents.y;
            limited = true;
        }

        if (limited)
        {
            box.SetPosition(position, Side.NONE);
        }

        return limited;
    }

    static bool StageLimitationForProjection(ref Boundsf bounds)
    {
        bool limited = false;
        Vector2f position = bounds.center;

        if (bounds.max.x > stageRight)
        {
            position.x = stageRight - bounds.extents.x;
            limited = true;
        }
        else if (bounds.min.x < stageLeft)
        {
            position.x = stageLeft + bounds.extents.x;
            limited = true;
        }

        if (bounds.max.y < stageBottom)
        {
            position.y = stageBottom + bounds.extents.y;
            limited = true;
        }
        else if (bounds.min.y > stageTop)
        {
            position.y = stageTop - bounds.extents.y;
            limited = true;
        }

        if (limited)
        {
            bounds.center = position;
        }

        return limited;
    }
}
/// <summary>
/// int.MaxValue frames marks no hit, so every range check fails for it.
/// </summary>
public struct ImpactPrediction
{
    public int numFramesUntilImpact;
    public Vector2f hitPos;

    public void SetNoHit()
    {
        numFramesUntilImpact = int.MaxValue;
        hitPos = Vector2f.zero;
    }

    public bool IsInPredictionRange(int maxFrames = 11)
    {
        return numFramesUntilImpact < maxFrames;
    }
    /// <summary>
    /// Both bounds are exclusive: with minFrames 2 and maxFrames 8, only 3 to 7 pass.
    /// </summary>
    public bool IsInPredictionRange(int minFrames, int maxFrames)
    {
        return numFramesUntilImpact > minFrames && numFramesUntilImpact < maxFrames;
    }

    public static int DefaultPredictionRange = 11;
}
/// <summary>
/// Wraps the struct so one prediction can be shared by an AgainstBox and the predictions table and
/// updated in place.
/// </summary>
public class CImpactPrediction
{
	public ImpactPrediction prediction;

    public CImpactPrediction()
	{
		prediction.SetNoHit();
	}
}
