/*
 * Host status values, from OFFLINE at 0 to NOT_ACCEPTING_PLAYERS at 2.
 */
using UnityEngine;


public enum HostStatus : int
{
	OFFLINE					= 0,
	ACCEPTING_PLAYERS		= 1,
	NOT_ACCEPTING_PLAYERS	= 2
}
