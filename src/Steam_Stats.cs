using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's stats kept by Steam, one stat per StatID under its name. Init asks Steam for the
/// current values and caches them; changes go to the cache and a queue, and the upload writes the
/// queue to Steam and stores it. Global stats are uploaded only when asked for. An opponent's stats
/// are asked for by user ID and cached apart.
/// </summary>
public class Steam_Stats : Stats
{
	private Steamworks.Callback<Steamworks.UserStatsReceived_t> userStatsReceived;

	private Steamworks.CallResult<Steamworks.UserStatsReceived_t> opponentStatsReceived;

	public override void Init(string currentUserID)
	{
		currentState = State.initializing;
		if (Platform.current.platformInited == BusyState.FAILED)
		{
			currentState = State.notInitialized;
			OnStatsInitializedWrapper(false);
			return;
		}
		if (userStatsReceived == null)
		{
			userStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);
		}
		if (!Steamworks.SteamUserStats.RequestCurrentStats())
		{
			currentState = State.notInitialized;
			OnStatsInitializedWrapper(false);
		}
	}

	private void OnUserStatsReceived(Steamworks.UserStatsReceived_t pCallback)
	{
		if (currentState != State.initializing)
		{
			return;
		}
		bool success = pCallback.m_eResult == Steamworks.EResult.k_EResultOK;
		if (success)
		{
			statsCache.Clear();
			ReadStats(statsCache, Steamworks.SteamUserStats.GetStat);
		}
		currentState = success ? State.ready : State.notInitialized;
		OnStatsInitializedWrapper(success);
	}

	public override void DownloadStatsForOpponent(string userID)
	{
		opponentStatsReceived = Steamworks.CallResult<Steamworks.UserStatsReceived_t>.Create(OnOpponentStatsReceived);
		opponentStatsReceived.Set(Steamworks.SteamUserStats.RequestUserStats(PlatformSteam.PeerToSteam(userID)));
	}

	private void OnOpponentStatsReceived(Steamworks.UserStatsReceived_t pCallback, bool bIOFailure)
	{
		if (bIOFailure || pCallback.m_eResult != Steamworks.EResult.k_EResultOK)
		{
			return;
		}
		Dictionary<StatID, Stat> cache = new Dictionary<StatID, Stat>();
		ReadStats(cache, (string name, out int value) => Steamworks.SteamUserStats.GetUserStat(pCallback.m_steamIDUser, name, out value));
		opponentsStatsCache[PlatformSteam.SteamToPeer(pCallback.m_steamIDUser)] = cache;
	}

	private delegate bool StatReader(string name, out int value);

	/// <summary>Puts every stat the reader has, by its name, into the cache.</summary>
	private static void ReadStats(Dictionary<StatID, Stat> cache, StatReader read)
	{
		foreach (StatID statID in Enum.GetValues(typeof(StatID)))
		{
			int value;
			if (statID != StatID.none && read(statID.ToString(), out value))
			{
				cache[statID] = new Stat(statID, value);
			}
		}
	}

	public override void ClearCachedStatsForOpponent(string userID)
	{
		opponentsStatsCache.Remove(userID);
	}

	public override long GetStatValue(StatID stat)
	{
		Stat cached;
		if (!IsInitialized)
		{
			return -1L;
		}
		return statsCache.TryGetValue(stat, out cached) ? cached.value : 0L;
	}

	/// <summary>
	/// The local player's own value comes from its cache, an opponent's from the downloaded stats;
	/// -1 until they are there.
	/// </summary>
	public override long GetStatValueForUser(string userID, StatID stat)
	{
		Dictionary<StatID, Stat> cache;
		Stat cached;
		long value = -1L;
		if (userID == Platform.current.GetUserId())
		{
			value = GetStatValue(stat);
		}
		else if (opponentsStatsCache.TryGetValue(userID, out cache) && cache.TryGetValue(stat, out cached))
		{
			value = cached.value;
		}
		Debug.Log($"[Stats] {stat} of user {userID}: {value}");
		return value;
	}

	public override void SetStatValue(StatID stat, long newValue)
	{
		if (!IsInitialized)
		{
			return;
		}
		Stat cached;
		if (!statsCache.TryGetValue(stat, out cached))
		{
			cached = new Stat(stat, newValue);
			statsCache[stat] = cached;
		}
		cached.value = newValue;
		statsQueue.RemoveAll(s => s.statID == stat);
		statsQueue.Add(cached);
	}

	public override void IncrementStatValue(StatID stat)
	{
		SetStatValue(stat, GetStatValue(stat) + 1);
	}

	public override void UploadCachedStatsToServer(bool refreshLocalCacheAfterUpload, bool uploadGlobalStats)
	{
		if (!IsInitialized)
		{
			return;
		}
		currentState = State.pushingStat;
		foreach (Stat stat in statsQueue)
		{
			if (uploadGlobalStats || !IsStatGlobal(stat.statID))
			{
				Steamworks.SteamUserStats.SetStat(stat.statID.ToString(), (int)stat.value);
			}
		}
		statsQueue.Clear();
		Steamworks.SteamUserStats.StoreStats();
		// The cache already holds what was stored, so it needs no refresh afterwards.
		currentState = State.ready;
	}
}
