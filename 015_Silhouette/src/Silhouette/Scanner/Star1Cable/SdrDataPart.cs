/*
 * Holds one numbered chunk of an SDR transfer, with Number running from 1 to Count, so a count of
 * 0 always throws. Valid parts need non-null data of at most 4096 bytes.
 */
using System;

namespace Silhouette.Scanner.Star1Cable
{
	public sealed class SdrDataPart
	{
		public const int StandardPartLength = 4096;

		public SdrDataPart(uint number, uint count, byte[] data, bool valid)
		{
			if (number < 1 || number > count)
			{
				throw new ArgumentException($"Number must be between 1 and {count}");
			}

			Number = number;
			Count = count;
			Valid = valid;

			// Invalid parts stop here, which leaves Data null and skips the data checks.
			if (!Valid)
			{
				return;
			}

			Data = data ?? throw new ArgumentNullException(nameof(data));
			if (Data.Length > StandardPartLength)
			{
				throw new ArgumentException($"Length cannot be greater than {StandardPartLength}");
			}
		}
		public uint Number { get; }

		public uint Count { get; }

		public bool Valid { get; }

		public byte[] Data { get; }
	}
}
