using System;

/// <summary>
/// Axis-aligned box of fixed-point numbers, given by its center and size.
/// </summary>
[Serializable]
public struct Boundsf
{
	public Vector2f center;
	public Vector2f size;

	public Boundsf(Vector2f center, Vector2f size)
	{
		this.center = center;
		this.size = size;
	}

	/// <summary>
	/// Half the size on each axis: center (2, 2) and size (4, 2) give extents (2, 1), min (0, 1)
	/// and max (4, 3).
	/// </summary>
	public Vector2f extents { get { return size / 2; } }
	public Vector2f min { get { return center - extents; } }
	public Vector2f max { get { return center + extents; } }

	public bool Contains(Vector2f p)
	{
		Vector2f lo = min, hi = max;
		return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y;
	}

	/// <summary>
	/// Edges count, so boxes that only touch intersect, just as Contains accepts points on the
	/// border.
	/// </summary>
	public bool Intersects(Boundsf b)
	{
		Vector2f lo = min, hi = max, blo = b.min, bhi = b.max;
		return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y;
	}

	public string ToString(string format) { return "Center: " + center.ToString(format) + ", Extents: " + extents.ToString(format); }
}
