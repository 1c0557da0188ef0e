using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A move of a player: a chain of AbilityStates registered on the entity under this ability's
/// name. It is activated by its input (CheckActions asks CheckActivation of every ability in the
/// order they were added), or started from code when activatedByHand; while one of its states is
/// current the entity calls Update every frame, and when the chain runs out EndAbility returns the
/// player to NORMAL.
/// </summary>
public class Ability
{
	/// <summary>
	/// No input bound: the default of directionalInput and secondaryInput. InputAction.NONE means
	/// the same.
	/// </summary>
	public const int NO_INPUT = int.MaxValue;

	public string name;
	public PlayerEntity entity;

	// Activation
	public int input = NO_INPUT;
	public int secondaryInput = NO_INPUT;
	public int directionalInput = NO_INPUT;
	/// <summary>
	/// How far the stick must be pushed for input and direction to count, 0 to 100.
	/// </summary>
	public int minAxis = 0;
	public AbilityGroundType activateOnGroundType = AbilityGroundType.BOTH;
	/// <summary>
	/// Never activated by CheckActivation: only started from code (StartAbility or Start).
	/// </summary>
	public bool activatedByHand;
	/// <summary>
	/// The player state of the states added with AddState.
	/// </summary>
	public PlayerState playerState = PlayerState.ACTION;

	// Kind
	public bool isSwingingTypeAbility;
	public bool canSlideInto;
	public bool specialAbility;
	public bool updateDuringSpecialHitpause;
	public string specialMoveName = string.Empty;
	/// <summary>
	/// Lean of the model, in degrees toward the heading, while the move's animation plays in the
	/// air; 0 keeps the model upright.
	/// </summary>
	public float airAnimVariationFeetAngle;

	public List<AbilityState> states = new List<AbilityState>();
	protected string firstState = AbilityState.NO_ABILITYSTATE;
	private AbilityState lastChainState;

	public PlayerData data
	{
		get { return entity.playerData; }
	}

	public Ability()
	{
	}

	/// <summary>
	/// Must be called first in every constructor: the states added after it read entity.
	/// _directionalInput is a direction that must be held as well (NO_INPUT for none); RIGHT or
	/// LEFT stands for either side.
	/// </summary>
	public virtual void Init(string _name, AbilityEntity _abilityEntity, int _input, AbilityGroundType _abilityGroundType = AbilityGroundType.BOTH, int _directionalInput = int.MaxValue, bool _activatedByHand = false, PlayerState _playerState = PlayerState.ACTION)
	{
		name = _name;
		entity = (PlayerEntity)_abilityEntity;
		input = _input;
		activateOnGroundType = _abilityGroundType;
		directionalInput = _directionalInput;
		activatedByHand = _activatedByHand;
		playerState = _playerState;
	}

	/// <summary>
	/// The settings every character special shares: it is started by the character's own checks
	/// (out of hit pause), keeps running during a special hit pause, and is not a swing.
	/// </summary>
	public void SetSettingsForSpecialMove(string _specialMoveName)
	{
		specialMoveName = _specialMoveName;
		specialAbility = true;
		activatedByHand = true;
		updateDuringSpecialHitpause = true;
		isSwingingTypeAbility = false;
	}

	#region states

	/// <summary>
	/// Adds the next phase of the chain: the phase added before it moves on to this one when its
	/// duration is over, and the first one added is where Start begins.
	/// </summary>
	public virtual AbilityState AddState(AbilityState state)
	{
		state.playerState = playerState;
		Register(state);
		if (lastChainState == null)
		{
			firstState = state.name;
		}
		else
		{
			lastChainState.nextAbilityState = state.name;
		}
		lastChainState = state;
		return state;
	}

	/// <summary>
	/// Adds a state outside the chain (hit reactions, landings ...), entered only by name; it keeps
	/// its own player state and next state.
	/// </summary>
	public virtual AbilityState AddSingleState(AbilityState state)
	{
		Register(state);
		return state;
	}

	private void Register(AbilityState state)
	{
		state.ability = name;
		states.Add(state);
		// The entity's table is keyed by state name, so a name can be registered only once.
		entity.AddSingleAbilityState(state);
	}

	/// <summary>The entity's Entity.framesDuration60fps, for the states the ability adds.</summary>
	public floatf framesDuration60fps(int frames)
	{
		return entity.framesDuration60fps(frames);
	}

	#endregion

	#region activation

	public static bool IsInput(int action)
	{
		return action != NO_INPUT && action != InputAction.NONE;
	}

	/// <summary>
	/// Input, ground and the held direction. Abilities started by hand never activate here.
	/// </summary>
	public virtual bool CheckActivation(bool newPress = true)
	{
		if (!DirectionalHeld())
		{
			return false;
		}
		return CheckActivationWithoutDirectional(newPress);
	}

