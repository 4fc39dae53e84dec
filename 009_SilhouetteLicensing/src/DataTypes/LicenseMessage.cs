/*
 * Describes a license request as XML, with short element names under root "L", and converts it to
 * and from a string with XmlSerializer. The two dates are stored as string properties that are
 * serialized. Typed DateTime? wrappers, marked XmlIgnore, convert to and from those strings. The
 * existing date uses the invariant culture. The request date uses the round-trip "O" format and
 * must be UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Silhouette.Licensing.DataTypes
{
	// It would be great if linq-to-xml supported datetime with timezone so we don't have to do the crap below.

	// Must match the values in the MVC app, should be singular
	[XmlRoot("L")]
	[Serializable()]
	public class LicenseMessage
	{
		[XmlElement("cn")]
		public string ClientCode { get; set; }

		[XmlElement("di")]
		public string DeviceId { get; set; }

		[XmlElement("l")]
		public string DeviceLabel { get; set; }

		[XmlElement("dt")]
		public string ExistingDateString { get; set; }

		[XmlElement("dr")]
		public string RequestDateUtcString { get; set; }

		[XmlElement("sv")]
		public string SoftwareVersion { get; set; }

		[XmlElement("s")]
		public string Serial { get; set; }

		[XmlElement("um")]
		public List<UsageMetric> UsageMetrics { get; set; }

		[XmlElement("p")]
		public int? ProductType { get; set; }

		/// <summary>
		/// The invariant "G" pattern drops sub-second precision and the Kind. A null value is
		/// written as an empty string, which the getter reads back as null.
		/// </summary>
		[XmlIgnore]
		public DateTime? ExistingDate
		{
			get
			{
				if (!string.IsNullOrEmpty(ExistingDateString))
				{
					return DateTime.Parse(ExistingDateString, CultureInfo.InvariantCulture);
				}
				return null;
			}
			set { ExistingDateString = value != null ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty; }
		}

		/// <summary>
		/// "O" keeps every tick and adds a trailing Z for UTC values. Parsing with RoundtripKind
		/// restores Kind as Utc, so a value read back can be assigned again without the setter
		/// throwing.
		/// </summary>
		[XmlIgnore]
		public DateTime? RequestDateUtc
		{
			get
			{
				if (!string.IsNullOrEmpty(RequestDateUtcString))
				{
					return DateTime.Parse(RequestDateUtcString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					// Local and Unspecified values are rejected rather than converted, so callers
					// must pass something like DateTime.UtcNow.
					if (value.Value.Kind != DateTimeKind.Utc)
					{
						throw new ArgumentException("DateTime must be in UTC");
					}
					RequestDateUtcString = value.Value.ToString("O");
				}
				else
				{
					RequestDateUtcString = string.Empty;
				}
			}
		}

		/// <summary>
		/// Malformed XML or a different root element makes XmlSerializer throw
		/// InvalidOperationException.
		/// </summary>
		public static LicenseMessage Deserialise(string xml)
		{
			var serializer = new XmlSerializer(typeof(LicenseMessage));
			var reader = new StringReader(xml);

			return (LicenseMessage)serializer.Deserialize(reader);
		}

		public string Serialise()
		{
			var serializer = new XmlSerializer(typeof(LicenseMessage));
			var builder = new StringBuilder();
			var writer = new StringWriter(builder);
            
			// A StringWriter reports UTF-16, so the XML declaration in the returned string names
			// utf-16.
			serializer.Serialize(writer, this);

			return builder.ToString();
		}
	}
}
