/*
 * Creates and manages the player entities of a match and answers questions about them. Init stores
 * the PlayerHandlerData and runs AddPlayer for each player passed by Player.ForAllInMatch.
 * CreatePlayerEntity picks a model component by character and initialises it from the PlayerData
 * slot at index player.nr, and AddPlayersToWorld later puts in-match players' entities into the
 * world. Most other methods fold over Player.ForAllInMatch to compute team, position and score
 * results or to apply effects such as energy changes, pushes and blasts. PlayerHandlerData holds
 * four PlayerData slots indexed by player number and is packed into, or loaded from, saved state,
 * skipping slot details for players not in the match.
 */
using UnityEngine;

public class PlayerHandler : Handler
{
    public PlayerHandlerData playerHandlerData;

    public static PlayerHandler instance;

    public void Awake()
    {
        // Passes the static instance field by reference so GameStates.CheckSingleton can assign
        // it; other code reaches this handler through PlayerHandler.instance.
        GameStates.CheckSingleton(this, ref instance);
    }

    public override void Init(object data)
    {
        // holderTypeName is a base Handler member and is assigned before base.Init runs; holder,
        // the parent of every entity created here, also comes from the base class.
        holderTypeName = "Players";

        base.Init(data);

        // The as-cast yields null for any other data type, and CreatePlayerEntity would then throw
        // on the playerData lookup, so Init must receive a PlayerHandlerData.
        playerHandlerData = data as PlayerHandlerData;

        // Runs only after playerHandlerData is set, because CreatePlayerEntity reads that object's
        // PlayerData slots.
        Player.ForAllInMatch(player =>
        {            
            AddPlayer(player);
        });
    }

    /// <summary>
    /// Adds a player (surprise). Takes a player and calls the CreatePlayerEntity.
    /// </summary>
    public void AddPlayer(Player player)
    {
        // An entity is made only when the player has none, so repeated calls for the same player
        // do not create a second GameObject.
        if (player.playerEntity == null) {
            PlayerEntity playerEntity = CreatePlayerEntity(player);
            player.playerEntity = playerEntity;
        }
    }

    /// <summary>
    /// Instantiates a player prefab and sets its properties according to what is specified in the player.
    /// </summary>
    public PlayerEntity CreatePlayerEntity(Player player)
    {
        // Starts from an empty GameObject; the switch below adds the model component that becomes
        // the entity.
        GameObject newEntity = new GameObject();
        PlayerEntity playerEntity = null;

        // Each listed Character value maps to one model component; any unlisted value, for example
        // Character.DUMMY, falls to the default branch and gets KidPlayer.
        switch (player.character) {
            case Character.KID:
                playerEntity = newEntity.AddComponent<KidPlayerModel>() as KidPlayerModel;
                break;
            case Character.ROBOT:
                playerEntity = newEntity.AddComponent<RobotPlayerModel>() as RobotPlayerModel;
                break;
            case Character.CANDY:
                playerEntity = newEntity.AddComponent<CandyPlayerModel>() as CandyPlayerModel;
                break;
            case Character.CROC:
                playerEntity = newEntity.AddComponent<CrocPlayerModel>() as CrocPlayerModel;
                break;
            case Character.BOOM:
                playerEntity = newEntity.AddComponent<BoomPlayerModel>() as BoomPlayerModel;
                break;
            case Character.PONG:
                playerEntity = newEntity.AddComponent<PongPlayerModel>() as PongPlayerModel;
                break;
            case Character.BOSS:
                playerEntity = newEntity.AddComponent<BossPlayerModel>() as BossPlayerModel;
                break;
            case Character.COP:
                playerEntity = newEntity.AddComponent<CopPlayerModel>() as CopPlayerModel;
                break;
            case Character.ELECTRO:
                playerEntity = newEntity.AddComponent<ElectroPlayerModel>() as ElectroPlayerModel;
                break;
            case Character.SKATE:
                playerEntity = newEntity.AddComponent<SkatePlayerModel>() as SkatePlayerModel;
                break;
            default:
                playerEntity = newEntity.AddComponent<KidPlayer>() as PlayerEntity;
                break;
        }

        // Character, variant, player link and index are set before Init, which then receives the
        // PlayerData slot at index player.nr.
        playerEntity.character = player.character;
        playerEntity.variant = player.variant;

        playerEntity.player = player;
        playerEntity.playerIndex = player.nr;
        // Writes the player's team into its PlayerData slot before Init receives that slot.
        // player.nr must be 0 to 3, because the array has four slots.
        playerHandlerData.playerData[player.nr].team = player.team;
        playerEntity.Init(playerHandlerData.playerData[player.nr]);
        playerEntity.tf.parent = holder;
        // Reads characterIdentifier and entityName after Init, so the GameObject name uses
        // whatever values they hold once Init has run.
        newEntity.name = playerEntity.characterIdentifier + playerEntity.entityName;

        // Players in the match start in STANDBY and all others in DISABLED. Both cases pass an
        // empty string and no hitpause or hitstun state.
        if (player.inMatch) {
            playerEntity.SetPlayerState(PlayerState.STANDBY, string.Empty, HitPauseState.NONE, HitstunState.NONE);
        } 
        else {
            playerEntity.SetPlayerState(PlayerState.DISABLED, string.Empty, HitPauseState.NONE, HitstunState.NONE);
        }

        // Called last, after parenting and the state change, and just before the entity is
        // returned.
        playerEntity.UpdateUnityTransform();

        return playerEntity;
    }

