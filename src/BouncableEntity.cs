/*
 * Base for bouncing balls. HitWall filters wall contacts and hands them to WallBounce. WallBounce
 * plays effects and sound and runs state-specific side effects for pong, sound, shadow, bunted and
 * cuffed balls, then reflects flyDirection, squashes the model and starts a hitstun chosen from
 * the ball state. The class also owns team colouring, scale mirroring onto the candy-ball visual,
 * speed-based stretching, and queries used by AI and servers. Data lives in bouncingData, and
 * subclasses override SetBallState, WallBounceScale and SizeToSpeed.
 */
using Rewired;
using System;
using UnityEngine;

public class BouncableEntity : HitableEntity
{
	public override void Init(object data)
	{
		// An 'as' cast yields null for a different data type. The same reference is passed on to
		// HitableEntity.Init.
		this.bouncingData = (data as BouncingData);
		base.Init(this.bouncingData);
	}

	public override void SetEntityValues()
	{
		base.SetEntityValues();
		// Stretching starts at speed 14. For example, speed 30 gives 1.5 + 30 × 0.02 = 2.1, and
		// the cap of 8 is reached at speed 325.
		this.startStretchSpeed = (floatf)14.0m;
		this.maxSpeedStretch = 8f;
		this.minSpeedStretch = 1.5f;
		this.speedStretchFactor = 0.02f;
	}

	/// <summary>
	/// Does nothing here; subclasses supply the state transitions.
	/// </summary>
	public virtual void SetBallState(BallState ballState, HitstunState hitstunState = HitstunState.NONE)
	{
	}

	public override void HitWall(Side side)
	{
		// No bounce while a wall hit is already in progress or a shock powerup is in any phase.
		if (this.IsHittingWall() || this.MatchPowerupIs(Powerup.SHOCK, PowerupPhase.ANY))
		{
			return;
		}
		if (side == Side.UP && this.bouncingData.ballState == BallState.BUNTED)
		{
			// A bunted ball hitting the ceiling loses its vertical velocity instead of bouncing.
			this.bouncingData.velocity.y = floatf.zero;
		}
		else
		{
			this.WallBounce(side);
		}
	}

