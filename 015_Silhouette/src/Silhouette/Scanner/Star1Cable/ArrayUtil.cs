/*
 * Builds new arrays and searches byte sequences. Concat copies all of one array plus a prefix of a
 * second into a fresh array. The uint and whole-length overloads both reach the int version, which
 * does all checks. IndexOf returns the first start of a needle inside a window of a haystack.
 */
using System;

namespace Silhouette.Scanner.Star1Cable;

public static class ArrayUtil
{
    public static T[] Concat<T>(T[] a, T[] b)
    {
        return Concat(a, b, b.Length);
    }

    /// <summary>
    /// A uint above int.MaxValue turns negative in the cast and is rejected by the range check.
    /// </summary>
    public static T[] Concat<T>(T[] a, T[] b, uint bLength)
    {
        return Concat(a, b, (int) bLength);
    }

    public static T[] Concat<T>(T[] a, T[] b, int bLength)
    {
        if (a == null)
        {
            throw new ArgumentNullException("a");
        }
        if (b == null)
        {
            throw new ArgumentNullException("b");
        }
        if (bLength < 0 || bLength > b.Length)
        {
            throw new ArgumentOutOfRangeException("bLength", "Invalid length provided");
        }
        
        T[] c;
        
            c = new T[a.Length + bLength];
        
        Array.Copy(a, c, a.Length);
        // For a={1,2}, b={7,8,9} and bLength 2, c becomes {1,2,7,8}. A bLength of 0 yields a copy
        // of a.
        Array.Copy(b, 0, c, a.Length, bLength);
        return c;
    }

    public static int IndexOf(byte[] needle, byte[] haystack, int startSearchIndex = 0, int? endSearchIndex = null)
    {
        endSearchIndex ??= haystack.Length;
        
        // endSearchIndex is exclusive, so the last start tried leaves room for the whole needle.
        // For needle {2,3} in {1,2,3}, i goes 0..1 and returns 1.
        for (var i = startSearchIndex; i <= endSearchIndex.Value - needle.Length; i++)
        {
            var j = 0;
            for (; j <= needle.Length - 1;j++)
            {
                if (haystack[i + j] != needle[j])
                    break;

                // A match is reported only on the last needle byte, so an empty needle never
                // matches and the result is -1.
                if (j + 1 == needle.Length)
                {
                    return i;
                }
            }
        }

        return -1;
    }
}