    /// <summary>
    /// Adds the existing player entities to the world.
    /// </summary>
    public void AddPlayersToWorld()
    {
        // Visits slots 3, 2, 1, 0 in that order, so in-match entities enter the world highest
        // index first. Each in-match player needs a playerEntity already, which Init creates
        // through AddPlayer.
        for (int i = 3; i >= 0; i--) {
            Player player = Player.Get(i);

            if (player.inMatch) {
                world.AddEntity(player.playerEntity);
            }
        }
    }

    /// <summary>
    /// Always takes player slot 2, marks it as AI and replaces that slot's entity link with the new
    /// dummy. The dummy gets team BLUE, the given level and zero stocks, faces left in NORMAL
    /// state, and joins the match.
    /// </summary>
    public DummyPlayer CreateDummyPlayerEntity(int level = 1)
    {
        GameObject newEntity = new GameObject();
        PlayerEntity playerEntity = newEntity.AddComponent<DummyPlayer>() as PlayerEntity;

        playerEntity.player = Player.Get(2);
        playerEntity.player.isAI = true;
        playerEntity.player.playerEntity = playerEntity;

        playerEntity.character = Character.DUMMY;
        playerEntity.playerIndex = playerEntity.player.nr;
        // Unlike CreatePlayerEntity, this method adds the entity to the world itself, and it does
        // so before Init runs.
        world.AddEntity(playerEntity);

        PlayerData pd = playerHandlerData.playerData[playerEntity.player.nr];
        Team team = Team.BLUE;
        playerEntity.player.team = team;
        // The team is stored both on the Player and in its PlayerData slot, so the slot passed to
        // Init already holds BLUE.
        pd.team = team;

        (playerEntity as DummyPlayer).level = level;
        playerEntity.Init(playerHandlerData.playerData[playerEntity.player.nr]);
        newEntity.name = playerEntity.characterIdentifier + playerEntity.entityName;
        playerEntity.tf.parent = holder;
        // Assigned after Init, so these values replace any stocks or heading that Init set.
        playerEntity.playerData.stocks = 0;
        // Places the dummy a quarter of the stage width in from the right edge, at the top. For
        // example, stageMax.x 10 and stageSize.x 20 give x = 10 - 5 = 5, with y = stageMax.y.
        playerEntity.SetPosition(new Vector2f(world.stageMax.x - (world.stageSize.x / 4), world.stageMax.y));
        playerEntity.playerData.heading = Side.LEFT;
        playerEntity.SetPlayerState(PlayerState.NORMAL, string.Empty, HitPauseState.NONE, HitstunState.NONE);
        playerEntity.player.JoinMatch(true, "---");
        playerEntity.UpdateUnityTransform();

        // Records Character.DUMMY with the default variant as the corpse character for slot 2.
        ItemHandler.instance.SetCorpseCharacter(playerEntity.player.nr, Character.DUMMY, CharacterVariant.DEFAULT);

        return playerEntity as DummyPlayer;
    }

