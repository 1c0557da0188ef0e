/*
 * Keeps a growable pool of reusable sprite-effect entities and spawns dust, hit, teleport,
 * special-ability and score effects from it. Two lists share indices: effects holds the entities
 * and effectHandlerData.effectsData holds one EffectData record per entity. GetSpareEffect finds a
 * free slot by reading the record's active flag at the same index, and appends a new entity when
 * none is free. Init must run before any Create call: it fills the pool with EFFECTS_INIT_AMOUNT
 * parked entities and computes the active rectangle from the world stage. Each Create method takes
 * a spare entity, fills a fresh EffectData and hands it to ApplyEffectData. Deactivate and the
 * Clear methods return entities to the pool, and LoadedState re-pairs the entities with a replaced
 * effectsData list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectHandler : Handler
{
	/// <summary>
	/// Entity pool where index i pairs with effectHandlerData.effectsData[i]. GetSpareEffect and
	/// LoadedState depend on that pairing, and this class only ever appends to the list; it never
	/// removes or reorders entries.
	/// </summary>
	protected List<EffectEntity> effects;

	/// <summary>
	/// Owns the effectsData list of per-entity records. Init replaces that list, and LoadedState
	/// reads it back after a loaded state has been swapped in.
	/// </summary>
	public EffectHandlerData effectHandlerData;

    public static EffectHandler instance;

    /// <summary>
    /// Global switch checked at the top of the Create methods. When true they return before
    /// touching the pool, so no entity is taken and none is added.
    /// </summary>
    public static bool noEffects;

	/// <summary>
	/// Stage bounds widened by 100 pixels on each side; the minimum corner is also pushed out by
	/// the background stage offset. Both corners are computed once in Init.
	/// </summary>
	public Vector2f activeRectangleMin;
	public Vector2f activeRectangleMax; //: Init with stage size and stageOffset.

	/// <summary>
	/// Starting pool size and starting capacity of both lists; GetSpareEffect grows the pool past
	/// this whenever every slot is busy.
	/// </summary>
	public const int EFFECTS_INIT_AMOUNT = 20;


	public void Awake()
	{
		// Passes this component and the static instance slot to GameStates.CheckSingleton.
		GameStates.CheckSingleton( this, ref instance );
	}


    public override void Init( object data )
    {
		// Assigned before base.Init runs. The holder transform that new entities are parented
		// under comes from the base class.
		holderTypeName = "Effects";

        base.Init( data );

		// The minimum sits 100 pixels below the stage minimum and a further stageOffsetInPixels
		// beyond it. With an offset of (40, 20) it ends up 140 pixels lower in x and 120 lower in
		// y than stageMin. The maximum below gets only the 100-pixel pad.
		activeRectangleMin = World.instance.stageMin - Vector2f.one * 100 * World.FPIXEL_SIZE - ( new Vector2f( BG.instance.stageOffsetInPixels[0], BG.instance.stageOffsetInPixels[1] ) * World.FPIXEL_SIZE );
		activeRectangleMax = World.instance.stageMax + Vector2f.one * 100 * World.FPIXEL_SIZE;

		// data must be an EffectHandlerData. Otherwise the as-cast yields null and the effectsData
		// assignment below throws.
		effectHandlerData = data as EffectHandlerData;
		effects = new List<EffectEntity>( EFFECTS_INIT_AMOUNT );
		// Any records that came in with data are discarded here, so the entity list and the record
		// list both start empty and are filled together by AddNewEffectEntity.
		effectHandlerData.effectsData = new List<EffectData>( EFFECTS_INIT_AMOUNT );
		//add all the effects holded
		for( int i = 0; i < EFFECTS_INIT_AMOUNT; i++ ){
			// Each call appends exactly one entity and, since no record is passed, one new record,
			// so the two lists stay the same length.
			AddNewEffectEntity();
		}


		// Debug flag that starts an endless stress coroutine spawning effects across the stage.
		if( DebugSettings.instance.effectsApocalypse )
			StartCoroutine( CEffectsApocalypse() );
	}


	/// <summary>
	/// Creates a new GameObject carrying an EffectEntity and appends it to the pool. The entity is
	/// initialised with its record, parented under the holder, parked with Deactivate and
	/// registered with the world, and it is returned inactive. Init and GetSpareEffect call it
	/// without a record; LoadedState passes one that is already in effectsData.
	/// </summary>
	private EffectEntity AddNewEffectEntity( EffectData d = null )
    {
		EffectEntity ent = new GameObject().AddComponent<EffectEntity>();

		effects.Add( ent );

        // A record is appended only when none was passed in. LoadedState passes records that
        // already sit in effectsData, and appending them again would break the index pairing.
        if( d == null ){
			d = new EffectData();
			effectHandlerData.effectsData.Add( d );
		}

		ent.Init( d );
		ent.tf.parent = holder;

        // New entities start parked off screen with their active flag cleared, so they are free
        // for GetSpareEffect straight away.
        Deactivate( ent );

		// Registration with the world happens once per entity, at creation. Reusing an entity from
		// the pool does not register it again.
		world.AddEntity( ent );

        return ent;
    }


	/// <summary>
	/// Returns an entity to the pool: it moves the entity off screen and pushes that position to
	/// the Unity transform immediately. It also renames the GameObject to mark it as spare, clears
	/// the active flag and destroys its materials. Used on creation, by the Clear methods and by
	/// LoadedState.
	/// </summary>
	public void Deactivate( EffectEntity entity )
    {
		entity.SetPosition( World.OFF_SCREEN_POSITION );
		entity.UpdateUnityTransform();
		entity.gameObject.name = "spareEffect";

		entity.entityData.active = false;

        entity.DestroyMaterials();
    }


    /// <summary>
    /// Scans the records in index order and returns the first entity whose record is inactive,
    /// after calling Reset on it. If all records are active, for example all 20 after Init, it
    /// appends a 21st entity. The entity is still inactive when returned; it becomes active only
    /// when the caller applies a record whose active flag is true.
    /// </summary>
    private EffectEntity GetSpareEffect()
    {
		for( int i = 0; i < effects.Count; i++ )
        {
            // Reads effectsData with the bound taken from effects.Count. This is only valid while
            // both lists have the same length.
            if( effectHandlerData.effectsData[i].active == false )
            {
				EffectEntity ent = effects[i];
                ent.Reset();

				return ent;
			}
		}

        return AddNewEffectEntity();
    }


    /// <summary>
    /// Parks and resets every entity whose record is active; inactive entities are left untouched.
    /// The pool never shrinks.
    /// </summary>
    public void ClearEffects()
    {
        for( int i = 0; i < effects.Count; i++ )
        {
			EffectEntity ent = effects[i];
            if( ent.effectData.active )
            {
				Deactivate( ent );
                ent.Reset();
            }
        }
    }


    /// <summary>
    /// Matches on the exact graphicName "grabFail" that CreateGrabFailEffect assigns. Renaming that
    /// graphic there means changing this string too, or these effects will no longer be cleared.
    /// </summary>
    public void ClearGrabFailEffects()
    {
        for( int i = 0; i < effects.Count; i++ )
        {
			EffectEntity ent = effects[i];
            if( ent.effectData.active && ent.effectData.graphicName == "grabFail" )
            {
				Deactivate( ent );
                ent.Reset();
            }
        }
    }


    /// <summary>
    /// Removes only the active effects whose record has isSpecialAbilityEffect set. In this class
    /// the twist, water, shockwave, bubble pop, candy splash, warp, bite, spit and boss special
    /// effects set that flag.
    /// </summary>
    public void ClearSpecialAbilityEffects()
    {
        for( int i = 0; i < effects.Count; i++ )
        {
			EffectEntity ent = effects[i];
            if( ent.effectData.active && ent.effectData.isSpecialAbilityEffect )
            {
				Deactivate( ent );
                ent.Reset();
            }
        }
    }


    /// <summary>
    /// Builds one log line for the frame from every record with a non-empty graphicName, wrapping
    /// each record's GetFrameLog text in braces. The filter is on graphicName, not on the active
    /// flag. Nothing is logged when no record qualifies.
    /// </summary>
    public void FrameLogEffects()
    {
		string log = string.Empty;

		for( int i = 0; i < effectHandlerData.effectsData.Count; i++ )
        {
			EffectData e = effectHandlerData.effectsData[i];
			if( e.graphicName != string.Empty ){
				log += "{Effect " + e.GetFrameLog() + "} ";
			}
		}

		if( log != string.Empty ){
			GameLogger.Log( log );
		}
    }


    /// <summary>
    /// Call after effectHandlerData.effectsData has been replaced by a loaded state. The first loop
    /// applies each loaded record to the entity at the same index, creating entities when the
    /// loaded list is longer than the pool. The second loop gives fresh inactive records to any
    /// surplus entities, so the two lists end up the same length again.
    /// </summary>
    public void LoadedState()
    {
		for( int i = 0; i < effectHandlerData.effectsData.Count; i++ )
        {
			EffectData e = effectHandlerData.effectsData[i];

            // i rises by one per pass and AddNewEffectEntity appends one entity, so here i equals
            // effects.Count and effects[i] exists on the next line. Example: with 25 loaded
            // records and a pool of 20, entities 20 to 24 are created from records 20 to 24.
            if( i >= effects.Count ){
				AddNewEffectEntity( e );
			}

			EffectEntity ent = effects[i];
			ent.ApplyEffectData( e );
		}

		// Runs only when the loaded list is shorter than the pool. Example: 15 loaded records and
		// 20 entities means entities 15 to 19 each get a new record appended, bringing effectsData
		// to 20 entries.
		for( int i = effectHandlerData.effectsData.Count; i < effects.Count; i++ )
        {
			EffectData e = new EffectData();
			effectHandlerData.effectsData.Add( e );

			e.active = false;
			// The fresh record is set on the entity before Deactivate, so the entity and
			// effectsData[i] refer to the same record.
			effects[i].effectData = e;
			Deactivate( effects[i] );
		}
    }


	/// <summary>
	/// Waits one second, then loops forever: every 0.05 seconds it spawns 50 jump-dust effects at
	/// uniformly random points inside the stage bounds, about 1000 per second. The pool grows
	/// whenever every slot is busy at the moment of a spawn.
	/// </summary>
	IEnumerator CEffectsApocalypse()
    {
		yield return new WaitForSeconds( 1f );

		Vector2 min = (Vector2)World.instance.stageMin;
		Vector2 max = (Vector2)World.instance.stageMax;

        while( true )
        {
            for( int i = 0; i < 50; i++ )
            {
				CreateJumpDustEffect( new Vector2f( UnityEngine.Random.Range( min.x, max.x ), UnityEngine.Random.Range( min.y, max.y ) ), Side.RIGHT );
			}

			yield return new WaitForSeconds( 0.05f );
		}
    }


    /// <summary>
    /// Jump dust is drawn behind gameplay. It is shifted 25 pixels toward the heading side and 85
    /// pixels in y, and it ends with its animation.
    /// </summary>
    public void CreateJumpDustEffect( Vector2f pos, Side heading )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.graphicName = "jumpDust";

		// RIGHT gives +25 and every other heading gives -25.
		int offsetX = heading == Side.RIGHT ? 25 : -25;
		e.offsetPixels = new Vector2i( offsetX, 85 );

		e.frameSizePixels = new Vector2i( 200, 300 );
		e.scale = 0.7f;
		e.animSpeed = 24f * 1;

		e.layer = Layer.BEHIND_GAMEPLAY;
		e.endAtAnimEnd = true;
		e.heading = heading;

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// Start-move dust is placed in front of gameplay, behind the side the mover faces.
    /// </summary>
    public void CreateStartMoveDustEffect( Vector2f pos, Side side )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;

		// LEFT maps to (-1, 0) and every other side to (1, 0). The -20 factor below then moves the
		// effect 20 pixels away from that side; for LEFT the x position rises by 20 pixels.
		Vector2f dir = side == Side.LEFT ? new Vector2f( -1, 0 ) : new Vector2f( 1, 0 );
		e.SetPositionData( pos + dir * -20 * World.FPIXEL_SIZE );

		e.frameSizePixels = new Vector2i( 150, 100 );
		e.offsetPixels = new Vector2i( 0, 30 );
		e.scale = 0.8f;
		e.animSpeed = 24f * 1;
		e.endAtAnimEnd = true;
		e.graphicName = "moveDust";
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.heading = side;

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// Slow dust is offset ahead of the given side and drifts that way. It is asymmetric: the
    /// right-hand direction is 1.3 times longer than the left-hand one.
    /// </summary>
    public void CreateSlowDustEffect( Vector2f pos, Side side )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;

		// Built from decimal literals cast to floatf. LEFT gives (-1, 0), so the effect sits 70
		// pixels to the left. Any other side gives (1.3, 0), which places it 91 pixels to the
		// right.
		Vector2f dir = side == Side.LEFT ? new Vector2f( -1, 0 ) : new Vector2f( ( floatf )1.3m, ( floatf )0 );
		e.SetPositionData( pos + dir * 70 * World.FPIXEL_SIZE );

		e.frameSizePixels = new Vector2i( 150, 100 );
		e.offsetPixels = new Vector2i( 25, 35 );
		e.scale = 1.1f;
		e.animSpeed = 22f * 1;
		e.endAtAnimEnd = true;
		e.graphicName = "slowDust";
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.heading = side;
		// The drift speed follows the same direction: -1.5 units per FPIXEL60_SIZE on the left,
		// and 1.3 times 1.5 = 1.95 on the right.
		e.velocity = ( floatf )1.5m * World.FPIXEL60_SIZE * dir;

		ent.ApplyEffectData( e, false );
    }


    public void CreateWalljumpDustEffect( Vector2f pos, Side heading )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;

		// Only a RIGHT heading moves the effect, by 32 pixels in x; other headings keep the given
		// position.
		floatf FOR = 32 * World.FPIXEL_SIZE;
		if( heading == Side.RIGHT )
        {
			pos.x += FOR;
		}

		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 300, 300 );
		e.offsetPixels = new Vector2i( 0, 0 );
		e.scale = 0.7f;
		e.animSpeed = 24f * 1;
		e.endAtAnimEnd = true;
		e.graphicName = "walljumpDust";
		e.layer = Layer.BEHIND_GAMEPLAY;
		e.heading = heading;

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// Spawns two effects at the same spot with the same geometry: one on the BEHIND_GAMEPLAY2
    /// layer and a front variant on INFRONT_GAMEPLAY. Each call therefore uses two pool slots.
    /// </summary>
    public void CreateLandDustEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 400, 150 );
		e.offsetPixels = new Vector2i( 0, 8 );
		e.scale = 0.5f;
		e.animSpeed = 18f * 1;
		e.endAtAnimEnd = true;
		e.graphicName = "landDust";
		e.layer = Layer.BEHIND_GAMEPLAY2;

		ent.ApplyEffectData( e, false );

		// Front variant
		EffectEntity entFront = GetSpareEffect();
		EffectData eFront = new EffectData();

		eFront.active = true;
		eFront.SetPositionData( pos );

		eFront.frameSizePixels = new Vector2i( 400, 150 );
		eFront.offsetPixels = new Vector2i( 0, 8 );
		eFront.scale = 0.5f;
		eFront.animSpeed = 18f * 1;
		eFront.endAtAnimEnd = true;
		eFront.graphicName = "landDustFront";
		eFront.layer = Layer.INFRONT_GAMEPLAY;

		entFront.ApplyEffectData( eFront, false );
    }


    /// <summary>
    /// Same two-layer pattern as land dust, with the knockBack graphics, a 30-pixel vertical
    /// offset, scale 0.8 and a faster animation.
    /// </summary>
    public void CreateKnockbackLandEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 400, 150 );
		e.offsetPixels = new Vector2i( 0, 30 );
		e.scale = 0.8f;
		e.animSpeed = 30f * 1;
		e.endAtAnimEnd = true;
		e.graphicName = "knockBack";
		e.layer = Layer.BEHIND_GAMEPLAY2;

		ent.ApplyEffectData( e, false );

		// Front variant
		EffectEntity ent2 = GetSpareEffect();
		EffectData e2 = new EffectData();

		e2.active = true;
		e2.SetPositionData( pos );

		e2.frameSizePixels = new Vector2i( 400, 150 );
		e2.offsetPixels = new Vector2i( 0, 30 );
		e2.scale = 0.8f;
		e2.animSpeed = 30f * 1;
		e2.endAtAnimEnd = true;
		e2.graphicName = "knockBackFront";
		e2.layer = Layer.INFRONT_GAMEPLAY;

		ent2.ApplyEffectData( e2, false );
    }


    /// <summary>
    /// Reuses the land-dust graphics in back and front layers, turned on their side so the puff
    /// lines up with a horizontal dash. Each call uses two pool slots.
    /// </summary>
    public void CreateDashEffect( Vector2f pos, Side heading )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 512, 256 );
		e.offsetPixels = new Vector2i( 0, 0 );
		e.scale = 0.5f;
		e.animSpeed = 18f * 1;
		e.endAtAnimEnd = true;
		e.graphicName = "landDust";
		e.layer = Layer.BEHIND_GAMEPLAY;

		// RIGHT rotates by 270 and every other heading by 90. The front copy below repeats the
		// same choice.
		if( heading == Side.RIGHT ){
			e.rotation = 270;
		} else {
			e.rotation = 90;
		}
		e.heading = heading;

		ent.ApplyEffectData( e, false );

        // Front
        EffectEntity ent2 = GetSpareEffect();
        EffectData e2 = new EffectData();

		e2.active = true;
		e2.SetPositionData( pos );

		e2.frameSizePixels = new Vector2i( 512, 256 );
		e2.offsetPixels = new Vector2i( 0, 0 );
		e2.scale = 0.5f;
		e2.animSpeed = 18f * 1;
		e2.endAtAnimEnd = true;
		e2.graphicName = "landDustFront";
		e2.layer = Layer.INFRONT_GAMEPLAY;

		if( heading == Side.RIGHT ){
			e2.rotation = 270;
		} else {
			e2.rotation = 90;
		}
		e2.heading = heading;

		ent2.ApplyEffectData( e2, false );
    }


    public void CreateDoubleJumpDustEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.graphicName = "doubleJumpDust";

		e.frameSizePixels = new Vector2i( 200, 150 );
		e.scale = 1f;
		e.animSpeed = 24;

		e.endAtAnimEnd = true;
		e.layer = Layer.BEHIND_GAMEPLAY;

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// The effect is rotated along the normalised hit direction, and it is pushed OFFSET pixels
    /// against that direction.
    /// </summary>
    public void CreateHighSpeedReleaseEffect( Vector2f pos, Vector2f hitDirection )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		const int OFFSET = 50;
		hitDirection = hitDirection.normalized;
		// The y flip happens before both the angle and the offsets, so both use the flipped
		// vector.
		hitDirection.y *= -1;

		float rot = Math.DirectionToAngle( hitDirection ) - 90;
		// The int cast truncates toward zero. Example: a hit direction of (0.6, 0.8), once
		// normalised and flipped, is (0.6, -0.8); that gives xOff = (int)(50 * -0.6) = -30 and
		// yOff = (int)(50 * 0.8) = 40.
		int xOff = ( int )( OFFSET * -hitDirection.x );
		int yOff = ( int )( OFFSET * -hitDirection.y );

		e.frameSizePixels = new Vector2i( 400, 800 );
		e.offsetPixels = new Vector2i( xOff, yOff );
		e.animSpeed = 24 * 1;

		e.endAtAnimEnd = true;
		e.rotation = rot;
		e.graphicName = "highSpeedReleaseEffect";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
    }


    public void CreateGetUpBlazeEffect( Vector2f pos, Team team )
    {
		if( noEffects )
			return;

		// The incoming y is ignored: the effect is pinned 128 pixels above the stage floor and
		// keeps only the caller's x.
		pos.y = World.instance.stageMin.y + 128 * World.FPIXEL_SIZE;

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

        e.active = true;
        e.SetPositionData( pos );

		e.offsetPixels = new Vector2i( 0, -20 );
		e.frameSizePixels = new Vector2i( 400, 250 );
		e.animSpeed = 24f * 1;

		e.scale = 1.2f;
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;

		// The graphic name gets the team's color postfix appended, so each team needs its own
		// getDrawIn sheet.
		e.graphicName = "getDrawIn" + Assets.GetTeamColorPostfix( team );
		ent.ApplyEffectData( e, false );
    }


    public void CreateBombExplodeEffect( Vector2f pos )
    {
        if (noEffects)
            return;

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

        e.active = true;
        e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 512, 512 );
        e.animSpeed = 14f;

        e.scale = 1.2f;
        e.endAtAnimEnd = true;
        e.layer = Layer.INFRONT_GAMEPLAY;

        e.graphicName = "bombExplode";
        ent.ApplyEffectData( e, false );
    }

    public void CreateLightningStrikeEffect( Vector2f pos )
    {
        if (noEffects)
            return;

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

        e.active = true;
        // Only the caller's x is used; y is fixed 50 pixels below the stage centre.
        e.SetPositionData( new Vector2f(pos.x, world.GetStageCenter().y - 50*World.FPIXEL_SIZE) );

        e.frameSizePixels = new Vector2i( 512, 1024 );
        e.animSpeed = 14f;

        e.scale = 0.75f;
        e.endAtAnimEnd = true;
        e.layer = Layer.BEHIND_GAMEPLAY;

        e.graphicName = "spark_Q_sheet";
        ent.ApplyEffectData( e, false );
    }


    public void CreateHitBallColorEffect( Vector2f pos, Team team )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 300, 300 );
		e.animSpeed = 20f * 1;
            
        // Online, the rotation depends only on the frame counter and is one of 0, 90, 180 or 270.
        // Frame 4099, for example, gives 3 * 90 = 270. Offline it is a random whole angle from 0
        // to 359.
        if( GameSettings.isOnline )
            e.rotation = ( GameStatesGame.curFrame % 4 ) * 90f;
        else
			e.rotation = UnityEngine.Random.Range( 0, 360 );
		
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "hitEffect" + Assets.GetTeamColorPostfix( team );

		ent.ApplyEffectData( e, false );
    }


    public void CreateSmashEffect( Vector2f pos, Team team )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 20f;
            
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "smashBlast" + Assets.GetTeamColorPostfix( team );

		ent.ApplyEffectData( e, false );
    }


    public void CreateSmallSmashEffect( Vector2f pos, Team team )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 24f * 1;

		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "smashBlastSmall" + Assets.GetTeamColorPostfix( team );

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// Uses the same rotation and offset method as the high-speed release effect, with OFFSET 100.
    /// Every value it sets matches CreateCuffLaunchEffect.
    /// </summary>
    public void CreateThrowEffect( Vector2f pos, Vector2f hitDirection, bool big = false )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		const int OFFSET = 100;
		hitDirection = hitDirection.normalized;
		hitDirection.y *= -1;

		float rot = Math.DirectionToAngle( hitDirection ) - 90;
		int xOff = ( int )( OFFSET * -hitDirection.x );
		int yOff = ( int )( OFFSET * -hitDirection.y );

		e.frameSizePixels = new Vector2i( 400, 256 );
		e.offsetPixels = new Vector2i( xOff, yOff );
		e.animSpeed = 20f * 1;

		e.endAtAnimEnd = true;
		e.rotation = rot;
		e.graphicName = "getThrowEffectBig";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
    }


    public void CreateCuffLaunchEffect( Vector2f pos, Vector2f hitDirection )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		const int OFFSET = 100;
		hitDirection = hitDirection.normalized;
		hitDirection.y *= -1;

		float rot = Math.DirectionToAngle( hitDirection ) - 90;
		int xOff = ( int )( OFFSET * -hitDirection.x );
		int yOff = ( int )( OFFSET * -hitDirection.y );

		e.frameSizePixels = new Vector2i( 400, 256 );
		e.offsetPixels = new Vector2i( xOff, yOff );
		e.animSpeed = 20f * 1;

		e.endAtAnimEnd = true;
		e.rotation = rot;
		e.graphicName = "getThrowEffectBig";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// The first argument is stored as position data alongside parentPlayerIndex. The player index
    /// is what ties the effect to that player.
    /// </summary>
    public void CreateCatchEffect( Vector2f offset, int parent, Side heading )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( offset );

		e.heading = heading;

		e.offsetPixels = new Vector2i( 0, 0 );
		e.frameSizePixels = new Vector2i( 150, 150 );
		e.parentPlayerIndex = parent;
		e.animSpeed = 30f * 1;
		e.scale = 1;
		e.endAtAnimEnd = true;
		e.graphicName = "getCatchEffect";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
    }


    public void CreateHitBallEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 300, 300 );
		e.animSpeed = 24f * 1;

		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "hitEffect2";

		ent.ApplyEffectData( e, false );
    }


    public void CreatePhantomHitEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		if( GameSettings.isOnline )
			e.rotation = ( GameStatesGame.curFrame % 4 ) * 90f;
		else
			e.rotation = UnityEngine.Random.Range( 0, 360 );

		e.frameSizePixels = new Vector2i( 200, 200 );
		e.animSpeed = 24f * 1;
            
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "phantomHit";

		ent.ApplyEffectData( e, false );
    }


    public void CreateInvisiblePoofEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 200, 200 );
		e.animSpeed = 24f * 1;
            
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "invisibleSmoke";

		ent.ApplyEffectData( e, false );
    }


    public void CreateHitBallBehindEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 300, 300 );
		e.animSpeed = 24f * 1;

		e.endAtAnimEnd = true;
		e.layer = Layer.BEHIND_GAMEPLAY;
		e.graphicName = "hitEffect2";

		ent.ApplyEffectData( e, false );
    }


	public void CreateServeEndEffect( Vector2f pos, Team team )
	{
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 200, 200 );
		e.animSpeed = 20;
		// Set to not end at the animation end; instead it has a 0.5-second duration and a negative
		// scaleSpeed.
		e.endAtAnimEnd = false;
		e.duration = 0.5f;
		e.scale = 0.64f;
		e.scaleSpeed = -7;
		e.layer = Layer.BEHIND_GAMEPLAY;

		e.graphicName = "serveGlowEffect" + Assets.GetTeamColorPostfix( team );
		ent.ApplyEffectData( e, false );
	}


    public void CreateClashEffect( Vector2f pos, Vector2f hitDirection )
	{
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 300, 300 );
		e.animSpeed = 24;

        e.endAtAnimEnd = true;
        e.scale = 1;

		e.loopAnim = false;

		e.graphicName = "clashEffect";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
	}


    public void CreateParrySuccessEffect( Vector2f pos, Vector2f hitDirection )
    {
        if (noEffects)
            return;

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

        e.active = true;
        e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 512, 512 );
        e.animSpeed = 24;

        e.endAtAnimEnd = true;
        e.scale = 1;

        e.loopAnim = false;

        e.graphicName = "parrySuccess";
        e.layer = Layer.INFRONT_GAMEPLAY;

        ent.ApplyEffectData( e, false );
    }


    public void CreateDeflectHitEffect( Vector2f pos, Team team )
	{
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 30f * 1;

		e.endAtAnimEnd = true;
		e.scale = 0.6f;

		e.layer = Layer.INFRONT_GAMEPLAY;
		e.graphicName = "deflectHitEffect" + Assets.GetTeamColorPostfix( team );

		ent.ApplyEffectData( e, false );
	}


    /// <summary>
    /// The times of the last three flashes, newest first. They are static, so they are shared by
    /// every handler and survive scene changes.
    /// </summary>
    static float timeFlashPrev1, timeFlashPrev2, timeFlashPrev3;
    public void CreateFlashEffect( bool black = false )
    {
        if (noEffects)
            return;

        if( !GameSettings.mayFlicker )
            return;

        // Skips the flash when all three previous flashes fall within the last second, which caps
        // flashes at three per rolling second. Example: flashes at 0.0, 0.3 and 0.6 block one at
        // 0.9, but at 1.1 the oldest is stale and the flash goes ahead. Because the fields start
        // at 0, this test also blocks every flash while Time.time is under one second.
        if( ( timeFlashPrev1 > Time.time - 1f && timeFlashPrev2 > Time.time - 1f && timeFlashPrev3 > Time.time - 1f ))
            return;

        // The history is shifted only when a flash is actually created, so skipped calls do not
        // extend the blocking window.
        timeFlashPrev3 = timeFlashPrev2;
        timeFlashPrev2 = timeFlashPrev1;
        timeFlashPrev1 = Time.time;
        

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( World.instance.GetStageCenter() );

		e.frameSizePixels = new Vector2i( 32, 32 );
		// A 32-pixel frame scaled by 100 spans 3200 pixels around the stage centre, so one static
		// frame covers the screen for 0.06 seconds.
		e.scale = 100f;
		e.duration = 0.06f;
		e.animSpeed = 0f;

		e.endAtAnimEnd = false;

		if( black )
        {
			e.graphicName = "black";
		}
        else
        {
			e.graphicName = "white";
		}

		e.ZPosOffset = -3f;

		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
	}


    /// <summary>
    /// The first argument is stored as position data together with parentPlayerIndex. No layer is
    /// assigned here.
    /// </summary>
    public void CreateSpecialReadyEffect( Vector2f offset, int parent )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( offset );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 30f * 1;

		e.endAtAnimEnd = true;

		e.graphicName = "spark";
		e.parentPlayerIndex = parent;

		ent.ApplyEffectData( e, false );
	}


    public void CreateTeleportStartEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 24f * 1;

		e.scale = 1.2f;
		e.endAtAnimEnd = true;
		e.layer =  Layer.INFRONT_GAMEPLAY;

		e.graphicName = "gridStart1";
		ent.ApplyEffectData( e, false );
	}


    public void CreateTeleportLeaveEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 24f * 1;

		e.scale = 0.7f;
		e.endAtAnimEnd = true;
		e.graphicName = "gridLeave";

		ent.ApplyEffectData( e, false );
	}


    public void CreateTeleportArriveEffect( Vector2f pos, Vector2f dir )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		// Random.Range with int arguments excludes the upper bound, so the rotation is a whole
		// angle from 160 to 199.
		e.rotation = UnityEngine.Random.Range( 160, 200 );
		e.animSpeed = 24f * 1;

		e.scale = 1.1f;
		e.endAtAnimEnd = true;
		e.graphicName = "gridArrive";

		ent.ApplyEffectData( e, false );

		// Every arrive effect also spawns a trail, so the call uses two pool slots.
		CreateTeleportArriveEffectTrail( pos, dir );
	}


    public void CreateTeleportArriveEffectTrail( Vector2f pos, Vector2f dir )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 350, 256 );
		// An exactly vertical direction rotates the trail and pushes it 150 pixels against the
		// movement: up gives 270 with -150 y, and anything else gives 90 with +150 y. A zero
		// vector also takes that second branch. A non-zero x only shifts the trail 150 pixels
		// toward the sign of x, without rotation.
		if( dir.x == 0 )
        {
			if( dir.y > 0 )
            {
				e.rotation = 270;
				e.offsetPixels = new Vector2i( 0, -150 );
			}
            else
            {
				e.rotation = 90;
				e.offsetPixels = new Vector2i( 0, 150 );
			}
		}
        else if( dir.x > 0 )
        {
			e.offsetPixels = new Vector2i( 150, 0 );
		}
        else
        {
			e.offsetPixels = new Vector2i( -150, 0 );
		}

		e.animSpeed = 30f * 1;

		e.scale = 1f;
		e.endAtAnimEnd = true;
		e.graphicName = "gridTrail";
		e.layer = Layer.BEHIND_GAMEPLAY;

		ent.ApplyEffectData( e, false );
	}


    public void CreateTwistEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 200, 200 );
		e.endAtAnimEnd = true;
        e.animSpeed = 24;
		e.scale = 0.6f;
		e.graphicName = "diceSuper";
		e.layer = Layer.INFRONT_GAMEPLAY;
        e.isSpecialAbilityEffect = true;

		ent.ApplyEffectData( e, false );
	}


    public void CreateWaterEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 300, 300 );
		e.endAtAnimEnd = true;
        e.rotation = UnityEngine.Random.Range( 0, 360 );
		e.animSpeed = 45;
		e.scale = 0.5f;
		e.graphicName = "bubblePop";
		e.layer = Layer.INFRONT_GAMEPLAY;
        e.isSpecialAbilityEffect = true;

		ent.ApplyEffectData( e, false );
	}


    public void CreateSpecialShockwaveEffect( Vector2f pos )
    {
        if (noEffects)
            return;

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

        e.active = true;
        e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 256, 256 );
        e.endAtAnimEnd = true;
        e.animSpeed = 20;
        e.scale = 1.5f;
        e.graphicName = "specialShockwave";
        e.layer = Layer.BEHIND_GAMEPLAY;
        e.isSpecialAbilityEffect = true;

        ent.ApplyEffectData( e, false );
    }


    public void CreateBubblePopEffect( Vector2f pos ) {
        if (noEffects)
            return;

        EffectEntity ent = GetSpareEffect();
        EffectData e = new EffectData();

        e.active = true;
        e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 300, 300 );
        e.endAtAnimEnd = true;
        e.animSpeed = 20;
        e.scale = 1.3f;
        e.graphicName = "bubblePop";
        e.layer = Layer.INFRONT_GAMEPLAY;
        e.isSpecialAbilityEffect = true;

        ent.ApplyEffectData( e, false );
    }


    public void CreateCandySplash( Vector2f pos, Side side, bool warpPowerup = false )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

        int offset;
        // The warp-powerup variant uses its own sheet, speed, frame size and a 30-pixel offset.
        // Candy uses 32 pixels.
        if( warpPowerup )
        {
            offset = 30;
			e.graphicName = "warpPowerup";
			e.animSpeed = 30;
            e.frameSizePixels = new Vector2i( 300, 200 );
		} 
        else
        {
            offset = 32;
            e.graphicName = "candySplash";
			e.animSpeed = 60;
            e.frameSizePixels = new Vector2i( 192, 192 );
        }
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;

		e.scale = 0.65f;
		e.isSpecialAbilityEffect = true;

		// RIGHT and LEFT shift the effect horizontally and set the heading. DOWN rotates it by 270
		// and shifts it down. Any other side, UP included, rotates it by 90 and shifts it up.
		if( side == Side.RIGHT ) {
            
			e.offsetPixels = new Vector2i( offset, 0 );
			e.heading = Side.RIGHT;
		}
        else if( side == Side.LEFT )
        {
			e.offsetPixels = new Vector2i( -offset, 0 );
			e.heading = Side.LEFT;
		}
        else if( side == Side.DOWN )
        {
			e.offsetPixels = new Vector2i( 0, -offset );
			e.rotation = 270;
		}
        else
        {
			e.offsetPixels = new Vector2i( 0, offset );
			e.rotation = 90;
		}
            
        if( !warpPowerup ) { //is candy
            // Assigned on the entity before ApplyEffectData. These 18 entries play frames 0 to 9
            // with some frames repeated; frames 1 and 5, for example, appear three times.
            ent.customAnimFramesList = new List<int>(){
                0,0,1,1,1,2,2,
                3,4,5,5,5,
                6,6,7,7,8,
                9
            };
        }

		ent.ApplyEffectData( e, false );
	}


    /// <summary>
    /// Plays the candy-splash sheet with the same custom frame order. The offset comes from the
    /// frame width instead of a literal.
    /// </summary>
    public void CreateWarpEffect( Vector2f pos, Side side )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 192, 192 );
        e.animSpeed = 60;
		e.endAtAnimEnd = true;
        e.graphicName = "candySplash";
		e.layer = Layer.INFRONT_GAMEPLAY;

		e.scale = 0.65f;
		e.isSpecialAbilityEffect = true;

        // Integer division: 192 / 6 = 32, the same value CreateCandySplash uses for candy.
        int offset = e.frameSizePixels.x / 6;

		if(side == Side.RIGHT)
        {
			e.offsetPixels = new Vector2i( offset, 0 );
			e.heading = Side.RIGHT;
		}
		else if( side == Side.LEFT )
        {
			e.offsetPixels = new Vector2i( -offset, 0 );
			e.heading = Side.LEFT;
		}
        else if( side == Side.DOWN )
        {
			e.offsetPixels = new Vector2i( 0, -offset );
			e.rotation = 270;
		}
        else
        {
			e.offsetPixels = new Vector2i( 0, offset );
			e.rotation = 90;
		}

        ent.customAnimFramesList = new List<int>(){
            0,0,1,1,1,2,2,
            3,4,5,5,5,
            6,6,7,7,8,
            9
        };

		ent.ApplyEffectData( e, false );
	}


    public void CreateBiteEffect( Vector2f pos, Team team )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );
            
		e.frameSizePixels = new Vector2i( 256, 256 );

		e.animSpeed = 30;
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.velocity = new Vector2f( 0, 0 );
            
		e.graphicName = "bite" + Assets.GetTeamColorPostfix( team );
		e.isSpecialAbilityEffect = true;

		ent.ApplyEffectData( e, false );
	}


    public void CreateSpitEffect( Vector2f pos, Team team )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );
            
		e.frameSizePixels = new Vector2i( 300, 300 );

		e.animSpeed = 30;
		e.endAtAnimEnd = true;
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.velocity = new Vector2f( 0, 0 );
            
		e.graphicName = "hitEffect2" + Assets.GetTeamColorPostfix( team );
		e.isSpecialAbilityEffect = true;

		ent.ApplyEffectData( e, false );
	}


    /// <summary>
    /// A looping effect that ends after the caller's duration, converted from floatf to float. It
    /// is flagged as a special-ability effect, so ClearSpecialAbilityEffects removes it.
    /// </summary>
    public void CreateBossSpecialEffect( Vector2f pos, floatf duration )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

        e.frameSizePixels = new Vector2i( 192, 192 );
		e.animSpeed = 17f * 1;

		e.endAtAnimEnd = false;
        e.duration = (float)duration;
		e.graphicName = "bossSpecial";
		e.layer = Layer.INFRONT_GAMEPLAY;
		e.loopAnim = true;
        e.isSpecialAbilityEffect = true;

		ent.ApplyEffectData( e, false );
	}


    public void CreateExpressEffect( string state, Vector2f pos, int playerIndex )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );
        e.parentPlayerIndex = playerIndex;

        // Maps the four known state strings to graphics. Any other state returns after a spare
        // entity has already been fetched; that entity stays inactive, but the pool may have grown
        // by one.
        if(state == "EXPRESS_MISTAKE")
            e.graphicName = "expressMistake";
		else if(state == "EXPRESS_CHALLENGE" )
			e.graphicName = "expressChallenge";
		else if(state == "EXPRESS_SURPRISE" )
			e.graphicName = "expressSurprise";
		else if(state == "EXPRESS_COMPLIMENT" )
			e.graphicName = "expressCompliment";
        else
            return;

		e.frameSizePixels = new Vector2i( 524, 262 );
        e.animSpeed = 20;
		e.loopAnim = false;
        e.endAtAnimEnd = false;
        e.duration = 1.2f;
        e.layer = Layer.INFRONT_GAMEPLAY;
        e.velocity = new Vector2f( 0, 0 );
        e.scale = 0.5f;

		ent.ApplyEffectData( e, false );
	}


    /// <summary>
    /// A score popup tied to the player through parentPlayerIndex that lasts 2.5 seconds. When
    /// leading is true, a crown with the same lifetime is added above it.
    /// </summary>
    public void CreatePlusPointEffect( Vector2f pos, int playerIndex, bool leading )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 180, 486 );

        e.offsetPixels = new Vector2i( 0, 60 ); 
		e.animSpeed = 14;

		e.endAtAnimEnd = false;
		e.duration = 2.5f;
		e.graphicName = "plusPoint";
        e.parentPlayerIndex = playerIndex;
		e.layer = Layer.INFRONT_GAMEPLAY;

		e.scale = 0.3f;

		ent.ApplyEffectData( e, false );

        if( leading ){
			CreateCrownEffect( pos, playerIndex );
		}
    }


    void CreateCrownEffect( Vector2f pos, int playerIndex )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		// The crown is a static frame (animSpeed 0) placed 160 pixels above the popup position and
		// tied to the same player.
		e.SetPositionData( pos + Vector2f.up * 160 * World.FPIXEL_SIZE );

		e.frameSizePixels = new Vector2i( 32, 32 );

		e.animSpeed = 0; 

		e.endAtAnimEnd = false;
		e.duration = 2.5f;
		e.graphicName = "crown";
		e.parentPlayerIndex = playerIndex;
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
    }


    public void CreatePerfectHijackEffect( Vector2f pos, int playerIndex )
    {
    }


    public void CreateWallHitEffect( Vector2f pos, bool smallEffect = false )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		// Both branches give 512; only the graphic name below depends on smallEffect.
		int size = smallEffect ? 512 : 512;

		e.frameSizePixels = new Vector2i( size, size );
		e.scale = 0.5f;
		e.animSpeed = 20f * 1;
		e.endAtAnimEnd = true;

		if( smallEffect ){
			e.graphicName = "hitEffectDustSmall";
		} else {
			e.graphicName = "hitEffectDust";
		}

		ent.ApplyEffectData( e, false );
    }


    /// <summary>
    /// The hit flash uses the same rotation and offset method with OFFSET 156. It is drawn with a
    /// positive ZPosOffset, unlike the flash and impact overlays.
    /// </summary>
    public void CreateKillPlayerEffect( Vector2f pos, Vector2f hitDirection, floatf speed )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		const int OFFSET = 156;
		hitDirection = hitDirection.normalized;
		hitDirection.y *= -1;

		float rot = Math.DirectionToAngle( hitDirection ) - 90;
		int xOff = ( int )( OFFSET * -hitDirection.x );
		int yOff = ( int )( OFFSET * -hitDirection.y );

		e.frameSizePixels = new Vector2i( 512, 386 );
		e.offsetPixels = new Vector2i( xOff, yOff );
		e.animSpeed = 18;
		e.endAtAnimEnd = true;
		e.rotation = rot;

		e.ZPosOffset = 1f;

		e.graphicName = "getHitEffect";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );

		// Compares the raw speed against 100, with no FPIXEL scaling. A kill at that speed or
		// above also triggers the impact effect, which in turn requests a black flash.
		if( speed >= 100 )
        {
			CreateImpactEffect( pos );
		}
	}


    /// <summary>
    /// Same direction math as the other directional effects, with a small 25-pixel offset against
    /// the hit direction.
    /// </summary>
    public void CreateGetHitEffect( Vector2f pos, Vector2f hitDirection, floatf speed )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		const int OFFSET = 25;
		hitDirection = hitDirection.normalized;
		hitDirection.y *= -1;
		hitDirection.x *= 1;

		float rot = Math.DirectionToAngle( hitDirection ) - 90;

		int xOff = ( int )( OFFSET * -hitDirection.x );
		int yOff = ( int )( OFFSET * -hitDirection.y );

		e.frameSizePixels = new Vector2i( 400, 256 );
		e.offsetPixels = new Vector2i( xOff, yOff );
		e.animSpeed = 20f * 1;
		e.endAtAnimEnd = true;
		e.rotation = rot;

		e.graphicName = "getDamageEffect";
		e.layer = Layer.INFRONT_GAMEPLAY;

		ent.ApplyEffectData( e, false );
	}


    public void CreateImpactEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		// The black flash is requested first but may be suppressed by mayFlicker or the flash rate
		// limit. The impact frame below is created either way.
		CreateFlashEffect( true );

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 1024, 1024 );
		e.offsetPixels = new Vector2i( -72, -25 );
		e.duration = 0.06f;
		e.animSpeed = 0f;
		e.endAtAnimEnd = false;
		e.graphicName = "impactEffect";
		e.layer = Layer.INFRONT_GAMEPLAY2;

		e.ZPosOffset = -3.3f;
		// Each of the first three quarters of the random range picks 90, 180 or 270. Values of
		// 0.75 and above leave the rotation unassigned here.
		float r = UnityEngine.Random.value;
		if( r < 0.25f )
			e.rotation = 90;
		else if( r < 0.5f )
			e.rotation = 180;
		else if( r < 0.75f )
			e.rotation = 270;

		ent.ApplyEffectData( e, false );
	}


    public void CreateSoundWaveEffect( Vector2f pos, float angle, bool mini )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 256, 256 );
		e.endAtAnimEnd = true;
		e.animSpeed = 30;
		e.graphicName = "sonataSoundwave";
        // The mini variant replaces the speed, frame size and graphic, and adds a growth rate of 8
        // through scaleSpeed.
        if( mini )
        {
            e.animSpeed = 16;
            e.scaleSpeed = 8;
			e.frameSizePixels = new Vector2i( 128, 128 );
			e.graphicName = "sonataSoundwaveMini";
		}

		e.layer = Layer.INFRONT_GAMEPLAY;
		e.rotation = angle;

		ent.ApplyEffectData( e, false );
	}


    public void CreateParryEndEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );
            
		e.scale = 1;
		e.frameSizePixels = new Vector2i( 256, 256 );
		e.animSpeed = 24;
		e.endAtAnimEnd = true;
		e.loopAnim = false;
		e.layer = Layer.BEHIND_GAMEPLAY;

		e.graphicName = "parryEnd";
		ent.ApplyEffectData( e, false );
	}


    public void CreateSmokeEffect( Vector2f pos )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		// Adds up to 8 pixels of jitter on each axis: -8 + value * 16 covers -8 to 8. A random
		// value of 0.25, for example, gives -4 pixels.
		e.SetPositionData( pos + new Vector2f( -8 + UnityEngine.Random.value * 16, -8 + UnityEngine.Random.value * 16 ) * World.FPIXEL_SIZE );

		e.frameSizePixels = new Vector2i( 128, 128 );
		e.animSpeed = 30f * 1;

		e.endAtAnimEnd = true;
		e.graphicName = "smoke";
		e.layer = Layer.INFRONT_GAMEPLAY;
		// Each velocity component is random in -1 to 1, times FPIXEL_SIZE, so smoke puffs drift in
		// scattered directions.
		e.velocity = new Vector2f( -1 + UnityEngine.Random.value * 2, -1 + UnityEngine.Random.value * 2 ) * World.FPIXEL_SIZE;

		ent.ApplyEffectData( e, false );
	}


    public void CreateBallAppearEffect( Vector2f pos, Team team )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 400, 300 );
        e.scale = 0.7f;
		e.animSpeed = 24f * 1;

		e.endAtAnimEnd = true;
		e.layer = Layer.BEHIND_GAMEPLAY;

		e.graphicName = "ballAppear" + Assets.GetTeamColorPostfix( team );
		ent.ApplyEffectData( e, false );
	}


    public void CreateDeadBallEffect( Vector2f pos, floatf xVelocity, BallType ballType ) {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

        // The ball type picks the frame size and sheet; any type other than BIG or BEACH uses the
        // plain 100-pixel dead ball.
        if( ballType == BallType.BIG ){
            e.frameSizePixels = new Vector2i( 128, 128 );
            e.graphicName = "deadBigBall";
        } else if( ballType == BallType.BEACH ){
			e.frameSizePixels = new Vector2i( 64, 64);
			e.graphicName = "deadBeachBall";
		} else {
			e.frameSizePixels = new Vector2i( 100, 100 );
			e.graphicName = "deadBall";
		}
		e.animSpeed = 20;

		e.endAtAnimEnd = false;

		// A zero or negative x velocity counts as LEFT.
		e.heading = xVelocity > 0 ? Side.RIGHT : Side.LEFT;
	
		e.gravity = 39 * World.FPIXEL60_SIZE;
		e.rotateSpeed = 0;


		// Velocity
		floatf thrust = floatf.Clamp( floatf.Abs( xVelocity ), 10 * World.FPIXEL60_SIZE, 25 * World.FPIXEL60_SIZE );

		// The thrust is the magnitude of xVelocity clamped to 10 to 25 FPIXEL60 units. The ball
		// flies against the incoming direction: an xVelocity of 40 units gives -25, and 0 gives
		// +10.
		e.velocity.x = thrust * ( xVelocity > 0 ? -1f : 1f );
			
		e.velocity.y = 3 * World.FPIXEL60_SIZE;

		e.flySpeed = 20 * World.FPIXEL60_SIZE;

		e.loopAnim = true;
		e.createsSmoke = true;

		e.deacc = 9 * World.FPIXEL60_SIZE;

		e.layer = Layer.INFRONT_GAMEPLAY;
		ent.ApplyEffectData(e, false);
	}


    /// <summary>
    /// A looping effect ended by the caller's duration. ClearGrabFailEffects finds it again through
    /// the "grabFail" graphic name.
    /// </summary>
    public void CreateGrabFailEffect( Vector2f pos, floatf duration )
    {
        if (noEffects)
            return;

		EffectEntity ent = GetSpareEffect();
		EffectData e = new EffectData();

		e.active = true;
		e.SetPositionData( pos );

		e.frameSizePixels = new Vector2i( 128, 128 );
		e.loopAnim = true;
		e.endAtAnimEnd = false;
		e.animSpeed = 30;
		e.graphicName = "grabFail";
		e.layer = Layer.INFRONT_GAMEPLAY;

		e.duration = ( float )duration;
		ent.ApplyEffectData( e, false );
	}
}