	/// <summary>
	/// As CheckActivation without asking for the held direction.
	/// </summary>
	public bool CheckActivationWithoutDirectional(bool newPress = true)
	{
		if (activatedByHand)
		{
			return false;
		}
		if (!OnActivationGround())
		{
			return false;
		}
		return InputPressed(input, newPress) || InputPressed(secondaryInput, newPress);
	}

	protected bool InputPressed(int action, bool newPress)
	{
		if (!IsInput(action))
		{
			return false;
		}
		return newPress ? entity.GetInputNew(action, minAxis) : entity.GetInput(action, minAxis);
	}

	/// <summary>
	/// A sideways direction counts on either side: the move then turns to the one held.
	/// </summary>
	protected bool DirectionalHeld()
	{
		if (!IsInput(directionalInput))
		{
			return true;
		}
		if (directionalInput == InputAction.RIGHT || directionalInput == InputAction.LEFT)
		{
			return entity.GetInput(InputAction.RIGHT, minAxis) || entity.GetInput(InputAction.LEFT, minAxis);
		}
		return entity.GetInput(directionalInput, minAxis);
	}

	protected bool OnActivationGround()
	{
		switch (activateOnGroundType)
		{
			case AbilityGroundType.BOTH:
				return true;
			case AbilityGroundType.GROUND:
				return entity.OnGround();
			case AbilityGroundType.AIR:
				return !entity.OnGround();
			case AbilityGroundType.WALL:
				return !entity.OnGround() && entity.OnWall();
			default:
				return false;
		}
	}

	#endregion

	#region running

	/// <summary>
	/// Enters the first state of the chain. AbilityEntity.StartAbility clears the per-use hit data
	/// before calling this.
	/// </summary>
	public virtual void Start()
	{
		if (firstState == AbilityState.NO_ABILITYSTATE)
		{
			Debug.LogWarning("Ability " + name + " has no states to start");
			return;
		}
		SetAbilityState(firstState);
	}

	/// <summary>
	/// Called every frame while a state of this ability is current; the default lets the entity
	/// time the state and move on to the next.
	/// </summary>
	public virtual void Update()
	{
		AbilityState state = entity.GetCurrentAbilityState();
		if (state != null && state.canTurnInAir && !entity.OnGround())
		{
			entity.TurnHeadingToInput();
		}
		entity.UpdateAbilityState();
	}

	/// <summary>
	/// Overrides do their own set-up for the state and then call this, which enters it: animation,
	/// player state (restarting the state timer and setting the boxes) and the turn on start. A
	/// state of another ability, or a basic one, is handed to its owner.
	/// </summary>
	public virtual void SetAbilityState(string state)
	{
		AbilityState abilityState = entity.GetAbilityState(state);
		if (abilityState.ability != name)
		{
			entity.SetAbilityState(state);
			return;
		}

		if (!abilityState.dontTurnOffEffect)
		{
			entity.TurnAllEffectVisualsOff();
		}
		if (abilityState.animName != string.Empty)
		{
			entity.PlayAnim(abilityState.animName);
		}
		entity.SetPlayerState(abilityState.playerState, abilityState.name);
		if (abilityState.canTurnOnStart)
		{
			entity.TurnHeadingToInput();
		}
		if (abilityState.animName != string.Empty)
		{
			SetFeetAngle(!entity.OnGround());
		}
	}

	/// <summary>
	/// The chain has run out: back to NORMAL (falling if in the air).
	/// </summary>
	public virtual void EndAbility()
	{
		SetFeetAngle(false);
		entity.EndAbilityStateToNormal();
	}

	/// <summary>
	/// Cut short from outside (hit, match end ...); the caller sets the player state afterwards.
	/// </summary>
	public virtual void InterruptAbility()
	{
		SetFeetAngle(false);
	}

	/// <summary>
	/// Called after the animation has been applied this frame, for moves that follow a bone.
	/// </summary>
	public virtual void AfterAnimationUpdate()
	{
	}

	public bool IsBeingUsed()
	{
		AbilityState current;
		if (string.IsNullOrEmpty(data.abilityState) || !entity.abilityStates.TryGetValue(data.abilityState, out current))
		{
			return false;
		}
		return current.ability == name;
	}

	private bool leaning;

	/// <summary>
	/// Leans the model by airAnimVariationFeetAngle, mirrored for the heading, while on.
	/// </summary>
	private void SetFeetAngle(bool on)
	{
		on = on && airAnimVariationFeetAngle != 0;
		if (on == leaning)
		{
			return;
		}
		leaning = on;
		float angle = on ? (data.heading == Side.LEFT ? -airAnimVariationFeetAngle : airAnimVariationFeetAngle) : 0f;
		if (entity.GetVisual("main") != null)
		{
			entity.SetParentRotation(angle, "main");
		}
	}

	#endregion

	public override string ToString()
	{
		return "Ability " + name;
	}
}