    public void ResetAllPlayersEnergy()
    {
        // Sets energy to zero for each entity passed, with no check on whether it is actively in
        // the match.
        Player.ForAllInMatch(playerEntity => playerEntity.playerData.energy = 0);
    }

    public void FillAllPlayersEnergy()
    {
        // Fills each entity's energy to the GameSettings.current.energy value.
        Player.ForAllInMatch(playerEntity => playerEntity.playerData.energy = GameSettings.current.energy);
    }

    /// <summary>
    /// The stage centre is counted as one extra sample, so amount starts at 1 and the result is
    /// pulled toward the centre. For example, centre (0,0) and active players at (4,0) and (8,0)
    /// give (12,0)/3 = (4,0). With no active players the result is the centre itself.
    /// </summary>
    public Vector2f GetAveragePositionPlusStageCenter()
    {
        int amount = 1;
        Vector2f average = world.GetStageCenter();

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    ++amount;
                    average += playerEntity.GetPosition();
                }
            }
            );

        return average / amount;
    }

    /// <summary>
    /// Only works with 2 teams. Gives back true if all non-indestructable non-dummy character on the field belong to a single team
    /// </summary>
    /// <param name="notCountingThoseInKillingHitstun"></param>
    /// <returns></returns>
    public static bool SingleTeamLeftAlive(bool notCountingThoseInKillingHitstun = false)
    {
        // Compares each counted player's team with the team of the previous counted player; any
        // change after a non-NONE team sets moreThanOne. For example, BLUE then RED gives false,
        // and BLUE then BLUE gives true. No counted players also gives true. The flag skips
        // players in DIE_STUN.
        Team teamActive = Team.NONE;
        bool moreThanOne = false;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    if (!notCountingThoseInKillingHitstun || playerEntity.playerData.hitstunState != HitstunState.DIE_STUN) {
                        Team playerTeam = playerEntity.playerData.team;

                        if (playerTeam != teamActive && teamActive != Team.NONE) {
                            moreThanOne = true;
                        }

                        teamActive = playerTeam;
                    }
                }
            }
            );

        return !moreThanOne;
    }

    public static bool SingleTeamLeftWithStocks()
    {
        // Point matches never results in a sudden death
        if (GameSettings.current.usePoints) {
            return false;
        }
            
        // Counts only players with stocks left, using the same team comparison as
        // SingleTeamLeftAlive. The result is true when at most one team still has stocks,
        // including when nobody has any.
        Team teamActive = Team.NONE;
        bool moreThanOne = false;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.playerData.stocks > 0 || GameSettings.current.usePoints) {
                    Team playerTeam = playerEntity.playerData.team;

                    if (playerTeam != teamActive && teamActive != Team.NONE) {
                        moreThanOne = true;
                    }

                    teamActive = playerTeam;
                }
            }
            );

        return !moreThanOne;
    }

    /// <summary>
    /// Gives back true if, with HP on, someone could be killed by a hit of ball 0
    /// </summary>
    public static bool SomeoneCouldDieWithHP()
    {
        // With HP off nobody can die this way, so the ball is never queried.
        if (!GameSettings.current.useHP) {
            return false;
        }

        bool atLeastOne = false;
        // Ball 0's damage is read once with Team.NONE. A player counts only when hp is strictly
        // below it: hp 10 against damage 12 is true, but hp 12 against 12 is false.
        floatf damage = BallHandler.instance.GetBall(0).GetDamage(Team.NONE);

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch() && playerEntity.playerData.hp < damage) {
                    atLeastOne = true;
                }
            }
            );

        return atLeastOne;
    }

    public static bool AllHostilePlayersAreDead(Team team)
    {
        // Starts true and turns false when any active player belongs to a team other than the
        // given one. Players of the given team are ignored, and an empty match returns true.
        bool allDead = true;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    Team playerTeam = playerEntity.playerData.team;

                    if (playerTeam != team) {
                        allDead = false;
                    }
                }
            }
            );

        return allDead;
    }

    public static bool AnybodyGotFullPoints()
    {
        // A player counts when points are at or above the target. While pointsInfinite is set, the
        // result is always false.
        bool full = false;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.playerData.points >= GameSettings.current.points && !GameSettings.current.pointsInfinite) {
                    full = true;
                }
            }
            );

        return full;
    }

    public PlayerEntity GetClosestHostilePlayer(Vector2f pos, Team team = Team.NONE)
    {
        return GetClosestPlayerWithTeamRelation(pos, team, false);
    }

    public PlayerEntity GetClosestFriendlyPlayer(Vector2f pos, Team team = Team.NONE)
    {
        return GetClosestPlayerWithTeamRelation(pos, team, true);
    }

    /// <summary>
    /// With inclusive true only same-team players count; with false only players of other teams
    /// count. The Team.NONE default for hostile lookups therefore matches every active player whose
    /// team is not NONE. Distance is the Euclidean magnitude, and the strict less-than keeps the
    /// first player found on ties. The result is null if nobody qualifies.
    /// </summary>
    private PlayerEntity GetClosestPlayerWithTeamRelation(Vector2f pos, Team team, bool inclusive)
    {
        floatf closestDistance = floatf.MaxValue;
        PlayerEntity closestHostile = null;
        Vector2f a = Vector2f.zero;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    if ((inclusive && playerEntity.playerData.team == team) || (!inclusive && playerEntity.playerData.team != team)) {
                        a.x = playerEntity.GetPosition().x - pos.x;
                        a.y = playerEntity.GetPosition().y - pos.y;
                        floatf distance = a.magnitude;

                        if (distance < closestDistance) {
                            closestHostile = playerEntity;
                            closestDistance = distance;
                        }
                    }
                }
            }
            );

        return closestHostile;
    }

    /// <summary>
    /// Same nearest search limited to the given team, skipping the asideFrom entity by reference.
    /// The result is null when no other teammate is active.
    /// </summary>
    public PlayerEntity GetClosestFriendlyPlayerAsideFrom(Vector2f pos, Team team = Team.NONE, PlayerEntity asideFrom = null)
    {
        floatf closestDistance = floatf.MaxValue;
        PlayerEntity closestFriendly = null;
        Vector2f a = Vector2f.zero;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch() && playerEntity.playerData.team == team && playerEntity != asideFrom) {
                    a.x = playerEntity.GetPosition().x - pos.x;
                    a.y = playerEntity.GetPosition().y - pos.y;
                    floatf distance = a.magnitude;

                    if (distance < closestDistance) {
                        closestFriendly = playerEntity;
                        closestDistance = distance;
                    }
                }
            }
            );

        return closestFriendly;
    }

    /// <summary>
    /// Entities are not filtered by IsActivelyInMatch; any moveBox overlapping killBox is hit. The
    /// direction passed is the normalized vector from the player toward the box centre, and the
    /// duration is framesDuration60fps(10).
    /// </summary>
    public void KillEveryPlayerInBox(Box killBox)
    {
        Vector2f a = Vector2f.zero;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.moveBox.Intersects(killBox)) {
                    a.x = killBox.bounds.center.x - playerEntity.GetPosition().x;
                    a.y = killBox.bounds.center.y - playerEntity.GetPosition().y;
                    playerEntity.GetHitByExplosion(playerEntity.framesDuration60fps(10), a.normalized);
                }
            }
            );
    }

    public void SetKOCamShadowColor(bool on)
    {
        Player.ForAllInMatch(playerEntity => playerEntity.SetKOCamShadowColor(on));
    }

    /// <summary>
    /// Reduces nudging of outline renderers in menus
    /// </summary>
    public void SetPlayerOutlinesTight(bool set)
    {
        Player.ForAllInMatch(
            playerEntity =>
            {
                if (set) {
                    playerEntity.GetVisual("main").rendererOutline.material.EnableKeyword("_MENU_RENDER");
                }
                else {
                    playerEntity.GetVisual("main").rendererOutline.material.DisableKeyword("_MENU_RENDER");
                }
            }
            );
    }

    /// <summary>
    /// Ranks by playerData.kills, not by points. Ties with the current best set noneLeading and
    /// return -1; a later strictly higher value clears that flag. For example, kills 5, 2 give the
    /// first player; kills 2, 5, 5 give -1; all zero also gives -1, since zero equals the starting
    /// best.
    /// </summary>
    public int GetLeadingPlayerInPoints()
    {
        int highestPoints = 0;
        int leadingPlayer = -1;
        bool noneLeading = false;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.playerData.kills > highestPoints) {
                    highestPoints = playerEntity.playerData.kills;
                    leadingPlayer = playerEntity.playerIndex;
                    noneLeading = false;
                }
                else if (playerEntity.playerData.kills == highestPoints) {
                    noneLeading = true;
                }
            }
            );

        if (noneLeading) {
            return -1;
        }

        return leadingPlayer;
    }

    public Vector2f GetMinPos()
    {
        return GetExtremePos(true);
    }

    public Vector2f GetMaxPos()
    {
        return GetExtremePos(false);
    }

    // Both go to the worldcenter if there is no ingame players, so the camera doesn't panic
    public Vector2f GetExtremePos(bool min)
    {
        // The seeds of 1000 and -1000 bound the result: a minimum never exceeds 1000 and a maximum
        // never drops below -1000 on either axis. Each axis is taken separately, so the result
        // need not be any one player's position.
        Vector2f extremePos = min ? (Vector2f.one * 1000) : (Vector2f.one * (-1000));
        int amount = 0;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    ++amount;

                    extremePos.x = min ? floatf.Min(playerEntity.GetPosition().x, extremePos.x) : floatf.Max(playerEntity.GetPosition().x, extremePos.x);
                    extremePos.y = min ? floatf.Min(playerEntity.GetPosition().y, extremePos.y) : floatf.Max(playerEntity.GetPosition().y, extremePos.y);
                }
            }
            );

        if (amount == 0) {
            return World.instance.GetStageCenter();
        }

        return extremePos;
    }

    public Vector2f GetAveragePosition()
    {
        int amount = 0;
        // Unlike GetAveragePositionPlusStageCenter, the centre is not added as a sample. It is
        // used alone, as centre divided by 1, only when no player is active.
        Vector2f average = Vector2f.zero;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    ++amount;
                    average += playerEntity.GetPosition();
                }
            }
            );

        if (amount == 0) {
            amount = 1;
            average = World.instance.GetStageCenter();
        }

        return average / amount;
    }

    public void RemovePowerups()
    {
        Player.ForAllInMatch(playerEntity => playerEntity.RemovePowerups());
    }

    /// <summary>
    /// Counts active entities; together with PlayersOutOfPlay this splits every entity passed by
    /// ForAllInMatch.
    /// </summary>
    public int PlayersInPlay()
    {
        int count = 0;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.IsActivelyInMatch()) {
                    ++count;
                }
            }
            );

        return count;
    }

    public int PlayersOutOfPlay()
    {
        int count = 0;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (!playerEntity.IsActivelyInMatch()) {
                    ++count;
                }
            }
            );

        return count;
    }

    public PlayerEntity GetPlayerEntity(int playerIndex)
    {
        // NO_PLAYER_INDEX maps to null; any other index is passed to Player.Get and returns that
        // player's entity, which may itself be null.
        if (playerIndex == World.NO_PLAYER_INDEX) {
            return null;
        }

        return Player.Get(playerIndex).playerEntity;
    }

    public PlayerEntity GetPlayerByEntityID(int entityID)
    {
        // Returns null when the entity ID resolves to something that is not a PlayerEntity.
        return World.instance.GetEntity(entityID) as PlayerEntity;
    }

    public PlayerEntity GetPlayerOfTeam(Team team)
    {
        // Keeps overwriting pe, so the last matching entity in iteration order wins. The result is
        // null if no entity has that team; activity is not checked.
        PlayerEntity pe = null;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.playerData.team == team) {
                    pe = playerEntity;
                }
            }
            );

        return pe;
    }

    public bool HasTeamMates(PlayerEntity checkingPlayer)
    {
        // Excludes checkingPlayer by reference and compares teams with GetTeam. checkingPlayer
        // must be non-null, since its GetTeam is called for each other entity.
        bool has = false;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity != checkingPlayer && playerEntity.GetTeam() == checkingPlayer.GetTeam()) {
                    has = true;
                }
            }
            );

        return has;
    }

    public static int TeamMemberCount(Team team)
    {
        // Counts team members whether or not they are active; TeamMemberAliveCount below adds the
        // IsActivelyInMatch test.
        int count = 0;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.GetTeam() == team) {
                    ++count;
                }
            }
            );

        return count;
    }

    public static int TeamMemberAliveCount(Team team)
    {
        int count = 0;

        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity.GetTeam() == team && playerEntity.IsActivelyInMatch()) {
                    ++count;
                }
            }
            );

        return count;
    }

    public static int AmountPlayersIngame()
    {
        int count = 0;

        // Counts every entity passed, active or not.
        Player.ForAllInMatch((PlayerEntity playerEntity) => ++count);

        return count;
    }

    public bool HasMostCenterSpawnPointOfTeam(PlayerEntity checkingPlayer)
    {
        // Among the checking player's team, finds the member whose spawn point, indexed by
        // playerIndex, has the smallest absolute x. Spawn x -3 beats 5, the strict less-than keeps
        // the first on ties, and spawns with absolute x of 1000 or more never win.
        Team t = checkingPlayer.GetTeam();
        PlayerEntity mostCenterSpawnPlayer = null;
        floatf closestDistance = 1000;

        Player.ForAllInMatch(
            playerEntity => 
            {
                if (playerEntity.GetTeam() == t) {
                    floatf v = floatf.Abs(World.instance.playerSpawnPoints[playerEntity.playerIndex].x);
                    if (v < closestDistance) {
                        closestDistance = v;
                        mostCenterSpawnPlayer = playerEntity;
                    }
                }
            }
            );

        return mostCenterSpawnPlayer == checkingPlayer;
    }

    public void ResetPlayersUpdated()
    {
        // Clears the per-frame update flag on every entity passed.
        Player.ForAllInMatch(playerEntity => playerEntity.hasUpdatedThisFrame = false);
    }

    /// <summary>
    /// Replaces velocity with a purely horizontal push away from the origin; a player at the same x
    /// is pushed toward positive x. Airborne players get 0.6 of the speed. For example, speed 10
    /// for an airborne player on the left gives Vector2f.right times -6.
    /// </summary>
    public void PushPlayersInRadius(Vector2f from, floatf speed, floatf radius, PlayerEntity exceptPlayer)
    {
        Player.ForAllInMatch(
            playerEntity =>
            {
                if (playerEntity != exceptPlayer) {
                    Vector2f v = playerEntity.GetPosition() - from;

                    if (v.magnitude <= radius) {
                        floatf side = v.x >= 0 ? 1 : -1;
                        floatf damping = 1;

                        if (!playerEntity.OnGround()) {
                            damping = (floatf)0.6m;
                        }

                        playerEntity.playerData.velocity = Vector2f.right * side * speed * damping;
                    }
                }
            }
            );
    }

    public void SoundBlastPlayersInBox(Boundsf box, Vector2f dir, floatf speed, PlayerEntity exceptPlayer)
    {
        Player.ForAllInMatch(
            playerEntity =>
            {
                // A player is blasted only when it is not the excepted entity, not in HITPAUSE,
                // can be hit by ball, tracks nothing, is not the dummy, and its active hurtbox
                // bounds meet the box.
                if (playerEntity != exceptPlayer && playerEntity.playerData.playerState != PlayerState.HITPAUSE && playerEntity.playerData.canBeHitByBall
                    && !playerEntity.AnythingTracked() && playerEntity.character != Character.DUMMY && box.Intersects(playerEntity.GetCurrentlyActiveHurtbox().bounds)) {
                    floatf damping = 1;

                    if (!playerEntity.OnGround()) {
                        damping = (floatf)0.6m;
                    }

                    // Faces the player RIGHT only for a positive dir.x; zero or negative gives
                    // LEFT.
                    playerEntity.playerData.heading = dir.x > 0 ? Side.RIGHT : Side.LEFT;
                    playerEntity.StartHitstun(playerEntity.smallKnockbackDuration, HitstunState.HIT_BY_SOUNDBLAST_STUN);
                    playerEntity.playerData.velocity = dir * speed * damping;
                    // Set after StartHitstun, so the flag ends true whatever that call leaves it
                    // as.
                    playerEntity.playerData.canBeHitByBall = true;
                }
            }
            );
    }

    public void LoadedState()
    {
        // Forwards the loaded-state notification to every entity passed.
        Player.ForAllInMatch(playerEntity => playerEntity.LoadedState());
    }
}

