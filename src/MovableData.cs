/// <summary>
/// Holds the movement and ability state of a moving character, on top of the hit data of its base
/// type. The constructor sets neutral defaults. Load copies each of its own fields from another
/// instance before calling the base. Pack writes the player state, ability state, ability timer and
/// powerup on every call. It adds the timer, jump, gravity, slide and dust fields only when
/// extensive is true, then lets the base append its own values.
/// </summary>
public class MovableData : HitableData
{
    public PlayerState playerState;
    public string abilityState;
    [System.NonSerialized] public floatf abilityStateTimer;
    public int extraJumps;
    public bool gravityOff;
    public bool hasExtraAirMove;
    public bool slideIntoAction;
    public bool slowDustToggle;
    public Powerup powerup;

    [System.NonSerialized] public floatf airControlTimer;

    public MovableData(int maxVisuals) : base(maxVisuals)
    {
        playerState = PlayerState.NORMAL;
        abilityState = string.Empty;
        abilityStateTimer = airControlTimer = 0;
        extraJumps = 0;
        gravityOff = hasExtraAirMove = slideIntoAction = slowDustToggle = false;
        powerup = Powerup.NONE;
    }

    public override void Load(EntityData load)
    {
        // The cast throws an InvalidCastException when load is not a MovableData, so Load must
        // only receive an instance of this type or a subclass.
        MovableData realLoad = (MovableData) load;
        
        playerState = realLoad.playerState;
        abilityState = realLoad.abilityState;
        abilityStateTimer = realLoad.abilityStateTimer;
        extraJumps = realLoad.extraJumps;
        gravityOff = realLoad.gravityOff;
        hasExtraAirMove = realLoad.hasExtraAirMove;
        slideIntoAction = realLoad.slideIntoAction;
        slowDustToggle = realLoad.slowDustToggle;
        airControlTimer = realLoad.airControlTimer;
        powerup = realLoad.powerup;

        base.Load(load);
    }
    
    public override void Pack(SendableState p, bool extensive)
    {
        p.AddInt((int) playerState, "Ability.playerState");
        p.AddString(abilityState, "Movable.abilityState");
        p.AddFloatf(abilityStateTimer, "Movable.abilityStateTimer");
        p.AddInt((int) powerup, "Ability.powerup");

        if (extensive)
        {
            p.AddFloatf(airControlTimer, "Movable.airControlTimer");
            p.AddInt(extraJumps, "Movable.extraJumps");
            p.AddBool(gravityOff, "Movable.gravityOff");
            p.AddBool(hasExtraAirMove, "Movable.hasExtraAirMove");
            p.AddBool(slideIntoAction, "Movable.slideIntoAction");
            p.AddBool(slowDustToggle, "Movable.slowDustToggle");
        }
        
        base.Pack(p, extensive);
    }
}
