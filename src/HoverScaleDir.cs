/*
 * Hover scale directions ALL, HOR and VERT, numbered 0 to 2.
 */
using UnityEngine;


public enum HoverScaleDir : int
{
	ALL		= 0,
	HOR		= 1,
	VERT	= 2
}
