using System;
using UnityEngine;

/// <summary>
/// Three-dimensional vector of ints.
/// </summary>
[Serializable]
public struct Vector3i : IEquatable<Vector3i>
{
	public int x;
	public int y;
	public int z;

	public Vector3i(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3i zero { get { return new Vector3i(0, 0, 0); } }

	public static bool operator ==(Vector3i a, Vector3i b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
	public static bool operator !=(Vector3i a, Vector3i b) { return !(a == b); }

	/// <summary>
	/// Ints larger than 2^24 lose precision as floats.
	/// </summary>
	public static implicit operator Vector3(Vector3i v) { return new Vector3(v.x, v.y, v.z); }

	public bool Equals(Vector3i other) { return this == other; }
	public override bool Equals(object obj) { return obj is Vector3i && this == (Vector3i)obj; }
	/// <summary>
	/// The shifts spread the parts: (1,0,0), (0,1,0) and (0,0,1) hash to 1, 1024 and 1048576.
	/// </summary>
	public override int GetHashCode() { return x ^ (y << 10) ^ (z << 20); }
	public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
}
