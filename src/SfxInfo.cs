/*
 * Describes one sound effect and plays it on a given AudioSource, loading its clip from a bundle
 * on first use. Play sets the stereo pan from x for 3D sounds, an optional pitch between 0.95 and
 * 1.05, and the volume from GetVolume; VoiceInfo overrides that along with Preload.
 */
using UnityEngine;

public class SfxInfo
{
	public Sfx sfx;
	protected AudioClip[] audioClips;
	protected bool useSync;
	protected bool is3d;
	protected bool pitchVar;
	protected bool isLoaded;
	protected string audioFile;

	protected BundleType bundleType; //only used for preloading
	
	protected SfxInfo(bool _useSync, bool _is3d, bool _pitchVar)
	{
		useSync = _useSync;
		is3d = _is3d;
		pitchVar = _pitchVar;
		bundleType = BundleType.NONE;
	}

	public SfxInfo(Sfx _sfx, BundleType _bundleType, string _audioFile, bool _useSync, bool _is3d, bool _pitchVar) : this(_useSync, _is3d, _pitchVar)
	{
		sfx = _sfx;
		bundleType = _bundleType;
		audioFile = _audioFile;
	}

	/// <summary>
	/// Loads at most once; later calls return false and leave audioClips as it is.
	/// </summary>
	public virtual bool Preload()
	{
		if (isLoaded)
			return false;

		audioClips = new AudioClip[1];
		audioClips[0] = Assets.LoadFromBundle<AudioClip>(bundleType, audioFile);

		isLoaded = true;
		return true;
	}

	int GetAudioClipIndex()
	{
		if (audioClips.Length == 1)
			return 0;
		// Random.Range with ints excludes the upper bound, so every clip can be picked.
		return Random.Range(0, audioClips.Length);
	}

	public virtual float GetVolume()
	{
		return AudioHandler.volumeSfx;
	}

	public virtual bool Play(AudioSource audioSource, Vector2f pos)
	{
		Preload();
		if (audioClips.Length == 0)
			return false; //can't play even if preloading failed
		
		float pan;
		if (is3d)
		{
			// x is divided by half of a 1280-pixel width, so x at 320 pixels gives 0.5; the result
			// is clamped to -1..1 and scaled by maxStereoPan.
			pan = (float)pos.x / (1280f * World.PIXEL_SIZE * 0.5f);
			pan = Mathf.Clamp(pan, -1, 1);
			pan = AudioHandler.instance.maxStereoPan * pan;
		}
		else
			pan = 0;
		
		float pitch;
		if (pitchVar)
			pitch = Random.Range(0.95f, 1.05f);
		else
			pitch = 1;

		int i = GetAudioClipIndex();

		audioSource.panStereo = pan;
		audioSource.pitch = pitch;
		audioSource.volume = GetVolume();
		audioSource.clip = audioClips[i];
		audioSource.time = 0;
		audioSource.Play();
		return true;
	}

	public virtual void PlayOneShot(AudioSource audioSource)
	{
		Preload();
		if (audioClips.Length == 0)
			return;
		audioSource.volume = GetVolume();
		audioSource.PlayOneShot(audioClips[GetAudioClipIndex()]);
	}

	public override string ToString()
	{
		return "SfxInfo["+sfx+"]";
	}
}
