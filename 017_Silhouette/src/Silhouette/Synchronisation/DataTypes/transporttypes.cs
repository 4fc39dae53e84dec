/*
 * Defines the XML envelopes used for sync. A request Body holds a Message, which wraps one
 * concrete Inner request. A reply BodyReply holds a MessageReply wrapping one InnerReply, plus an
 * integer error code and text. Message and MessageReply write their payload under the XmlRoot name
 * of its runtime type. When reading, they map that element name back to a class through
 * ElementNameToType. Each request or reply class therefore needs an XmlRoot name that matches its
 * entry in the lookup.
 */
using System;
using System.Xml.Serialization;

namespace Silhouette.Synchronisation.DataTypes
{
	[XmlRoot("B")]
	public class Body
	{
		[XmlElement("l"), Obsolete("Ignored now that SilhouetteConnect authenticates directly with the SilhouetteTokenService. Left in message for compatibility.")]
		public string login;

		[XmlElement("p"), Obsolete("Ignored now that SilhouetteConnect authenticates directly with the SilhouetteTokenService. Left in message for compatibility.")]
		public string password;

		[XmlElement("w"), Obsolete("Ignored now that SilhouetteConnect authenticates directly with the SilhouetteTokenService. Left in message for compatibility.")]
		public bool willLockUserAccountIfAuthenticationFails;

		[XmlElement("c"), Obsolete("Ignored now that SilhouetteConnect authenticates directly with the SilhouetteTokenService. Left in message for compatibility.")]
		public DateTime? clientHasLockedUserAccount;

		[XmlElement("ld"), Obsolete("Ignored now that SilhouetteConnect authenticates directly with the SilhouetteTokenService. Left in message for compatibility.")]
		public bool localDatabaseDoesNotContainUser;

		[XmlElement("m")]
		public Message message;

		/// <summary>
		/// A new XmlSerializer is built on each call, and the text must have B as its root element.
		/// Malformed or mismatched XML makes Deserialize throw InvalidOperationException.
		/// </summary>
		public static Body Deserialise(string xml)
		{
			XmlSerializer ser = new XmlSerializer(typeof(Body));
			System.IO.StringReader sr = new System.IO.StringReader(xml);

			return (Body)ser.Deserialize(sr);
		}

		/// <summary>
		/// The output goes through a StringWriter, so it starts with the XML declaration, stating
		/// UTF-16 as the encoding of the writer.
		/// </summary>
		public string Serialise()
		{
			XmlSerializer ser = new XmlSerializer(typeof(Body));
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.IO.StringWriter sw = new System.IO.StringWriter(sb);
			ser.Serialize(sw, this);
			return sb.ToString();
		}
	}

	[XmlRoot("BR")]
	public class BodyReply
	{
		[XmlElement("m")]
		public MessageReply messageReply;
		[XmlElement("ec")]
		public int ErrorCode;
		[XmlElement("em")]
		public string ErrorMessage;

		public static BodyReply Deserialise(string xml)
		{
			XmlSerializer ser = new XmlSerializer(typeof(BodyReply));
			System.IO.StringReader sr = new System.IO.StringReader(xml);

			return (BodyReply)ser.Deserialize(sr);
		}

		public string Serialise()
		{
			XmlSerializer ser = new XmlSerializer(typeof(BodyReply));
			var sb = new System.Text.StringBuilder();
			System.IO.StringWriter sw = new System.IO.StringWriter(sb);
			ser.Serialize(sw, this);
			return sb.ToString();
		}
	}

	[XmlRoot("M")]
	public class Message : IXmlSerializable
	{
		/// <summary>
		/// The element name here does not reach the wire, because ReadXml and WriteXml write and
		/// read the content themselves.
		/// </summary>
		[XmlElement("i")]
		public Inner inner;

		public const string TypePrefix = "TransportTypes.";

		/// <summary>
		/// Returning null is the usual answer for IXmlSerializable.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// The reader arrives on the M start tag, and an empty element leaves inner null. Read
		/// steps to the first child, and the child's name picks the concrete type; an unrecognised
		/// name leaves inner null. ReadOuterXml copies the child out as a string and moves past it,
		/// and a serializer for that type then parses the copy.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;

