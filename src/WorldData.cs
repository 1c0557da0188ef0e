/*
 * Holds one game world's serializable state: the data of each handler, camera data, the match
 * timer, KO camera state and achievement counters. The constructor creates every sub-object, and
 * Load then copies another instance's values into this one. Pack writes part of that state into a
 * SendableState and adds the achievement counters only when extensive is true.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldData
{
	// Handlers
	public PlayerHandlerData		playerHandlerData;
	public BallHandlerData			ballHandlerData;
	public EffectHandlerData		effectHandlerData;
	public ItemHandlerData			itemHandlerData;
	public PowerupHandlerData		powerupHandlerData;

	// Camera
	public GameCameraData			gameCameraData;

	// Game Time
	public int						timeLeft;
	public bool						isTimeRunning;

	// KO cam
	public KOCamState				koCamState;
	public floatf					KOCameraTimer;

	// Other
	public int						achLastHitter;
	public int						achKillRowCounter;
	public int						achRallyCounter;
	public int						achLastSpeed;

	/// <summary>
	/// Creates every handler and camera object up front, because Load updates them in place instead
	/// of replacing them; timeLeft and the counters start at 0.
	/// </summary>
	public WorldData()
	{
		playerHandlerData		= new PlayerHandlerData();
		ballHandlerData			= new BallHandlerData();
		effectHandlerData		= new EffectHandlerData();
		itemHandlerData			= new ItemHandlerData();
		powerupHandlerData		= new PowerupHandlerData();

		gameCameraData			= new GameCameraData();

		KOCameraTimer			= 0;
		koCamState				= KOCamState.STANDBY;
	}

	/// <summary>
	/// load must be non-null; scalar fields are copied directly, and each sub-object is updated
	/// through its own Load.
	/// </summary>
	public void Load( WorldData load, bool saving )
	{
		timeLeft				= load.timeLeft;
		isTimeRunning			= load.isTimeRunning;
		KOCameraTimer			= load.KOCameraTimer;
		koCamState				= load.koCamState;
		achLastHitter			= load.achLastHitter;
		achKillRowCounter		= load.achKillRowCounter;
		achRallyCounter			= load.achRallyCounter;
		achLastSpeed			= load.achLastSpeed;

		playerHandlerData.Load( load.playerHandlerData, saving );
		ballHandlerData.Load( load.ballHandlerData, saving );
		gameCameraData.Load( load.gameCameraData, saving );
		effectHandlerData.Load( load.effectHandlerData, saving );
		itemHandlerData.Load( load.itemHandlerData, saving );
		powerupHandlerData.Load( load.powerupHandlerData, saving );
	}

	/// <summary>
	/// Writes the timer, then player, powerup, ball and item data; camera, effect and KO camera
	/// state are not packed.
	/// </summary>
	public void Pack( SendableState p, bool extensive )
	{
		p.AddInt( timeLeft, "World.timeLeft" );
		p.AddBool( isTimeRunning, "World.isTimeRunning" );

		playerHandlerData.Pack( p, extensive );
		powerupHandlerData.Pack( p, extensive );
		ballHandlerData.Pack( p, extensive );
		itemHandlerData.Pack( p, extensive );

		if ( extensive )
		{
			p.AddInt( achLastHitter, "World.achLastHitter" );
			p.AddInt( achKillRowCounter, "World.achKillRowCounter" );
			p.AddInt( achRallyCounter, "World.achRallyCounter" );
			p.AddInt( achLastSpeed, "World.achLastSpeed" );
		}
	}
}
