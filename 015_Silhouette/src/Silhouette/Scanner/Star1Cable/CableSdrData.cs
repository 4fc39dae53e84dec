/*
 * Reassembles an SDR from numbered parts into one buffer, placing part n at offset (n-1)*4096. For
 * example, part 2 of 3 lands at byte 4096 of a 12288-byte buffer. The first applied part fixes the
 * part count, and a repeated part overwrites its own slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Scanner.Star1Cable
{
	public sealed class CableSdrData
	{
		private byte[] data;
		//NOTE: This not guaranteed to be 100% accurate as the parts are just index based so we can't
		//tell if they are actual SDR parts
		private bool[] receivedParts;

		public CableSdrData(Guid patientId)
		{
			PatientId = patientId;
		}

		public Guid PatientId { get; }

		public byte[] Data => data;

		public void Apply(SdrDataPart part)
		{
			if (part == null)
			{
				throw new ArgumentNullException(nameof(part));
			}

			if (!part.Valid)
			{
				throw new ArgumentException("Cannot apply invalid parts");
			}

			if (data == null)
			{
				// Multiplied as long, so an oversized count is rejected instead of overflowing
				// int.
				if ((long) part.Count * SdrDataPart.StandardPartLength > int.MaxValue)
				{
					throw new ArgumentException("Part count is too large");
				}

				data = new byte[part.Count * SdrDataPart.StandardPartLength];
				receivedParts = new bool[part.Count];
			}
			else if (part.Count != receivedParts.Length)
			{
				throw new ArgumentException("Part count does not match the count of the parts already applied");
			}

			var zeroBasedPartIndex = (int) part.Number - 1;
			receivedParts[zeroBasedPartIndex] = true;
			var dataPartOffset = zeroBasedPartIndex * SdrDataPart.StandardPartLength;
			// A short last part leaves the rest of its slot zero, so Data always holds Count*4096
			// bytes.
			Array.Copy(part.Data, 0, data, dataPartOffset, part.Data.Length);
		}

		public bool IsComplete()
		{
			if (receivedParts == null)
			{
				return false;
			}

			//Are all part numbers accounted for?
			return receivedParts.All(p => p);
		}

		/// <summary>
		/// Yields the 1-based numbers of parts still missing, and nothing before the first part is
		/// applied.
		/// </summary>
		public IEnumerable<int> GetMissingParts()
		{
			if (receivedParts == null)
			{
				yield break;
			}

			for (var i = 0; i < receivedParts.Length; i++)
			{
				if (!receivedParts[i])
				{
					yield return i + 1;
				}
			}
		}
	}
}
