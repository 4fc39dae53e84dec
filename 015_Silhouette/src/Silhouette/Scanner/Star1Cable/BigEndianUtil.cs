/*
 * Reads and writes 32-bit unsigned values in big-endian order at a byte offset. Both methods throw
 * when fewer than four bytes remain from that offset.
 */
using System;

namespace Silhouette.Scanner.Star1Cable;

public static class BigEndianUtil
{
    public static uint ToUInt32(byte[] buffer, int startIndex)
    {
        if (buffer.Length < startIndex + sizeof(uint))
        {
            throw new InvalidOperationException("Data array too short for uint");
        }

        // The most significant byte comes first: bytes 0x12 0x34 0x56 0x78 give 0x12345678.
        return ((uint) buffer[startIndex] << 24) |
                      ((uint) buffer[startIndex + 1] << 16) |
                      ((uint) buffer[startIndex + 2] << 8) |
                      ((uint) buffer[startIndex + 3]);
    }

    public static void WriteUInt32(byte[] buffer, int index, uint value)
    {
        if (buffer.Length < index + sizeof(uint))
        {
            throw new InvalidOperationException("Data array too short for uint");
        }

        // Mirrors ToUInt32: 0x12345678 is stored as 0x12, 0x34, 0x56, 0x78.
        buffer[index] = (byte)((value >> 24) & 0xFF);
        buffer[index + 1] = (byte)((value >> 16) & 0xFF);
        buffer[index + 2] = (byte)((value >> 8) & 0xFF);
        buffer[index + 3] = (byte)((value >> 0) & 0xFF);
    }
}
