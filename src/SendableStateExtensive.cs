using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Records every packed value with its name and text so two peers can diff states. The buffers are
/// static and shared, so only one instance can be filled at a time, and a new instance resets them.
/// </summary>
public class SendableStateExtensive : SendableState
{
	public SendableStateExtensive()
	{
		SendableStateExtensive.valuesCount = 0;
	}

	private void Add(long val, string varName, string strVal, SendableValueType type = SendableValueType.VALUE)
	{
		// Values beyond 1500 are silently dropped.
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
		long num = 0L;
		for (int i = 0; i < v.Length; i++)
		{
			num += (long)((i + 1) * (int)v[i]);
		}
		this.Add(num, varName, "'" + v + "'", SendableValueType.VALUE);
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
		// A new list starting before the previous list's separators have all arrived indicates
		// mismatched packing.
		if (this.listToGo > 0)
		{
			Debug.LogError("List mismatch");
		}
		this.Add((long)v, varName + ".length", v.ToString(), SendableValueType.LIST_START);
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
		int num = SendableStateExtensive.valuesCount;
		// The count is written as two little-endian bytes, so only counts up to 65535 survive.
		list.Add((byte)num);
		list.Add((byte)(num >> 8));
		for (int i = 0; i < num; i++)
		{
			SendableStateExtensive.values[i].GetBytes(list);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Uses the same rolling mix as SendableState.ProcessValue over the stored values.
	/// </summary>
	public override int GetCrc()
	{
		ulong num = 0UL;
		for (int i = 0; i < SendableStateExtensive.valuesCount; i++)
		{
			ulong num2 = (ulong)SendableStateExtensive.values[i].value;
			ulong num3 = num & 4160749568UL;
			num <<= 5;
			num ^= num3 >> 27;
			num ^= num2;
		}
		return (int)num;
	}

	public StateComparison Compare(byte[] bytes)
	{
		int num = 0;
		int i = 0;
		int num2 = 0;
		if (bytes.Length >= 2)
		{
			num2 = (int)bytes[i++];
			num2 += (int)bytes[i++] << 8;
		}
		// Parsing stops at the declared count, at buffer capacity, or when the bytes run short, so
		// a truncated payload compares as a shorter state.
		for (int j = 0; j < num2 && num < SendableStateExtensive.valuesOther.Length && SendableStateExtensive.HasValueAt(bytes, i); j++)
		{
			SendableStateExtensive.valuesOther[num++] = SendableValue.FromBytes(bytes, ref i);
		}
		StateComparison stateComparison = new StateComparison();
		int num3 = SendableStateExtensive.valuesCount;
		int num4 = num;
		if (num3 != num4)
		{
			stateComparison.AddError(num3.ToString(), num4.ToString(), "PackedState length");
		}
		int num5 = 0;
		int k = 0;
		// Values are walked in step. When list lengths differ, the side whose list ended early is
		// set to -1 and waits while the other side skips to its separators.
		bool flag = num3 == 0 || num4 == 0;
		SendableValue sendableValue = default(SendableValue);
		SendableValue sendableValue2 = default(SendableValue);
		int l = 0;
		int m = 0;
		while (!flag)
		{
			if (num5 >= 0)
			{
				sendableValue = SendableStateExtensive.values[l++];
			}
			if (k >= 0)
			{
				sendableValue2 = SendableStateExtensive.valuesOther[m++];
			}
			// The loop ends when either side runs out, so trailing values on the longer side are
			// not compared.
			flag = (l >= num3 || m >= num4);
			if (num5 < 0 || k < 0)
			{
				if (num5 >= 0 && sendableValue.type == SendableValueType.LIST_SEPARATOR)
				{
					num5--;
				}
				if (k >= 0 && sendableValue2.type == SendableValueType.LIST_SEPARATOR)
				{
					k--;
				}
				if (num5 <= 0 && k <= 0)
				{
					num5 = 0;
					k = 0;
				}
			}
			else
			{
				if (sendableValue.type != sendableValue2.type)
				{
					// Once the types diverge the two streams no longer line up, so comparing
					// further would only give noise.
					stateComparison.AddError(sendableValue.type.ToString(), sendableValue2.type.ToString(), "PackedValue type (aborting)");
					break;
				}
				switch (sendableValue.type)
				{
				case SendableValueType.VALUE:
				{
					if (sendableValue.value != sendableValue2.value)
					{
						stateComparison.AddError(sendableValue.strValue, sendableValue2.strValue, sendableValue.varName);
					}
					continue;
				}
				case SendableValueType.LIST_START:
				{
					num5 = (int)sendableValue.value;
					k = (int)sendableValue2.value;
					if (num5 != k)
					{
						stateComparison.AddError(sendableValue.strValue, sendableValue2.strValue, sendableValue.varName);
					}
					if (num5 == 0 && k > 0)
					{
						num5 = -1;
					}
					else if (k == 0 && num5 > 0)
					{
						k = -1;
					}
					continue;
				}
				case SendableValueType.LIST_SEPARATOR:
				{
					num5--;
					k--;
					if (num5 < 0 && k < 0)
					{
						Debug.LogError("List mismatch");
					}
					else if (num5 == 0 && k > 0)
					{
						num5 = -1;
					}
					else if (k == 0 && num5 > 0)
					{
						k = -1;
					}
					else if (num5 <= 0 && k <= 0)
					{
						num5 = 0;
						k = 0;
					}
					continue;
				}
				case SendableValueType.HEADER_OPEN:
				{
					stateComparison.AddHeader(sendableValue.varName);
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
		// 8 bytes of value plus the length byte must be present, then the string and 1 type byte.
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
