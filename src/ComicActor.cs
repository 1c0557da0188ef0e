using System;

/// <summary>
/// A character model in a comic panel, in one of its variants (skins), posed by an animation.
/// </summary>
[Serializable]
public class ComicActor : ComicThing {

	public Character character;
	public CharacterVariant variant;

	public override ComicElement element {
		get { return ComicElement.ACTOR; }
	}

	public ComicActor() {
	}

	public ComicActor(Character _character, CharacterVariant _variant) {
		character = _character;
		variant = _variant;
	}

	public ComicActor(ComicActor source) : base(source) {
		character = source.character;
		variant = source.variant;
	}
}
