using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace PridaDex {
	public partial class NorteRenOptions {

		/// <summary>
		/// Reads the options written by SaveToStream. A missing tag keeps the value already set;
		/// a value that can't be read throws WrongFileFormat.
		/// </summary>
		public void LoadFromStream(Stream stream) {
			// Reads the whole stream as text. The reader is never disposed, so the caller's stream
			// stays open.
			string data = new StreamReader(stream).ReadToEnd();
			// The name must be followed by whitespace or '>', so a longer element name that starts
			// the same way doesn't count.
			if (!Regex.IsMatch(data, "<NorteRenOptions[\\s>]")) {
				throw new WrongFileFormat("Wrong file format: the NorteRenOptions element is missing.");
			}

			foreach (PropertyInfo prop in GetType().GetProperties()) {
				// FileName is never read from the stream.
				if (!prop.CanWrite || prop.Name == "FileName") {
					continue;
				}
				Type type = prop.PropertyType;
				// Only these types are read; properties of any other type keep their current
				// value.
				if (type != typeof(string) && type != typeof(bool) && type != typeof(int) && type != typeof(ushort) && !type.IsEnum) {
					continue;
				}
				// A lazy match up to the first closing tag of the same name. The first occurrence
				// in the text wins, even one inside another element.
				Match m = Regex.Match(data, "<" + prop.Name + ">([\\S\\s]*?)</" + prop.Name + ">");
				if (!m.Success) {
					continue;
				}
				string text = HttpUtility.HtmlDecode(m.Groups[1].Value);
				try {
					object value;
					if (type == typeof(string)) {
						// Properties whose names end in Password go through DecryptPassword.
						value = prop.Name.EndsWith("Password") ? DecryptPassword(text) : text;
					} else if (type.IsEnum) {
						// Enum.Parse is case-sensitive and also accepts a number or
						// comma-separated names.
						value = Enum.Parse(type, text);
					} else {
						// Uses the current culture. A bool must read True or False, in any case.
						value = Convert.ChangeType(text, type);
					}
					prop.SetValue(this, value, null);
				} catch (Exception) {
					// Any parse or set failure becomes WrongFileFormat carrying the whole tag.
					throw new WrongFileFormat("Wrong file format encountered when parsing " + prop.Name + ".\r\n" + "Invalid Data: " + m.Groups[0].Value);
				}
			}

			Match texts = Regex.Match(data, "<CustomizedTexts>([\\S\\s]*?)</CustomizedTexts>");
			if (texts.Success) {
				CustomizedTexts = ParseCustomizedTextsFromString(texts.Groups[1].Value);
			}

			Match filters = Regex.Match(data, "<ExceptionFilters>([\\S\\s]*?)</ExceptionFilters>");
			if (filters.Success) {
				// When the element is present the list is always replaced, even by an empty one.
				// Each filter must hold all seven fields.
				List<EurekaExceptionFilter> list = new List<EurekaExceptionFilter>();
				foreach (Match f in Regex.Matches(filters.Groups[1].Value, "<ExceptionFilter>([\\S\\s]*?)</ExceptionFilter>")) {
					string item = f.Groups[1].Value;
					EurekaExceptionFilter filter = new EurekaExceptionFilter();
					filter.ActionType = (FilterActionType)Enum.Parse(typeof(FilterActionType), FilterField(item, "ActionType"));
					filter.Active = bool.Parse(FilterField(item, "Active"));
					filter.DialogType = (FilterDialogType)Enum.Parse(typeof(FilterDialogType), FilterField(item, "DialogType"));
					filter.ExceptionClassName = FilterField(item, "ExceptionClassName");
					filter.ExceptionMessage = FilterField(item, "ExceptionMessage");
					filter.ExceptionType = (FilterExceptionType)Enum.Parse(typeof(FilterExceptionType), FilterField(item, "ExceptionType"));
					filter.HandlerType = (FilterHandlerType)Enum.Parse(typeof(FilterHandlerType), FilterField(item, "HandlerType"));
					list.Add(filter);
				}
				ExceptionFilters = list;
			}
		}

		/// <summary>
		/// A missing field throws instead of falling back to a default.
		/// </summary>
		private static string FilterField(string item, string name) {
			Match m = Regex.Match(item, "<" + name + ">([\\S\\s]*?)</" + name + ">");
			if (!m.Success) {
				throw new WrongFileFormat("Wrong file format encountered when parsing Exception Filters.\r\n" + "Property not found: " + name);
			}
			return m.Groups[1].Value;
		}
	}
}
