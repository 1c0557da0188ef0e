/*
 * Voice lines for a character: each VoiceInfo loads all letter-suffixed variants of its asset from
 * the character's bundle, plays one at random at voice volume, and keeps a priority. CharVoice
 * pairs a character with a voice for use as a dictionary key.
 */
using UnityEngine;
using System.Collections.Generic;

public class VoiceInfo : SfxInfo
{
	public int prio;
	public CharVoice charVoice;

	public VoiceInfo(CharVoice _charVoice, string _assetName, int _prio, bool _useSync, bool _is3d, bool _pitchVar) : base(_useSync, _is3d, _pitchVar)
	{
		charVoice = _charVoice;
		audioFile = _assetName;
		prio = _prio;
	}

	public Character character { get { return charVoice.character; } }
	
	public override bool Preload()
	{
		if (isLoaded)
			return false;

		// Probes audioFile_a, audioFile_b and so on until one is missing, with warnings off so the
		// final miss is not logged. With hit_a and hit_b present, two clips load; with none, the
		// array is empty and Play returns false.
		List<AudioClip> audioClipList = new List<AudioClip>(4);
		char c = 'a';
		string name = audioFile + "_";
		
		while (true)
		{
			AudioClip audioClip = Assets.LoadFromBundle<AudioClip>(character, name + c, true);

			c++;
			if (audioClip == null)
				break;

			audioClipList.Add(audioClip);
		}

		audioClips = new AudioClip[audioClipList.Count];
		audioClipList.CopyTo(audioClips);

		isLoaded = true;
		return true;
	}

	public override float GetVolume()
	{
		return AudioHandler.volumeVoice;
	}

	public int GetPrio()
	{
		return prio;
	}

	public override string ToString()
	{
		return "VoiceInfo["+ charVoice.voice +" <"+ prio +">]";
	}
}

public struct CharVoice
{
	public Character character;
	public Voice voice;

	public CharVoice(Character _character, Voice _voice)
	{
		character = _character;
		voice = _voice;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;

		CharVoice o = (CharVoice)obj;
		return character == o.character && voice == o.voice;
	}

	public bool Equals(CharVoice other)
	{
		return character == other.character && voice == other.voice;
	}

	// return a hash that may collide depending on circumstances (if there are more than 20 characters)
	// it doesn't matter for what we're using it (which is creating a key for a dictionary)
	public override int GetHashCode()
	{
		// Voice 2 with character 3 gives 43; Equals still tells colliding keys apart.
		return (int)voice * 20 + (int)character;
	}
}
