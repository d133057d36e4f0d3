using System;
using System.Buffers.Binary;

// longs in billing messages: eight bytes, big-endian
public static class ConversionRules
{
	public static byte[] LongToBytes(long value)
	{
		byte[] data = new byte[8];
		BinaryPrimitives.WriteInt64BigEndian(data, value);
		return data;
	}

	public static long GetLongFromBytes(byte[] data, int startIndex)
	{
		return BinaryPrimitives.ReadInt64BigEndian(data.AsSpan(startIndex, 8));
	}
}
