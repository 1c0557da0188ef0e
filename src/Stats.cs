/*
 * Keeps a cache of the local user's stats, a cache per opponent and a lifecycle state, and
 * declares virtual hooks to initialize, download, read, change and upload stats. The base versions
 * do nothing or return -1, so the real behaviour lives in a subclass, and Create always returns a
 * Steam_Stats instance. Subclasses move currentState through its values and report the end of
 * initialization through OnStatsInitializedWrapper. IsInitialized reads that state, and Disable
 * sets it back to notInitialized. Static helpers map a character to its stat IDs and sort IDs into
 * global or not by their enum name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Stats
{
	/// <summary>
	/// none is the starting value of currentState. IsInitialized counts none, notInitialized and
	/// initializing as not initialized, and ready, pullingStat and pushingStat as initialized.
	/// </summary>
	public enum State
	{
		none = -1,
		notInitialized = 0,
		initializing = 1,
		ready = 2,
		pullingStat = 3,
		pushingStat = 4
	}

	/// <summary>
	/// One cached entry, pairing a stat ID with its 64-bit value.
	/// </summary>
	public class Stat
	{
		public StatID statID;

		public long value;

		public Stat(StatID id, long val)
		{
			statID = id;
			value = val;
		}
	}

	public delegate void OnStatsInitializedHandle(bool success);

	protected State currentState = State.none;

	protected Dictionary<StatID, Stat> statsCache = new Dictionary<StatID, Stat>();

	/// <summary>
	/// Keyed by the opponent's user ID. Each entry is that user's own StatID-to-Stat map, kept
	/// apart from the local user's statsCache.
	/// </summary>
	protected Dictionary<string, Dictionary<StatID, Stat>> opponentsStatsCache = new Dictionary<string, Dictionary<StatID, Stat>>();

	public event OnStatsInitializedHandle OnStatsInitialized;

	protected List<Stat> statsQueue = new List<Stat>();

	protected Dictionary<StatID, Stat> prevStatsCache;

	protected bool refreshLocalCacheAfterInit;

	/// <summary>
	/// A C# event can be raised only from its declaring class, so subclasses call this method
	/// instead. The null check avoids a NullReferenceException when nothing has subscribed.
	/// </summary>
	protected void OnStatsInitializedWrapper(bool success)
	{
		if (OnStatsInitialized != null)
		{
			OnStatsInitialized(success);
		}
	}

	public State CurrentState => currentState;

	public bool IsInitialized
	{
		get
		{
			// Comparing with 0 tests for notInitialized. For example, ready and pullingStat give
			// true, while initializing gives false.
			if (currentState != 0 && currentState != State.initializing)
			{
				return currentState != State.none;
			}
			return false;
		}
	}

	public static bool IsStatGlobal(StatID statID)
	{
		// The test runs on the enum member's name and is case-sensitive: global_NumMatchesWon_KID
		// gives true, and numMatchesWon_KID gives false.
		return statID.ToString().Contains("global_");
	}

	public static StatID[] GetCharacterStatIDs(Character character)
	{
		// The slot order is fixed: 0 to 2 hold the user's played, won and lost counts, and 3 to 5
		// hold the global played, won and lost counts.
		StatID[] result = new StatID[6];
		switch (character)
		{
		// RANDOM fills only slots 0 to 3, so slots 4 and 5 keep the default StatID value.
		case Character.RANDOM:
			result[0] = StatID.numMatchesPlayed_RANDOM;
			result[1] = StatID.numMatchesWon_RANDOM;
			result[2] = StatID.numMatchesLost_RANDOM;
			result[3] = StatID.global_NumMatchesPlayed_RANDOM;
			break;
		case Character.KID:
			result[0] = StatID.numMatchesPlayed_KID;
			result[1] = StatID.numMatchesWon_KID;
			result[2] = StatID.numMatchesLost_KID;
			result[3] = StatID.global_NumMatchesPlayed_KID;
			result[4] = StatID.global_NumMatchesWon_KID;
			result[5] = StatID.global_NumMatchesLost_KID;
			break;
		case Character.ROBOT:
			result[0] = StatID.numMatchesPlayed_ROBOT;
			result[1] = StatID.numMatchesWon_ROBOT;
			result[2] = StatID.numMatchesLost_ROBOT;
			result[3] = StatID.global_NumMatchesPlayed_ROBOT;
			result[4] = StatID.global_NumMatchesWon_ROBOT;
			result[5] = StatID.global_NumMatchesLost_ROBOT;
			break;
		case Character.CANDY:
			result[0] = StatID.numMatchesPlayed_CANDY;
			result[1] = StatID.numMatchesWon_CANDY;
			result[2] = StatID.numMatchesLost_CANDY;
			result[3] = StatID.global_NumMatchesPlayed_CANDY;
			result[4] = StatID.global_NumMatchesWon_CANDY;
			result[5] = StatID.global_NumMatchesLost_CANDY;
			break;
		case Character.BOOM:
			result[0] = StatID.numMatchesPlayed_BOOM;
			result[1] = StatID.numMatchesWon_BOOM;
			result[2] = StatID.numMatchesLost_BOOM;
			result[3] = StatID.global_NumMatchesPlayed_BOOM;
			result[4] = StatID.global_NumMatchesWon_BOOM;
			result[5] = StatID.global_NumMatchesLost_BOOM;
			break;
		case Character.CROC:
			result[0] = StatID.numMatchesPlayed_CROC;
			result[1] = StatID.numMatchesWon_CROC;
			result[2] = StatID.numMatchesLost_CROC;
			result[3] = StatID.global_NumMatchesPlayed_CROC;
			result[4] = StatID.global_NumMatchesWon_CROC;
			result[5] = StatID.global_NumMatchesLost_CROC;
			break;
		case Character.PONG:
			result[0] = StatID.numMatchesPlayed_PONG;
			result[1] = StatID.numMatchesWon_PONG;
			result[2] = StatID.numMatchesLost_PONG;
			result[3] = StatID.global_NumMatchesPlayed_PONG;
			result[4] = StatID.global_NumMatchesWon_PONG;
			result[5] = StatID.global_NumMatchesLost_PONG;
			break;
		case Character.BOSS:
			result[0] = StatID.numMatchesPlayed_BOSS;
			result[1] = StatID.numMatchesWon_BOSS;
			result[2] = StatID.numMatchesLost_BOSS;
			result[3] = StatID.global_NumMatchesPlayed_BOSS;
			result[4] = StatID.global_NumMatchesWon_BOSS;
			result[5] = StatID.global_NumMatchesLost_BOSS;
			break;
		case Character.COP:
			result[0] = StatID.numMatchesPlayed_COP;
			result[1] = StatID.numMatchesWon_COP;
			result[2] = StatID.numMatchesLost_COP;
			result[3] = StatID.global_NumMatchesPlayed_COP;
			result[4] = StatID.global_NumMatchesWon_COP;
			result[5] = StatID.global_NumMatchesLost_COP;
			break;
		case Character.ELECTRO:
			result[0] = StatID.numMatchesPlayed_ELECTRO;
			result[1] = StatID.numMatchesWon_ELECTRO;
			result[2] = StatID.numMatchesLost_ELECTRO;
			result[3] = StatID.global_NumMatchesPlayed_ELECTRO;
			result[4] = StatID.global_NumMatchesWon_ELECTRO;
			result[5] = StatID.global_NumMatchesLost_ELECTRO;
			break;
		case Character.SKATE:
			result[0] = StatID.numMatchesPlayed_SKATE;
			result[1] = StatID.numMatchesWon_SKATE;
			result[2] = StatID.numMatchesLost_SKATE;
			result[3] = StatID.global_NumMatchesPlayed_SKATE;
			result[4] = StatID.global_NumMatchesWon_SKATE;
			result[5] = StatID.global_NumMatchesLost_SKATE;
			break;
		// Any character not listed logs an error and gets null, so callers must check the result
		// before they index it.
		default:
			Debug.LogError($"No Stats found for character [{character}]!");
			result = null;
			break;
		}
		return result;
	}

	public static Stats Create()
	{
		return new Steam_Stats();
	}

	public virtual void Init(string currentUserID)
	{
	}

	public virtual void DownloadStatsForOpponent(string userID)
	{
	}

	public virtual void ClearCachedStatsForOpponent(string userID)
	{
	}

	/// <summary>
	/// The base class returns -1 as its no-value result, and GetStatValueForUser does the same.
	/// </summary>
	public virtual long GetStatValue(StatID stat)
	{
		return -1L;
	}

	public virtual long GetStatValueForUser(string userID, StatID stat)
	{
		return -1L;
	}

	public virtual void SetStatValue(StatID stat, long newValue)
	{
	}

	public virtual void IncrementStatValue(StatID stat)
	{
	}

	public virtual void UploadCachedStatsToServer(bool refreshLocalCacheAfterUpload, bool uploadGlobalStats)
	{
	}

	public virtual void Debug_LogStats(Dictionary<StatID, Stat> cache)
	{
	}

	/// <summary>
	/// Sets the state back to notInitialized, so IsInitialized reads false until a subclass moves
	/// the state forward again.
	/// </summary>
	public virtual void Disable()
	{
		currentState = State.notInitialized;
	}
}
