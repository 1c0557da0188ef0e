/*
 * Item types 0 to 2, with NONE last at 3.
 */
using UnityEngine;


public enum ItemType : int
{
	COMMON		= 0,
	CORPSE		= 1,
	BOMB		= 2,
	NONE		= 3
}