	public override void WallBounce(Side side)
	{
		this.bouncingData.fromShortendHitstun = false;
		this.bouncingData.fromDownBunt = false;
		Achievements.BallHitWall();
		// A pong ball meeting any wall except the floor converts to a wall-grind ball and skips
		// everything else: no effects, reflection or stun.
		if (side != Side.DOWN && this.bouncingData.ballState == BallState.PONGBALL)
		{
			this.bouncingData.wallGrindSide = side;
			this.SetBallState(BallState.WALLGRINDBALL, HitstunState.NONE);
			return;
		}
		// SetBallState in subclasses reads this when leaving the wall stun.
		this.bouncingData.lastWall = side;
		if (this.MatchPowerupIs(Powerup.INVISIBLE, PowerupPhase.ANY))
		{
			this.PlaySfx(Sfx.POWERUP_INVISIBLE);
			this.effectHandler.CreateInvisiblePoofEffect(base.GetPosition());
		}
		else
		{
			this.effectHandler.CreateWallHitEffect(base.GetPosition(), this.GetPixelFlySpeed(false) < (floatf)100.0m);
			if (this.MatchPowerupIsRandomAngle())
			{
				this.PlaySfx(Sfx.POWERUP_RANDOM);
			}
			else if (this.MatchPowerupIs(Powerup.MULTIBALL, PowerupPhase.ANY))
			{
				this.PlaySfx(Sfx.POWERUP_MULTI_BALL_BOUNCE);
			}
			else if (this.GetPixelFlySpeed(false) > (floatf)100)
			{
				this.PlaySfx(Sfx.WALL_BOUNCE_FAST);
			}
			else
			{
				this.PlaySfx(Sfx.WALL_BOUNCE);
			}
		}
		// On a ceiling or floor bounce, a sound ball spends one point of the last hitter's
		// special. That player is hit and reset to NORMAL, and the method returns before
		// reflection and hitstun. With no special left, the bounce continues normally.
		if (this.bouncingData.ballState == BallState.SOUNDBALL && (side == Side.UP || side == Side.DOWN))
		{
			PlayerEntity lastPlayerHitter = this.GetLastPlayerHitter();
			if (lastPlayerHitter.playerData.specialAmount > 0)
			{
				lastPlayerHitter.playerData.specialAmount--;
				if (side == Side.UP)
				{
					lastPlayerHitter.Hit(this, true, (floatf)0.15m, HitstunState.SOUNDWAVE_CEILING_STUN, false, false);
				}
				else if (side == Side.DOWN)
				{
					lastPlayerHitter.Hit(this, true, (floatf)0.15m, HitstunState.SOUNDWAVE_FLOOR_STUN, false, false);
				}
				else
				{
					lastPlayerHitter.Hit(this, true, (floatf)0.15m, HitstunState.SOUNDWAVE_STUN, false, false);
				}
				lastPlayerHitter.SetPlayerState(PlayerState.NORMAL, string.Empty, HitPauseState.NONE, HitstunState.NONE);
				this.effectHandler.CreateSoundWaveEffect(base.GetPosition(), (float)Math.FlyDirectionToAngle(this.bouncingData.flyDirection) - 90f, false);
				return;
			}
		}
		else if (this.bouncingData.ballState == BallState.SHADOWBALL)
		{
			// A shadow ball spends one special point per bounce. When none is left, it falls back
			// to ACTIVE and takes the generic wall stun below.
			PlayerEntity lastPlayerHitter = this.GetLastPlayerHitter();
			if (lastPlayerHitter.playerData.specialAmount > 0)
			{
				lastPlayerHitter.playerData.specialAmount--;
			}
			else
			{
				this.bouncingData.ballState = BallState.ACTIVE;
			}
		}
		// Shake strength steps with pixel speed: above 80, above 20, or otherwise.
		if (this.GetPixelFlySpeed(false) > (floatf)80)
		{
			GameCamera.instance.StartShake((floatf)0.14m, (floatf)0.06m);
		}
		else if (this.GetPixelFlySpeed(false) > (floatf)20)
		{
			GameCamera.instance.StartShake((floatf)0.11m, (floatf)0.045m);
		}
		else
		{
			GameCamera.instance.StartShake((floatf)0.09m, (floatf)0.03m);
		}
		if (this.bouncingData.ballState == BallState.BUNTED)
		{
			// A bunted ball moves by velocity, so its direction is refreshed from velocity before
			// reflecting.
			this.bouncingData.flyDirection = this.bouncingData.velocity.normalized;
		}
		base.SetParentRotation(0f, "main");
		// The pre-bounce direction is kept so that a cuffed ball can undo the reflection.
		Vector2f flyDirection = this.bouncingData.flyDirection;
		if (side == Side.RIGHT || side == Side.LEFT)
		{
			this.bouncingData.flyDirection.x = -this.bouncingData.flyDirection.x;
			this.bouncingData.hitHorizontalWall = true;
		}
		else
		{
			this.bouncingData.flyDirection.y = -this.bouncingData.flyDirection.y;
			this.bouncingData.hitHorizontalWall = false;
		}
		if (this.bouncingData.ballState == BallState.CUFFEDBALL)
		{
			this.bouncingData.flyDirection = flyDirection;
		}
		this.WallBounceScale(side);
		this.bouncingData.lastVictimIndex = World.NO_PLAYER_INDEX;
		this.ResetShowDirection();
		// Without ball tagging, every wall bounce clears the team.
		if (!GameSettings.current.ballTagging)
		{
			this.SetToTeam(Team.NONE);
		}
		if (this.bouncingData.ballState == BallState.BUNTED)
		{
			if (this.bouncingData.flyDirection.y > floatf.zero)
			{
				// A bunt bounce snaps the direction to straight up or straight down, following the
				// reflected sign.
				this.bouncingData.flyDirection = new Vector2f(floatf.zero, floatf.one);
			}
			else
			{
				this.bouncingData.flyDirection = new Vector2f(floatf.zero, -floatf.one);
			}
			this.bouncingData.fromDownBunt = true;
			this.StartHitstun(this.wallStunDuration, HitstunState.BUNT_WALL_STUN);
		}
		else if (this.bouncingData.ballState == BallState.PONGBALL || this.bouncingData.ballState == BallState.WALLGRINDBALL)
		{
			this.StartHitstun(this.pongWallStunDuration, HitstunState.PONGWALL_STUN);
		}
		else if (this.bouncingData.ballState == BallState.SHADOWBALL)
		{
			this.StartHitstun(this.wallStunDuration, HitstunState.SHADOWBALL_WALL_STUN);
		}
		else if (this.bouncingData.ballState == BallState.CUFFEDBALL)
		{
			// A cuffed ball whose hitter holds SWING outside volleyball mode stays at the wall.
			// The hitter, cast to CopPlayer, hookshots toward it; the animation is chosen by
			// direction: up, flat (which also sets heading), shallow down, or steep down.
			if (this.GetLastPlayerHitter().GetInput(InputAction.SWING) && GameSettings.current.gameMode != GameMode.VOLLEYBALL)
			{
				this.SetBallState(BallState.CUFFEDBALL_STAY, HitstunState.NONE);
				CopPlayer copPlayer = this.GetLastPlayerHitter() as CopPlayer;
				copPlayer.SetPlayerState(PlayerState.SPECIAL, "CUFF_HOOKSHOT", HitPauseState.NONE, HitstunState.NONE);
				if (this.bouncingData.flyDirection.y > (floatf)0)
				{
					copPlayer.PlayAnim("cuffHookshotUp", "main");
				}
				else if (this.bouncingData.flyDirection.y == (floatf)0)
				{
					if (this.bouncingData.flyDirection.x < (floatf)0)
					{
						copPlayer.playerData.heading = Side.LEFT;
					}
					else
					{
						copPlayer.playerData.heading = Side.RIGHT;
					}
					copPlayer.PlayAnim("cuffHookshot", "main");
				}
				else if (floatf.Abs(this.bouncingData.flyDirection.y) < floatf.Abs(this.bouncingData.flyDirection.x))
				{
					copPlayer.PlayAnim("cuffHookshotDown", "main");
				}
				else
				{
					copPlayer.PlayAnim("cuffHookshotDownAir", "main");
				}
			}
			else
			{
				// Otherwise the cuffed ball takes a wall stun of its own duration, and the hitter
				// plays a pull animation.
				this.StartHitstun(this.cuffedWallStunDuration, HitstunState.WALL_STUN);
				(this.GetLastPlayerHitter() as CopPlayer).PlayAnim("cuffPull", "main");
			}
		}
		else if (this.bouncingData.ballState == BallState.BUBBLEBALL)
		{
			this.StartHitstun(this.wallStunDuration, HitstunState.BUBBLE_WALL_STUN);
		}
		else if (this.bouncingData.ballState == BallState.BUBBLEBALL_OUT)
		{
			this.StartHitstun(this.wallStunDuration, HitstunState.BUBBLE_OUT_WALL_STUN);
		}
		else
		{
			this.StartHitstun(this.wallStunDuration, HitstunState.WALL_STUN);
		}
		// Random-angle powerups pick a new angle within a half-turn range per wall. The left-wall
		// range 270–450 is wrapped by % 360, so 400 becomes 40.
		if (this.MatchPowerupIsRandomAngle())
		{
			floatf angle = (floatf)0;
			if (side == Side.RIGHT)
			{
				angle = ControlledRandom.GetF(0, (floatf)90, (floatf)270);
			}
			else if (side == Side.LEFT)
			{
				angle = ControlledRandom.GetF(0, (floatf)270, (floatf)450) % (floatf)360;
			}
			else if (side == Side.UP)
			{
				angle = ControlledRandom.GetF(0, (floatf)0, (floatf)180);
			}
			else if (side == Side.DOWN)
			{
				angle = ControlledRandom.GetF(0, (floatf)180, (floatf)360);
			}
			this.bouncingData.flyDirection = Math.AngleToDirection(angle);
		}
		this.bouncingData.isDirect = false;
		// fromSpecial survives only the four special-bounce stuns listed here; every other hitstun
		// clears it.
		if (this.bouncingData.hitstunState != HitstunState.PONGWALL_STUN && this.bouncingData.hitstunState != HitstunState.SOUNDWAVE_CEILING_STUN && this.bouncingData.hitstunState != HitstunState.SOUNDWAVE_FLOOR_STUN && this.bouncingData.hitstunState != HitstunState.SHADOWBALL_WALL_STUN)
		{
			this.bouncingData.fromSpecial = false;
		}
	}

