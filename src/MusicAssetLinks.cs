using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which music clip (by name, in the music bundle) plays for each track, with its loop: x the loop
/// start, y the loop end in seconds (0 or less: the clip's end).
/// </summary>
public class MusicAssetLinks : ScriptableObject
{
	[Serializable]
	public class MusicAsset
	{
		public AudioTrack audioTrack;
		public string audioClipName;
		public Vector2 LoopData;
	}

	public List<MusicAsset> musicAssets = new List<MusicAsset>();

	public MusicAsset GetAudioTrackLinks(AudioTrack audioTrack)
	{
		foreach (MusicAsset musicAsset in musicAssets) {
			if (musicAsset.audioTrack == audioTrack) {
				return musicAsset;
			}
		}
		Debug.LogWarning("No music for " + audioTrack);
		return new MusicAsset { audioTrack = audioTrack, audioClipName = audioTrack.ToString() };
	}
}
