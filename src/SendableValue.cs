/*
 * One entry of an extensive state, with a wire form of eight little-endian value bytes, one length
 * byte, one byte per character and a type byte. GetBytes appends this form, and FromBytes reads it
 * back while advancing the caller's index. varName is not written, so parsed values have an empty
 * name.
 */
using System;
using System.Collections.Generic;
using System.Text;

[Serializable]
public struct SendableValue
{
	public void GetBytes(List<byte> list)
	{
		list.Add((byte)this.value);
		list.Add((byte)(this.value >> 8));
		list.Add((byte)(this.value >> 16));
		list.Add((byte)(this.value >> 24));
		list.Add((byte)(this.value >> 32));
		list.Add((byte)(this.value >> 40));
		list.Add((byte)(this.value >> 48));
		list.Add((byte)(this.value >> 56));
		// Strings must be at most 255 characters with codes below 256, because the length and each
		// character are stored in one byte.
		list.Add((byte)this.strValue.Length);
		for (int i = 0; i < this.strValue.Length; i++)
		{
			list.Add((byte)this.strValue[i]);
		}
		list.Add((byte)this.type);
	}

	public static SendableValue FromBytes(byte[] bytes, ref int i)
	{
		SendableValue result = default(SendableValue);
		result.value = (long)bytes[i++];
		result.value += (long)bytes[i++] << 8;
		result.value += (long)bytes[i++] << 16;
		result.value += (long)bytes[i++] << 24;
		result.value += (long)bytes[i++] << 32;
		result.value += (long)bytes[i++] << 40;
		result.value += (long)bytes[i++] << 48;
		// Each byte lands in its own bits, so adding them equals OR-ing them. The top byte
		// restores the sign bit, so negative values round-trip.
		result.value += (long)bytes[i++] << 56;
		// Indexes are not bounds-checked here; Compare calls HasValueAt first to make sure the
		// bytes exist.
		int strLength = (int)bytes[i++];
		StringBuilder stringBuilder = new StringBuilder(strLength);
		for (int j = 0; j < strLength; j++)
		{
			stringBuilder.Append((char)bytes[i++]);
		}
		result.strValue = stringBuilder.ToString();
		result.varName = string.Empty;
		result.type = (SendableValueType)bytes[i++];
		return result;
	}

	public override string ToString()
	{
		return "Value: " + this.value + "; strValue: " + this.strValue + "; varName: " + this.varName + "; type: " + this.type;
	}

	public long value;

	public string strValue;

	public string varName;

	public SendableValueType type;
}
