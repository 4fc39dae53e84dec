/*
 * Pairs a Guid Id with a string DeviceId.
 */
using System;

namespace Silhouette.Api.Sync
{
	public class DeviceDto
	{
		public Guid Id { get; set; }

		public string DeviceId { get; set; }
	}
}
