/*
 * Serializable array of StageBlock entries that Unity can store as one value.
 */
using System;
using UnityEngine;

[Serializable]
public struct StageBlockArrangement
{
	public StageBlock[] stageBlocks;
}
