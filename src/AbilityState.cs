using System.Collections.Generic;

/// <summary>
/// One named phase of a move or of basic movement: the player state and animation it sets, how
/// long it lasts before nextAbilityState takes over, which hitboxes and hurtboxes are live, and
/// how the player may move, turn and cancel during it. ability is the owning Ability's name, or
/// empty for the basic states the entity drives itself.
/// </summary>
public class AbilityState
{
	/// <summary>
	/// The empty name: no state set, and as nextAbilityState the end of the chain.
	/// </summary>
	public const string NO_ABILITYSTATE = "";
	/// <summary>
	/// A duration that never runs out; such a state is left only by code or input.
	/// </summary>
	public const int NO_DURATION = -1;
	public const string NORMAL_HURTBOX = "NORMAL_HURTBOX";

	public string name;
	public string ability = string.Empty;
	public PlayerState playerState = PlayerState.ACTION;
	public string nextAbilityState = NO_ABILITYSTATE;
	public string animName = string.Empty;
	public floatf duration = NO_DURATION;

	public List<string> hitboxes = new List<string>();
	// Standing hurtbox unless the state says otherwise; an empty list makes the player unhittable
	// by other players during the state.
	public List<string> hurtboxes = new List<string> { NORMAL_HURTBOX };

	// Movement: where the player may still steer (BOTH anywhere, AIR only airborne, GROUND only
	// grounded, NONE nowhere), and whether only in the heading.
	public AbilityGroundType moveableOn = AbilityGroundType.AIR;
	public bool canOnlyMoveInHeading;

	// Turning and cancelling
	public bool canTurnOnStart;
	public bool canTurnOnGround;
	public bool canTurnInAir;
	public bool canTurnCancel;
	public bool canMoveForwardCancel;
	public bool canBeCancelledByAnyAction;
	public bool canBufferSpecial;
	public JumpCancelType jumpCancel = JumpCancelType.NONE;

	// Hitting
	public bool canHitItems = true;
	public bool hitboxesOffAfterHitSomething;
	public bool noAim;

	// Looks
	public bool blinkColorOutline;
	public bool dontTurnOffEffect;

	// Own physics values, used instead of the entity's while the matching flag is set.
	public bool useUniqueAcc;
	public floatf groundAcc;
	public floatf airAcc;
	public bool useUniqueDeacc;
	public floatf groundDeacc;
	public floatf airDeacc;
	public bool useUniqueMaxMove;
	public floatf maxMove;
	public bool useUniqueGravity;
	public floatf gravity;

	/// <summary>
	/// Full form. A null hitbox list means no hitboxes; moveableOn is the last argument.
	/// </summary>
	public AbilityState(PlayerState _playerState, string _name, string _nextAbilityState, string _animName, floatf _duration, List<string> _hitboxes, AbilityGroundType _moveableOn = AbilityGroundType.AIR)
	{
		playerState = _playerState;
		name = _name;
		nextAbilityState = _nextAbilityState ?? NO_ABILITYSTATE;
		animName = _animName ?? string.Empty;
		duration = _duration;
		if (_hitboxes != null)
		{
			hitboxes = _hitboxes;
		}
		moveableOn = _moveableOn;
	}

	/// <summary>
	/// Without a duration: the state lasts until code moves on (hit states end with the hit pause).
	/// </summary>
	public AbilityState(PlayerState _playerState, string _name, string _nextAbilityState, string _animName, List<string> _hitboxes, AbilityGroundType _moveableOn = AbilityGroundType.AIR)
		: this(_playerState, _name, _nextAbilityState, _animName, NO_DURATION, _hitboxes, _moveableOn)
	{
	}

	/// <summary>
	/// A phase of an ability chain: the Ability that adds it fills in its player state and links
	/// it to the phase added after it.
	/// </summary>
	public AbilityState(string _name, string _animName, floatf _duration, List<string> _hitboxes, AbilityGroundType _moveableOn = AbilityGroundType.AIR)
		: this(PlayerState.ACTION, _name, NO_ABILITYSTATE, _animName, _duration, _hitboxes, _moveableOn)
	{
	}

	/// <summary>
	/// As above with at most one hitbox; an empty name means none.
	/// </summary>
	public AbilityState(string _name, string _animName, floatf _duration, string _hitbox, AbilityGroundType _moveableOn = AbilityGroundType.AIR)
		: this(PlayerState.ACTION, _name, NO_ABILITYSTATE, _animName, _duration, HitboxList(_hitbox), _moveableOn)
	{
	}

	public AbilityState(string _name, string _animName, floatf _duration)
		: this(PlayerState.ACTION, _name, NO_ABILITYSTATE, _animName, _duration, null, AbilityGroundType.AIR)
	{
	}

	private static List<string> HitboxList(string hitbox)
	{
		List<string> list = new List<string>();
		if (!string.IsNullOrEmpty(hitbox))
		{
			list.Add(hitbox);
		}
		return list;
	}

	public override string ToString()
	{
		return name + (ability != string.Empty ? " (" + ability + ")" : string.Empty);
	}
}