	public override void HitByTeam(Team team)
	{
		this.SetToTeam(team);
	}

	public void SetToTeam(Team team)
	{
		this.bouncingData.team = team;
		base.GetVisual("glowVisual").mainRenderer.material.mainTexture = (Texture)Assets.GetGameSpriteTex("serveGlowEffect", team, false);
		// Relies on the main visual having at least three renderers; the team colour goes on the
		// first material of the third one.
		base.GetVisual("main").renderers[2].materials[0].color = Assets.GetTeamColor(team, false);
		base.SetColorOutlinesColor(team);
	}

	public virtual void WallBounceScale(Side side)
	{
		if (side == Side.RIGHT || side == Side.LEFT)
		{
			this.SetScale(new Vector2(1f, 2f), "main");
		}
		else
		{
			this.SetScale(new Vector2(2f, 1f), "main");
		}
	}

	/// <summary>
	/// Both overloads mirror the scale onto candyBallVisual, so the two visuals stay in step.
	/// </summary>
	public override void SetScale(float scale, string visualName = "main")
	{
		base.SetScale(scale, visualName);
		base.SetScale(scale, "candyBallVisual");
	}

	public override void SetScale(Vector3 scale, string visualName = "main")
	{
		// The z component is always forced to standardScale, whatever the caller passed.
		scale.z = this.standardScale;
		base.SetScale(scale, visualName);
		base.SetScale(scale, "candyBallVisual");
	}

