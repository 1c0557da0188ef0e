/*
 * Creates one AI brain for each AI-controlled player in the match when Init runs, and keeps them
 * in a list that is the only state the other methods share. Each brain type is chosen from the
 * player's character, except that tutorial mode always uses TutorialAI. UpdateAI runs ball
 * prediction once over the whole list and then updates each brain. SubmitAIInput asks each brain
 * to submit its input, and GetAI finds a brain by player index.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIHandler : Handler {
	public static AIHandler				instance;
	/// <summary>
	/// The capacity of 4 only sets the starting size, so the list still grows if more AI players
	/// exist.
	/// </summary>
	List<PlayerAI>						playerAIList	= new List<PlayerAI>(4);

	private void Awake() {
		GameStates.CheckSingleton<AIHandler>( this, ref instance);
	}

	public override void Init( object data) {
		// Set before base.Init so the value is already in place while the base initialisation
		// runs.
		holderTypeName	= "AI";
		base.Init( data);

		// Create AI for every player
		Player.ForAllInMatch( (PlayerEntity playerEntity) => {
			if( playerEntity.player.isAI) {
				// In tutorial mode every AI player gets a TutorialAI at level 7, whatever its
				// character and aiLevel; the return only leaves this player's lambda, so later
				// players are still visited.
				if( GameSettings.current.gameMode == GameMode.TUTORIAL) {
					playerAIList.Add( new TutorialAI( playerEntity, 7));		// Level 7
					return;
				}

				switch( playerEntity.character) {
					case Character.KID:			playerAIList.Add( new KidAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.ROBOT:		playerAIList.Add( new RobotAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.CANDY:		playerAIList.Add( new CandyAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.CROC:		playerAIList.Add( new CrocAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.BOOM:		playerAIList.Add( new BoomAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.PONG:		playerAIList.Add( new PongAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.BOSS:		playerAIList.Add( new BossAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.COP:			playerAIList.Add( new CopAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.SKATE:		playerAIList.Add( new SkateAI( playerEntity, playerEntity.player.aiLevel));		break;
					case Character.ELECTRO:		playerAIList.Add( new ElectroAI( playerEntity, playerEntity.player.aiLevel));	break;
					// An unknown character is logged but still gets a KidAI, so every AI player
					// ends up with a brain.
					default:
						Debug.LogError( "No AI class known for " + playerEntity.character);
						playerAIList.Add( new KidAI( playerEntity, playerEntity.player.aiLevel));
						break;
				}
			}
		});
	}

	public void UpdateAI() {
		// With no AI players, ball prediction is skipped entirely.
		if( playerAIList.Count == 0) {
			return;
		}

		// Prediction is run once per call for the whole list, before any brain is updated.
		BallPrediction.Execute( playerAIList);
		for( int i=0; i<playerAIList.Count; i++) {
			playerAIList[i].UpdateBrain();
		}
	}

	public void SubmitAIInput() {
		foreach( var ai in playerAIList) {
			ai.SubmitInput();
		}
	}

	/// <summary>
	/// Linear search that returns the first brain whose body has this index, or null for a player
	/// without AI.
	/// </summary>
	public PlayerAI GetAI( int playerIndex) {
		foreach( var ai in playerAIList) {
			if( ai.body.playerIndex == playerIndex) {
				return ai;
			}
		}
		return null;
	}

	void OnDrawGizmos() {
		if( !World.instance.drawDebug) {
			return;
		}
		if( Camera.current != GameCamera.gameplayCam) {
			return;
		}
	}
}
