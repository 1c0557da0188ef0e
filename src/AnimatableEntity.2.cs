using System;
using System.Collections.Generic;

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
		// Length is frame count times World.FPS, so a 4-frame animation gets length 4 * World.FPS;
		// the speed argument is not applied here.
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

		// A zero or omitted length falls back to 10, so an animation built without frames still
		// gets a finite length.
		if (_length == (floatf)0) {
			this.length = (floatf)10;
		} else  {
			this.length = _length;
		}
	}
}
[System.Serializable]
public class AnimVisualData {
	public string currentAnim;
	public bool atAnimEnd;
	[NonSerialized] public floatf animTime;

	public AnimVisualData() {
		this.currentAnim = "none";
		this.animTime = floatf.zero;
	}
}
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
	/// Copies field by field into the existing per-visual entries instead of swapping arrays, so
	/// this object keeps its own instances; the loaded data must have at least MAX_VISUALS entries.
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
	/// Per-visual state is written only for extensive packs; the order (time, anim name, end flag
	/// per visual) must match whatever reads the state back.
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
