/// <summary>
/// Defines the box used for player hurtboxes and a hitbox subtype carrying the hit's ability state,
/// charge, stun and grab, bunt and parry flags.
/// </summary>
public class PlayerBox : Box
{
	public PlayerBox(Vector2f pos, Vector2f localPos, Vector2f size, BoxType _boxType, bool _active) : base(pos, localPos, size, _boxType, _active)
	{
	}

	/// <summary>
	/// Sentinel key returned by the hitbox and hurtbox checks when nothing matches.
	/// </summary>
	public static string NONE = string.Empty;
}

public class PlayerHitbox : PlayerBox
{
	public string abilityHitState;
	public bool canCharge;
	public string fullChargeHitAbilityState;
	public bool doubleSpeed;
	public HitstunState stunState;
	public floatf stunDuration;
	public bool canStealPitchBall;
	public bool grabs;
	public bool bunts;
	public bool cantBeParried;
	public bool setVictimInHitbox;

	/// <summary>
	/// Defaults to a swing hit with swing stun, no charge and zero stun duration; canStealPitchBall
	/// and setVictimInHitbox are left false.
	/// </summary>
	public PlayerHitbox(Vector2f pos, Vector2f localPos, Vector2f size, BoxType _boxType, bool _active) : base(pos, localPos, size, _boxType, _active)
	{
		abilityHitState = "SWING_HIT";
		canCharge = false;
		fullChargeHitAbilityState = AbilityState.NO_ABILITYSTATE;
		doubleSpeed = false;
		stunState = HitstunState.SWING_STUN;
		stunDuration = 0;
		grabs = false;
		bunts = false;
		cantBeParried = false;
	}
}
