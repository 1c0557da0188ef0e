/*
 * Holds the per-ball state of the ball pool and copies or packs it for saving and sending; the
 * spawn point is skipped by serialization and packed only in extensive mode.
 */
using UnityEngine;
using System;

[Serializable]
public class BallHandlerData
{
	public BallData[] ballData;

	[NonSerialized] public Vector2f ballSpawnPos;

	public BallHandlerData()
	{
		ballSpawnPos = Vector2f.zero;
		ballData = new BallData[World.MAX_BALLS];
		for (int i = 0; i < World.MAX_BALLS; i++)
			ballData[i] = new BallData(BallEntity.MAX_VISUALS);
	}

	/// <summary>
	/// Copies into the existing BallData objects, keeping the ones passed to each ball in
	/// CreateBall.
	/// </summary>
	public void Load(BallHandlerData load, bool saving)
	{
		ballSpawnPos = load.ballSpawnPos;

		for (int i = 0; i < World.MAX_BALLS; i++)
			ballData[i].Load(load.ballData[i]);
	}

	public void Pack(SendableState p, bool extensive)
	{
		for (int i = 0; i < World.MAX_BALLS; i++)
		{
			p.AddHeader("Ball " + i);
			ballData[i].Pack(p, extensive);
			p.RemoveHeader();
		}

		if (extensive)
			p.AddVector2f(ballSpawnPos, "BallHandler.ballSpawnPos");
	}
}