	public virtual void SizeToSpeed(floatf speed, string visual = "main")
	{
		if (speed >= this.startStretchSpeed)
		{
			// Above startStretchSpeed the ball is narrowed to 0.9 and stretched along its length.
			// Below it, scale returns to 1 × 1.
			float stretch = this.minSpeedStretch + (float)speed * this.speedStretchFactor;
			if (stretch > this.maxSpeedStretch)
			{
				stretch = this.maxSpeedStretch;
			}
			this.SetScale(new Vector2(0.9f, stretch), visual);
		}
		else
		{
			this.SetScale(new Vector2(1f, 1f), visual);
		}
	}

	public virtual void TurnToDirection(Vector2f dir)
	{
		base.SetParentRotation(dir, "main");
	}

	public override void ActivateBoxes()
	{
		// The hitbox stays on while the ball can either be hit or hit a player.
		this.hitbox.active = (this.bouncingData.canBeHitByPlayer || this.bouncingData.canHitPlayer);
	}

	public override Box GetStageCollisionBox()
	{
		return this.hitbox;
	}

	public bool GetIsServing()
	{
		// Serving covers the three serve states plus any powerup still in its start phase.
		return this.bouncingData.ballState == BallState.SERVE || this.bouncingData.ballState == BallState.SERVE_TO_STICK || this.bouncingData.ballState == BallState.STICK_TO_PLAYER_SERVE || this.powerupHandler.InStartPhase();
	}

	public bool GetShowDirection()
	{
		return this.bouncingData.showDirection > 0;
	}

	public void DontShowDirection()
	{
		this.bouncingData.showDirection = 0;
	}

	public void ResetShowDirection()
	{
		// showDirection acts as a counter: 2 after a wall bounce, 0 when hidden, and shown while
		// greater than 0.
		this.bouncingData.showDirection = 2;
	}

