/*
 * Keeps a player's stocks, kills, deaths, points and team points on top of the ability state. Load
 * copies them from another snapshot, and Pack writes them as labelled ints; both then hand over to
 * the base class.
 */
using System;

[Serializable]
public class PlayerData:AbilityData
{
    public int   stocks=0;
    public int   kills=0;
    public int   deaths=0;
    public int   points=0;
    public int   teamPoints=0;

    public PlayerData(int maxVisuals) : base (maxVisuals) 
    {
        stocks=kills=deaths=0;
    }

    public override void Load(EntityData load)
    {
        // The argument must be a PlayerData, or this cast throws InvalidCastException.
        PlayerData load0=(PlayerData)load;
        stocks=load0.stocks;
        kills=load0.kills;
        deaths=load0.deaths;
        points=load0.points;
        teamPoints=load0.teamPoints;
        base.Load(load);    
    }

    public override void Pack(SendableState p, bool extensive) 
    {
        p.AddInt(stocks, "Player.stocks");
        p.AddInt(kills, "Player.kills");
        p.AddInt(deaths, "Player.deaths");
        p.AddInt(points, "Player.points");
        p.AddInt(teamPoints, "Player.teamPoints");
        base.Pack(p, extensive);
    }
}
