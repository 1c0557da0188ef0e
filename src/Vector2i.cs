using System;
using UnityEngine;

/// <summary>
/// Two-dimensional vector of ints: grid cells and pixel offsets.
/// </summary>
[Serializable]
public struct Vector2i : IEquatable<Vector2i>
{
	public int x;
	public int y;

	public Vector2i(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vector2i zero { get { return new Vector2i(0, 0); } }

	public static Vector2i operator +(Vector2i a, Vector2i b) { return new Vector2i(a.x + b.x, a.y + b.y); }
	/// <summary>
	/// Sums and differences wrap silently on overflow.
	/// </summary>
	public static Vector2i operator -(Vector2i a, Vector2i b) { return new Vector2i(a.x - b.x, a.y - b.y); }
	public static bool operator ==(Vector2i a, Vector2i b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }

	/// <summary>
	/// Ints larger than 2^24 lose precision as floats.
	/// </summary>
	public static implicit operator Vector2(Vector2i v) { return new Vector2(v.x, v.y); }

	public bool Equals(Vector2i other) { return this == other; }
	public override bool Equals(object obj) { return obj is Vector2i && this == (Vector2i)obj; }
	/// <summary>
	/// y is shifted 16 bits, so (1, 0) and (0, 1) hash apart; y's top 16 bits are lost.
	/// </summary>
	public override int GetHashCode() { return x ^ (y << 16); }
	public override string ToString() { return "(" + x + ", " + y + ")"; }
}
