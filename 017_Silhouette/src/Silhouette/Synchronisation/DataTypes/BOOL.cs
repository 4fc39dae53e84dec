/*
 * Wraps a bool so that XML holds the single character "T" or "F" rather than true or false. It
 * converts implicitly to and from bool, so fields of this type can be used like plain bools.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Silhouette.Synchronisation.DataTypes
{
	public struct BOOL : IXmlSerializable
	{
		private bool state;

		public BOOL(bool initialValue)
		{
			state = initialValue;
		}

		public static implicit operator bool(BOOL value)
		{
			return value.state;
		}

		public static implicit operator BOOL(bool value)
		{
			return new BOOL(value);
		}

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			string val = reader.ReadElementString();
			// Any text other than "T", including "F" or an empty element, reads as false.
			state = val == "T";
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			if (state)
				writer.WriteString("T");
			else
				writer.WriteString("F");
		}
	}
}
