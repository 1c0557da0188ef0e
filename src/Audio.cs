/*
 * Drives all game audio from static state shared by the whole class. Init needs instance, which
 * Awake sets, and it must run before any play call because the play calls index the dictionaries
 * it fills. Init builds child sources for music, the announcer, menu sound effects and per-player
 * voices, plus two growable pools. It then maps Sfx and CharVoice values to loaded clip info.
 * Music uses two sources at scheduled DSP times, and Update chains the loop segments. During
 * rollback, player sound effects and voices are only recorded, and RollbackDone then reconciles
 * those records with what is actually sounding.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton MonoBehaviour through KoroutineBehaviour: the static members hold the audio state, and
/// the instance exists for Update, parenting and coroutines.
/// </summary>
public class AudioHandler : KoroutineBehaviour {

	/// <summary>
	/// Set by CheckSingleton in Awake. Init parents its source objects under this instance's
	/// transform, so Init fails if it runs first.
	/// </summary>
	public static AudioHandler	instance;
	
	/// <summary>
	/// When true, every announce, sfx and voice method returns at once. Music is not affected.
	/// </summary>
	public static bool	noSounds;

	//the music handler

	private static AudioSource 	audioSourceMusic1;
	private static AudioSource 	audioSourceMusic2;
	/// <summary>
	/// Picks which source Update schedules next: 0 means audioSourceMusic1, 1 means
	/// audioSourceMusic2. PlayMusic sets it to 1 because it starts on audioSourceMusic1 itself.
	/// </summary>
	private static int			activeMusicChannel = 1;
	/// <summary>
	/// The announcer uses its own source, so announcements overlap menu sounds instead of replacing
	/// them.
	/// </summary>
	private static AudioSource 	audioSourceAnnounce;
	private static AudioSource 	audioSourceSfxMenu;
	/// <summary>
	/// One source per player, indexed by player.nr, so a new voice from a player cuts off only that
	/// player's previous voice.
	/// </summary>
	private static AudioSource[]audioSourceVoicePlayers;
	/// <summary>
	/// The players' and the ball's sounds use separate pools, so each can grow on its own.
	/// </summary>
	private static AudioSourcePool	audioSourcePoolSfxPlayers;
	private static AudioSourcePool	audioSourcePoolSfxBall;
	
	/// <summary>
	/// Name of the current clip. PlayMusic skips a clip with the same name, and StopMusic resets
	/// this to empty so the same track can start again.
	/// </summary>
	private static string musicPlaying;
	/// <summary>
	/// Handle of the pending delayed-start coroutine. The coroutine's finalizer clears it.
	/// </summary>
	private static KoroutineId	kPlayMusic;
	
	//volume
	public static float volumeMaster;
	/// <summary>
	/// The volumes hold squared fractions from FracToVolume, not raw config percentages.
	/// </summary>
	public static float volumeMusic;
	public static float volumeSfx;
	public static float volumeVoice;
	/// <summary>
	/// Multiplied into volumeMusic by UpdateVolumeMusic. It is set only through SetMusicLoudness.
	/// </summary>
	public static float volumeMusicExtra;			//for extra volume handling from other sources like playerselect and endgame
	
	public static bool	audioMuted;
	
	/// <summary>
	/// While muted, the listener plays at this fraction of master: a master of 0.64 gives 0.32.
	/// </summary>
	const float	MUTE_VOLUME_FRAC = 0.5f;

	//the sfx and voice dictionaries map from the enums to the loaded data

	static Dictionary<Sfx, SfxInfo>		dictSfx;
	/// <summary>
	/// Keyed by character plus voice, so each voice type has a separate entry for each character.
	/// </summary>
	static Dictionary<CharVoice, VoiceInfo>	dictVoice;

	/// <summary>
	/// Bundle that AddSfx loads from. FillSfxList switches it partway through, so the position of
	/// an AddSfx call decides which bundle its clip comes from.
	/// </summary>
	static BundleType	addSfxBundleType;

	//data and functions to handle looped music with influences from gamelogic, for example faster game end
	static double	nextMusicLoopTime;
	/// <summary>
	/// x is the loop start and y the loop end, in clip seconds. An x above zero turns on scheduled
	/// looping, and a y of zero or less is replaced by the clip length.
	/// </summary>
	static Vector2	musicLoop;
	
	public float 	maxStereoPan = 0.6f; //0 = no stereo panning between the two most apart points on screen, 1 = full panning between left and right limit

	/// <summary>
	/// playingVoices has one entry per player. playingSfx has 20 tracking slots, filled by
	/// AudioSourcePool.PlaySfx. sfxInRollback has 20 slots for player sounds requested during
	/// rollback, with Sfx.NONE marking a free slot.
	/// </summary>
	public static PlayingVoiceInfo[]	playingVoices;
	public static PlayingSfxInfo[]		playingSfx;
	public static PlayingSfxDuringRollback[]	sfxInRollback;

	private void Awake()
	{
		GameStates.CheckSingleton(this, ref instance);
	}
	
	public static AudioSource GetSFXAudioSource()
	{
		// Returns null until Init has run.
		return audioSourceSfxMenu;
	}
	
	//we need to store the player objects because for sfx and voice handling because the active object might break
	public static void Init()
	{
		// Creates a holder object with every named source under it. The caller must run this once,
		// after Awake, because the tracking arrays and dictionaries are rebuilt on each call.
		Transform holderTransform = new GameObject("AudioSources").transform;
		holderTransform.SetParent(instance.transform);

		//music channels
		audioSourceMusic2 = AddAudioSource(holderTransform, "MusicIntro");
		audioSourceMusic1 = AddAudioSource(holderTransform, "Music");
		
		//sound channels
		audioSourceAnnounce = AddAudioSource(holderTransform, "Announce");
		
		audioSourceSfxMenu = AddAudioSource(holderTransform, "Sfx Menu");
		
		// The voice arrays are sized for four players. A player.nr of 4 or more would index past
		// the end in PlayVoice and RollbackDone.
		const int	maxPlayers = 4;
		audioSourceVoicePlayers = new AudioSource[maxPlayers];
		playingVoices = new PlayingVoiceInfo[maxPlayers];
		for (int i = 0; i < maxPlayers; ++i)
		{
			audioSourceVoicePlayers[i] = AddAudioSource(holderTransform, "Voice Player"+i);
			playingVoices[i] = new PlayingVoiceInfo(i);
		}

		// Twenty tracking slots. Sounds started while every slot is busy play but are not tracked,
		// so RollbackDone cannot stop them.
		playingSfx = new PlayingSfxInfo[20];
		for (int i = 0; i < playingSfx.Length; ++i)
		{
			playingSfx[i] = new PlayingSfxInfo();
		}
		sfxInRollback = new PlayingSfxDuringRollback[20];
		for (int i = 0; i < sfxInRollback.Length; ++i)
		{
			sfxInRollback[i] = new PlayingSfxDuringRollback();
		}
		
		// The -1 is ignored by AddAudioSourcePool. Each pool starts with four sources and grows
		// when all are busy.
		audioSourcePoolSfxPlayers = AddAudioSourcePool(holderTransform, -1, "Sfx Players");
		audioSourcePoolSfxBall = AddAudioSourcePool(holderTransform, -1, "Sfx Ball");
		
		FillSfxList();
	}

	/// <summary>
	/// Each frame, when scheduled looping is on and a music source is sounding, this schedules the
	/// next segment about one second before nextMusicLoopTime. Example with x=10, y=70, started at
	/// DSP time 100: audioSourceMusic1 plays 0–10s until 111. Once time passes 110,
	/// audioSourceMusic2 is scheduled at 111 from 10s and ends at 171. nextMusicLoopTime becomes
	/// 171 and the channel flips to 0. At 170, audioSourceMusic1 repeats the segment.
	/// </summary>
	void Update()
	{
		//music loop handling
		if (musicLoop.x > 0)
		{
			if (audioSourceMusic1.isPlaying || audioSourceMusic2.isPlaying)
			{
				//schedule next by one second to be safe
				double nowTime = AudioSettings.dspTime;
				// Scheduling ahead gives the audio thread time to start the source exactly at the
				// boundary. Without this margin the segments would not join seamlessly.
				if (nowTime+1 > nextMusicLoopTime)
				{
					//you need to activate the second audio source one second before the end of the first source to get a seamless loop
					if (activeMusicChannel == 0)
					{
						// The start offset must be set before PlayScheduled, and the scheduled end
						// time cuts playback at y even though the source has loop set.
						audioSourceMusic1.time = musicLoop.x;
						audioSourceMusic1.PlayScheduled(nextMusicLoopTime);
						audioSourceMusic1.SetScheduledEndTime(nextMusicLoopTime+musicLoop.y-musicLoop.x);
					}
					else if (activeMusicChannel == 1)
					{
						audioSourceMusic2.time = musicLoop.x;
						audioSourceMusic2.PlayScheduled(nextMusicLoopTime);
						audioSourceMusic2.SetScheduledEndTime(nextMusicLoopTime+musicLoop.y-musicLoop.x);
					}
					// Flips the channel so the source just scheduled is left alone while the other
					// one is prepared next.
					activeMusicChannel = 1 - activeMusicChannel;
					nextMusicLoopTime += (musicLoop.y - musicLoop.x);
				}
			}
		}
	}
	
	/// <summary>
	/// Reads config percentages of 0–100, scales them to 0–1 and squares them. Example: 50 gives
	/// 0.5, which gives 0.25. Master is also scaled by the platform factor and forced to 0 by the
	/// mute option. volumeSfx and volumeVoice are only stored here. Only master and music are
	/// pushed to the listener and sources.
	/// </summary>
	public static void UpdateToConfig()
	{
		volumeMaster = FracToVolume(SaveData.GetConfig(ConfigVar.VOLUME_GLOBAL) * 0.01f) * Platform.current.volumeFactor;
		volumeSfx = FracToVolume(SaveData.GetConfig(ConfigVar.VOLUME_SFX) * 0.01f);
		volumeMusic = FracToVolume(SaveData.GetConfig(ConfigVar.VOLUME_MUSIC) * 0.01f);
		volumeVoice = FracToVolume(SaveData.GetConfig(ConfigVar.VOLUME_VOICE) * 0.01f);

		if (SaveData.GetConfig(ConfigVar.VOLUME_MUTE) != 0) {
			volumeMaster = 0;
		}

		UpdateVolumeMaster();
		UpdateVolumeMusic();
	}
	
	static float FracToVolume(float f)
	{
		// Squaring gives 0→0, 0.5→0.25 and 1→1.
		return f*f;
	}

	static void	UpdateVolumeMaster()
	{
		// Master volume acts on AudioListener, so it scales every source at once.
		if (audioMuted) {
			AudioListener.volume = volumeMaster * MUTE_VOLUME_FRAC;
		}
		else {
			AudioListener.volume = volumeMaster;
		}
	}

	static void	UpdateVolumeMusic()
	{
		// Both music channels must share one volume, or the alternating loop segments would jump
		// in loudness.
		audioSourceMusic2.volume = audioSourceMusic1.volume = volumeMusic * volumeMusicExtra;
	}
	
	public static void DuckMusic(bool duck)
	{
		// Half loudness squares to 0.25 of the music volume. Passing false restores 1, which also
		// overrides any other loudness set earlier.
		SetMusicLoudness(duck ? 0.5f : 1);
	}

	//for example for the intro where the music gets louder
	public static void	SetMusicLoudness(float f)
	{
		// Squared like the config volumes: 0.75 gives 0.5625, and 0 silences the music without
		// stopping it.
		volumeMusicExtra = FracToVolume(f);
		UpdateVolumeMusic();
	}

	public static void	Mute(bool mute)
	{
		// Only the runtime flag changes. The config mute option stays separate and is applied in
		// UpdateToConfig.
		audioMuted = mute;
		UpdateVolumeMaster();
	}

	public static AudioSource AddAudioSource(Transform parent, string name)
	{
		// Each source gets its own child GameObject, so it shows by name in the hierarchy.
		GameObject newAudioSourceObject = new GameObject(name);
		newAudioSourceObject.transform.SetParent(parent);

		AudioSource newAudioSource = newAudioSourceObject.AddComponent<AudioSource>();
		
		InitAudioSource(newAudioSource);

		return newAudioSource;
	}
	
	public static void	InitAudioSource(AudioSource src)
	{
		// Sources stay silent until code plays them, and a spatial blend of 0 makes them fully 2D.
		src.playOnAwake = false;
		src.spatialBlend = 0;
	}
	
	/// <summary>
	/// Unlike AddAudioSource, all of a pool's sources are components on one shared GameObject.
	/// playerNr is not used.
	/// </summary>
	static AudioSourcePool AddAudioSourcePool(Transform parent, int playerNr, string name)
	{
		GameObject poolObject = new GameObject(name);
		poolObject.transform.SetParent(parent);
		AudioSourcePool	newPool = new AudioSourcePool(poolObject, 4);
		return newPool;
	}
	
	static void	PlayMusic(AudioTrack audioTrack)
	{
		// CHAMPTHEM is always replaced by BEVERLY_CHILLS before lookup, so no call can play the
		// former track.
		if (audioTrack == AudioTrack.CHAMPTHEM)  //erm.... not a good thing
			audioTrack = AudioTrack.BEVERLY_CHILLS;

		MusicAssetLinks.MusicAsset musicAsset = GameStates.instance.musicAssetLinks.GetAudioTrackLinks(audioTrack);
		AudioClip clip = BundleHandler.LoadFromBundle<AudioClip>(BundleType.MUSIC, musicAsset.audioClipName);
		// Passes the asset's loop data, so stage tracks can use the scheduled intro-plus-loop
		// playback.
		PlayMusic(clip, musicAsset.LoopData);
	}
	
	static void	PlayMusic(AudioClip clip, Vector2 pLoopData = new Vector2() )
	{
		//...debug stuff...
		if (DebugSettings.instance.musicOff) {
			// The debug switch blocks every music start that goes through this method.
			return;
		}
		
		// A same-named clip is skipped, so calling again while the track plays does not restart
		// it.
		if (clip == null || musicPlaying == clip.name) {
			return;
		}
		
		musicLoop = pLoopData;
		
		if (musicLoop.y <= 0) {
			// With default loop data, x=0 and y is the clip length. Update then never schedules
			// anything, and the sources' native loop repeats the whole clip.
			musicLoop.y = clip.length;
		}
		
		audioSourceMusic1.clip = audioSourceMusic2.clip = clip;
		// Native looping covers the x=0 case. With x above zero, the scheduled end times stop each
		// source instead.
		audioSourceMusic1.loop = audioSourceMusic2.loop = true;		//loop music

		activeMusicChannel = 1;
		if (Platform.current.delayMusicUntilLoaded)
		{
			// Any earlier pending start is cancelled first, so only the newest clip is started
			// once loaded.
			instance.StopKoroutine(kPlayMusic, true);
			instance.StartKoroutine(instance.KPlayMusic(), out kPlayMusic);
		}
		else
		{
			if (musicLoop.x > 0) {
				double nowTime = AudioSettings.dspTime;
				
				// The first play runs from 0 up to the loop start x, one second from now, and ends
				// exactly when Update's first segment begins at nextMusicLoopTime.
				nextMusicLoopTime = nowTime + 1 + musicLoop.x;
				audioSourceMusic1.time = 0;
				audioSourceMusic1.PlayScheduled(nowTime + 1);
				audioSourceMusic1.SetScheduledEndTime(nextMusicLoopTime);
			}
			else {
				audioSourceMusic1.Play();
			}
		}
		
		// Set even when playback is still waiting to load, so a repeat request for the same clip
		// is skipped meanwhile.
		musicPlaying = clip.name;
	}

	IEnumerator KPlayMusic()
	{
		// The finalizer clears kPlayMusic only if it still holds this coroutine's id. A newer
		// coroutine's handle is therefore not wiped when an older one ends.
		KoroutineId kId = KoroutineId.empty;
		kId = SetFinalizer(() => {
			if (kId == kPlayMusic)
				kPlayMusic.SetEmpty();
		});
		
		// Polls once per frame until the clip data is loaded, so the scheduled DSP times are
		// measured from a ready clip.
		while (audioSourceMusic1.clip.loadState != AudioDataLoadState.Loaded)
		{
			yield return null;
		}

		// Same start logic as PlayMusic's immediate branch, run after loading.
		if (musicLoop.x > 0) {
			double nowTime = AudioSettings.dspTime;
			
			nextMusicLoopTime = nowTime + 1 + musicLoop.x;
			audioSourceMusic1.time = 0;
			audioSourceMusic1.PlayScheduled(nowTime + 1);
			audioSourceMusic1.SetScheduledEndTime(nextMusicLoopTime);
		}
		else {
			audioSourceMusic1.Play();
		}
		
		// Stops itself, which runs the finalizer and clears the handle.
		StopKoroutine(kId, true);
	}
	
	public static void PlayMusicStage()
	{
		// The tutorial always uses a fixed track at full loudness.
		if (GameSettings.current.gameMode == GameMode.TUTORIAL) {
			PlayMusic(AudioTrack.DIAL_HOP);
			SetMusicLoudness(1);
			return;
		}

		AudioTrack nextMusic = AudioTrack.NONE;
		// The integer Random.Range excludes its upper bound, so it picks 0 to Length-1. An empty
		// list gives 0, the check fails, nextMusic stays NONE and the current music keeps playing.
		int ranDomAudio = Random.Range(0,BG.instance.audioTracks.Length);
		if (BG.instance.audioTracks.Length > ranDomAudio)
		{
			nextMusic = BG.instance.audioTracks[ranDomAudio];
		}
		
		if (nextMusic != AudioTrack.NONE)
		{
			PlayMusic(nextMusic);
		}
		
		// Loudness resets to 1 even when no new track started.
		SetMusicLoudness(1);
	}
	
	public static void PlayMusicMenu()
	{
		// Falls back to BEVERLY_CHILLS when the saved choice is NONE.
		AudioTrack nextMusic = SaveData.musicSelected;
		if (nextMusic == AudioTrack.NONE)
		{
			nextMusic = AudioTrack.BEVERLY_CHILLS;
		}

		SetMusicLoudness(1);

		MusicAssetLinks.MusicAsset musicAsset = GameStates.instance.musicAssetLinks.GetAudioTrackLinks(nextMusic);
		
		// Compares against the asset name before loading, so a repeat call costs no bundle load.
		if (musicPlaying == musicAsset.audioClipName)
			return;

		AudioClip clip = BundleHandler.LoadFromBundle<AudioClip>(BundleType.MUSIC, musicAsset.audioClipName);
		// No loop data is passed, so menu music always repeats the whole clip natively.
		PlayMusic(clip);
		// Overwrites the name PlayMusic stored with the asset name, which the check above compares
		// against.
		musicPlaying = musicAsset.audioClipName;
	}

	public static void PlayMusicPlayerSelection()
	{
		// PlayMusic remaps CHAMPTHEM, so this plays BEVERLY_CHILLS.
		PlayMusic(AudioTrack.CHAMPTHEM);
		SetMusicLoudness(1);
	}

	public static void PlayMusicBoss()
	{
		PlayMusic(AudioTrack.X);
		SetMusicLoudness(1);
	}

	public static void PlayMusicCredits() {
		PlayMusic(AudioTrack.AINT_NOTHIN_LIKE_A_FUNKY_BEAT);
		// Loudness 0 makes the music extra factor 0, so the credits track starts silent until
		// SetMusicLoudness raises it.
		SetMusicLoudness(0);
	}

	public static void PlayMusicInUnlock(AudioTrack track)
	{
		PlayMusic(track);
		SetMusicLoudness(1);
	}
	
	public static void PlayMusicInComic(AudioTrack track)
	{
		// Stopping first clears musicPlaying, so the same track restarts from the start instead of
		// being skipped.
		StopMusic();

		PlayMusic(track);
		SetMusicLoudness(0.75f);
	}

	public static void PlayMusic()
	{
		// Despite its name, this stops the music and also cancels a pending delayed start.
		// StopMusic alone leaves that coroutine running.
		StopMusic();
		if (Platform.current.delayMusicUntilLoaded)
		{
			instance.StopKoroutine(kPlayMusic, true);
		}
	}
	
	public static void StopMusic()
	{
		audioSourceMusic1.Stop();
		audioSourceMusic2.Stop();
		// Clearing the name lets a later PlayMusic of the same clip start.
		musicPlaying = string.Empty;
	}
	
	public static string GetCurrentMusic()
	{
		return musicPlaying;
	}

	/// <summary>
	/// Stops every non-music source, including every pooled one. Tracking slots are not reset here.
	/// </summary>
	public static void StopSfx()
	{
		audioSourceAnnounce.Stop();
		audioSourceSfxMenu.Stop();

		for (int i = 0; i < audioSourceVoicePlayers.Length; ++i)
		{
			audioSourceVoicePlayers[i].Stop();
		}
		
		for (int i = 0; i < audioSourcePoolSfxPlayers.audioSources.Count; ++i)
		{
			audioSourcePoolSfxPlayers.audioSources[i].Stop();
		}
		for (int i = 0; i < audioSourcePoolSfxBall.audioSources.Count; ++i)
		{
			audioSourcePoolSfxBall.audioSources[i].Stop();
		}
	}

	public static void PlayAnnounce(Sfx sfx)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		// The dictionary indexer throws KeyNotFoundException for any Sfx not added in FillSfxList.
		// One-shots on the announce source overlap each other.
		dictSfx[sfx].PlayOneShot(audioSourceAnnounce);
	}

	public static void	PlayAnnounce(Character character)
	{
		if (noSounds)	return;
		// Characters without an announcer line, and any added later, only log a warning.
		switch (character)
		{
			case Character.KID		: PlayAnnounce(Sfx.ANN_KID); break;
			case Character.ROBOT	: PlayAnnounce(Sfx.ANN_ROBOT); break;
			case Character.CANDY	: PlayAnnounce(Sfx.ANN_CANDY); break;
			case Character.BOOM		: PlayAnnounce(Sfx.ANN_BOOM); break;
			case Character.CROC		: PlayAnnounce(Sfx.ANN_CROC); break;
			case Character.PONG		: PlayAnnounce(Sfx.ANN_PONG); break;
			case Character.BOSS		: PlayAnnounce(Sfx.ANN_BOSS); break;
			case Character.COP		: PlayAnnounce(Sfx.ANN_COP); break;
			case Character.SKATE	: PlayAnnounce(Sfx.ANN_SKATE); break;
			case Character.ELECTRO	: PlayAnnounce(Sfx.ANN_ELECTRO); break;
			case Character.RANDOM	: PlayAnnounce(Sfx.ANN_RANDOM); break;
			default					: Debug.LogWarning("No announce audio known for " + character); break;
		}
	}
	
	public static void	PlayAnnounce(int i)
	{
		if (noSounds)	return;
		const Sfx	firstNumberSfx = Sfx.ANN_1;
		// Only 1 to 10 are announced. 0, negatives and values above 10 are ignored.
		if (i <= 0 || i > 10)
		{
			return;
		}
		// Offsets from ANN_1: i=3 selects the value two steps after ANN_1, which FillSfxList adds
		// as ANN_3.
		PlayAnnounce(firstNumberSfx + (i-1));
	}
	
	public static void PlaySfx(Sfx sfx)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		// PlayOneShot lets several menu sounds overlap on the single menu source.
		dictSfx[sfx].PlayOneShot(audioSourceSfxMenu);
	}
	
	public static void PlaySfxLooping(Sfx sfx)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		// Uses SfxInfo.Play rather than PlayOneShot, so the loop flag set afterwards acts on what
		// this call started.
		dictSfx[sfx].Play(audioSourceSfxMenu, Vector2f.zero);
		audioSourceSfxMenu.loop = true;
	}
	
	public static void StopSfxLooping()
	{
		if (noSounds)	return;
		// Only clears the flag, so the current pass of the looping sound plays to its end.
		audioSourceSfxMenu.loop = false;
	}
	
	public static void PlayMenuSfx(Sfx sfx)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		// Same routing as PlaySfxLooping without setting loop. It uses SfxInfo.Play instead of
		// PlayOneShot.
		dictSfx[sfx].Play(audioSourceSfxMenu, Vector2f.zero);
	}
	
	public static void PlaySfx(BallEntity ball, Sfx sfx)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		// Ball sounds use their own pool at the ball's position and are tracked with player number
		// -1. They bypass the rollback recording.
		audioSourcePoolSfxBall.PlaySfx(ball.GetPosition(), dictSfx[sfx], -1);
	}

	public static void PlayGetHitSfx(PlayerEntity playerEntity)
	{
		if (noSounds)	return;
		// The integer range 0–3 selects one of GET_HIT1 to GET_HIT4 by offset.
		int	ranNr = UnityEngine.Random.Range(0, 4);
		PlaySfx(playerEntity, Sfx.GET_HIT1 + ranNr);
	}
	
	public static void PlaySfx(PlayerEntity playerEntity, Sfx sfx)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		// During rollback the sound is only recorded, in the first free slot. When all 20 are
		// taken, the request is dropped. RollbackDone later decides whether it actually plays.
		if (Sync.RollingBack())
		{
			for (int i = 0; i < sfxInRollback.Length; ++i)
			{
				if (sfxInRollback[i].sfx == Sfx.NONE)
				{
					sfxInRollback[i].sfx = sfx;
					sfxInRollback[i].playerNr = playerEntity.playerIndex;
					break;
				}
			}
		}
		else
		{
			SfxInfo info = dictSfx[sfx];
			// Outside rollback the sound plays from the player pool at the entity's position, and
			// the pool records it in playingSfx.
			audioSourcePoolSfxPlayers.PlaySfx(playerEntity.GetPosition(), info, playerEntity.playerIndex);
		}
	}
	
	public static void	PlaySfxExternalSource(Sfx sfx, AudioSource audioSource)
	{
		if (noSounds)	return;
		if (sfx == Sfx.NONE)	return;
		dictSfx[sfx].PlayOneShot(audioSource);
	}

	public static void PlayVoice(PlayerEntity playerEntity, Voice voice)
	{
		if (noSounds)	return;
		if (voice == Voice.NONE)	return;
		Player player = playerEntity.player;
		Character character = player.character;
		// Challenge rules can silence one player's voice entirely, whether or not rollback is
		// running.
		if (GameStatesChallenge.SilentVoice(player.nr))
		{
			return;
		}
		
		if (Sync.RollingBack())
		{
			// Only one voice per player is kept during rollback, so each later request overwrites
			// the earlier one.
			playingVoices[player.nr].voiceInRollback = voice;
		}
		else
		{
			VoiceInfo info = dictVoice[new CharVoice(character, voice)];
			AudioSource audioSource = audioSourceVoicePlayers[player.nr];
			// The voice is recorded only when info.Play reports it started. The clip length lets
			// RollbackDone tell whether it is still sounding.
			if (info.Play(audioSource, playerEntity.GetPosition()))
			{
				PlayingVoiceInfo	p = playingVoices[player.nr];
				p.SetPlay(info.charVoice.voice, info.prio, audioSource.clip.length);
			}
		}
	}

	/// <summary>
	/// For use outside a match: always plays on player 0's voice source and is not tracked for
	/// rollback.
	/// </summary>
	public static void	PlayVoice(Character character, Voice voice)
	{
		if (noSounds)	return;
		if (voice == Voice.NONE)	return;
		VoiceInfo	info = dictVoice[new CharVoice(character, voice)];
		info.Play(audioSourceVoicePlayers[0], Vector2f.zero);
	}
	
	/// <summary>
	/// Plays on a caller-owned source, with no tracking and no rollback handling.
	/// </summary>
	public static void	PlayVoiceExternalSource(Character character, Voice voice, AudioSource audioSource)
	{
		if (noSounds)	return;
		if (voice == Voice.NONE)	return;
		VoiceInfo	info = dictVoice[new CharVoice(character, voice)];
		info.Play(audioSource, Vector2f.zero);
	}

	/// <summary>
	/// Must run before re-simulation, so the records afterwards hold only requests made during this
	/// rollback.
	/// </summary>
	public static void	RollbackStart()
	{
		for (int nrPlayer = 0; nrPlayer < playingVoices.Length; ++nrPlayer) {
			playingVoices[nrPlayer].voiceInRollback = Voice.NONE;
		}
		for (int i = 0; i < sfxInRollback.Length; ++i) {
			sfxInRollback[i].sfx = Sfx.NONE;
		}
	}
	
	/// <summary>
	/// Must run after rollback has ended, because PlayVoice and PlaySfx would otherwise only record
	/// again. For voices, a voice still sounding that matches the re-simulated request is kept. A
	/// voice that started after the current frame is stopped, because it came from a discarded
	/// prediction. The recorded voice is then started when nothing is sounding or the stopped voice
	/// was such a voice.
	/// </summary>
	public static void	RollbackDone()
	{
		int	nrPlayer;
		for (nrPlayer = 0; nrPlayer < playingVoices.Length; ++nrPlayer)
		{
			PlayingVoiceInfo	playingVoice = playingVoices[nrPlayer];
			
			if (playingVoice.IsPlaying() && playingVoice.voice == playingVoice.voiceInRollback)
				continue;
			
			AudioSource	audioSource = audioSourceVoicePlayers[nrPlayer];

			if (playingVoice.IsPlaying() && playingVoice.StartedAfter(GameStatesGame.curFrame))
			{
				audioSource.Stop();
				playingVoice.SetPlayStop();
			}
			if (playingVoice.voiceInRollback != Voice.NONE)
			{
				if (!playingVoice.IsPlaying() || playingVoice.StartedAfter(GameStatesGame.curFrame))
				{
					PlayVoice(Player.Get(nrPlayer).playerEntity, playingVoice.voiceInRollback);
				}
			}
		}

		// For sound effects, a tracked sound that started after the current frame is stopped
		// unless some rollback record has the same Sfx. This check ignores the player.
		int	sounds = playingSfx.Length;
		int	rollbackSounds = sfxInRollback.Length;
		int	ran;
		int	curFrame = GameStatesGame.curFrame;
		for (ran = 0; ran < sounds; ++ran)
		{
			PlayingSfxInfo	playingSfx = AudioHandler.playingSfx[ran];
			if (!playingSfx.IsPlaying())
				continue;
			if (!playingSfx.StartedAfter(curFrame))
				continue;
			// nrPlayer is reused here as an index into sfxInRollback. Reaching rollbackSounds
			// means no record matched.
			for (nrPlayer = 0; nrPlayer < rollbackSounds; ++nrPlayer)
			{
				if (sfxInRollback[nrPlayer].sfx == playingSfx.sfx)
				{
					break;
				}
			}
			if (nrPlayer == rollbackSounds)
			{
				playingSfx.audioSource.Stop();
				playingSfx.SetPlayStop();
			}
		}
		// A recorded sound is replayed unless a tracked sound with the same Sfx and player started
		// after the current frame. Example: SWING for player 1 already sounding from that window
		// is kept and not doubled, while an untracked JUMP for player 0 is started now.
		for (nrPlayer = 0; nrPlayer < rollbackSounds; ++nrPlayer)
		{
			PlayingSfxDuringRollback	sfxr = sfxInRollback[nrPlayer];
			if (sfxr.sfx == Sfx.NONE)
				continue;
			for (ran = 0; ran < sounds; ++ran)
			{
				PlayingSfxInfo	playingSfx = AudioHandler.playingSfx[ran];
				if (playingSfx.sfx == sfxr.sfx && playingSfx.playerNr == sfxr.playerNr)
				{
					if (playingSfx.StartedAfter(curFrame))
						break;
				}
			}
			// Reaching sounds means no matching recent sound was found.
			if (ran == sounds)
			{
				PlaySfx(Player.Get(sfxr.playerNr).playerEntity, sfxr.sfx);
			}
		}
	}
	
	static void	FillSfxList()
	{
		// Dictionary.Add throws on a duplicate key, so each Sfx and CharVoice may be added only
		// once per call.
		dictSfx = new Dictionary<Sfx, SfxInfo>();
		dictVoice = new Dictionary<CharVoice, VoiceInfo>();

		// Everything up to the switch to GAME loads from the MENU bundle.
		addSfxBundleType = BundleType.MENU;
		
		AddSfx(Sfx.LOBBY_PLAYER_IN, "lobby_player_in");
		AddSfx(Sfx.LOBBY_PLAYER_OUT, "lobby_player_out");
		AddSfx(Sfx.LOBBY_CHAR_SELECT, "lobby_character_select");
		AddSfx(Sfx.LOBBY_START_GAME, "lobby_start_game");
		
		AddSfx(Sfx.MENU_SCROLL, "menu_scroll");
		AddSfx(Sfx.MENU_CONFIRM, "menu_confirm");
		AddSfx(Sfx.MENU_BACK, "menu_back");
		AddSfx(Sfx.MENU_SET, "menu_set");

		AddSfx(Sfx.INTRO_GLITCH1, "glitch1");
		AddSfx(Sfx.INTRO_GLITCH2, "glitch2");

		AddSfx(Sfx.REWARD, "reward");
		AddSfx(Sfx.RESULT_CURRENCY_GAIN, "result_currency_gain");
		AddSfx(Sfx.RESULT_CURRENCY_TOTAL, "result_currency_total");
		AddSfx(Sfx.RESULT_LEVELUP, "result_levelup");
		AddSfx(Sfx.RESULT_XP_GAIN, "result_xp_gain");

		AddSfx(Sfx.ANN_LETHAL_LEAGUE, "announcer_lethal_league");
		AddSfx(Sfx.ANN_THANKS_FOR_PLAYING, "announcer_thanks");
		AddSfx(Sfx.ANN_KID, "announcer_raptor");
		AddSfx(Sfx.ANN_ROBOT, "announcer_switch");
		AddSfx(Sfx.ANN_CANDY, "announcer_candyman");
		AddSfx(Sfx.ANN_BOOM, "announcer_sonata");
		AddSfx(Sfx.ANN_CROC, "announcer_latch");
		AddSfx(Sfx.ANN_PONG, "announcer_dice");
		AddSfx(Sfx.ANN_BOSS, "announcer_doombox");
		AddSfx(Sfx.ANN_SKATE, "announcer_jet");
		AddSfx(Sfx.ANN_COP, "announcer_nitro");
		AddSfx(Sfx.ANN_ELECTRO, "announcer_grid");
		AddSfx(Sfx.ANN_RANDOM, "announcer_random");

		AddSfx(Sfx.COMIC_NEXT_LINE, "next_line");
		AddSfx(Sfx.COMIC_PAGE_TURN, "page_turn");

		addSfxBundleType = BundleType.GAME;

		AddSfx(Sfx.ANN_GET_READY, "announcer_get_ready");
		AddSfx(Sfx.ANN_PLAY_BALL, "announcer_play_ball");
		AddSfx(Sfx.ANN_GAME, "announcer_game");
		AddSfx(Sfx.ANN_TIME_UP, "announcer_time_up");

		AddSfx(Sfx.ANN_1, "announcer_one");
		AddSfx(Sfx.ANN_2, "announcer_two");
		AddSfx(Sfx.ANN_3, "announcer_three");
		AddSfx(Sfx.ANN_4, "announcer_four");
		AddSfx(Sfx.ANN_5, "announcer_five");
		AddSfx(Sfx.ANN_6, "announcer_six");
		AddSfx(Sfx.ANN_7, "announcer_seven");
		AddSfx(Sfx.ANN_8, "announcer_eight");
		AddSfx(Sfx.ANN_9, "announcer_nine");
		AddSfx(Sfx.ANN_10, "announcer_ten");

		// The three flags go into SfxInfo in order as useSync, is3d and pitchVar. Match sounds set
		// useSync, and most of them set is3d.
		AddSfx(Sfx.JUMP, "jump", true, true, true);
		AddSfx(Sfx.SWING, "swing", true, true, true);
		AddSfx(Sfx.HIT_WEAK, "weak_hit", true, true, true);
		AddSfx(Sfx.HIT_MEDIUM, "medium_hit", true, true, true);
		AddSfx(Sfx.HIT_STRONG, "strong_hit", true, true, true);
		AddSfx(Sfx.HIT_VOLLEYBALL, "volleyball_hit", true, true, true);
		AddSfx(Sfx.SMASH_VOLLEYBALL, "volleyball_smash", true, true, true);
		AddSfx(Sfx.SMASH_WEAK, "weak_smash", true, true, true);
		AddSfx(Sfx.SMASH_MEDIUM, "medium_smash", true, true, true);
		AddSfx(Sfx.SMASH_STRONG, "strong_smash", true, true, true);
		AddSfx(Sfx.DEFLECT, "deflect", true, true, true);
		AddSfx(Sfx.PARRY, "parry", true, true, true);
		AddSfx(Sfx.PARRY_COUNTER, "parry_counter", true, true, false);
		AddSfx(Sfx.PARRY_ACTIVATE, "parry_activate", true, true, false);
		AddSfx(Sfx.SPECIAL_READY, "special_ready", true, true, false);
		AddSfx(Sfx.SPECIAL_ACTIVATE, "special_activate", true, true, false);
		AddSfx(Sfx.KILL, "kill", true, true, true);
		AddSfx(Sfx.GET_HIT1, "get_hit1", true, true, true);
		AddSfx(Sfx.GET_HIT2, "get_hit2", true, true, true);
		AddSfx(Sfx.GET_HIT3, "get_hit3", true, true, true);
		AddSfx(Sfx.GET_HIT4, "get_hit4", true, true, true);
		AddSfx(Sfx.EXPRESS, "express", true, true, false);
		AddSfx(Sfx.THROW, "throw", true, true, true);
		AddSfx(Sfx.CATCH, "catch", true, true, true);
		AddSfx(Sfx.GETUPGRAB, "getupgrab", true, true, false);
		AddSfx(Sfx.TELEPORT, "teleport", true, true, true);
		AddSfx(Sfx.BUBBLE_POP, "bubble_pop", true, true, true);
		AddSfx(Sfx.KO_IN, "KO_in", true, false, false);
		AddSfx(Sfx.KO_OUT, "KO_out", true, false, false);
		AddSfx(Sfx.TUTORIAL_OK, "tutorial_ok", true, false, false);
		AddSfx(Sfx.WALL_BOUNCE, "wall_bounce", true, true, true);
		AddSfx(Sfx.WALL_BOUNCE_FAST, "wall_bounce_fast", true, true, true);

		AddSfx(Sfx.POWERUP_INSERT, "powerup_insert", true, false, false);
		AddSfx(Sfx.POWERUP_RESULT, "powerup_result", true, false, false);
		AddSfx(Sfx.POWERUP_ULTRA, "powerup_ultra", true, true, true);
		AddSfx(Sfx.POWERUP_INVISIBLE, "powerup_invisible", true, true, true);
		AddSfx(Sfx.POWERUP_PHANTOM_HIT, "powerup_phantom_hit", true, true, true);
		AddSfx(Sfx.POWERUP_SPARK, "powerup_spark", true, true, true);
		AddSfx(Sfx.POWERUP_RANDOM, "powerup_random", true, true, true);
		AddSfx(Sfx.POWERUP_HEAL, "powerup_heal", true, true, false);
		AddSfx(Sfx.POWERUP_WARP, "powerup_warp", true, true, true);
		AddSfx(Sfx.POWERUP_MULTI_BALL_HIT, "powerup_multi_hit", true, true, true);
		AddSfx(Sfx.POWERUP_MULTI_BALL_BOUNCE, "powerup_multi_bounce", true, true, true);
		AddSfx(Sfx.POWERUP_BOMB_BOUNCE, "bomb_bounce", true, true, true);
		AddSfx(Sfx.POWERUP_BOMB_EXPLODE, "bomb_explode", true, true, false);

		//the voice should be 3d sound so we use the playerEntities to get their position as the source of the sound
		//AddVoice is a shortcut method that automatically adds a voice for every character, and matches the corresponding prio
		AddVoice(Voice.JUMP, "jump", 0, true, true, false);
		// The priority rises from jump at 0 to game win at 60 and is stored per voice in
		// VoiceInfo.
		AddVoice(Voice.SWING_NORMAL, "normal_swing", 10, true, true, false);
		AddVoice(Voice.SWING_INTENSE, "intense_swing", 20, true, true, false);
		AddVoice(Voice.SPECIAL_ACTIVATION, "special_activation", 30, true, true, false);
		AddVoice(Voice.GETHIT, "gethit", 40, true, true, false);
		AddVoice(Voice.SCORE, "score", 50, true, true, false);
		AddVoice(Voice.GAMEWIN, "gamewin", 60, true, true, false);
	}
	
	/// <summary>
	/// Menu sounds use false for all three flags.
	/// </summary>
	static void	AddSfx(Sfx sfx, string audioFile)										{ AddSfx(sfx, audioFile, false, false, false);					}
	static void	AddSfx(Sfx sfx, string audioFile, bool useSync, bool is3d, bool pitchVar)	{ dictSfx.Add(sfx, new SfxInfo(sfx, addSfxBundleType, audioFile, useSync, is3d, pitchVar));	}
	
	/// <summary>
	/// Builds asset names from a per-character prefix, such as "kid_jump". Ten characters are
	/// covered, and RANDOM is not one of them, so a voice lookup for RANDOM throws.
	/// </summary>
	static void	AddVoice(Voice voice, string assetNameBase, int prio, bool useSync, bool is3d, bool pitchVar)
	{
		AddVoice(new CharVoice(Character.KID, voice), "kid_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.ROBOT, voice), "robot_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.CANDY, voice), "candy_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.BOOM, voice), "boom_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.CROC, voice), "croc_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.PONG, voice), "pong_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.BOSS, voice), "boss_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.COP, voice), "cop_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.SKATE, voice), "skate_" + assetNameBase, prio, useSync, is3d, pitchVar);
		AddVoice(new CharVoice(Character.ELECTRO, voice), "electro_" + assetNameBase, prio, useSync, is3d, pitchVar);
	}

	static void	AddVoice(CharVoice charVoice, string assetName, int prio, bool useSync, bool is3d, bool pitchVar)
	{
		// The prio and flags are the same for every character of a voice type.
		dictVoice.Add(charVoice, new VoiceInfo(charVoice, assetName, prio, useSync, is3d, pitchVar));
	}
}

/// <summary>
/// A set of sources on one holder object. A sound takes any idle source, and the pool adds a source
/// when all are busy.
/// </summary>
public class	AudioSourcePool {
	public List<AudioSource>	audioSources;
	GameObject	holderObject;
	
	public AudioSourcePool(GameObject _holderObject, int _nStart)
	{
		// The 8 is only the list's starting capacity. The constructor adds _nStart sources.
		audioSources = new List<AudioSource>(8);
		holderObject = _holderObject;
		for (int i = 0; i < _nStart; ++i)
			AddAudioSource();
	}
	
	public AudioSource AddAudioSource()
	{
		AudioSource newAudioSource = holderObject.AddComponent<AudioSource>();
		// Pooled sources get the same 2D, no-play-on-awake setup as the named ones.
		AudioHandler.InitAudioSource(newAudioSource);
		audioSources.Add(newAudioSource);
		return newAudioSource;
	}
	
	/// <summary>
	/// Returns the first idle source. If none is idle, it adds one, so the pool never refuses a
	/// sound but can grow without limit under heavy load.
	/// </summary>
	AudioSource GetAudioSource()
	{
		AudioSource	best = null;
		for (int i = 0; i < audioSources.Count; ++i) {
			if (audioSources[i].isPlaying)
				continue;
			best = audioSources[i];
			break;
		}
		if (best == null)
		{
			best = AddAudioSource();
		}
		return best;
	}
	
	public void	PlaySfx(Vector2f pos, SfxInfo sfxInfo, int playerNr)
	{
		AudioSource	newAudioSource = GetAudioSource();
		// Tracking happens only when SfxInfo.Play reports success. The first free slot of 20
		// stores the Sfx, clip length and player. If none is free, the sound plays untracked.
		if (sfxInfo.Play(newAudioSource, pos))
		{
			for (int i = 0; i < AudioHandler.playingSfx.Length; ++i) {
				if (AudioHandler.playingSfx[i].IsPlaying())
					continue;
				AudioHandler.playingSfx[i].SetPlay(sfxInfo.sfx, newAudioSource.clip.length, playerNr);
				break;
			}
		}
	}
	
}
