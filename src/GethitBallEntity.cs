/*
 * Drives a ball's contact with players, walls, goals, the volleyball net and tutorial targets, on
 * top of AbilityBallEntity. CheckSweep runs the per-step checks in a fixed priority order and
 * returns true as soon as one of them handles the ball. Player contact goes through HitPlayer and
 * the clash methods, and wall contact goes through HitWall, which can score through HitGoal.
 * EndHitstun picks the next BallState from the stun kind that was active. trailPosList1 collects
 * positions between collisions and is copied to trailPosList2 on each Collision.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GetHitBallEntity : AbilityBallEntity {
	public BallData ballData;

	[NonSerialized]
	public floatf deadDuration;

	public List<Vector2f> trailPosList1;
	public List<Vector2f> trailPosList2;
	public Material ringMat;

	public override void Init(object data) {
		entityName = "Ball";
		entityType = EntityType.BALL;
		// The 'as' cast leaves ballData null, and passes null to base.Init, when data is not a
		// BallData.
		ballData = data as BallData;
		base.Init(ballData);
		// A capacity of 20 only sizes the lists at the start; they grow past it as needed.
		trailPosList1 = new List<Vector2f>(20);
		trailPosList2 = new List<Vector2f>(20);
		SetToTeam(Team.NONE);
		SetBallState(BallState.STANDBY, HitstunState.NONE);
	}

	public override void Collision() {
		// A new list is built from list1 rather than aliasing it, so clearing list1 leaves the
		// finished trail segment in list2.
		trailPosList2 = new List<Vector2f>(trailPosList1);
		trailPosList1.Clear();
		base.Collision();
	}

	public override void StartHitstun(floatf duration, HitstunState hitState = HitstunState.SWING_STUN) {
		// The timer is set first, then the state changes to HITSTUN with the given stun kind,
		// which is SWING_STUN by default.
		SetHitstunTimer(duration);
		SetBallState(BallState.HITSTUN, hitState);
	}

	public override bool CheckSweep() {
		// Trail points, tutorial targets and powerup slots are handled only while the ball is
		// actively in a match and not in hitstun.
		if (IsActivelyInMatch() && ballData.ballState != BallState.HITSTUN) {
			trailPosList1.Add(GetPosition());
			// Tutorial target hits are reported but do not end the sweep, so later checks still
			// run in the same step.
			if (GameSettings.current.gameMode == GameMode.TUTORIAL && Tutorial.instance != null && Tutorial.instance.targets != null) {
				for (int i = 0; i < Tutorial.instance.targets.Count; i++) {
					TargetEntity target = Tutorial.instance.targets[i];
					if (target.CheckHit(GetPosition(), ballData.team)) {
						Tutorial.BallHitTarget();
					}
				}
			}
			else if (!IsStickingToPlayer() && PowerupHandler.instance.IsInPowerupSlot(hitbox)) {
				// The cast goes through object so that it compiles; it succeeds only when this
				// instance is a BallEntity at run time.
				PowerupHandler.instance.StartPowerupSlot((BallEntity)(object)this);
				return true;
			}
		}
		if (ballData.hasStageCollision && GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			Side netCollisionSide = StageBlocksCollision(world.volleybalNetBox);
			if (netCollisionSide != Side.NONE) {
				// The animation is mirrored from the reported side: a RIGHT contact plays hitLeft.
				// A side with no case still returns true.
				switch (netCollisionSide) {
					case Side.RIGHT:
						world.volleyballNetAnim.PlayCustom("hitLeft");
						break;
					case Side.LEFT:
						world.volleyballNetAnim.PlayCustom("hitRight");
						break;
					case Side.DOWN:
						world.volleyballNetAnim.PlayCustom("hitTop");
						break;
				}
				return true;
			}
		}
		for (int i = 0; i < 4; i++) {
			Player playerForEachPlayerNum = Player.Get(i);
			if (!playerForEachPlayerNum.inMatch) {
				continue;
			}
			PlayerEntity player = playerForEachPlayerNum.playerEntity;
			if (!player.IsActivelyInMatch()) {
				continue;
			}
			// While serving, a team ball ignores players of the other teams.
			if (GetIsServing() && ballData.team != player.playerData.team && ballData.team != Team.NONE) {
				continue;
			}
			// A ball stuck to a player ignores other teams unless the HEAL powerup is active.
			if (IsStickingToPlayer() && bouncingData.team != player.playerData.team && !MatchPowerupIs(Powerup.HEAL)) {
				continue;
			}
			bool can_be_hit_by_player = ballData.canBeHitByPlayer && CanBeHitByTeam(player, player.playerData.team);
			// Players already tracking this entityID skip the hitbox check, though the hurtbox
			// checks below still apply.
			if (can_be_hit_by_player && !player.EntityTracked(entityID)) {
				String boxName = PlayerBox.NONE;
				if (player.MyPowerupIs(Powerup.PHANTOM)) {
					boxName = player.CheckHitboxesEvenWithoutIntersection(hitbox, false, false);
				}
				else {
					boxName = player.CheckHitboxes(hitbox, false, false);
				}
				if (boxName != PlayerBox.NONE) {
					// Grab hitboxes act only when no match powerup is active; non-grab hitboxes
					// always proceed.
					if (!player.hitboxes[boxName].grabs || MatchPowerupIs(Powerup.NONE)) {
						ClampWithinStage();
						if (!GetIsServing() || ballData.team == Team.NONE) {
							if (!player.hitboxes[boxName].grabs) {
								bool sameFrameHit = false;
								// CheckSameFrameHit clashes every other untracked player whose
								// non-grab hitbox also overlaps, not just the first, and then this
								// player is clashed too.
								Player.ForAllInMatch(otherPlayer => {
									if (player != otherPlayer && !otherPlayer.EntityTracked(entityID) && CheckSameFrameHit(otherPlayer)) {
										sameFrameHit = true;
									}
								});
								if (sameFrameHit) {
									// A team ball is bunted down in volleyball and up otherwise; a
									// ball with Team.NONE keeps its flight.
									if (ballData.team != Team.NONE) {
										if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
											ballData.flyDirection = Vector2f.down;
										}
										else {
											ballData.flyDirection = Vector2f.up;
										}
										SetBallState(BallState.BUNTED, HitstunState.NONE);
									}
									SameFrameClashPlayer(player, boxName);
									return true;
								}
							}
						}
						if (player.hitboxes[boxName].grabs) {
							// A grab succeeds if the ball has no cuff owner, is owned by this
							// player, or is not in a cuffed state. The sweep returns true either
							// way.
							if (ballData.cuffBallOwner == -1 || ballData.cuffBallOwner == player.player.nr || (ballData.ballState != BallState.CUFFEDBALL && ballData.ballState != BallState.STICK_TO_PLAYER_CUFFED)) {
								player.HandleHitboxGrab(boxName, this);
							}
						}
						else {
							player.HandleHitboxHit(boxName, this);
						}
						return true;
					}
				}
			}
			// A hurtbox hit needs the rules to allow it, the ball to be able to hit, and the
			// player to be hittable, not recovering and without ULTRA_SHOT.
			if (Rules.current.CanHit(ballData.team, player.playerData.team) && !DebugSettings.instance.dontGetHit && ballData.canHitPlayer && player.playerData.canBeHitByBall && !player.IsRecovering() && !player.MyPowerupIs(Powerup.ULTRA_SHOT)) {
				String hurtboxName = player.CheckHurtboxes(hitbox, false, false);
				if (hurtboxName != PlayerBox.NONE) {
					HitPlayer(player);
					return true;
				}
			}
			if (player.playerData.inGetUpBlaze && ballData.cuffBallOwner == -1 && player.CheckGetUpBlazeRadius(this)) {
				return true;
			}
		}
		// Stage collision comes last and is skipped in the serve and ready states.
		if (ballData.ballState != BallState.SERVE &&
		    ballData.ballState != BallState.SERVE_TO_STICK && ballData.ballState != BallState.READY &&
		    StageCollision()) {
			return true;
		}
		return false;
	}

	public void HitPlayer(PlayerEntity player) {
		ballData.lastVictimIndex = player.playerIndex;
		// The side is where the ball sits relative to the player: a ball to the player's right
		// gives RIGHT.
		Side sometimesOffsetHitSide = Side.LEFT;
		if (GetPosition().x > player.GetPosition().x) {
			sometimesOffsetHitSide = Side.RIGHT;
		}
		player.GetHitByBall(sometimesOffsetHitSide, ballData.lastHitterIndex, this);
	}

	public override void HitWall(Side side) {
		// In strikers, a side-wall hit inside the goal's height scores only for the matching team
		// and side (a BLUE ball on LEFT, a RED ball on RIGHT) and skips the base bounce. Any other
		// team only plays that goal's animation, index 1 for LEFT and 0 for RIGHT, and then
		// bounces.
		if (GameSettings.current.gameMode == GameMode.STRIKERS) {
			if (world.PosYIsInGoal(GetPosition().y)) {
				if (side == Side.LEFT && ballData.team == Team.BLUE) {
					Rules.current.BallHitGoal(Team.BLUE, ballData.lastHitterIndex);
					HitGoal();
					return;
				}
				else if (side == Side.RIGHT && ballData.team == Team.RED) {
					Rules.current.BallHitGoal(Team.RED, ballData.lastHitterIndex);
					HitGoal();
					return;
				}
				else if (side == Side.LEFT) {
					world.goalAnim[1].PlayCustom("hit");
				}
				else if (side == Side.RIGHT) {
					world.goalAnim[0].PlayCustom("hit");
				}
			}
		}
		else if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			// In volleyball, a floor hit below the net top reports BLUE left of centre and RED
			// right of it; exactly at centre x it falls through to a normal bounce.
			if (side == Side.DOWN) {
				if (GetPosition().y < world.volleybalNetBox.max.y) {
					if (GetPosition().x < world.GetStageCenter().x) {
						Rules.current.BallHitGoal(Team.BLUE, ballData.lastHitterIndex);
						HitGoal();
						return;
					}
					if (GetPosition().x > world.GetStageCenter().x) {
						Rules.current.BallHitGoal(Team.RED, ballData.lastHitterIndex);
						HitGoal();
						return;
					}
				}
			}
		}
		base.HitWall(side);
	}

	void HitGoal() {
		PlaySfx(Sfx.KILL);
		GameCamera.StartWave(GetPosition(), false);
		// The effect points opposite the horizontal flight; volleyball points it up from a spot
		// raised by 0.7.
		Vector2f dir = ballData.flyDirection.x > 0 ? Vector2f.left : Vector2f.right;
		Vector2f pos = GetPosition();
		if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			dir = Vector2f.up;
			pos += Vector2f.up * 0.7f;
		}
		EffectHandler.instance.CreateKillPlayerEffect(pos, dir, GetPixelFlySpeed());
		GameCamera.instance.StartShake(0.67f, 0.4f, dir);
		Achievements.BallHitGoal(GetLastPlayerHitter().playerIndex);
		CreateDeadBallEffect();
		SetBallState(BallState.DEAD);
	}

	public bool CheckSameFrameHit(PlayerEntity withPlayer) {
		// HEAL rules out same-frame clashes. Otherwise only an overlapping non-grab hitbox counts,
		// and it clashes the player as a side effect.
		if (MatchPowerupIs(Powerup.HEAL)) {
			return false;
		}
		String boxName = withPlayer.CheckHitboxes(hitbox, false, false);
		bool hitboxCollides = boxName != PlayerBox.NONE;
		if (hitboxCollides && !withPlayer.hitboxes[boxName].grabs) {
			SameFrameClashPlayer(withPlayer, boxName);
			return true;
		}
		return false;
	}

	public void SameFrameClashPlayer(PlayerEntity withPlayer, String boxName) {
		// The player is pushed away from the ball: a ball to the right gives LEFT. The knockback
		// here is half the standard, while DeflectClashPlayer uses the full standard.
		Side dir = (GetPosition().x > withPlayer.GetPosition().x) ? Side.LEFT : Side.RIGHT;
		withPlayer.playerData.parryKnockbackDuration =
		    withPlayer.parryKnockbackDurationStandard / 2;
		effectHandler.CreateClashEffect(GetPosition(), Vector2f.up);
		withPlayer.GetParried(GetPosition(), dir, withPlayer.parryHitstunDuration,
		                      HitstunState.CLASH_STUN);
		withPlayer.ParryAnimFromHitbox(boxName);
	}

	public void DeflectClashPlayer(PlayerEntity withPlayer, String boxName) {
		Side dir = (GetPosition().x > withPlayer.GetPosition().x) ? Side.LEFT : Side.RIGHT;
		withPlayer.playerData.parryKnockbackDuration = withPlayer.parryKnockbackDurationStandard;
		effectHandler.CreateClashEffect(GetPosition(), Vector2f.up);
		withPlayer.GetParried(GetPosition(), dir, withPlayer.parryHitstunDuration,
		                      HitstunState.DEFLECT_CLASH);
		withPlayer.ParryAnimFromHitbox(boxName);
	}

	/// <summary>
	/// Interpolates linearly from 6 to 26 sixty-fps frames by fly speed divided by 200, clamped to
	/// 0..1. For example, speed 100 gives 0.5, which gives 6 + 10 = 16 frames; speed 300 gives 26.
	/// </summary>
	public floatf HitKillDuration() {
		floatf minHitstunDuration = framesDuration60fps(6);
		floatf maxHitstunDuration = framesDuration60fps(26);
		floatf velocity = GetPixelFlySpeed(true);
		velocity /= 200;
		velocity = floatf.Max(velocity, 0);
		velocity = floatf.Min(velocity, 1);
		floatf timeDifference = maxHitstunDuration - minHitstunDuration;
		floatf currentDurationAdd = timeDifference * velocity;
		floatf currentDuration = minHitstunDuration + currentDurationAdd;
		return currentDuration;
	}

	public override void UpdateHitstun() {
		// The timer is set to hitstunDuration on each update while the last hitter, who is not the
		// last victim, is in HIT_BY_BALL_STUN.
		if (hitableData.lastHitterIndex != World.NO_PLAYER_INDEX &&
		    hitableData.lastHitterIndex != hitableData.lastVictimIndex &&
		    GetLastPlayerHitter().playerData.hitstunState == HitstunState.HIT_BY_BALL_STUN) {
			bouncingData.hitstunTimer = bouncingData.hitstunDuration;
		}
		if (IsHittingWall()) {
			bouncingData.showDirection--;
			if (IsActiveCuffedBall() || !GetShowDirection()) {
				SetParentRotation(0, "main");
				// A horizontal-wall hit scales along RIGHT, and any other wall along UP.
				WallBounceScale(bouncingData.hitHorizontalWall ?
				                Side.RIGHT :
				                Side.UP);
				SetBallTrailActive(false);
			}
			if (hitableData.hitstunState == HitstunState.WALL_STUN &&
			    NoMatchPowerup()) {
				PlayAnim("normal");
			}
			else if (hitableData.hitstunState == HitstunState.PONGWALL_STUN) {
				PlayAnim("normal");
				DirectionToPongWallDirection();
			}
		}
		base.UpdateHitstun();
	}

	public bool CanBeHitByTeam(PlayerEntity player, Team pTeam) {
		// In volleyball, when the ball or the player is at or below the net top, BLUE cannot hit a
		// ball centred at or left of the net's min x, and RED cannot hit one at or right of its
		// max x. Every other case returns true.
		if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			if (GetPosition().y <= World.instance.volleybalNetBox.max.y ||
			    player.GetPosition().y <= World.instance.volleybalNetBox.max.y) {
				if ((pTeam == Team.BLUE && hitbox.bounds.center.x <= World.instance.volleybalNetBox.min.x) ||
				    (pTeam == Team.RED && hitbox.bounds.center.x >= World.instance.volleybalNetBox.max.x)) {
					return false;
				}
			}
		}
		return true;
	}

	public override void EndHitstun() {
		// The branches are tested in order, so player-hit stuns win over powerups, powerups over
		// cuffing, and so on; any remaining stun kind falls to EndSpecialHitstun.
		HitstunState hitState = hitableData.hitstunState;
		if (hitState == HitstunState.HIT_PLAYER_STUN ||
		    hitState == HitstunState.KILL_PLAYER_STUN) {
			Rules.current.BallHitPlayer(this as BallEntity);
		}
		else if (MatchPowerupIs(Powerup.NONE) == false) {
			powerupHandler.OnReleasePowerupBall((BallEntity)(object)this, GetLastPlayerHitter(), InBuntTypeStun(), InWallTypeStun());
		}
		else if (IsActiveCuffedBall()) {
			PlayerHandler.instance.GetPlayerEntity(ballData.cuffBallOwner).GiveBall(BallState.STICK_TO_PLAYER_CUFFED, (BallEntity)(object)this);
		}
		else if ((hitState == HitstunState.SWING_STUN ||
		     hitState == HitstunState.SERVE_STUN)) {
			// Only swing or serve releases above 200 pixel speed get the high-speed effect.
			if (GetPixelFlySpeed(true) > 200) {
				effectHandler.CreateHighSpeedReleaseEffect(GetPosition(),
				                                           ballData.flyDirection);
			}
			SetBallState(BallState.ACTIVE, HitstunState.NONE);
		}
		else if (hitState == HitstunState.WALL_STUN) {
			SetBallState(BallState.ACTIVE, HitstunState.NONE);
		}
		else if (InBuntTypeStun()) {
			SetBallState(BallState.BUNTED, HitstunState.NONE);
		}
		else {
			bool specialHitstun = EndSpecialHitstun();
			if (!specialHitstun) {
				SetBallState(BallState.ACTIVE, HitstunState.NONE);
			}
		}
		// specialTimeSinceHit restarts from 0 for every stun kind before the base ends the
		// hitstun.
		ballData.specialTimeSinceHit = 0;
		base.EndHitstun();
	}

	/// <summary>
	/// With HP on, SHOCK deals a fixed 0.5001. Otherwise damage is speed over INSTAKILL_VELOCITY,
	/// capped at 1 and floored at 0.2, plus 0.0001. For example, half of the instakill speed gives
	/// 0.5001, and a slow ball gives 0.2001. With HP off, the result is floatf.MaxValue.
	/// </summary>
	public floatf GetDamage(Team forTeam = Team.NONE) {
		if (GameSettings.current.useHP) {
			if (MatchPowerupIs(Powerup.SHOCK)) {
				return 0.5001f;
			}
			floatf flySpeed = GetPixelFlySpeed(true);
			if (ballData.ballState == BallState.PITCHEDBALL) {
				// A pitched ball counts as at least pitchedBallMinSpeed, converted to the same
				// pixel units.
				flySpeed = floatf.Max(flySpeed,
				               pitchedBallMinSpeed / World.FPIXEL60_SIZE);
			}
			flySpeed = floatf.Min(flySpeed, World.INSTAKILL_VELOCITY);
			floatf killPlayer = flySpeed / World.INSTAKILL_VELOCITY;
			killPlayer = floatf.Max(killPlayer, 0.2f);
			return killPlayer + 0.0001f;
		}
		return floatf.MaxValue;
	}

	public bool IsStickingToPlayer() {
		// All four stick states count: serve, normal, cuffed and powerup.
		return ballData.ballState == BallState.STICK_TO_PLAYER_SERVE ||
		       ballData.ballState == BallState.STICK_TO_PLAYER ||
		       ballData.ballState ==
		       BallState.
		           STICK_TO_PLAYER_CUFFED ||
		       ballData.ballState == BallState.STICK_TO_PLAYER_POWERUP;
	}

	public bool CanActivateSpecialOnThisBall() {
		return !IsActiveCuffedBall();
	}

	public bool IsActiveCuffedBall() {
		return ballData.cuffBallOwner != -1;
	}

	public virtual void CreateDeadBallEffect() {
		// yDir is +1 when the ball flies right and -1 otherwise, including at x == 0. The speed is
		// the length of flyDirection times flySpeed.
		int yDir = ballData.flyDirection.x > 0 ? 1 : -1;
		floatf ballSpeed = (ballData.flyDirection * ballData.flySpeed).magnitude;
		effectHandler.CreateDeadBallEffect(GetPosition(), ballSpeed * yDir,
		                                   BallType.REGULAR);
	}
	/// <summary>
	/// Same effect, but the caller supplies the sign in pSide instead of taking it from the flight
	/// direction.
	/// </summary>
	public virtual void CreateDeadBallEffect(int pSide) {
		floatf ballSpeed = (ballData.flyDirection * ballData.flySpeed).magnitude;
		effectHandler.CreateDeadBallEffect(GetPosition(), ballSpeed * pSide,
		                                   BallType.REGULAR);
	}
}
