/*
 * Plain record holding one leaderboard result: a user id, a score value and a rank.
 */
using UnityEngine;

public class LeaderboardEntry {
    public string userId;
    public int value;
    public int rank;
}
