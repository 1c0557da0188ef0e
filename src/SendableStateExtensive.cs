/*
 * Records every packed value with its name, display text and a structural tag, so a state can be
 * sent as bytes and diffed field by field against another copy. GetObject serializes the recorded
 * values, and GetCrc hashes them. Compare parses received bytes and walks both sequences together,
 * resynchronising around lists whose lengths differ. The value buffers are static and each
 * constructor resets the count, so a new instance overwrites the previous instance's values.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SendableStateExtensive : SendableState
{
	public SendableStateExtensive()
	{
		SendableStateExtensive.valuesCount = 0;
	}

	private void Add(long val, string varName, string strVal, SendableValueType type = SendableValueType.VALUE)
	{
		// Entries beyond the 1500-slot buffer are dropped, so only the first 1500 are serialized,
		// hashed and compared.
		if (SendableStateExtensive.valuesCount == SendableStateExtensive.values.Length)
		{
			return;
		}
		SendableValue sendableValue;
		sendableValue.value = val;
		sendableValue.varName = varName;
		sendableValue.strValue = strVal;
		sendableValue.type = type;
		SendableStateExtensive.values[SendableStateExtensive.valuesCount++] = sendableValue;
	}

	public override void AddBool(bool v, string varName)
	{
		this.Add((!v) ? 0L : 1L, varName, v.ToString(), SendableValueType.VALUE);
	}

	public override void AddInt(int v, string varName)
	{
		this.Add((long)v, varName, v.ToString(), SendableValueType.VALUE);
	}

	public override void AddString(string v, string varName)
	{
		long charSum = 0L;
		for (int i = 0; i < v.Length; i++)
		{
			charSum += (long)((i + 1) * (int)v[i]);
		}
		this.Add(charSum, varName, "'" + v + "'", SendableValueType.VALUE);
	}

	public override void AddFloatf(floatf v, string varName)
	{
		this.Add(v.RawValue, varName, v.ToString("0.000"), SendableValueType.VALUE);
	}

	public override void AddVector2f(Vector2f v, string varName)
	{
		this.Add(v.x.RawValue, varName + ".x", v.x.ToString("0.000"), SendableValueType.VALUE);
		this.Add(v.y.RawValue, varName + ".y", v.y.ToString("0.000"), SendableValueType.VALUE);
	}

	public override void AddVector2i(Vector2i v, string varName)
	{
		this.Add((long)v.x, varName + ".x", v.x.ToString(), SendableValueType.VALUE);
		this.Add((long)v.y, varName + ".y", v.y.ToString(), SendableValueType.VALUE);
	}

	public override void AddList(int v, string varName)
	{
		if (this.listToGo > 0)
		{
			Debug.LogError("List mismatch");
		}
		this.Add((long)v, varName + ".length", v.ToString(), SendableValueType.LIST_START);
		// listToGo counts the separators still expected for the current list; starting a new list
		// before it reaches 0 logs a mismatch.
		this.listToGo = v;
	}

	public override void AddListSeparator()
	{
		this.Add(0L, string.Empty, string.Empty, SendableValueType.LIST_SEPARATOR);
		this.listToGo--;
		if (this.listToGo < 0)
		{
			Debug.LogError("List mismatch");
		}
	}

	public override void AddHeader(string header)
	{
		this.Add(0L, header, string.Empty, SendableValueType.HEADER_OPEN);
	}

	public override void RemoveHeader()
	{
		this.Add(0L, string.Empty, string.Empty, SendableValueType.HEADER_CLOSE);
	}

	public object GetObject()
	{
		List<byte> list = new List<byte>(30 * SendableStateExtensive.valuesCount);
		int count = SendableStateExtensive.valuesCount;
		// The count is sent as two little-endian bytes, which holds any count up to the 1500-slot
		// cap.
		list.Add((byte)count);
		list.Add((byte)(count >> 8));
		for (int i = 0; i < count; i++)
		{
			SendableStateExtensive.values[i].GetBytes(list);
		}
		return list.ToArray();
	}

	public override int GetCrc()
	{
		// Uses the same rotation as ProcessValue, but header and separator entries also feed in 0
		// and rotate the hash. The result can therefore differ from the base-class hash of the
		// same state.
		ulong hash = 0UL;
		for (int i = 0; i < SendableStateExtensive.valuesCount; i++)
		{
			ulong nextValue = (ulong)SendableStateExtensive.values[i].value;
			ulong topBits = hash & 4160749568UL;
			hash <<= 5;
			hash ^= topBits >> 27;
			hash ^= nextValue;
		}
		return (int)hash;
	}

	public StateComparison Compare(byte[] bytes)
	{
		int parsedCount = 0;
		int i = 0;
		int declaredCount = 0;
		// Fewer than two bytes count as an empty state, which gives a length error whenever own
		// values exist.
		if (bytes.Length >= 2)
		{
			declaredCount = (int)bytes[i++];
			declaredCount += (int)bytes[i++] << 8;
		}
		// Parsing stops at the declared count, the buffer size or the first truncated entry, so
		// parsedCount can be below declaredCount.
		for (int j = 0; j < declaredCount && parsedCount < SendableStateExtensive.valuesOther.Length && SendableStateExtensive.HasValueAt(bytes, i); j++)
		{
			SendableStateExtensive.valuesOther[parsedCount++] = SendableValue.FromBytes(bytes, ref i);
		}
		StateComparison stateComparison = new StateComparison();
		int ownCount = SendableStateExtensive.valuesCount;
		int otherCount = parsedCount;
		if (ownCount != otherCount)
		{
			stateComparison.AddError(ownCount.ToString(), otherCount.ToString(), "PackedState length");
		}
		// ownListToGo and k hold the separators left in the current list on each side. A value of
		// -1 freezes that side, so it stops reading while the other side skips its extra list
		// items.
		int ownListToGo = 0;
		int k = 0;
		// If either side is empty, only the length error above is reported.
		bool done = ownCount == 0 || otherCount == 0;
		SendableValue ownValue = default(SendableValue);
		SendableValue otherValue = default(SendableValue);
		int l = 0;
		int m = 0;
		while (!done)
		{
			if (ownListToGo >= 0)
			{
				ownValue = SendableStateExtensive.values[l++];
			}
			if (k >= 0)
			{
				otherValue = SendableStateExtensive.valuesOther[m++];
			}
			// The loop ends once either side runs out, but the pair just read is still handled in
			// this pass.
			done = (l >= ownCount || m >= otherCount);
			// In resync mode, only the active side's separators count down. When both counts are
			// at or below 0, both reset to 0 and pairwise comparison resumes.
			if (ownListToGo < 0 || k < 0)
			{
				if (ownListToGo >= 0 && ownValue.type == SendableValueType.LIST_SEPARATOR)
				{
					ownListToGo--;
				}
				if (k >= 0 && otherValue.type == SendableValueType.LIST_SEPARATOR)
				{
					k--;
				}
				if (ownListToGo <= 0 && k <= 0)
				{
					ownListToGo = 0;
					k = 0;
				}
			}
			else
			{
				// Once the tags differ, the two sequences no longer line up, so the comparison
				// stops here.
				if (ownValue.type != otherValue.type)
				{
					stateComparison.AddError(ownValue.type.ToString(), otherValue.type.ToString(), "PackedValue type (aborting)");
					break;
				}
				switch (ownValue.type)
				{
				case SendableValueType.VALUE:
				{
					if (ownValue.value != otherValue.value)
					{
						// Values are compared on the raw long; the strings only appear in the
						// message.
						stateComparison.AddError(ownValue.strValue, otherValue.strValue, ownValue.varName);
					}
					continue;
				}
				case SendableValueType.LIST_START:
				{
					ownListToGo = (int)ownValue.value;
					k = (int)otherValue.value;
					if (ownListToGo != k)
					{
						stateComparison.AddError(ownValue.strValue, otherValue.strValue, ownValue.varName);
					}
					// For example, an own list of 0 items against 2 on the other side freezes own.
					// The other side then skips entries until its second separator brings k to 0.
					if (ownListToGo == 0 && k > 0)
					{
						ownListToGo = -1;
					}
					else if (k == 0 && ownListToGo > 0)
					{
						k = -1;
					}
					continue;
				}
				case SendableValueType.LIST_SEPARATOR:
				{
					// For lists of 1 and 3 items, after the shared first separator own is 0 and k
					// is 2. Own then freezes while the other side skips its last two items.
					ownListToGo--;
					k--;
					if (ownListToGo < 0 && k < 0)
					{
						Debug.LogError("List mismatch");
					}
					else if (ownListToGo == 0 && k > 0)
					{
						ownListToGo = -1;
					}
					else if (k == 0 && ownListToGo > 0)
					{
						k = -1;
					}
					else if (ownListToGo <= 0 && k <= 0)
					{
						ownListToGo = 0;
						k = 0;
					}
					continue;
				}
				case SendableValueType.HEADER_OPEN:
				{
					// Header names come from the own side only, because parsed values carry no
					// name.
					stateComparison.AddHeader(ownValue.varName);
					continue;
				}
				case SendableValueType.HEADER_CLOSE:
				{
					stateComparison.RemoveHeader();
					continue;
				}
				default:
					continue;
				}
			}
		}
		return stateComparison;
	}

	private static bool HasValueAt(byte[] bytes, int i)
	{
		// An entry needs 8 value bytes, a length byte, the characters and a type byte, which is 10
		// + length. A 5-character string therefore needs 15 bytes left.
		if (bytes.Length - i < 9)
		{
			return false;
		}
		int strLength = (int)bytes[i + 8];
		return bytes.Length - i >= 10 + strLength;
	}

	private static int valuesCount;

	private static SendableValue[] values = new SendableValue[1500];

	private static SendableValue[] valuesOther = new SendableValue[1500];

	private int listToGo;
}
