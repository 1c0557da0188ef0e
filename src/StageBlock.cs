/*
 * Serializable block with integer center and size, plus its scene GameObject.
 */
using System;
using UnityEngine;

[Serializable]
public struct StageBlock
{
	public int centerX;

	public int centerY;

	public int sizeX;

	public int sizeY;

	public GameObject gameObject;
}
