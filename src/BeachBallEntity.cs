/*
 * Defines a beach-ball variant of the gravity ball that flies at one fixed speed. It overrides the
 * per-frame update only for the ACTIVE and PITCHEDBALL states: in both, the ball is slowed along
 * its heading until both velocity components are small, then pulled down by a fraction of
 * gravityForce. It overrides the switch into ACTIVE, which rebuilds velocity from the reflected
 * flyDirection according to the hitstun being left. UpdateState and SetBallState share
 * ballData.gravityBallSpeed: the ACTIVE update records the current speed there, and the exit from
 * a wall stun uses it as the restart speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeachBallEntity : GravityBallEntity
{
	public const int BEACHBALL_SPEED = 35;

	public override void SetEntityValues()
	{
		base.SetEntityValues();
		// Min and max fly speed are the same value, so whatever clamps between them yields exactly
		// BEACHBALL_SPEED scaled by World.FPIXEL60_SIZE; SetBallState uses maxFlySpeed as the cap
		// on restart speed.
		this.minFlySpeed = (floatf)BeachBallEntity.BEACHBALL_SPEED * World.FPIXEL60_SIZE;
		this.maxFlySpeed = (floatf)BeachBallEntity.BEACHBALL_SPEED * World.FPIXEL60_SIZE;
		this.ballType = BallType.BEACH;
	}

	public static Vector2i GetFrameSize()
	{
		return new Vector2i(64, 64);
	}

	public override void SetEntityVisuals()
	{
		this.entityLayer = Layer.GAMEPLAY;
		this.ballSprite = "ball";
		base.SetVisualSprite("main2D", this.ballSprite, Team.NONE, true, false, BeachBallEntity.GetFrameSize(), Vector2i.zero, 0f, false, 1f, Layer.GAMEPLAY);
		base.AddBallTrail(90);
		base.SetVisualSprite("glowVisual", "serveGlowEffect_1", false, false, new Vector2i(200, 200), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		base.GetVisual("glowVisual").SetScale(Vector3.one * 0.64f);
		base.GetVisual("glowVisual").SetAllMaterialsRenderQueue(1999);
		// One list variable is reused for each sprite animation; this one covers frames 0 to 15.
		List<int> frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13,
			14,
			15
		};
		base.AddSpriteAnim("glow", frames, (floatf)20, true, true);
		// Each effect visual is switched to its "off" animation straight after creation.
		base.PlayAnim("off", "glowVisual");
		base.SetVisualSprite("grindVisual", "ballGrind", false, false, new Vector2i(256, 256), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		base.SetVisualSprite("shockVisual", "spark_circle_sheet", false, false, new Vector2i(400, 400), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		Visual shockVisual = base.GetVisual("shockVisual");
		shockVisual.SetScale(Vector3.one * 0.5f);
		frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11
		};
		base.AddSpriteAnim("shock", frames, (floatf)20, true, true);
		base.PlayAnim("off", "shockVisual");
		base.SetVisualSprite("buntVisual", "buntEffect", false, false, new Vector2i(128, 128), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		Visual buntVisual = base.GetVisual("buntVisual");
		buntVisual.SetScale(Vector3.one * 0.6f);
		buntVisual.SetAllMaterialsRenderQueue(1900);
		frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4
		};
		base.AddSpriteAnim("bunt", frames, (floatf)30, true, true);
		base.PlayAnim("off", "buntVisual");
		base.SetVisualModel("candyBallVisual", ModelValues.GameModel("candyBall", new string[]
		{
			"candyBallMat"
		}, 1f, 0, string.Empty), true, true);
		base.GetVisual("candyBallVisual").flipMode = FlipMode.NOT_AUTO;
		base.SetVisualSprite("bubbleVisual", "bubble", false, false, new Vector2i(256, 256), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		// This SetScale goes through the BouncableEntity override, so candyBallVisual is also set
		// to 0.7 here, and then to 0.84 by the cuff scaling below.
		this.SetScale(0.7f, "bubbleVisual");
		base.GetVisual("bubbleVisual").flipMode = FlipMode.NOT_AUTO;
		base.GetVisual("bubbleVisual").SetAllMaterialsRenderQueue(1998);
		base.SetVisualModel("cuffVisual", ModelValues.GameModel("cuff", new string[]
		{
			"cuffMat"
		}, 1f, 0, string.Empty), false, true);
		base.GetVisual("cuffVisual").flipMode = FlipMode.NOT_AUTO;
		this.SetScale(0.84f, "cuffVisual");
		base.PlayAnim("off", "cuffVisual");
		base.SetVisualModel("main", ModelValues.GameModel("volleyBall", new string[]
		{
			"ballMat",
			"multiballMat"
		}, 1f, 0, string.Empty), false, true);
		// standardScale becomes the z component whenever a Vector2 scale is applied through the
		// BouncableEntity override.
		this.standardScale = 1f;
		base.GetVisual("main").flipMode = FlipMode.NOT_AUTO;
	}

	public override void UpdateState()
	{
		if (this.ballData.ballState == BallState.ACTIVE)
		{
			this.ballData.timeSinceHit += World.FDELTA_TIME;
			Vector2f velocity = this.ballData.velocity;
			// Drag applies while either component exceeds 6 × FPIXEL60_SIZE; x is checked first,
			// and y only if x is small. The ball is slowed along its heading by 60 × 1.5 = 90 ×
			// FPIXEL60_SIZE per unit of FDELTA_TIME.
			if (floatf.Abs(velocity.x) > (floatf)6 * World.FPIXEL60_SIZE)
			{
				velocity -= velocity.normalized * (floatf)60 * (floatf)1.5m * World.FPIXEL60_SIZE * World.FDELTA_TIME;
			}
			else if (floatf.Abs(velocity.y) > (floatf)6 * World.FPIXEL60_SIZE)
			{
				velocity -= velocity.normalized * (floatf)60 * (floatf)1.5m * World.FPIXEL60_SIZE * World.FDELTA_TIME;
			}
			// Gravity is scaled to 0.28 of gravityForce, and it still applies after drag stops.
			velocity.y -= this.gravityForce * (floatf)0.28m * World.FDELTA_TIME;
			this.ballData.velocity = velocity;
			this.ballData.flyDirection = velocity.normalized;
			floatf speed = velocity.magnitude;
			this.SizeToSpeed(speed, "main");
			// This is stored so that SetBallState can restore the same speed after a wall stun.
			this.ballData.gravityBallSpeed = speed;
		}
		else if (this.ballData.ballState == BallState.PITCHEDBALL)
		{
			this.ballData.timeSinceHit += World.FDELTA_TIME;
			Vector2f velocity = this.ballData.velocity;
			// The model is turned toward last frame's direction before flyDirection is recomputed
			// below.
			this.TurnToDirection(this.ballData.flyDirection);
			if (floatf.Abs(velocity.x) > (floatf)6 * World.FPIXEL60_SIZE)
			{
				// A pitched ball has lighter drag: 60 × 1.1 = 66 × FPIXEL60_SIZE per unit of
				// FDELTA_TIME. gravityBallSpeed is not updated in this state.
				velocity -= velocity.normalized * (floatf)60 * (floatf)1.1m * World.FPIXEL60_SIZE * World.FDELTA_TIME;
			}
			else if (floatf.Abs(velocity.y) > (floatf)6 * World.FPIXEL60_SIZE)
			{
				velocity -= velocity.normalized * (floatf)60 * (floatf)1.1m * World.FPIXEL60_SIZE * World.FDELTA_TIME;
			}
			velocity.y -= this.gravityForce * (floatf)0.28m * World.FDELTA_TIME;
			this.ballData.flyDirection = velocity.normalized;
			this.ballData.velocity = velocity;
			this.SizeToSpeed(velocity.magnitude, "main");
		}
		else
		{
			base.UpdateState();
		}
	}

	public override void SetBallState(BallState ballState, HitstunState hitstunState = HitstunState.NONE)
	{
		if (ballState == BallState.ACTIVE)
		{
			// The old hitstun must be read before it is overwritten, because it decides how
			// velocity is rebuilt.
			HitstunState previousHitstunState = this.ballData.hitstunState;
			this.ballData.hitstunState = hitstunState;
			this.ballData.ballState = ballState;
			this.ballData.hasStageCollision = true;
			this.ballData.canBeHitByPlayer = true;
			this.ballData.canHitPlayer = true;
			this.ballData.stateTimer = (floatf)0;
			this.CheckTrailActive();
			if (previousHitstunState == HitstunState.WALL_STUN || previousHitstunState == HitstunState.BUNT_WALL_STUN)
			{
				// flyDirection has already been reflected by WallBounce; speed is the last
				// recorded gravity speed, capped at maxFlySpeed.
				this.ballData.velocity = this.ballData.flyDirection * floatf.Min(this.ballData.gravityBallSpeed, this.maxFlySpeed);
				// After a ceiling bounce, y gains 2 units and is then clamped to at most 0, so the
				// ball never leaves the ceiling moving up.
				if (this.ballData.lastWall == Side.UP)
				{
					ref Vector2f velocity = ref this.ballData.velocity;
					velocity.y += (floatf)2 * World.FPIXEL60_SIZE;
					if (this.ballData.velocity.y > (floatf)0)
					{
						this.ballData.velocity.y = (floatf)0;
					}
				}
				if (this.ballData.lastWall == Side.DOWN)
				{
					ref Vector2f velocity = ref this.ballData.velocity;
					velocity.y -= (floatf)1 * World.FPIXEL60_SIZE;
					// After a floor bounce, y is raised to at least 6 × FPIXEL60_SIZE. A bunt wall
					// stun always gets exactly that value.
					if (this.ballData.velocity.y < (floatf)6 * World.FPIXEL60_SIZE || previousHitstunState == HitstunState.BUNT_WALL_STUN)
					{
						this.ballData.velocity.y = (floatf)6 * World.FPIXEL60_SIZE;
					}
				}
				else if (previousHitstunState == HitstunState.BUNT_WALL_STUN)
				{
					if (this.ballData.velocity.y > (floatf)0)
					{
						this.ballData.velocity.y = (floatf)6 * World.FPIXEL60_SIZE;
					}
					else
					{
						this.ballData.velocity.y = (floatf)(-6) * World.FPIXEL60_SIZE;
					}
				}
			}
			else if (previousHitstunState == HitstunState.HIT_PLAYER_STUN)
			{
				// Leaving a hit-player stun restarts slowly at 6 units. gravityBallSpeed keeps its
				// old value, which is then used for sizing.
				this.ballData.velocity = this.ballData.flyDirection * (floatf)6 * World.FPIXEL60_SIZE;
			}
			else
			{
				this.ballData.velocity = this.ballData.flyDirection * floatf.Min(this.ballData.flySpeed, this.maxFlySpeed);
				this.ballData.gravityBallSpeed = this.ballData.velocity.magnitude;
			}
			this.TurnToDirection(this.ballData.flyDirection);
			this.SizeToSpeed(this.ballData.gravityBallSpeed, "main");
			base.PlayAnim("normal", "main");
			// Both flags were set to true above, so the hitbox is switched on.
			this.ActivateBoxes();
		}
		else
		{
			base.SetBallState(ballState, hitstunState);
		}
	}

	public override void SetEntityBoxes()
	{
		// 32 × 32 hitbox in FPIXEL_SIZE units, centred on the entity.
		this.hitbox = base.AddBox(new Box(base.GetPosition(), Vector2f.zero, new Vector2f(32, 32) * World.FPIXEL_SIZE, BoxType.HITBOX, true));
	}

	public override void WallBounce(Side side)
	{
		base.WallBounce(side);
		this.DontShowDirection();
		base.SetParentRotation(0f, "main");
		// Re-applies the squash after the base bounce. hitHorizontalWall is true for left and
		// right walls, so those map to RIGHT (vertical stretch) and the others map to DOWN.
		this.WallBounceScale((!this.ballData.hitHorizontalWall) ? Side.DOWN : Side.RIGHT);
	}

	public override void WallBounceScale(Side side)
	{
		if (side == Side.RIGHT || side == Side.LEFT)
		{
			this.SetScale(new Vector2(1f, 1.5f), "main");
		}
		else
		{
			this.SetScale(new Vector2(1.5f, 1f), "main");
		}
	}

	public override void CreateDeadBallEffect()
	{
		// Direction x ≤ 0 gives −1, so the effect receives a signed speed. For example, flySpeed
		// 40 moving left yields −40 when flyDirection is a unit vector.
		int sign = (this.ballData.flyDirection.x <= (floatf)0) ? -1 : 1;
		floatf speed = (this.ballData.flyDirection * this.ballData.flySpeed).magnitude;
		this.effectHandler.CreateDeadBallEffect(base.GetPosition(), speed * (floatf)sign, BallType.BEACH);
	}
}
