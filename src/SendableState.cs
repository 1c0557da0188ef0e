/*
 * Folds a sequence of values into a rolling hash. Each Add method turns its argument into longs
 * and passes them to ProcessValue. Names, separators and headers are ignored, so only the values
 * and their order affect the result.
 */
using UnityEngine;

public class SendableState
{
	public SendableState()
	{
		this.crc = 0UL;
	}

	public virtual void AddBool(bool v, string varName)
	{
		this.ProcessValue((!v) ? 0L : 1L);
	}

	public virtual void AddInt(int v, string varName)
	{
		this.ProcessValue((long)v);
	}

	public virtual void AddString(string v, string varName)
	{
		long charSum = 0L;
		for (int i = 0; i < v.Length; i++)
		{
			// The sum is weighted by position, so "ab" gives 97 + 2*98 = 293 and "ba" gives 98 +
			// 2*97 = 292.
			charSum += (long)((i + 1) * (int)v[i]);
		}
		this.ProcessValue(charSum);
	}

	public virtual void AddFloatf(floatf v, string varName)
	{
		this.ProcessValue(v.RawValue);
	}

	public virtual void AddVector2f(Vector2f v, string varName)
	{
		this.ProcessValue(v.x.RawValue);
		this.ProcessValue(v.y.RawValue);
	}

	public virtual void AddVector2i(Vector2i v, string varName)
	{
		this.ProcessValue((long)v.x);
		this.ProcessValue((long)v.y);
	}

	public virtual void AddList(int v, string varName)
	{
		this.ProcessValue((long)v);
	}

	public virtual void AddListSeparator()
	{
	}

	public virtual void AddHeader(string header)
	{
	}

	public virtual void RemoveHeader()
	{
	}

	public void ProcessValue(long _v)
	{
		ulong nextValue = (ulong)_v;
		// Rotates the low 32 bits left by 5: bits 27..31 move to the bottom before the next value
		// is XORed in.
		ulong topBits = this.crc & 4160749568UL;
		// Bits shifted above bit 31 never flow back down, so the int from GetCrc depends only on
		// the low 32 bits of each value.
		this.crc <<= 5;
		this.crc ^= topBits >> 27;
		this.crc ^= nextValue;
	}

	public virtual int GetCrc()
	{
		return (int)this.crc;
	}

	private ulong crc;
}
