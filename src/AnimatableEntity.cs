/*
 * Plays sprite-sheet and model animations on an entity's visuals, frame by frame, and keeps each
 * visual's playback state in a serializable data object for save states. Init or ComicInit build
 * the tables, and SetEntityAnimations, AddSpriteAnim, AddClipsToAnimInfo and SetAnimInfo fill
 * animInfoTable with AnimInfo entries keyed by name. PlayAnim selects an animation for a named
 * visual. Each UpdateAnimatableEntity call then advances that animation's time and applies either
 * a sprite UV offset or a sampled model pose. Visuals are paired with AnimVisualData slots by
 * their position in visualTable's enumeration, so AnimatableData needs a slot for every visual.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Entity that can contain animation data.
/// To be inherited.
/// </summary>
public class AnimatableEntity : VisualEntity
{
    /// <summary>
    /// Filled after construction and read by PlayAnim and the update methods. UpdateSpriteAnim and
    /// GetAnimInfo index it directly, so a current animation name that is missing here throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<string, AnimInfo> animInfoTable;//animatie informatie
    /// <summary>
    /// Holds one AnimVisualData per visual slot. ComicInit also assigns it to entityData, so both
    /// fields refer to the same object.
    /// </summary>
    public AnimatableData animatableData = null;//animatie informatie voor savestates

    UnityEngine.Rect spriteRect;

    /// <summary>
    /// The cast yields null when data is not AnimatableData. animInfoTable has to exist before
    /// SetEntityAnimations runs, because overrides of that method add entries to it.
    /// </summary>
    public override void Init(object data)
    {
        animatableData = data as AnimatableData;

        animInfoTable = new Dictionary<string, AnimInfo>();
        base.Init(animatableData);
        SetEntityAnimations();
    }

    /// <summary>
    /// Sets the entity up without Init: it builds empty tables, binds the given transform and
    /// creates an AnimatableData with a single slot. GetAnimDataOfVisual can therefore serve only
    /// the first visual enumerated. The renderer lists are created before SetEntityVisuals runs.
    /// </summary>
    public void ComicInit(UnityEngine.Transform _transform)
    {
        visualTable = new Dictionary<string, Visual>();
        animInfoTable = new Dictionary<string, AnimInfo>();
        tf = _transform;
        animatableData = new AnimatableData(1);//for the single .jif
        entityData = animatableData;
        colorOutlines = new System.Collections.Generic.List<UnityEngine.Renderer>();
        skinRenderers = new System.Collections.Generic.List<UnityEngine.Renderer>();

        SetEntityVisuals();
    }

    /// <summary>
    /// Update the gamestates
    /// </summary>
    public virtual void UpdateState()
    {
    }

    /// <summary>
    /// Updates the visual animation
    /// </summary>
    public virtual void UpdateAnimatableEntity()
    {
        // Sprite and model visuals advance through separate paths, and visuals of any other form
        // are left untouched. Flipping runs once, after every visual has been updated, using the
        // heading in entityData.
        foreach (KeyValuePair<string, Visual> pair in visualTable)
        {
            switch (pair.Value.type)
            {
                case VisualForm.SPRITE:
                    UpdateSpriteAnim(pair.Key);
                    break;

                case VisualForm.MODEL:
                    UpdateModelAnim(pair.Key);
                    break;
            }
        }

        FlipGraphics(entityData.heading);
    }

    /// <summary>
    /// Called in Init, for animation playback
    /// </summary>
    public void AddClipsToAnimInfo()
    {
        // Registers each clip of each model visual that has an Animation component, with speed 1,
        // looping on and the clip's length in seconds. Clips that already have an entry keep their
        // existing settings.
        foreach (Visual v in visualTable.Values) //iterate over visuals
        {
            if (v.type == VisualForm.MODEL && v.anim != null)   //if this visual is a model, if visual even has an animationcomponent
            {
                foreach (UnityEngine.AnimationState animationState in v.anim)  //go over every animationstate within the components (not the most efficient, but the most compact method)
                {
                    animationState.speed = 0; //playback is done manually
                    // UpdateModelAnim divides by this length to turn elapsed time into normalized
                    // time. For example, a 2-second clip at speed 1 takes 2 / FDELTA_TIME updates
                    // to reach the end.
                    AnimInfo anim = new AnimInfo(animationState.clip.name, VisualForm.MODEL, (floatf)1, true, "", 0f, (floatf)animationState.length);
                    if (!animInfoTable.ContainsKey(animationState.clip.name))	   //does not overwrite, takes default animinfo settings
                    {
                        animInfoTable.Add(animationState.clip.name, anim);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For an existing entry, speed, looping, follow-up and restart behaviour are overwritten in
    /// place through the shared reference that GetAnimInfo returns. The entry's type, length and
    /// manualPlayback stay as they were.
    /// </summary>
    public virtual void SetAnimInfo(string animName, floatf speed, bool loops = true, string followUpAnim = "", float crossfade = 0f, bool startAgainEachCall = false)
    {
        if (animInfoTable.ContainsKey(animName))
        {
            AnimInfo anim = GetAnimInfo(animName);
            anim.speed = speed;
            anim.loops = loops;
            anim.followUpAnim = followUpAnim;
            anim.startAgainEachCall = startAgainEachCall;
        }
        else
        {
            UnityEngine.Debug.Log("animInfo of " + animName + " not found for override, adding it");
            // A new entry is always typed MODEL, has length 10 and carries no frame list.
            AnimInfo anim = new AnimInfo(animName, VisualForm.MODEL, speed, loops, followUpAnim, crossfade, (floatf)10, startAgainEachCall, false);
            animInfoTable.Add(animName, anim);
        }
    }

    /// <summary>
    /// Advances a model visual whose animTime is normalized: 0 at the start of the clip and 1 at
    /// its end. Animations marked for manual playback are skipped entirely, so their time is left
    /// to whatever code sets it.
    /// </summary>
    void UpdateModelAnim(string visualName)
    {
        AnimVisualData anim = GetAnimDataOfVisual(visualName);
        if (anim == null)
        {
            return;
        }

        //als de anim niet "none" of "off/on" is.
        if (anim.currentAnim != "none" && anim.currentAnim != "off" && anim.currentAnim != "on")
        {
            AnimInfo animInfo = GetAnimInfo(anim.currentAnim);
            if (animInfo.manualPlayback)
            {
                return;
            }

            // At 1 or beyond, a looping clip wraps by subtracting 1, so 1.03 becomes 0.03 and the
            // overshoot is kept. A non-looping clip clamps to 1 and calls AnimationIsAtEnd on
            // every update while it stays there. If a follow-up is set, it hands over to that
            // animation.
            if (anim.animTime >= floatf.one)
            {
                if (animInfo.loops)
                {
                    anim.animTime = anim.animTime - floatf.one;
                }
                else
                {
                    anim.animTime = floatf.one;
                    AnimationIsAtEnd();

                    //1a. als er followup animatie is, wisselen.
                    if (animInfo.followUpAnim != string.Empty)
                    {
                        PlayAnim(animInfo.followUpAnim, visualName);
                        return;
                    }
                }
            }

            // The pose is sampled at the current time before the time is advanced, so the first
            // update after PlayAnim shows the start time. Each step adds FDELTA_TIME × speed ÷
            // length.
            SetAnimTimeModel(anim.animTime, true, visualName);
            anim.animTime += World.FDELTA_TIME * animInfo.speed / animInfo.length;
        }
    }

    /// <summary>
    /// Points the Animation component at the visual's current clip and sets that clip's
    /// normalizedTime. It returns early when the visual has no clip of that name. With
    /// applyInstantly, Play and then Sample write the pose immediately; PlayAnim passes false, so
    /// only the time is set.
    /// </summary>
    public void SetAnimTimeModel (floatf time, bool applyInstantly = true, string onVisual = "main")
    {
        Visual v = GetVisual(onVisual);
        AnimVisualData anim = GetAnimDataOfVisual(onVisual);
        if (GetVisual(onVisual).GetClip(anim.currentAnim) == null)
        {
            return;
        }
        v.anim.clip = v.anim[anim.currentAnim].clip;
        v.anim[anim.currentAnim].normalizedTime = (float)time;

        if (applyInstantly)
        {
            v.anim.Play();
            v.anim.Sample();
        }
    }

    /// <summary>
    /// Update the sprite animation
    /// </summary>
    void UpdateSpriteAnim(string visualName)
    {
        AnimVisualData anim = GetAnimDataOfVisual(visualName);
        if (anim == null)
        {
            return;
        }

        //als de anim niet "none" of "off/on" is.
        if (anim.currentAnim != "none" && anim.currentAnim != "off" && anim.currentAnim != "on")
        {
            // In this path animTime counts steps through the frame list. Its integer part selects
            // an entry, and each update adds FDELTA_TIME × speed.
            AnimInfo animInfo = animInfoTable[anim.currentAnim];

            List<int> f = animInfo.frames;
            // The 0.01 bias keeps a value that lands just under a whole number from showing the
            // previous frame; for example, 2.995 floors to 3.
            int currentFrameListIndex = floatf.FloorToInt(anim.animTime + (floatf)0.01m);
            // Past the last entry, a looping animation wraps by the frame count, so with 4 frames
            // a time of 4.2 becomes 0.2. A non-looping one holds on the last frame, raises
            // AnimationIsAtEnd only once because of atAnimEnd, and switches to its follow-up if
            // one is set. The index is recomputed after either adjustment.
            if (currentFrameListIndex >= f.Count)
            {
                if (animInfo.loops)
                {
                    anim.animTime = anim.animTime - (floatf)f.Count;
                }
                else
                {
                    anim.animTime = (floatf)(f.Count - 1);

                    if (!anim.atAnimEnd)
                    {
                        anim.atAnimEnd = true;
                        AnimationIsAtEnd();
                    }

                    //1a. als er followup animatie is, wisselen.
                    if (animInfo.followUpAnim != string.Empty)
                    {
                        PlayAnim(animInfo.followUpAnim, visualName);
                        return;
                    }
                }
                currentFrameListIndex = floatf.FloorToInt(anim.animTime + (floatf)0.01m);
            }

            // The frame list maps each animation step to a sprite-sheet cell, so cells can repeat
            // or run in any order.
            int currentFrameIndex = f[currentFrameListIndex];
            SetAnimFrameSprite(currentFrameIndex, visualName);

            anim.animTime += World.FDELTA_TIME * animInfo.speed;
        }
    }

    public void AddSpriteAnim(string name, int frame, floatf speed, bool startAgainEachCall = true, bool loops = true)
    {
        string animName = name;
        List<int> frames = new List<int>();
        frames.Add(frame);
        AddSpriteAnim(animName, frames, speed, startAgainEachCall, loops);
    }

    /// <summary>
    /// An entry with the same name is replaced, so the last definition wins. The AnimInfo
    /// constructor sets length to frame count × World.FPS.
    /// </summary>
    public void AddSpriteAnim(string animName, List<int> frames, floatf speed, bool startAgainEachCall = true, bool loops = true)
    {
        AnimInfo a = new AnimInfo(animName, VisualForm.SPRITE, frames, speed, loops);
        if (animInfoTable.ContainsKey(animName))
        {
            animInfoTable[animName] = a;
        }
        else
        {
            animInfoTable.Add(animName, a);
        }
    }

    /// <summary>
    /// Change graphic frame
    /// </summary>
    public void SetAnimFrameSprite(int num, string onVisual = "main")
    {
        // Treats meshSize as a grid of frameSize cells, numbered left to right starting from the
        // top row; the row is flipped because the UV offset counts rows upward. For example,
        // meshSize 512×256 with frameSize 128×128 gives a 4×2 grid. Frame 5 is then column 1, row
        // 2−1−1=0, so the offset is (0.25, 0).
        Visual v = GetVisual(onVisual);
        int frameGridWidth = UnityEngine.Mathf.RoundToInt(v.meshSize.x / v.frameSize.x);
        int frameGridHeight = UnityEngine.Mathf.RoundToInt(v.meshSize.y / v.frameSize.y);
        UnityEngine.Vector2 frameGridPos = new UnityEngine.Vector2(num % frameGridWidth, frameGridHeight-1 - num / frameGridWidth);
        UnityEngine.Vector2 frameSizeNormalized = new UnityEngine.Vector2(v.frameSize.x / v.meshSize.x, v.frameSize.y / v.meshSize.y);
        v.SetUVOffset(new UnityEngine.Vector2(frameGridPos.x * frameSizeNormalized.x, frameGridPos.y * frameSizeNormalized.y));
    }

    public virtual void PlayAnim(string animName, string onVisual = "main")
    {
        PlayAnim(animName, null, false, onVisual);
    }

    /// <summary>
    /// The names "off" and "on" only toggle visibility and record the name, which both update paths
    /// then skip; any other name makes the visual visible first. Without afterLoad, the call does
    /// nothing when the same animation is already current, unless startAgainEachCall is set. Time
    /// then starts at zero or at existingAnimData's time. With afterLoad, existingAnimData is the
    /// restored slot, and the time shown is stepped back by one update. That reproduces the frame
    /// shown when the state was saved, because updates draw before they advance.
    /// </summary>
    public virtual void PlayAnim(string animName, AnimVisualData existingAnimData, bool afterLoad, string onVisual)
    {
        AnimVisualData anim;
        if (animName == "off" || animName == "on")
        {
            SetVisible(animName == "on", onVisual);
            anim = GetAnimDataOfVisual(onVisual);
            if (anim == null)
            {
                return;
            }
            anim.currentAnim = animName;
            return;
        }
        else
        {
            SetVisible(true, onVisual);
        }

        if (!animInfoTable.ContainsKey(animName))
        {
            UnityEngine.Debug.Log(animName + " animatie niet gev0nden");
            return;
        }

        AnimInfo animInfo = animInfoTable[animName];

        floatf animTime;
        if (!afterLoad)
        {
            anim = GetAnimDataOfVisual(onVisual);
            if (anim == null)
            {
                return;
            }
            if (anim.currentAnim == animName && !animInfo.startAgainEachCall)
            {
                return;
            }

            if (existingAnimData == null)
                animTime = floatf.zero;
            else
                animTime = existingAnimData.animTime;

            anim.currentAnim = animName;
            anim.animTime = animTime;
            anim.atAnimEnd = false;
        }
        else
        {
            anim = existingAnimData;
            animTime = anim.animTime - World.FDELTA_TIME * animInfo.speed;
            if (animTime < floatf.zero)
            {
                animTime = floatf.zero;
            }
        }

        // On the non-load path currentAnim was just set to animName, so a fresh switch draws its
        // first frame here only when startAgainEachCall is set. Otherwise the first frame appears
        // on the next update.
        if (anim.currentAnim == animName && !animInfo.startAgainEachCall)
        {
            return;
        }
        if (animInfo.type == VisualForm.SPRITE)
        {
            int frameIndex = 0;
            // A time beyond the frame list logs an error and falls back to cell 0 instead of
            // throwing.
            if(floatf.FloorToInt(animTime) >= animInfo.frames.Count)
            {
                UnityEngine.Debug.LogError("Anim index out of range for " + animName + ": #frames: " + animInfo.frames.Count + ", index: " + floatf.FloorToInt(animTime) + " (fromtime " + animTime.ToString("0.00") + ")");
            }
            else
            {
                frameIndex = animInfo.frames[floatf.FloorToInt(animTime)];
            }
            SetAnimFrameSprite(frameIndex, onVisual);
        }
        else
        {
            UnityEngine.AnimationClip clip = GetVisual(onVisual).GetClip(animName);
            if (clip == null)
            {
                return;
            }
            // Converts seconds to normalized clip time; for example, 0.5 on a 2-second clip gives
            // 0.25.
            floatf normalizedTime = animTime / (floatf)clip.length;

            GetVisual(onVisual).anim[animName].speed = (float)animInfo.speed;
            SetAnimTimeModel(normalizedTime, false, onVisual);
        }
    }

    public virtual void AnimationIsAtEnd()
    {
    }

    /// <summary>
    /// Reset the running animations
    /// </summary>
    public void ResetAnimation()
    {
        // Marks every slot idle, and "none" makes both update paths skip it. Null slots are
        // skipped, and shown frames and visibility are left as they are.
        foreach (AnimVisualData anim in animatableData.animData)
        {
            if (anim != null)
            {
                anim.currentAnim = "none";
                anim.animTime = floatf.zero;
            }
        }
    }

    /// <summary>
    /// Get the right data from the visualname
    /// </summary>
    public AnimVisualData GetAnimDataOfVisual(string visualName = "main")
    {
        // Uses the visual's position in visualTable's enumeration as the slot index, so this
        // pairing holds only while that order matches the slot order. On a miss it prints the name
        // and every known visual name, then returns null. PlayAnim and both update methods treat
        // null as nothing to do.
        int i = 0;
        foreach (string key in visualTable.Keys)
        {
            if (key == visualName)
            {
                return animatableData.animData[i];
            }
            i++;
        }

        UnityEngine.MonoBehaviour.print(visualName + " visual not found, these are in:");
        string visualNames = string.Empty;
        foreach (string key in visualTable.Keys)
        {
            visualNames += key + " ";
        }

        UnityEngine.MonoBehaviour.print(visualNames);

        return null;
    }

    public AnimVisualData SetAnimDataOfVisual(AnimVisualData anim, string visualName = "main")
    {
        // An unknown name changes nothing, and the method returns null in every case.
        int i = 0;
        foreach (string key in visualTable.Keys)
        {
            if (key == visualName)
            {
                animatableData.animData[i] = anim;
            }
            i++;
        }

        return null;
    }

    /// <summary>
    /// Get the animation info
    /// </summary>
    public AnimInfo GetAnimInfo(string animName)
    {
        // Throws KeyNotFoundException for an unknown name; hasAnimation can be used to check
        // first.
        return animInfoTable[animName];
    }

    /// <summary>
    /// Returns true if the animation is in the animInfoTable
    /// </summary>
    public bool hasAnimation(string animName)
    {
        return animInfoTable.ContainsKey(animName);
    }

    /// <summary>
    /// Start gravity off animation
    /// </summary>
    public virtual void GravityOffAnimation(Side direction)
    {
    }

    /// <summary>
    /// After a restore, this hides the visuals whose saved animation is "off". It does not show any
    /// visual, and it runs before base.LoadedState.
    /// </summary>
    public override void LoadedState()
    {
        int i = 0;
        foreach (string key in visualTable.Keys)
        {
            string anim = animatableData.animData[i].currentAnim;
            if (anim == "off")
            {
                SetVisible(false, key);
            }
            i++;
        }
        base.LoadedState();
    }

    /// <summary>
    /// Set visible
    /// </summary>
    public void SetVisible(bool set, string onVisual = "main")
    {
        // SetActive is called only when the active state actually differs.
        if (GetVisual(onVisual).gameObject.activeSelf != set)
        {
            GetVisual(onVisual).SetActive(set);
        }
    }

    public virtual void SetEntityAnimations()
    {
    }
}


/// <summary>
/// Sprite entries use frames, with speed in frame steps per unit of update time. Model entries use
/// length in clip seconds, with speed as a multiplier.
/// </summary>
public class AnimInfo {
	public string name;
	public VisualForm type;
	public List<int> frames;
	[NonSerialized] public floatf length;
	[NonSerialized] public floatf speed;
	public bool loops;
	public string followUpAnim = string.Empty;
	public bool startAgainEachCall;
	public bool manualPlayback;

	public AnimInfo(string _name, VisualForm _type, List<int> _frames, floatf _speed, bool _loops = false) {
		this.name = _name;
		this.type = _type;
		this.frames = _frames;
		// The sprite update path never reads length, because it steps through frames directly.
		this.length = (floatf)(_frames.Count * World.FPS);
		this.speed = _speed;
		this.loops = _loops;
	}

	public AnimInfo(string _name, VisualForm _type, floatf _speed, bool _loops = false, string _followUpAnim = "", float _crossfade = 0f, floatf _length = default(floatf), bool _startAgainEachCall = false, bool _manualPlayback = false) {
		this.name = _name;
		this.type = _type;
		this.frames = null;
		this.speed = _speed;
		this.loops = _loops;
		this.followUpAnim = _followUpAnim;
		this.startAgainEachCall = _startAgainEachCall;
		this.manualPlayback = _manualPlayback;

		// A zero length, including the default, becomes 10, so UpdateModelAnim never divides by
		// zero.
		if (_length == (floatf)0) {
			this.length = (floatf)10;
		} else  {
			this.length = _length;
		}
	}
}
/// <summary>
/// Per-visual playback state. The meaning of animTime depends on the animation type: a frame-list
/// position for sprites, or a normalized value from 0 to 1 for models.
/// </summary>
[System.Serializable]
public class AnimVisualData {
	public string currentAnim;
	public bool atAnimEnd;
	/// <summary>
	/// Marked NonSerialized, so it moves between states only through AnimatableData.Load and Pack.
	/// </summary>
	[NonSerialized] public floatf animTime;

	public AnimVisualData() {
		// Starts idle as "none", which both update paths skip.
		this.currentAnim = "none";
		this.animTime = floatf.zero;
	}
}
/// <summary>
/// Holds one AnimVisualData slot for each visual the entity can have.
/// </summary>
[System.Serializable]
public class AnimatableData : EntityData {
	public int MAX_VISUALS;
	public AnimVisualData[] animData;

	public AnimatableData(int maxVisuals) {
		MAX_VISUALS = maxVisuals;
		animData = new AnimVisualData[MAX_VISUALS];
		for (int i = 0; i < MAX_VISUALS; i++) {
			animData[i] = new AnimVisualData();
		}
	}

	/// <summary>
	/// Copies field values into the existing slots instead of replacing them, so slot references
	/// returned by GetAnimDataOfVisual stay current. It reads MAX_VISUALS slots from the source, so
	/// the source needs at least that many.
	/// </summary>
	public override void Load(EntityData load) {
		AnimatableData dataBeingLoaded = (AnimatableData)load;
		for (int i = 0; i < MAX_VISUALS; i++) {
			animData[i].animTime = dataBeingLoaded.animData[i].animTime;
			animData[i].currentAnim = dataBeingLoaded.animData[i].currentAnim;
			animData[i].atAnimEnd = dataBeingLoaded.animData[i].atAnimEnd;
		}
		base.Load(load);
	}

	/// <summary>
	/// Only extensive packs include the per-slot state, written slot by slot as time, name and end
	/// flag, before the base data.
	/// </summary>
	public override void Pack(SendableState p, bool extensive) {
		if (extensive) {
			for (int i = 0; i < MAX_VISUALS; i++) {
				p.AddFloatf(animData[i].animTime, "AnimData.animTime");
				p.AddString(animData[i].currentAnim, "AnimData.currentAnim");
				p.AddBool(animData[i].atAnimEnd, "AnimData.atAnimEnd");
			}
		}
		base.Pack(p, extensive);
	}
}
