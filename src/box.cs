/*
 * Models an axis-aligned box tied to an entity, kept as world-space bounds plus an offset from the
 * owner's position. SetPosition puts the bounds at the owner position plus the offset, mirroring
 * the x offset when heading LEFT, and GetPosition subtracts the stored offset as is. The overlap
 * tests compare edges directly and return false for inactive boxes unless the matching override
 * flag is passed.
 */
using UnityEngine;

public class Box {
	public Boundsf bounds;
	public Vector2f localPosition;
	public BoxType boxType;
	public bool active;
	public bool parentless;
	public Box(Vector2f pos, Vector2f localPos, Vector2f size, BoxType _boxType = BoxType.MOVEBOX, bool _active = false) {
		localPosition = localPos;
		bounds = new Boundsf(pos+localPos, size);
		active = _active;
		boxType = _boxType;
	}
	public Box(Box _box) {
		bounds = _box.bounds;
		localPosition = _box.localPosition;
		boxType = _box.boxType;
		active = _box.active;
	}
	/// <summary>
	/// With heading LEFT only the x offset is negated: owner (1,0) with offset (0.5,0.2) gives
	/// center (0.5,0.2), and any other heading gives (1.5,0.2).
	/// </summary>
	public void SetPosition(Vector2f pos, Side heading = Side.NONE) {
		if(heading == Side.LEFT) {
			bounds.center = pos+new Vector2f(-localPosition.x, localPosition.y);
		} else {
			bounds.center = pos+localPosition;
		}
	}
	public Vector2f GetPosition() {
		return bounds.center-localPosition;
	}
	public bool Intersects(Box against, bool evenIfAgainstIsNotActive = false, bool evenIfSelfIsNotActive = false) {
		// An inactive box never intersects unless its own override flag is set.
		if((!active && !evenIfSelfIsNotActive) || (!against.active && !evenIfAgainstIsNotActive)) return false;
		// Any separation on one axis means no overlap; the comparisons are strict, so boxes whose
		// edges just touch count as intersecting.
		if(against.bounds.min.x > bounds.max.x) return false;
		if(against.bounds.min.y > bounds.max.y) return false;

		if(against.bounds.max.x < bounds.min.x) return false;
		if(against.bounds.max.y < bounds.min.y) return false;
		return true;
	}
	public bool IntersectsVertical(Box against, bool evenIfAgainstIsNotActive = false, bool evenIfSelfIsNotActive = false) {
		if(against == null) return false;
		if((!active && !evenIfSelfIsNotActive) || (!against.active && !evenIfAgainstIsNotActive)) return false;
		floatf a, b;
		// a above zero means the other box lies wholly above this one, and b below zero means
		// wholly below; only the y axis is tested.
		a = against.bounds.min.y - bounds.max.y;
    b = against.bounds.max.y - bounds.min.y;
    if(a > 0 || b < 0) return false;
		return true;
	}
	public bool IntersectsHorizontal(Box against, bool evenIfAgainstIsNotActive = false, bool evenIfSelfIsNotActive = false) {
		if(against == null) return false;
		if((!active && !evenIfSelfIsNotActive) || (!against.active && !evenIfAgainstIsNotActive)) return false;
		floatf a, b;
		a = against.bounds.min.x - bounds.max.x;
    b = against.bounds.max.x - bounds.min.x;
    if(a > 0 || b < 0) return false;
		return true;
	}
	public override string ToString() {
		// A MOVEBOX prints as "MOVE[...]" when active and "move[...]" when inactive, with values
		// to two decimals.
		string prefix = boxType.ToString().ToUpper();
		if(prefix.EndsWith("BOX")) prefix = prefix.Substring(0, prefix.Length-3);
		if(!active) prefix = prefix.ToLower();
		return prefix+"["+localPosition.ToString("0.00")+"/"+bounds.ToString("0.00")+"]";
	}
}