/// <summary>
/// Serializable container for the four per-player data slots and the index of the first losing
/// player of a burst.
/// </summary>
[System.Serializable]
public class PlayerHandlerData
{
    public PlayerData[] playerData;
    public int firstLosingPlayerOfBurst;

    public PlayerHandlerData()
    {
        // Always four slots, indexed by player number and each built with
        // PlayerEntity.MAX_VISUALS. firstLosingPlayerOfBurst starts as NO_PLAYER_INDEX.
        playerData = new PlayerData[4];
        for (int i = 0; i < 4; ++i) {
            playerData[i] = new PlayerData(PlayerEntity.MAX_VISUALS);
        }
        firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
    }

    public void Load(PlayerHandlerData load, bool saving)
    {
        // Copied unconditionally; slot data is copied only for players currently in the match.
        firstLosingPlayerOfBurst = load.firstLosingPlayerOfBurst;

        for (int i = 0; i < 4; ++i) {
            if (Player.Get(i).inMatch) {
                playerData[i].Load(load.playerData[i]);
            }
            else {
                // Slots of players outside the match are not copied, only marked inactive.
                playerData[i].active = false;
            }
        }
    }

    /// <summary>
    /// Writes the burst index, then for each of the four slots an active flag, followed by the
    /// slot's data under a "Player i" header only if that player is in the match. Any reader has to
    /// follow the same order and the same in-match test.
    /// </summary>
    public void Pack(SendableState p, bool extensive)
    {
        p.AddInt(firstLosingPlayerOfBurst, "PlayerHandler.firstLosingPlayerOfBurst");

        for (int i = 0; i < 4; ++i)
        {
            p.AddBool(playerData[i].active, "PlayerHandler.active");

            if (Player.Get(i).inMatch) {
                p.AddHeader("Player " + i);
                playerData[i].Pack(p, extensive);
                p.RemoveHeader();
            }
        }
    }
}
