/*
 * Drives a player-like entity through named ability states. UpdateAbility applies gravity and
 * movement and advances the state timer, then hands the frame either to the Ability that owns the
 * current state or to the built-in state machine in UpdateAbilityState. SetEntityAbilities
 * registers basic states and Ability objects into two name-keyed dictionaries, and
 * SetAbilityState, GoToNextAbilityState and StartAbility look them up there, so a name must be
 * registered before it is used. The class also handles special energy, special and parry input
 * buffering, powerup visuals, respawning and the get-up ball catch. AbilityData holds the
 * per-entity values that Load copies and Pack writes out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Rendering;

/// <summary>
/// Subclasses fill in the empty virtual hooks such as CheckParry, TurnOffParry, Hit, CreateHitbox,
/// GetHitAngle, RemoveRecovery and ClearTrackedHitEntityID; here they do nothing or return null or
/// zero.
/// </summary>
public class AbilityEntity : MovableEntity
{


    /// <summary>
    /// Typed view of the object passed to Init; ability timers, buffers, energy and state names are
    /// all read and written through it.
    /// </summary>
    public AbilityData abilityData;

    public Transform throwingHand;
    /// <summary>
    /// The references set in SetEntityAbilities point to the same objects stored in abilities;
    /// CheckActions uses pitchAbility and grabAbility without a null check, so they must be set
    /// before it runs.
    /// </summary>
    public PitchAbility pitchAbility;
    public DropInAbility dropInAbility;
    public GrabAbility grabAbility;
    public DownAirSwingAbility downAirSwingAbility;
    public NeutralSwingAbility neutralSwingAbility;
    public CrouchAbility crouchAbility;
    public SmashAbility smashAbility;
    /// <summary>
    /// Flipped in Spawn when UP and BUNT are both held.
    /// </summary>
    public bool visualChange;

    public Player player;

    /// <summary>
    /// ChangeIntoSilhouette copies this material into every slot of the main visual.
    /// </summary>
    protected Material silhouetteMat;


    /// <summary>
    /// Index into world.playerSpawnPoints for GetSpawnPoint, and also passed to the special-ready
    /// effect.
    /// </summary>
    public int playerIndex;

    /// <summary>
    /// These durations are NonSerialized, so Unity serialization does not fill them; they must be
    /// assigned in code before the states that use them run.
    /// </summary>
    [NonSerialized]
    public floatf chargeMaxDuration;
    [NonSerialized]
    public floatf preWindUpDuration;
    [NonSerialized]
    public floatf windUpDuration;
    [NonSerialized]
    public floatf swing1Duration;
    [NonSerialized]
    public floatf swing2Duration;
    [NonSerialized]
    public floatf followThroughDuration;
    [NonSerialized]
    public floatf swingReturnDuration;
    [NonSerialized]
    public floatf preBuntDuration;
    [NonSerialized]
    public floatf buntInDuration;
    [NonSerialized]
    public floatf buntWooshDuration;
    [NonSerialized]
    public floatf buntOutDuration;
    [NonSerialized]
    public floatf smashWindUpDuration;
    [NonSerialized]
    public floatf smashReadyDuration;
    [NonSerialized]
    public floatf smashOverheadSwingDuration;
    [NonSerialized]
    public floatf smashFrontSwingDuration;
    [NonSerialized]
    public floatf smashOutDuration;
    [NonSerialized]
    protected floatf deflectWindUpDuration;
    [NonSerialized]
    public floatf expressWindUpDuration;
    [NonSerialized]
    public floatf expressCooldownDuration;
    [NonSerialized]
    public floatf expressTauntPhase1Duration;
    [NonSerialized]
    public floatf expressTauntPhase2Duration;

    /// <summary>
    /// Spawn copies this into abilityData.parryKnockbackDuration, so each life starts with the
    /// standard value.
    /// </summary>
    [NonSerialized]
    public floatf parryKnockbackDurationStandard;

    /// <summary>
    /// Keyed by state name. AddSingleAbilityState uses Dictionary.Add, so registering a second
    /// state under the same name throws.
    /// </summary>
    public Dictionary<string, AbilityState> abilityStates = new Dictionary<string, AbilityState>();
    /// <summary>
    /// Keyed by Ability.name. AddAbility likewise throws on a duplicate name.
    /// </summary>
    public Dictionary<string, Ability> abilities = new Dictionary<string, Ability>();

    /// <summary>
    /// Position offset given to the special-ready effect when energy reaches the cap.
    /// </summary>
    [NonSerialized]
    protected Vector2f specialShineOffset;

    /// <summary>
    /// Distance limit checked in CheckGetUpBlazeRadius.
    /// </summary>
    private floatf getUpBlazeRadius = 2;

    public override void Init(object data)
    {

        // data must be an AbilityData; otherwise the as cast yields null and base.Init receives
        // null.
        this.abilityData = data as AbilityData;
        base.Init(this.abilityData);
    }

    public virtual void UpdateAbility()
    {
        Gravity();
        Movement();
        // The timer grows before UpdateAbilityState compares it, so a timed state ends on the
        // first update where the accumulated time is strictly greater than its duration.
        this.abilityData.abilityStateTimer += World.FDELTA_TIME;
        // States that name an ability are run entirely by that Ability's Update; only states with
        // an empty ability name use the built-in UpdateAbilityState logic.
        if (GetCurrentAbilityState().ability != string.Empty)
        {
            this.GetCurrentAbility().Update();
        }
        else
        {
            UpdateAbilityState();
        }
    }

    /// <summary>
    /// Pairs such as TURN_RUN and TURN_RUN2 split one motion into two timed halves. The first half
    /// plays the animation and chains to the second, whose empty animation name makes
    /// SetBasicAbilityState keep that clip running, while the second half adds cancels such as
    /// canTurnCancel or canMoveForwardCancel.
    /// </summary>
    public override void SetEntityAbilities()
    {
        // moveableOn is widened to BOTH here, while the START_RUN pair and TURN_RUN2 restrict
        // movement to GROUND.
        AbilityState abilityState = AddSingleAbilityState(new AbilityState(PlayerState.NORMAL, AbilityState.NO_ABILITYSTATE, AbilityState.NO_ABILITYSTATE, string.Empty, null, AbilityGroundType.AIR));
        abilityState.moveableOn = AbilityGroundType.BOTH;
        AbilityState abilityState2 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "LAND", AbilityState.NO_ABILITYSTATE, "land", this.landDuration, null, AbilityGroundType.AIR));
        // LAND swaps in the crouch hurtbox, turns toward input on entry and can be cancelled into
        // any action.
        abilityState2.hurtboxes = new List<string>
        {
            "CROUCH_HURTBOX"
        };
        abilityState2.canTurnOnStart = true;
        abilityState2.canBeCancelledByAnyAction = true;
        AbilityState abilityState3 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "STOP", AbilityState.NO_ABILITYSTATE, "stop", framesDuration60fps(8), null, AbilityGroundType.AIR));
        abilityState3.canBeCancelledByAnyAction = true;
        // TURN_RUN and START_RUN give each half half of the total duration, so a pair lasts about
        // the full count; canOnlyMoveInHeading keeps movement to the facing side during both
        // halves.
        AbilityState abilityState4 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "TURN_RUN", "TURN_RUN2", "turnRun", framesDuration60fps(turnRunFrames / 2), null, AbilityGroundType.AIR));
        abilityState4.canOnlyMoveInHeading = true;
        abilityState4.canBeCancelledByAnyAction = true;
        AbilityState abilityState5 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "TURN_RUN2", AbilityState.NO_ABILITYSTATE, string.Empty, framesDuration60fps(turnRunFrames / 2), null, AbilityGroundType.AIR));
        abilityState5.canOnlyMoveInHeading = true;
        abilityState5.canTurnCancel = true;
        abilityState5.canBeCancelledByAnyAction = true;
        abilityState5.moveableOn = AbilityGroundType.GROUND;
        AbilityState abilityState6 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "TURN", "TURN2", "turn", framesDuration60fps(3), null, AbilityGroundType.AIR));
        abilityState6.canBeCancelledByAnyAction = true;
        AbilityState abilityState7 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "TURN2", AbilityState.NO_ABILITYSTATE, string.Empty, framesDuration60fps(3), null, AbilityGroundType.AIR));
        abilityState7.canMoveForwardCancel = true;
        abilityState7.canBeCancelledByAnyAction = true;
        AbilityState abilityState8 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "START_RUN", "START_RUN2", "startRun", startRunDuration / 2, null, AbilityGroundType.AIR));
        abilityState8.moveableOn = AbilityGroundType.GROUND;
        abilityState8.canBeCancelledByAnyAction = true;
        abilityState8.canOnlyMoveInHeading = true;
        AbilityState abilityState9 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "START_RUN2", AbilityState.NO_ABILITYSTATE, string.Empty, startRunDuration / 2, null, AbilityGroundType.AIR));
        abilityState9.moveableOn = AbilityGroundType.GROUND;
        abilityState9.canBeCancelledByAnyAction = true;
        abilityState9.canTurnCancel = true;
        abilityState9.canOnlyMoveInHeading = true;
        // Each ability is built with this entity as owner and stored by its name.
        AddAbility(new KnockedOutAbility(this));

        AddAbility(new GetUpGrabAbility(this));
        AddAbility(new GetUpAbility(this));

        this.smashAbility = (SmashAbility)AddAbility(new SmashAbility(this));
        this.downAirSwingAbility = (DownAirSwingAbility)AddAbility(new DownAirSwingAbility(this));
        this.grabAbility = (GrabAbility)AddAbility(new GrabAbility(this));
        AddAbility(new TauntAbility(this));
        AddAbility(new ExpressionAbility(this));
        neutralSwingAbility = (NeutralSwingAbility)AddAbility(new NeutralSwingAbility(this));

        AddAbility(new BuntAbility(this));

        crouchAbility = (CrouchAbility)AddAbility(new CrouchAbility(this));
        pitchAbility = (PitchAbility)AddAbility(new PitchAbility(this));
    }

    public override void StartAbility(string name)
    {
        // Per-use results from the previous ability are cleared before Start, so the new ability
        // begins with no charge, no hit and no countered parry.
        abilityData.chargePower = 0;
        abilityData.hitSomething = false;
        abilityData.counteredParry = false;

        GetAbility(name).Start();

        // Start may change playerState; CheckParry runs only if the started ability left the
        // entity in ACTION.
        if (abilityData.playerState == PlayerState.ACTION)
        {
            CheckParry();
        }
    }

    public virtual void CheckParry()
    {
    }

    /// <summary>
    /// Unknown state names are ignored instead of throwing. Turning on ground and input buffering
    /// run first. After that, at most one of jump-on-hit, forward cancel, turn cancel or timed
    /// expiry fires, in that priority.
    /// </summary>
    public void UpdateAbilityState()
    {
        if (!abilityStates.ContainsKey(abilityData.abilityState))
        {
            return;
        }

        AbilityState currentAbilityState = abilityStates[abilityData.abilityState];
        if(currentAbilityState.canTurnOnGround && OnGround())
        {
            TurnHeadingToInput();
        }
        if (currentAbilityState.canBufferSpecial)
        {
            CheckSpecialBuffer();
            CheckParryBuffer();
        }

        // An ON_HIT jump cancel works at any point in the state, but only after hitSomething has
        // been set by a landed hit.
        if (GetInput(InputAction.JUMP) && currentAbilityState.jumpCancel == JumpCancelType.ON_HIT && abilityData.hitSomething)
        {
            DoJump(true);
        }
        else if (currentAbilityState.canMoveForwardCancel && ((abilityData.heading == Side.RIGHT && GetInput(InputAction.RIGHT)) || (abilityData.heading == Side.LEFT && GetInput(InputAction.LEFT))))
        {
            // Holding the direction already faced ends the state early and returns to NORMAL.
            SetPlayerState(PlayerState.NORMAL);
        }
        else if (currentAbilityState.canTurnCancel && ((abilityData.heading == Side.LEFT && GetInput(InputAction.RIGHT)) || (abilityData.heading == Side.RIGHT && GetInput(InputAction.LEFT))))
        {
            // Holding the opposite direction flips heading first, so TURN begins already facing
            // the new side.
            Entity.FlipSide(ref abilityData.heading);
            SetAbilityState("TURN");
        }
        else if (currentAbilityState.duration != AbilityState.NO_DURATION && this.abilityData.abilityStateTimer > currentAbilityState.duration)
        {
            // An AT_END jump cancel is only checked once the duration has run out; without jump
            // input the state chains onward.
            if (GetInput(InputAction.JUMP) && currentAbilityState.jumpCancel == JumpCancelType.AT_END)
            {
                DoJump(true);
            }
            else
            {
                GoToNextAbilityState(currentAbilityState);
            }
        }
    }

    /// <summary>
    /// With no argument the current state is used. A state whose next is NO_ABILITYSTATE ends the
    /// chain: an owning Ability gets EndAbility, and a basic state returns to NORMAL.
    /// </summary>
    public void GoToNextAbilityState(AbilityState state = null)
    {
        if (state == null)
        {
            state = abilityStates[this.abilityData.abilityState];
        }
        if (state.nextAbilityState == AbilityState.NO_ABILITYSTATE)
        {
            // The current state, not the passed-in one, decides who ends the chain; called from
            // UpdateAbilityState they are the same.
            string abilityName = GetCurrentAbilityState().ability;
            if (abilityName != string.Empty)
            {
                GetAbility(abilityName).EndAbility();
            }
            else
            {
                EndAbilityStateToNormal();
            }
        }
        else
        {
            SetAbilityState(state.nextAbilityState);
        }
    }

    /// <summary>
    /// In the air, float is used only when gravity is off and the visual has that animation;
    /// otherwise fallHold plays. On the ground no animation is chosen here.
    /// </summary>
    public void EndAbilityStateToNormal()
    {
        this.SetPlayerState(PlayerState.NORMAL);
        if (!OnGround())
        {
            if (abilityData.gravityOff && hasAnimation("float"))
            {
                PlayAnim("float");
            }
            else if (IsInApex(abilityData.velocity.y) || abilityData.velocity.y < 0)
            {
                PlayAnim("fallHold");
            }
            else
            {
                PlayAnim("fallHold");
            }
        }
    }

    /// <summary>
    /// States owned by an Ability are entered through that Ability's SetAbilityState so it can run
    /// its own setup; the rest go to SetBasicAbilityState. GetAbilityState throws for unregistered
    /// names.
    /// </summary>
    public override void SetAbilityState(string name)
    {
        AbilityState state = GetAbilityState(name);
        if (state.ability != string.Empty)
        {
            GetAbility(state.ability).SetAbilityState(name);
        }
        else
        {
            SetBasicAbilityState(name);
        }
    }

    public void SetBasicAbilityState(string name)
    {
        AbilityState state = GetAbilityState(name);

        // An empty animName keeps the previous animation, which lets the second half of a chained
        // state continue the first half's clip.
        if (state.animName != string.Empty)
        {
            PlayAnim(state.animName);
        }
        SetPlayerState(state.playerState, state.name);
        if (state.canTurnOnStart)
        {
            TurnHeadingToInput();
        }
    }

    /// <summary>
    /// Places the entity airborne at its spawn point in NORMAL and resets health, energy, jumps,
    /// hitstun, timers and parry, so nothing carries over from the previous life.
    /// </summary>
    public void Spawn()
    {

        PlayAnim("fallHold");
        entityData.onGround = false;
        entityData.onCeilingApprox = false;
        entityData.onRightWall = entityData.onLeftWall = false;
        SetPlayerState(PlayerState.NORMAL);
        // Volleyball spreads teammates by their order within the team; other modes use the fixed
        // spawn point for playerIndex.
        if(GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
            SetPosition(GetTeamSpawnPoint(GetTeam()));
        } else {
            SetPosition(GetSpawnPoint());
        }
        // Faces toward x = 0: a spawn at positive x faces LEFT, and one at zero or negative x
        // faces RIGHT.
        abilityData.heading = (GetPosition().x > 0 ? Side.LEFT : Side.RIGHT);
        abilityData.velocity = Vector2f.zero;
        abilityData.energy = 0;
        ResetBigHitCount();
        FillHP();
        abilityData.parryKnockbackDuration = parryKnockbackDurationStandard;
        ResetExtraJumps();
        abilityData.hitstunTimer = floatf.zero;
        abilityData.hitstunDuration = floatf.zero;

        abilityData.reUseWallTimer = floatf.zero;
        abilityData.airControlTimer = floatf.zero;
        abilityData.hasExtraAirMove = true;
        abilityData.counterParryActive = false;
        abilityData.grabGuardTimer = 0;
        TurnOffParry();

        // Holding UP and BUNT while spawning flips visualChange, so holding them through several
        // spawns toggles it each time.
        if (GetInput(InputAction.UP) && GetInput(InputAction.BUNT))
        {
            visualChange = !visualChange;
        }

    }

    /// <summary>
    /// Restores the same values the AbilityData constructor sets: count 0 and additional 1.
    /// </summary>
    public void ResetBigHitCount()
    {
        abilityData.bigHitsCount = 0;
        abilityData.bigHitsCountAdditional = 1;
    }

    /// <summary>
    /// playerIndex must be a valid index into world.playerSpawnPoints.
    /// </summary>
    public Vector2f GetSpawnPoint()
    {
        return world.playerSpawnPoints[this.playerIndex];
    }
    /// <summary>
    /// teamIndex is this player's 1-based order among those ForAllInTeam visits. Red players step
    /// left of centre and others step right, by an eighth of the stage width each, at stageMax.y.
    /// Example: centre x 0, width 16, second red player gives 0 - 2 * 2 = -4. A player that is
    /// never matched keeps teamIndex 0 and spawns at the centre.
    /// </summary>
    public Vector2f GetTeamSpawnPoint(Team pTeam)
    {
        int index = 0;
        int teamIndex = 0;
        Player.ForAllInTeam(pTeam, delegate(PlayerEntity PlayerEntity)
        {
            index ++;
            if (player == PlayerEntity.player)
                teamIndex = index;
        });
        if (pTeam == Team.RED) {
            Vector2f sCenter = world.GetStageCenter();
            return new Vector2f(sCenter.x - teamIndex * (world.stageSize.x / 8), world.stageMax.y); 
        } else {
            return new Vector2f(world.GetStageCenter().x + teamIndex * (world.stageSize.x / 8), world.stageMax.y);
        }
    }

    /// <summary>
    /// Returns true when an action started this frame. SHOCK in its active phase, or focus on the
    /// powerup slot, blocks every action, including the base ones.
    /// </summary>
    public override bool CheckActions()
    {
        if (MyPowerupIs(Powerup.SHOCK, PowerupPhase.ACTIVE) || powerupHandler.GetFocusIsOnPowerupSlot())
        {
            return false;
        }

        bool swingInput = this.GetInputNew(InputAction.SWING);
        // A new grab press first tries a pitch. If that fails, it grabs only when swing was not
        // also newly pressed; otherwise it falls through so the ability loop can handle the
        // combined press.
        if (GetInputNew(grabAbility.input))
        {
            if(pitchAbility.CheckPitchStart(swingInput)) {
                return true;
            }
            if(!swingInput) {
                StartAbility("grab");
                return true;
            }
        }

        // The first ability in the dictionary's enumeration order whose CheckActivation(true)
        // succeeds is started; when several could activate, that order decides.
        foreach (KeyValuePair<string, Ability> pair in abilities)
        {
            Ability ability = pair.Value;

            if (ability.CheckActivation(true))
            {
                StartAbility(pair.Key);
                return true;
            }
        }

        // No ability started, so the base class gets its turn.
        return base.CheckActions();
    }

    public void TurnAllEffectVisualsOff()
    {
        foreach (string key in this.visualTable.Keys)
        {
            if (key.Contains("Effect")) //can have longer strings than 6 so can't compare Substring(begin,end) EQUALS Effect
            {
                PlayAnim("off", key);
            }
        }
    }

    /// <summary>
    /// Buffers a special only before anything is hit and only for a non-AI player; a buffered
    /// special cancels any buffered parry.
    /// </summary>
    public virtual void CheckSpecialBuffer()
    {
        if (!this.abilityData.hitSomething && this.NewSpecialInput() && !player.isAI)
        {
            this.abilityData.bufferedSpecial = true;
            this.abilityData.bufferedParry = false;
        }
    }

    /// <summary>
    /// Swing must be a new press, while grab counts whenever it is held.
    /// </summary>
    public bool NewSpecialInput()
    {
        return this.GetInputNew(InputAction.SWING) || this.GetInput(InputAction.GRAB);
    }

    public virtual void CheckParryBuffer()
    {
        // A parry is buffered only when no special is buffered; CheckSpecialBuffer runs first, so
        // special wins when both are pressed in the same frame.
        if (!this.abilityData.bufferedSpecial && !this.abilityData.hitSomething && this.CheckParryBufferInput() && !player.isAI)
        {
            this.abilityData.bufferedParry = true;
        }
    }

    public bool CheckParryBufferInput()
    {
        return this.GetInput(InputAction.BUNT);
    }

    public bool CheckParryInput()
    {
        return this.GetInput(InputAction.BUNT);
    }

    public Ability AddAbility(Ability ability)
    {
        this.abilities.Add(ability.name, ability);
        return ability;
    }

    public override AbilityState GetCurrentAbilityState()
    {

        return this.GetAbilityState(this.abilityData.abilityState);
    }

    /// <summary>
    /// False when no state name is set or the current state belongs to no ability;
    /// GetCurrentAbilityState throws for a non-empty name that is not registered.
    /// </summary>
    public bool DoingAbility()
    {
        if (abilityData.abilityState.Length == 0)
            return false;

        if (GetCurrentAbilityState().ability.Length == 0)
            return false;

        return true;

    }
    /// <summary>
    /// Returns null when the state's ability name is not registered, which includes the empty name
    /// of basic states; the state name itself must be registered or the indexer throws.
    /// </summary>
    public Ability GetCurrentAbility()
    {
        string abilityName = this.abilityStates[this.abilityData.abilityState].ability;
        if (!abilities.ContainsKey(abilityName))
        {
            return null;
        }
        return this.abilities[abilityName];
    }
    /// <summary>
    /// Both lookups use the dictionary indexer and throw KeyNotFoundException on unknown names.
    /// </summary>
    public override Ability GetAbility(string aName)
    {
        return this.abilities[aName];
    }

    public override AbilityState GetAbilityState(string aName)
    {
        return this.abilityStates[aName];
    }

    #region hitbox things

    /// <summary>
    /// Base hooks for subclasses with hitboxes; here nothing is tracked and CreateHitbox returns
    /// null.
    /// </summary>
    public virtual void ClearTrackedHitEntityID()
    {
        return;
    }

    public virtual PlayerHitbox CreateHitbox(string name, Vector2f size, Vector2f localPos, string abilityHitState, bool doubleSpeed = false, floatf stunDuration = default(floatf), string fullChargeHitAbilityState = "")
    {
        return null;
    }

    #endregion


    public virtual AbilityState AddSingleAbilityState(AbilityState abilityState)
    {
        this.abilityStates.Add(abilityState.name, abilityState);
        return abilityState;
    }

    /// <summary>
    /// The debug setting makes this true regardless of energy.
    /// </summary>
    public bool HasFullEnergy()
    {
        return this.abilityData.energy >= GameSettings.current.energy || DebugSettings.instance.noEnergyRequiredForSpecial;
    }

    /// <summary>
    /// The ready effect plays only if energy was below the cap, so filling an already full bar is
    /// silent.
    /// </summary>
    public void FillEnergy()
    {
        if (this.abilityData.energy < GameSettings.current.energy)
        {
            effectHandler.CreateSpecialReadyEffect(this.specialShineOffset, playerIndex);
        }
        this.abilityData.energy = GameSettings.current.energy;
    }

    public void AddOneHitOfEnergy()
    {
        AddEnergy(1, true);
    }

    public void ResetEnergy()
    {
        this.abilityData.energy = 0;
    }

    /// <summary>
    /// Clamps at GameSettings.current.energy and plays the ready effect when that cap is reached.
    /// With cap 3: energy 2 plus 1 reaches 3, plays the effect and stays 3; a later +1 returns
    /// early with no second effect; 1 plus 5 gives 6, clamped to 3 with one effect. Negative
    /// amounts skip the early return and have no lower bound here.
    /// </summary>
    public void AddEnergy(int amount, bool doEffect = true)
    {
        int maxEnergy = GameSettings.current.energy;
        if (amount > 0 && this.abilityData.energy == maxEnergy)
        {
            return;
        }

        this.abilityData.energy += amount;
        if (this.abilityData.energy >= maxEnergy)
        {
            if (doEffect)
            {
                effectHandler.CreateSpecialReadyEffect(this.specialShineOffset, playerIndex);
            }
            this.abilityData.energy = maxEnergy;
        }
    }

    /// <summary>
    /// Drains energy unless loseEnergy is false, plays the activation sound and optional voice, and
    /// clears the buffered special and the parry and grab-guard timers. A buffered parry survives
    /// only when noParry is false.
    /// </summary>
    public void SpecialActivated(BallEntity shockwaveAtBall = null, bool loseEnergy = true, bool playVoice = true, bool noParry = true)
    {

        Tutorial.PlayerActivatedSpecial();
        if(loseEnergy) { 
            this.abilityData.energy = 0;
        }

        this.PlaySfx(Sfx.SPECIAL_ACTIVATE);
        if (playVoice)
        {
            this.PlayVoice(Voice.SPECIAL_ACTIVATION);
        }

        this.abilityData.bufferedSpecial = false;
        if (noParry)
        {
            this.abilityData.bufferedParry = false;
        }
        this.abilityData.parryActiveTimer = 0;
        this.abilityData.grabGuardTimer = 0;
    }

    /// <summary>
    /// Needs full energy and MatchPowerupIs(Powerup.NONE, ANY) to hold.
    /// </summary>
    public bool CanActivateSpecialFromHitstun()
    {
        if (!this.HasFullEnergy())
        {
            return false;
        }
        if (!this.MatchPowerupIs(Powerup.NONE, PowerupPhase.ANY))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Walks trackedHitEntityID. Empty slots and corpses are skipped, and any player or other
    /// non-ball entity makes the special unavailable. If balls were hit, the last one found decides
    /// through CanActivateSpecialOnThisBall; with no tracked hits the result is true.
    /// </summary>
    public bool CanActivateSpecialOnThing() {
        BallEntity shockwaveAtBall = null;
        foreach (int id in abilityData.trackedHitEntityID)
        {
            if (id == World.NO_ENTITY_ID)
                continue;
            EntityType entType = World.instance.GetEntity(id).entityType;
            if (entType == EntityType.PLAYER)
            {
                return false;
            }
            else if(entType == EntityType.BALL) {
                shockwaveAtBall = World.instance.GetEntity(id) as BallEntity;
            } else if(entType == EntityType.CORPSE) {
                continue;
            }
            else {
                return false;
            }

        }
        if (shockwaveAtBall != null)
            return shockwaveAtBall.CanActivateSpecialOnThisBall();
        return true;
    }

    public virtual void RemoveRecovery()
    {
    }

    /// <summary>
    /// Over the last 1.5 of the powerup timer the visual flickers on the parity of (int)(timer *
    /// 100). A timer of 1.23 gives 123, which is odd, so the visual shows; 1.22 gives 122, which is
    /// even, so it is off.
    /// </summary>
    public void UpdatePowerups()
    {
        if (MyPowerupIs(Powerup.ULTRA_SHOT, PowerupPhase.ANY) && PowerupHandler.instance.powerupData.timer <= (floatf)1.5m)
        {
            PlayAnim(((int)(PowerupHandler.instance.powerupData.timer * 100) % 2 != 0 ? "aura" : "off"), "auraVisual");
        }
        if (MyPowerupIs(Powerup.PHANTOM, PowerupPhase.ANY) && PowerupHandler.instance.powerupData.timer <= (floatf)1.5m)
        {
            PlayAnim(((int)(PowerupHandler.instance.powerupData.timer * 100) % 2 != 0 ? "phantom" : "off"), "phantomVisual");
        }
    }

    /// <summary>
    /// Visuals are reset only when a powerup was held, but the powerup field is cleared either way.
    /// </summary>
    public void RemovePowerups() {
        if(!MyPowerupIs(Powerup.NONE, PowerupPhase.ANY)) {
            ChangeIntoSilhouette(false);
            PlayAnim("off", "auraVisual");
            PlayAnim("off", "phantomVisual");
        }
        abilityData.powerup = Powerup.NONE;
    }

    /// <summary>
    /// ULTRA_SHOT switches to the silhouette material and the aura, and PHANTOM shows its own
    /// visual; RemovePowerups undoes both.
    /// </summary>
    public void GivePowerup(Powerup powerup)
    {
        abilityData.powerup = powerup;
        if (MyPowerupIs(Powerup.ULTRA_SHOT, PowerupPhase.ANY))
        {
            ChangeIntoSilhouette(true);
            PlayAnim("aura", "auraVisual");
        }
        if (MyPowerupIs(Powerup.PHANTOM, PowerupPhase.ANY))
        {
            PlayAnim("phantom", "phantomVisual");
        }
    }

    public virtual void ChangeIntoSilhouette(bool set)
    {
        if (set)
        {
            // One silhouetteMat per material slot, so the array length matches
            // mainRendererMatAmount of the main visual.
            Material[] mats = new Material[GetVisual("main").mainRendererMatAmount];
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i] = silhouetteMat;
            }

            GetVisual("main").SetAllMaterials(mats, silhouetteMat);
        }
        else
        {
            GetVisual("main").ResetMaterials();

        }
    }

    /// <summary>
    /// Base rule: the hit angle is mirrored when the attacker faces LEFT.
    /// </summary>
    public virtual bool GetFlipHitAngle(HitstunState victimHitState)
    {
        return abilityData.heading == Side.LEFT;
    }


    public virtual Vector2f GetHitDirection(HitstunState victimHitstunState)
    {
        return Math.AngleToDirection(GetHitAngle(victimHitstunState));
    }

    public virtual floatf GetHitAngle(HitstunState victimHitstunState) {
        return 0;
    }

    /// <summary>
    /// Interrupts every ability reporting itself in use, then turns parry off and forces NORMAL, so
    /// the entity ends in NORMAL whatever was running.
    /// </summary>
    public virtual void InterruptAbilities()
    {
        foreach (KeyValuePair<string, Ability> pair in abilities)
        {
            Ability ability = pair.Value;

            if (ability.IsBeingUsed())
            {
                ability.InterruptAbility();
            }
        }
        TurnOffParry();
        this.SetPlayerState(PlayerState.NORMAL);
    }

    public bool CheckGetUpBlazeRadius(GetHitBallEntity ball)
    {
        // Distance is measured from a point at the player's x but at a fixed height, 128 *
        // World.FPIXEL_SIZE above stageMin.y, rather than from the player's own y.
        Vector2f pos = GetPosition();
        pos.y = World.instance.stageMin.y + 128 * World.FPIXEL_SIZE;
        Vector2f ballPos = ball.GetPosition();
        floatf dist = (pos - ballPos).magnitude;
        // The catch needs the ball inside getUpBlazeRadius, not stuck to a player, not in hitstun,
        // and no powerup active in PowerupHandler.
        if (dist < getUpBlazeRadius && !ball.IsStickingToPlayer() && ball.ballData.ballState != BallState.HITSTUN && PowerupHandler.instance.PowerupIs(Powerup.NONE, PowerupPhase.ANY))
        {
            // Halves the fly speed, rounded, before the ball is attached; the cast requires this
            // entity to be a GetHitPlayerEntity.
            ball.SetFlySpeed(floatf.Round(ball.ballData.flySpeed * (floatf)0.5m), true);
            ((GetHitPlayerEntity)this).GiveBall(BallState.STICK_TO_PLAYER, (BallEntity)ball, false);
            // Enters the get-up exit state that holds the ball; returning true tells the caller
            // the ball was taken.
            SetAbilityState("GET_UP_GRAB_OUT_WITH_BALL");
            
            return true;
        }
        return false;
    }

    public virtual void TurnOffParry(BallEntity ballForEndEffect = null)
    {
    }

    public virtual void Hit(HitableEntity hitEntity, bool noEnergy, floatf hitstunDuration, HitstunState hitstunGiven = HitstunState.SWING_STUN, bool overwriteHitstun = false, bool actAsIfHitSomething = true)
    {
    }


}

/// <summary>
/// The constructor sets neutral defaults; bigHitsCount and bigHitsCountAdditional match what
/// ResetBigHitCount restores.
/// </summary>
[Serializable]
public class AbilityData : AttackingData
{
    public int bigHitsCount;
    public floatf bigHitsCountAdditional;

    public string bufferAbility;
    [NonSerialized]
    public floatf recoveryTimer;
    public bool inGetUpBlaze;
    public bool bufferedSpecial;
    public bool checkedActionsThisFrame;
    public Side specialHeading;
    public int specialAmount;
    public floatf specialFAmount;
    public Vector2f specialVector;
    [NonSerialized]
    public floatf reUseWallTimer;
    public bool isEatingStuff;
    [NonSerialized]
    public floatf eatBallTimer;
    [NonSerialized]
    public floatf eatBallMoveDuration;

    /// <summary>
    /// maxVisuals is handed straight to AttackingData.
    /// </summary>
    public AbilityData(int maxVisuals) : base(maxVisuals)
    {
        bigHitsCount = 0;
        bigHitsCountAdditional = floatf.one;
        bufferAbility = "";
        recoveryTimer = floatf.zero;
        inGetUpBlaze = false;
        bufferedSpecial = false;
        checkedActionsThisFrame = false;
        specialHeading = Side.RIGHT;
        specialAmount = 0;
        specialVector = Vector2f.zero;
        specialFAmount = floatf.zero;
        reUseWallTimer = floatf.zero;
        isEatingStuff = false;
        eatBallTimer = eatBallMoveDuration = floatf.zero;
    }

    /// <summary>
    /// Copies from another AbilityData; the cast throws InvalidCastException for any other
    /// EntityData. It also copies playerState, which is declared outside this class, before
    /// base.Load copies the rest.
    /// </summary>
    public override void Load(EntityData load)
    {
        AbilityData aData = (AbilityData)load;
        bigHitsCount = aData.bigHitsCount;
        bigHitsCountAdditional = aData.bigHitsCountAdditional;
        bufferAbility = aData.bufferAbility;
        recoveryTimer = aData.recoveryTimer;
        inGetUpBlaze = aData.inGetUpBlaze;
        playerState = aData.playerState;
        bufferedSpecial = aData.bufferedSpecial;
        checkedActionsThisFrame = aData.checkedActionsThisFrame;
        specialHeading = aData.specialHeading;
        specialAmount = aData.specialAmount;
        specialFAmount = aData.specialFAmount;
        specialVector = aData.specialVector;
        eatBallTimer = aData.eatBallTimer;
        eatBallMoveDuration = aData.eatBallMoveDuration;
        isEatingStuff = aData.isEatingStuff;
        reUseWallTimer = aData.reUseWallTimer;
        base.Load(load);
    }

    /// <summary>
    /// specialVector is written on every pack, and the other fields only when extensive is true.
    /// Each label carries the Ability. prefix, and the base class packs its own fields after these.
    /// </summary>
    public override void Pack(SendableState p, bool extensive)
    {
        p.AddVector2f(specialVector, "Ability.specialVector");
        if (extensive)
        {

            p.AddInt(bigHitsCount, "Ability.bigHitsCount");
            p.AddFloatf(bigHitsCountAdditional, "Ability.bigHitsCountAdditional");
            p.AddString(bufferAbility, "Ability.bufferAbility");
            p.AddFloatf(recoveryTimer, "Ability.recoveryTimer");
            p.AddBool(inGetUpBlaze, "Ability.inGetUpBlaze");
            p.AddBool(bufferedSpecial, "Ability.bufferedSpecial");
            p.AddBool(checkedActionsThisFrame, "Ability.checkedActionsThisFrame");
            p.AddInt((int)specialHeading, "Ability.specialHeading");
            p.AddInt(specialAmount, "Ability.specialAmount");
            p.AddFloatf(specialFAmount, "Ability.specialFAmount");

            p.AddFloatf(eatBallTimer, "Ability.eatBallTimer");
            p.AddFloatf(eatBallMoveDuration, "Ability.eatBallMoveDuration");
            p.AddBool(isEatingStuff, "Ability.isEatingStuff");
            p.AddFloatf(reUseWallTimer, "Ability.reUseWallTimer");
        }
        base.Pack(p, extensive);
    }
}
