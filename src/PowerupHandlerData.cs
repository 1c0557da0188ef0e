/// <summary>
/// Holds the slot machine state that PowerupHandler reads and changes: position, velocity, box
/// flag, countdown timer, chosen powerup and phase, state, burst flag, recipient index and
/// animation data. Load copies it from another instance, and Pack writes it to a SendableState.
/// </summary>
public class PowerupHandlerData {

    public Vector2f slotPosition;
    public floatf slotVelocity;
    public bool slotBoxActive;
    public floatf timer;
    public Powerup powerup;
    public PowerupPhase powerupPhase;
    public PowerupState state;
    public bool dontComeInThisBurst;

    public int powerupPlayerIndex;
    public AnimatableData slotMachineData;

    public PowerupHandlerData() {

        timer = floatf.zero;
        // It starts in STANDBY with no powerup, off screen and in phase START, until
        // PowerupHandler.Init sets a real state.
        state = PowerupState.STANDBY;
        powerup = Powerup.NONE;
        powerupPhase = PowerupPhase.START;
        powerupPlayerIndex = World.NO_PLAYER_INDEX;
        slotPosition = World.OFF_SCREEN_POSITION;
        slotVelocity = 0;
        slotBoxActive = false;
        slotMachineData = new AnimatableData(1);
        dontComeInThisBurst = false;
    }

    /// <summary>
    /// Copies every field, including the two that Pack writes only when extensive; slotMachineData
    /// is loaded in place rather than replaced.
    /// </summary>
    public void Load(PowerupHandlerData load, bool saving) {

        slotPosition = load.slotPosition;
        slotBoxActive = load.slotBoxActive;
        slotVelocity = load.slotVelocity;
        timer = load.timer;
        powerup = load.powerup;
        state = load.state;
        powerupPhase = load.powerupPhase;
        powerupPlayerIndex = load.powerupPlayerIndex;
        dontComeInThisBurst = load.dontComeInThisBurst;

        slotMachineData.Load(load.slotMachineData);
    }

    public void Pack(SendableState p, bool extensive) {

        p.AddVector2f(slotPosition, "Powerup.slotPosition");
        p.AddBool(slotBoxActive, "Powerup.slotBoxActive");
        p.AddFloatf(timer, "Powerup.timer");
        p.AddInt((int) powerup, "Powerup.powerup");
        p.AddInt((int) powerupPhase, "Powerup.powerupPhase");
        p.AddInt((int) state, "Powerup.state");
        p.AddInt(powerupPlayerIndex, "Powerup.powerupPlayerIndex");
        
        slotMachineData.Pack(p, extensive);

        // The slot's velocity and the burst flag are sent only in extensive packs, while the rest
        // is sent every time.
        if (extensive) {
            p.AddFloatf(slotVelocity, "Powerup.slotVelocity");
            p.AddBool(dontComeInThisBurst, "Powerup.dontComeInThisBurst");        
        }
    }
}
