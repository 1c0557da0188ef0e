using System;
using UnityEngine;

/// <summary>
/// Two-dimensional vector of fixed-point numbers, the positions and speeds of the simulation.
/// </summary>
[Serializable]
public struct Vector2f : IEquatable<Vector2f>
{
	public floatf x;
	public floatf y;

	public Vector2f(floatf x, floatf y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vector2f zero { get { return new Vector2f(0, 0); } }
	public static Vector2f one { get { return new Vector2f(1, 1); } }
	public static Vector2f up { get { return new Vector2f(0, 1); } }
	public static Vector2f down { get { return new Vector2f(0, -1); } }
	public static Vector2f left { get { return new Vector2f(-1, 0); } }
	public static Vector2f right { get { return new Vector2f(1, 0); } }

	public floatf sqrMagnitude { get { return x * x + y * y; } }
	/// <summary>
	/// Uses floatf.Sqrt, so every peer gets the same length.
	/// </summary>
	public floatf magnitude { get { return floatf.Sqrt(sqrMagnitude); } }

	public Vector2f normalized
	{
		get {
			floatf m = magnitude;
			// Parts under 2^-16 square to zero, so such tiny vectors normalize to zero as well.
			// x*x + y*y must stay below 2^31, about 32767 per part.
			return (m == floatf.zero) ? zero : new Vector2f(x / m, y / m);
		}
	}

	/// <summary>
	/// Changes this value in place; called on a copy, such as a property's result, the change is
	/// lost.
	/// </summary>
	public void Normalize()
	{
		this = normalized;
	}

	public static Vector2f operator +(Vector2f a, Vector2f b) { return new Vector2f(a.x + b.x, a.y + b.y); }
	public static Vector2f operator -(Vector2f a, Vector2f b) { return new Vector2f(a.x - b.x, a.y - b.y); }
	public static Vector2f operator -(Vector2f a) { return new Vector2f(-a.x, -a.y); }
	public static Vector2f operator *(Vector2f a, floatf d) { return new Vector2f(a.x * d, a.y * d); }
	public static Vector2f operator *(floatf d, Vector2f a) { return new Vector2f(a.x * d, a.y * d); }
	public static Vector2f operator /(Vector2f a, floatf d) { return new Vector2f(a.x / d, a.y / d); }
	public static bool operator ==(Vector2f a, Vector2f b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Vector2f a, Vector2f b) { return !(a == b); }

	/// <summary>
	/// All conversions are explicit, so each step between float and fixed point shows in code; into
	/// floatf they round to the nearest step.
	/// </summary>
	public static explicit operator Vector2(Vector2f v) { return new Vector2((float)v.x, (float)v.y); }
	public static explicit operator Vector3(Vector2f v) { return new Vector3((float)v.x, (float)v.y, 0f); }
	public static explicit operator Vector2f(Vector2 v) { return new Vector2f(v.x, v.y); }
	public static explicit operator Vector2f(Vector3 v) { return new Vector2f(v.x, v.y); }

	public bool Equals(Vector2f other) { return this == other; }
	public override bool Equals(object obj) { return obj is Vector2f && this == (Vector2f)obj; }
	/// <summary>
	/// y is shifted so (a, b) and (b, a) mostly hash apart.
	/// </summary>
	public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }

	public override string ToString() { return "(" + x.ToString() + ", " + y.ToString() + ")"; }
	public string ToString(string format) { return "(" + x.ToString(format) + ", " + y.ToString(format) + ")"; }
}
