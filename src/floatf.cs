using System;

/// <summary>
/// Deterministic fixed-point number for the simulation: a 64-bit raw value with 32 fraction bits,
/// so every peer computes the same result from the same inputs. Multiplication and division round
/// toward negative infinity; conversions from float, double and decimal round to the nearest step.
/// </summary>
[Serializable]
public struct floatf : IComparable<floatf>, IEquatable<floatf>
{
	/// <summary>
	/// raw = value * 2^32: 1.5 is raw 6442450944. The range is about ±2^31 with steps of 2^-32.
	/// </summary>
	public const int FRACTION_BITS = 32;
	private const long ONE_RAW = 1L << FRACTION_BITS;

	public long RawValue;

	public static readonly floatf zero = FromRaw(0);
	public static readonly floatf one = FromRaw(ONE_RAW);
	public static readonly floatf Precision = FromRaw(1);
	public static readonly floatf MaxValue = FromRaw(long.MaxValue);
	public static readonly floatf MinValue = FromRaw(long.MinValue);

	public static floatf FromRaw(long raw)
	{
		floatf f;
		f.RawValue = raw;
		return f;
	}

	// Conversions
	public static implicit operator floatf(int v) { return FromRaw((long)v << FRACTION_BITS); }
	/// <summary>
	/// Every float is exact as a double, so only the rounding in the double conversion applies.
	/// </summary>
	public static implicit operator floatf(float v) { return (floatf)(double)v; }
	/// <summary>
	/// Halves of a step round away from zero; a value too large for long throws OverflowException.
	/// </summary>
	public static implicit operator floatf(decimal v) { return FromRaw((long)System.Math.Round(v * ONE_RAW, MidpointRounding.AwayFromZero)); }
	public static explicit operator floatf(double v) { return FromRaw((long)System.Math.Round(v * ONE_RAW, MidpointRounding.AwayFromZero)); }
	/// <summary>
	/// Exact only while |raw| stays below 2^53.
	/// </summary>
	public static explicit operator double(floatf v) { return (double)v.RawValue / ONE_RAW; }
	public static explicit operator float(floatf v) { return (float)(double)v; }
	public static explicit operator decimal(floatf v) { return (decimal)v.RawValue / ONE_RAW; }
	// Toward zero, as a cast of a float to int is.
	public static explicit operator int(floatf v) { return (int)(v.RawValue / ONE_RAW); }

	// Arithmetic
	public static floatf operator +(floatf a, floatf b) { return FromRaw(a.RawValue + b.RawValue); }
	/// <summary>
	/// Plus and minus wrap silently on overflow.
	/// </summary>
	public static floatf operator -(floatf a, floatf b) { return FromRaw(a.RawValue - b.RawValue); }
	public static floatf operator -(floatf a) { return FromRaw(-a.RawValue); }
	/// <summary>
	/// 128-bit product, so nothing overflows before the shift, which floors: -Precision * 0.5 gives
	/// -Precision, not zero.
	/// </summary>
	public static floatf operator *(floatf a, floatf b) { return FromRaw((long)(((Int128)a.RawValue * b.RawValue) >> FRACTION_BITS)); }
	public static floatf operator /(floatf a, floatf b)
	{
		Int128 n = (Int128)a.RawValue << FRACTION_BITS;
		Int128 q = n / b.RawValue;
		// Int128 division truncates toward zero; this makes it floor. -Precision / 2 gives
		// -Precision. A zero divisor throws.
		if ((n % b.RawValue != 0) && ((n < 0) != (b.RawValue < 0))) {
			q -= 1;
		}
		return FromRaw((long)q);
	}
	/// <summary>
	/// Takes the sign of a: -1.5 % 1 is -0.5.
	/// </summary>
	public static floatf operator %(floatf a, floatf b) { return FromRaw(a.RawValue % b.RawValue); }

	// Comparison
	public static bool operator ==(floatf a, floatf b) { return a.RawValue == b.RawValue; }
	public static bool operator !=(floatf a, floatf b) { return a.RawValue != b.RawValue; }
	public static bool operator <(floatf a, floatf b) { return a.RawValue < b.RawValue; }
	public static bool operator >(floatf a, floatf b) { return a.RawValue > b.RawValue; }
	public static bool operator <=(floatf a, floatf b) { return a.RawValue <= b.RawValue; }
	public static bool operator >=(floatf a, floatf b) { return a.RawValue >= b.RawValue; }

	public int CompareTo(floatf other) { return RawValue.CompareTo(other.RawValue); }
	public bool Equals(floatf other) { return RawValue == other.RawValue; }
	public override bool Equals(object obj) { return obj is floatf && ((floatf)obj).RawValue == RawValue; }
	public override int GetHashCode() { return RawValue.GetHashCode(); }

	// Helpers
	public static floatf Abs(floatf v) { return (v.RawValue < 0) ? -v : v; }
	public static floatf Max(floatf a, floatf b) { return (a.RawValue > b.RawValue) ? a : b; }
	public static floatf Min(floatf a, floatf b) { return (a.RawValue < b.RawValue) ? a : b; }
	public static floatf Clamp(floatf v, floatf min, floatf max) { return (v < min) ? min : ((v > max) ? max : v); }
	/// <summary>
	/// Floors: -1.5 gives -2, where the int cast gives -1.
	/// </summary>
	public static int FloorToInt(floatf v) { return (int)(v.RawValue >> FRACTION_BITS); }
	/// <summary>
	/// Halves round up: 2.5 gives 3, -2.5 gives -2.
	/// </summary>
	public static floatf Round(floatf v) { return FromRaw(((v.RawValue + (ONE_RAW >> 1)) >> FRACTION_BITS) << FRACTION_BITS); }
	public static floatf inverse(floatf v) { return one / v; }
	/// <summary>Not deterministic: for looks only (camera shake). Between 0 and 1.</summary>
	public static floatf GetRandom() { return (floatf)UnityEngine.Random.value; }

	public static floatf Sqrt(floatf v)
	{
		// Zero and negative inputs give zero rather than an error.
		if (v.RawValue <= 0) {
			return zero;
		}
		// Integer square root of raw << 32 gives the raw result.
		UInt128 n = (UInt128)(ulong)v.RawValue << FRACTION_BITS;
		// The double estimate may be off by a little; the loops make it the exact floor. Sqrt(2)
		// is raw 6074000999.
		UInt128 x = (UInt128)System.Math.Sqrt((double)n);
		while (x * x > n) x--;
		while ((x + 1) * (x + 1) <= n) x++;
		return FromRaw((long)x);
	}

	/// <summary>
	/// Shown through double, so it is rounded.
	/// </summary>
	public override string ToString() { return ((double)this).ToString(); }
	public string ToString(string format) { return ((double)this).ToString(format); }
}