			reader.Read();

			Type t = Inner.ElementNameToType(reader.Name);
			if (t != null)
			{
				string xml = reader.ReadOuterXml();

				System.IO.StringReader sr = new System.IO.StringReader(xml);
				XmlSerializer ser = new XmlSerializer(t);
				try
				{
					inner = (Inner)ser.Deserialize(sr);
				}
				catch
				{
					throw;
				}
				finally
				{
					// This steps past the closing M tag so the outer serializer resumes at the
					// next sibling. It runs even when parsing throws.
					reader.Read();
				}
			}
		}

		/// <summary>
		/// The M start tag is already written. The payload becomes its child, named by the XmlRoot
		/// of the runtime type: a SyncMessage, for example, is written as Y, which ReadXml maps
		/// back. A null inner leaves M empty.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			if (inner == null)
				return;

			XmlSerializer ser = new XmlSerializer(inner.GetType());
			ser.Serialize(writer, inner);
		}
	}

	[XmlRoot("MR")]
	public class MessageReply : IXmlSerializable
	{
		[XmlElement("i")]
		public InnerReply innerReply;

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Same scheme as Message.ReadXml, with the type looked up through
		/// InnerReply.ElementNameToType. A YR child, for example, becomes a SyncResponseMessage.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;

			reader.Read();

			Type t = InnerReply.ElementNameToType(reader.Name);
			if (t != null)
			{
				string xml = reader.ReadOuterXml();

				System.IO.StringReader sr = new System.IO.StringReader(xml);
				XmlSerializer ser = new XmlSerializer(t);
				try
				{
					innerReply = (InnerReply)ser.Deserialize(sr);
				}
				catch
				{
					throw;
				}
				finally
				{
					reader.Read();
				}
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			if (innerReply != null)
			{
				XmlSerializer ser = new XmlSerializer(innerReply.GetType());
				ser.Serialize(writer, innerReply);
			}
		}
	}

	[XmlRoot("I")]
	public class Inner
	{
		/// <summary>
		/// Each name must equal the XmlRoot of its class, because WriteXml emits that root name and
		/// ReadXml resolves it here. Any other name gives null.
		/// </summary>
		public static Type ElementNameToType(string elementName)
		{
			switch (elementName)
			{
				case "C": return typeof(ContactMessage);
				case "Y": return typeof(SyncMessage);
				case "SP": return typeof(SearchMessagePrefix);
				case "FTList": return typeof(FileTransferListMessage);
				default: return null;
			}
		}
	}

	[XmlRoot("IR")]
	public class InnerReply
	{
		/// <summary>
		/// Same rule as Inner.ElementNameToType: for example, SPR must stay the XmlRoot of
		/// SearchPrefixResponseMessage.
		/// </summary>
		public static Type ElementNameToType(string elementName)
		{
			switch (elementName)
			{
				case "CR": return typeof(ContactResponseMessage);
				case "SR": return typeof(SearchResponseMessage);
				case "SPR": return typeof(SearchPrefixResponseMessage);
				case "YR": return typeof(SyncResponseMessage);
				case "FTListM": return typeof(FileTransferListResponseMessage);
				default: return null;
			}
		}
	}

	[XmlRoot("C")]
	public class ContactMessage : Inner
	{
		[XmlElement("ss")]
		public string SoftwareVersion;
		[XmlElement("dt")]
		public Silhouette.Common.DeviceType DeviceType = Silhouette.Common.DeviceType.Unspecified;
	}

	[XmlRoot("CR")]
	public class ContactResponseMessage : InnerReply
	{
		/// <summary>
		/// Stays true when the reply omits p, for the same reason.
		/// </summary>
		[XmlElement("p")]
		public bool SyncDownloadPossible = true;
		[XmlElement("sdu")]
		public string SyncDownloadFolderUrl;
		[XmlElement("scn")]
		public string SyncCabName;
		[XmlElement("scd")]
		public string SyncCabDownloadName;
		[XmlElement("v")]
		public string SyncCabVersion;
		[XmlElement("scs")]
		public int SyncCabSize;
		[XmlElement("u")]
		public string UploadFilesUrl;
		[XmlElement("sdcm")]
		public string SyncDownloadCustomMessage;
	}

	[XmlRoot("SP")]
	public class SearchMessagePrefix : Inner
	{
		[XmlElement("ss")]
		public string SearchString;
		[XmlElement("ep")]
		public Guid[] ExistingPatientIds;
		[XmlElement("d")]
		public int DaysBack;
		[XmlElement("l")]
		public int Limit;
		[XmlElement("li")]
		public Guid LimitId;
		[XmlElement("rc")]
		public int MaxRecordCount;
	}

	[XmlRoot("SPR")]
	public class SearchPrefixResponseMessage : InnerReply
	{
		/// <summary>
		/// pl wraps the list. Each item is named PatientDetails, because the P root name only
		/// applies to a top-level document.
		/// </summary>
		[XmlArray("pl")]
		public PatientDetails[] PatientList;
		[XmlElement("rc")]
		public int RecordCount;
	}

	[XmlRoot("SR")]
	public class SearchResponseMessage : InnerReply
	{
		[XmlArray("pl")]
		public PatientDetails[] PatientList;
	}

	[XmlRoot("P")]
	public class PatientDetails
	{
		[XmlElement("f")]
		public string FirstName;
		[XmlElement("m")]
		public string MiddleName;
		[XmlElement("l")]
		public string LastName;
		[XmlElement("d")]
		public string DomainId;
		[XmlElement("i")]
		public Guid Id;
		[XmlElement("ui")]
		public Guid UnitId;
		[XmlElement("un")]
		public string UnitName;
		[XmlElement("b")]
		public DateTime? DateOfBirth;
	}

	[XmlRoot("Y")]
	public class SyncMessage : Inner
	{
		[XmlElement("sv")]
		public string SoftwareVersion;
		[XmlElement("s")]
		public string ZipFileName;
		[XmlArray("pl")]
		public Guid[] PatientsToDownload;
		/// <summary>
		/// Written as T or F through BOOL, and anything other than T reads back as false.
		/// </summary>
		[XmlElement("od")]
		public DataTypes.BOOL DownloadOnly;
		[XmlElement("d")]
		public string DeviceId;
		[XmlElement("di")]
		public Guid? DeviceIdentifier;
		[XmlElement("rp")]
		public DataTypes.BOOL DownloadRemovedPatients;
		[XmlElement("db")]
		public string DatabaseName;
		[XmlElement("h")]
		public string Hash;
		[XmlElement("dt")]
		public Silhouette.Common.DeviceType DeviceType = Silhouette.Common.DeviceType.Unspecified;
	}

	[XmlRoot("YR")]
	public class SyncResponseMessage : InnerReply
	{
		[XmlElement("s")]
		public string NewDatabaseName;
		[XmlElement("su")]
		public string DownloadUrl;
		[XmlElement("ss")]
		public int FileSize;
		[XmlElement("st")]
		public DateTime ServerTimeUtc;
		[XmlElement("h")]
		public string Hash;
	}

	[XmlRoot("FTList")]
	public class FileTransferListMessage : Inner
	{
		[XmlElement("sv")]
		public string SoftwareVersion;
	}

	[XmlRoot("FTListM")]
	public class FileTransferListResponseMessage : InnerReply
	{
		/// <summary>
		/// With no attribute, the array is wrapped in a FileTransferList element and each item is
		/// named FileTransferDetails, unlike the short names used elsewhere.
		/// </summary>
		public FileTransferDetails[] FileTransferList;
	}

	[XmlRoot("FT")]
	public class FileTransferDetails
	{
		[XmlElement("t")]
		public Silhouette.Common.Sync.FileTransferType FileType;
		[XmlElement("s")]
		public string ServerUrl;
		[XmlElement("h")]
		public string FileHash;
		[XmlElement("i")]
		public int FileSize;
	}
}
