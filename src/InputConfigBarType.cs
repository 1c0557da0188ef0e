/*
 * Six input config bar types, numbered 0 to 5.
 */
using UnityEngine;


public enum InputConfigBarType : int
{
	ACTION			= 0,
	TITLES			= 1,
	BUTTON1			= 2,
	BUTTON2			= 3,
	MOVEMENT		= 4,
	EMPTY			= 5
}