	public void TellAIAboutPlayerKill()
	{
		// Skipped in the tutorial. It returns early with a log message when the hitter or victim
		// is missing.
		if (GameSettings.current.gameMode == GameMode.TUTORIAL)
		{
			return;
		}
		PlayerEntity lastPlayerVictim = this.GetLastPlayerVictim();
		PlayerEntity lastPlayerHitter = this.GetLastPlayerHitter();
		if (lastPlayerHitter == null)
		{
			MonoBehaviour.print("no hitter");
			return;
		}
		if (lastPlayerVictim == null)
		{
			MonoBehaviour.print("no victim");
			return;
		}
		// For a kill between opponents, an AI hitter is told its victim's stocks minus one, and an
		// AI victim is told its hitter's stocks. For a self or teammate kill, an AI hitter shows
		// the OOPS expression.
		if (lastPlayerVictim != lastPlayerHitter && lastPlayerVictim.player.team != lastPlayerHitter.player.team)
		{
			if (lastPlayerHitter.player.isAI)
			{
				AIHandler.instance.GetAI(this.bouncingData.lastHitterIndex).ScoredAtPixelSpeed(this.GetPixelFlySpeed(false), lastPlayerVictim.playerData.stocks - 1);
			}
			if (lastPlayerVictim.player.isAI)
			{
				AIHandler.instance.GetAI(this.bouncingData.lastVictimIndex).KilledAtPixelSpeed(this.GetPixelFlySpeed(false), lastPlayerHitter.playerData.stocks);
			}
		}
		else if (lastPlayerHitter.player.isAI)
		{
			PlayerAI ai = AIHandler.instance.GetAI(this.bouncingData.lastHitterIndex);
			ai.CheckExpression(Expression.OOPS);
		}
	}

	public void PlaySfx(Sfx sfx)
	{
		AudioHandler.PlaySfx(this as BallEntity, sfx);
	}

	public bool HasStraightMovement()
	{
		// True when the direction lies along an axis.
		return this.bouncingData.flyDirection.x == (floatf)0 || this.bouncingData.flyDirection.y == (floatf)0;
	}

	public bool InHitstunByAPlayer()
	{
		// Counts only stuns caused by a player's action; wall stuns and player-hit stuns are
		// excluded. It also requires a recorded last hitter.
		return this.hitableData.lastHitterIndex != World.NO_PLAYER_INDEX && this.hitableData.hitstunState != HitstunState.NONE && (this.hitableData.hitstunState == HitstunState.SERVE_STUN || this.hitableData.hitstunState == HitstunState.SWING_STUN || this.hitableData.hitstunState == HitstunState.CANDY_STUN || this.hitableData.hitstunState == HitstunState.CUFFED_STUN || this.hitableData.hitstunState == HitstunState.BUBBLE_STUN || this.hitableData.hitstunState == HitstunState.WET_STUN || this.hitableData.hitstunState == HitstunState.SHADOWBALL_STUN || this.hitableData.hitstunState == HitstunState.EATEN_STUN || this.hitableData.hitstunState == HitstunState.KICKFLIP_STUN || this.hitableData.hitstunState == HitstunState.SNIPE_STUN || this.hitableData.hitstunState == HitstunState.PONG_STUN || this.hitableData.hitstunState == HitstunState.SOUNDWAVE_START_STUN || this.hitableData.hitstunState == HitstunState.SOUNDWAVE_FLOOR_STUN || this.hitableData.hitstunState == HitstunState.SOUNDWAVE_CEILING_STUN);
	}

	public bool InHitstunByPlayer(int playerIndex)
	{
		return this.hitableData.lastHitterIndex == playerIndex && this.InHitstunByAPlayer();
	}

	public override void LoadedState()
	{
		base.LoadedState();
	}

	/// <summary>
	/// Shared state object for the ball; it is assigned in Init.
	/// </summary>
	public BouncingData bouncingData;

	[NonSerialized]
	public Box hitbox;

	protected string ballSprite;

	[NonSerialized]
	protected floatf wallStunDuration;

	[NonSerialized]
	protected floatf pongWallStunDuration;

	[NonSerialized]
	protected floatf cuffedWallStunDuration;

	[NonSerialized]
	protected floatf startStretchSpeed;

	[NonSerialized]
	protected float maxSpeedStretch;

	[NonSerialized]
	protected float minSpeedStretch;

	[NonSerialized]
	protected float speedStretchFactor;

	public int ballIndex;
}
