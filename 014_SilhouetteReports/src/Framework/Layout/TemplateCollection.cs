/*
 * Loads an XML template document and turns its templates into element trees bound to data. Init
 * registers element names and string converters, reads the document, upgrades schema 1.0 in place,
 * then indexes each Template's single root element and each base64 Image, adding caller-supplied
 * images after them. ParseTemplate walks a template recursively: each XML element becomes an
 * instance of its registered type, and every attribute is data-bound, converted and set on the
 * element or as a dotted attached property of the parent. VisibleIf and ChildContentVisibleIf
 * prune the tree, and Repeat nodes expand their children once per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Silhouette.Common;
using Silhouette.Common.Expression;
using Silhouette.Common.Measurements;
using Silhouette.Common.Util;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Reports.Framework.Layout.Containers;
using Silhouette.Reports.Framework.Layout.Elements;
using Silhouette.Reports.Framework.Layout.Markers;
using Silhouette.Shared.Util;
using Container = Silhouette.Reports.Framework.Layout.Containers.Container;

namespace Silhouette.Reports.Framework.Layout
{
	public class TemplateCollection
	{
		private string dateFormatString;
		private string dateTimeFormatString;
		private Func<MeasurementTypes, double?, string> measurementFormatter;
		private TextTemplateContext ctx;

		/// <summary>
		/// Maps a template Id to that template's root element; ids must be unique or Add throws.
		/// </summary>
		private Dictionary<string, XmlElement> templates = new Dictionary<string, XmlElement>();
		/// <summary>
		/// Holds named bitmaps from the document and from dynamicImages; a name in both makes Init
		/// throw, and an Image with empty content is stored as null.
		/// </summary>
		private Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
		/// <summary>
		/// Maps an XML element name to the Element type created for it; AddElementType can add
		/// more, and a name already registered throws.
		/// </summary>
		private Dictionary<string, Type> elementTypes = new Dictionary<string, Type>();
		/// <summary>
		/// Keyed by exact property type; int? uses the int parser, and enums are handled separately
		/// in ParseTemplate.
		/// </summary>
		private Dictionary<Type, Func<string, object>> typeConverters = new Dictionary<Type, Func<string, object>>();

		public TemplateCollection(string filename,
			string dateFormatString,
			string dateTimeFormatString,
			MeasurementUnit lengthUnits,
			MeasurementUnit areaUnits,
			MeasurementUnit depthUnits,
			MeasurementUnit volumeUnits,
			Dictionary<string, Bitmap> dynamicImages,
			TextTemplateContext ctx)
		{
			using (Stream s = new FileStream(filename, FileMode.Open, FileAccess.Read))
				Init(s, dateFormatString, dateTimeFormatString, lengthUnits, areaUnits, depthUnits, volumeUnits, dynamicImages, ctx);
		}

		public TemplateCollection(Stream templateData,
			string dateFormatString,
			string dateTimeFormatString,
			MeasurementUnit lengthUnits,
			MeasurementUnit areaUnits,
			MeasurementUnit depthUnits,
			MeasurementUnit volumeUnits,
			Dictionary<string, Bitmap> dynamicImages,
			TextTemplateContext ctx)
		{
			Init(templateData, dateFormatString, dateTimeFormatString, lengthUnits, areaUnits, depthUnits, volumeUnits, dynamicImages, ctx);
		}

		private void Init(Stream templateData,
			string dateFormatString,
			string dateTimeFormatString,
			MeasurementUnit lengthUnits,
			MeasurementUnit areaUnits,
			MeasurementUnit depthUnits,
			MeasurementUnit volumeUnits,
			Dictionary<string, Bitmap> dynamicImages,
			TextTemplateContext ctx)
		{
			this.dateFormatString = dateFormatString;
			this.dateTimeFormatString = dateTimeFormatString;
			// Captures the unit arguments, so every later data binding formats measurements in
			// these units; each supported type is converted from its storage unit, and any other
			// type throws NotSupportedException.
			this.measurementFormatter = (measurementType, rawValue) =>
			{
				switch (measurementType)
				{
					case MeasurementTypes.Area:
					case MeasurementTypes.AreaAffecetd:
						return MeasurementUtilities.ConvertAndFormatMeasurement(rawValue, MeasurementStorageUnits.Area, areaUnits, false, "-");
					case MeasurementTypes.DepthA:
					case MeasurementTypes.DepthB:
						return MeasurementUtilities.ConvertAndFormatMeasurement(rawValue, MeasurementStorageUnits.Depth, depthUnits, false, "-");
					case MeasurementTypes.Volume:
						return MeasurementUtilities.ConvertAndFormatMeasurement(rawValue, MeasurementStorageUnits.Volume, volumeUnits, false, "-");
					case MeasurementTypes.WidthA:
					case MeasurementTypes.WidthB:
					case MeasurementTypes.WidthPw:
						return MeasurementUtilities.ConvertAndFormatMeasurement(rawValue, MeasurementStorageUnits.Ruler, lengthUnits, false, "-");
					case MeasurementTypes.Perimter:
						return MeasurementUtilities.ConvertAndFormatMeasurement(rawValue, MeasurementStorageUnits.Perimeter, lengthUnits, false, "-");
				}
				throw new NotSupportedException("Measurement type is not supported");
			};
			this.ctx = ctx;

			elementTypes.Add("Box", typeof(Box));
			elementTypes.Add("Grid", typeof(Grid));
			elementTypes.Add("Canvas", typeof(Canvas));
			elementTypes.Add("Section", typeof(Section));
			elementTypes.Add("Image", typeof(Elements.Image));
			elementTypes.Add("Text", typeof(Text));
			elementTypes.Add("Spacer", typeof(Spacer));
			elementTypes.Add("Border", typeof(Border));
			elementTypes.Add("Shape", typeof(Shape));

			typeConverters.Add(typeof(string), Defines.Identity<string>);
			typeConverters.Add(typeof(bool), delegate(string x) { return bool.Parse(x); });
			typeConverters.Add(typeof(int), delegate(string x) { return int.Parse(x); });
			typeConverters.Add(typeof(int?), delegate(string x) { return int.Parse(x); });
			// Hex digits after # are read as a packed ARGB integer, so #FF336699 is opaque while
			// six digits leave alpha at 0; a value without # throws NotImplementedException.
			typeConverters.Add(typeof(Color), delegate(string x)
			{
				int c = 0;
				if (x.StartsWith("#"))
					c = int.Parse(x.Substring(1), System.Globalization.NumberStyles.HexNumber);
				else
					throw new NotImplementedException("colour keywords");

				return Color.FromArgb(c);
			});
			// Order is Top,Right,Bottom,Left, e.g. "1,2,3,4" sets Top 1 and Left 4; fewer than
			// four parts throw.
			typeConverters.Add(typeof(Thickness), delegate(string x)
			{
				string[] bits = x.Split(',');
				return new Thickness()
				{
					Top = int.Parse(bits[0]),
					Right = int.Parse(bits[1]),
					Bottom = int.Parse(bits[2]),
					Left = int.Parse(bits[3])
				};
			});
			typeConverters.Add(typeof(Guid), delegate(string x)
			{
				return new Guid(x);
			});

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(templateData);
			// Runs before any query, so a 1.0 document is read with its 1.1 attribute names.
			HandleSchemaUpgrade(doc);

			XmlNodeList templateSet = doc.SelectNodes("/Templates/Template");
			int numTemplates = templateSet.Count;
			for (int i = 0; i < numTemplates; i++)
			{
				XmlNode template = templateSet[i];
				string templateId = template.Attributes["Id"].Value;

				// Only one child node is allowed, since the first child becomes the template root.
				if (template.ChildNodes.Count > 1)
					throw new ApplicationException(templateId + " template has more than one child element");

				templates.Add(templateId, (XmlElement)template.ChildNodes[0]);
			}

			templateSet = doc.SelectNodes("/Templates/Image");
			numTemplates = templateSet.Count;
			for (int i = 0; i < numTemplates; i++)
			{
				XmlNode image = templateSet[i];
				string imageId = image.Attributes["Id"].Value;

				string imageData = image.InnerText.Trim();

				Bitmap bmp = null;
				if (!string.IsNullOrEmpty(imageData))
					bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(imageData)));

				images.Add(imageId, bmp);
			}

			foreach (KeyValuePair<string, Bitmap> kv in dynamicImages)
				images.Add(kv.Key, kv.Value);
		}

		public static Version SchemaVersion => new Version(1, 1);

		private void HandleSchemaUpgrade(XmlDocument doc)
		{
			// A document without SchemaVersion fails here. Version 1.0 is upgraded whatever its
			// build number; otherwise only an exact 1.1 passes, and "1.1.0" is rejected because
			// its build 0 differs from the unset build of Version(1, 1).
			Version version = new Version(doc.DocumentElement.Attributes["SchemaVersion"].Value);
			if (version.Major == 1 && version.Minor == 0)
				UpdateSchemaVersion10To11(doc);
			else if (version != SchemaVersion)
				throw new NotSupportedException(string.Format("Can not handle report template of schema version {0}.{1}", version.Major, version.Minor));
		}

		private void UpdateSchemaVersion10To11(XmlDocument doc)
		{
			// Only Image elements inside a Template are rewritten. A Data of {CustomerLogo}
			// becomes Src CustomerLogo without braces, while a braced Path moves to Src with its
			// braces kept; a missing attribute reads as empty and is left alone.
			foreach (XmlElement img in doc.SelectNodes("//Image[ancestor::Template]"))
			{
				string data = img.GetAttribute("Data");
				if (data == "{CustomerLogo}")
				{
					img.RemoveAttribute("Data");
					XmlAttribute a = doc.CreateAttribute("Src");
					a.Value = "CustomerLogo";
					img.Attributes.Append(a);
				}

				string path = img.GetAttribute("Path");
				if (path != null && path.StartsWith("{") && path.EndsWith("}"))
				{
					img.RemoveAttribute("Path");
					XmlAttribute a = doc.CreateAttribute("Src");
					a.Value = path;
					img.Attributes.Append(a);
				}
			}
		}

		public void AddElementType(Type t, string name)
		{
			elementTypes.Add(name, t);
		}

		public Bitmap GetImage(string imageName)
		{
			Bitmap output = null;
			// Unknown names give null, the same as an Image with no content.
			images.TryGetValue(imageName, out output);
			return output;
		}

		public bool ContainsTemplate(string templateName)
		{
			return templates.ContainsKey(templateName);
		}

		public Element InstantiateTemplate(string templateName, object data)
		{
			return InstantiateTemplate(templateName, data, null);
		}

		public Element InstantiateTemplate(string templateName, object data, Element parent)
		{
			// An unknown template name throws KeyNotFoundException; top-level elements start with
			// repeat index and count 0.
			return ParseTemplate(templates[templateName], data, parent, 0, 0);
		}

		/// <summary>
		/// Builds one element and, recursively, its children. Parent is the container that owns
		/// attached properties for this element, and repeatIndex and totalRepeatItems feed
		/// VisibleIf. Returns null when VisibleIf hides the element.
		/// </summary>
		private Element ParseTemplate(XmlElement node, object data, Element parent, int repeatIndex, int totalRepeatItems)
		{
			try
			{
				Type uiElementType = elementTypes[node.Name];
				Element uiElement = (Element)Activator.CreateInstance(uiElementType);
				// Data is attached before any attribute is applied, and children receive the same
				// data unless a Repeat supplies an item.
				uiElement.SetData(data);

				XmlAttributeCollection atts = node.Attributes;
				int numAtts = atts.Count;
				for (int i = 0; i < numAtts; i++)
				{
					XmlAttribute att = atts[i];
					// Every attribute value is bound against the current data before conversion,
					// so any attribute can take data-driven values.
					string attValue = DataBinder.EvalString(att.Value, data, dateFormatString, dateTimeFormatString, measurementFormatter, ctx);

					Type type;
					object value = null;
					Action<Element, object> update;

					// A dotted name, container then property, sets a value that the named
					// container type owns, stored against this element. The container name must be
					// registered, and the parent must be that type or derive from it; with no
					// parent only Box is accepted.
					if (att.Name.Contains("."))
					{
						string[] bits = att.Name.Split('.');
						string containerElementName = bits[0];
						string propertyName = bits[1];
						Type containerElementType = elementTypes[containerElementName];

						if (parent == null)
						{
							if (containerElementName != "Box")
								throw new ArgumentException("Current container element is not a " + containerElementName);

							containerElementType = typeof(Box);
						}
						else if (!containerElementType.IsAssignableFrom(parent.GetType()))
							throw new ArgumentException("Current container element is not a " + containerElementName);

						object boundProperty = null;

						// A public static BoundProperty field is tried first, then a public static
						// BoundProperty or BoxFixedProperty property; if neither exists the type
						// check fails with NullReferenceException.
						FieldInfo fi = containerElementType.GetField(propertyName, BindingFlags.Public | BindingFlags.Static);
						if (fi != null)
						{
							if (!fi.FieldType.IsGenericType || fi.FieldType.GetGenericTypeDefinition() != typeof(BoundProperty<>))
								throw new ArgumentException(propertyName + " is not a valid field of a " + containerElementName);

							boundProperty = fi.GetValue(null);
						}
						else
						{
							PropertyInfo pi = containerElementType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Static);
							if (!pi.PropertyType.IsGenericType || (pi.PropertyType.GetGenericTypeDefinition() != typeof(BoundProperty<>) && pi.PropertyType.GetGenericTypeDefinition() != typeof(BoxFixedProperty<>)))
								throw new ArgumentException(propertyName + " is not a valid property of a " + containerElementName);

							boundProperty = pi.GetValue(null, null);
						}

						// The generic argument picks the converter, and Set is invoked by
						// reflection with the element and the converted value.
						type = boundProperty.GetType().GetGenericArguments()[0];

						MethodInfo mi = boundProperty.GetType().GetMethod("Set", BindingFlags.Public | BindingFlags.Instance);

						update = delegate(Element e, object v)
						{
							mi.Invoke(boundProperty, new object[] { e, v });
						};
					}
					else
					{
						PropertyDescriptor descriptor = TypeDescriptor.GetProperties(uiElement).Find(att.Name, true);
						if (descriptor == null)
							throw new ArgumentOutOfRangeException(string.Format("The {0} class does not have a property named {1}", uiElement.GetType().Name, att.Name));

						type = descriptor.PropertyType;
						update = delegate(Element e, object v)
						{
							descriptor.SetValue(e, v);
						};
					}

					// E.g. a Thickness property takes "2,2,2,2" through its converter, and an enum
					// takes its member name in any case; other types throw NotSupportedException.
					if (typeConverters.ContainsKey(type))
					{
						Func<string, object> converter = typeConverters[type];
						value = converter(attValue);
					}
					else if (type.IsEnum)
					{
						value = Enum.Parse(type, attValue, true);
					}
					else
						throw new NotSupportedException();

					update(uiElement, value);
				}

				// Checked only after all attributes are set, since VisibleIf is itself an
				// attribute; a hidden element returns null before its children are parsed, and
				// callers skip null.
				if (!EvaluateVisibleIfExpression(data, repeatIndex, totalRepeatItems, uiElement.VisibleIf))
					return null;

				if (uiElement is Border)
				{
					// Only the first child node is parsed, with the border as the parent for
					// attached properties.
					Element child = ParseTemplate((XmlElement)node.ChildNodes[0], data, (uiElement is Section) ? parent : uiElement, repeatIndex, totalRepeatItems);
					((Border)uiElement).Child = child;
				}
				else if (uiElement is Container)
				{
					Container container = (Container)uiElement;

					// An empty ChildContentVisibleIf shows the children; otherwise a bool result
					// decides, and any other result counts as true when not null.
					if (EvaluateBindingPathAsBoolean(data, container.ChildContentVisibleIf, true))
					{
						foreach (XmlNode childNode in node.ChildNodes)
						{
							if (childNode is XmlElement)
							{
								if (childNode.Name == "Repeat")
								{
									// Data is read as an object, not a string; values that are
									// neither arrays nor lists, null included, yield no items, so
									// the Repeat adds nothing.
									object repeatData = DataBinder.Eval(data, childNode.Attributes["Data"].Value, dateFormatString, dateTimeFormatString, measurementFormatter);
									object[] collection = GetEnumerator(repeatData).ToArray();
									if (collection.Length > 0)
									{
										// A Bookmark attribute wraps the items in a new Section
										// added to the container; the container variable keeps
										// pointing at that Section, so items of any later Repeat
										// in this element also go into it.
										if (childNode.Attributes.GetNamedItem("Bookmark") != null)
										{
											container = new Section();
											container.Bookmark = childNode.Attributes["Bookmark"].Value;
											((Container)uiElement).Children.Add(container);
										}

										for (int i = 0; i < collection.Length; i++)
										{
											object dataitem = collection[i];
											foreach (XmlNode repeatChildNode in childNode.ChildNodes)
											{
												if (repeatChildNode is XmlElement)
												{
													// Each Repeat child is built once per item in item
													// order; with 3 items and 2 children the container
													// gains up to 6 children, each seeing its item's
													// index and the count 3. A Section passes its own
													// parent down so attached properties resolve against
													// the enclosing container.
													Element child = ParseTemplate((XmlElement)repeatChildNode, dataitem, (uiElement is Section) ? parent : uiElement, i, collection.Length);
													if (child != null)
														container.Children.Add(child);
												}
											}
										}
									}
								}
								else
								{
									Element child = ParseTemplate((XmlElement)childNode, data, (uiElement is Section) ? parent : uiElement, repeatIndex, totalRepeatItems);
									if (child != null)
										((Container)uiElement).Children.Add(child);
								}
							}
						}
					}
				}

				return uiElement;
			}
			catch (Exception)
			{
				throw;
			}
		}

		private bool EvaluateVisibleIfExpression(object data, int repeatIndex, int totalRepeatItems, string expression)
		{
			if (string.IsNullOrEmpty(expression))
				return true;

			try
			{
				// _RepeatIndex, _TotalRepeatItems and each data property by display name become
				// variables; if building them or evaluating fails for any reason, the expression
				// is retried as a binding path.
				Dictionary<string, object> dataItems = new Dictionary<string, object>();
				dataItems.Add("_RepeatIndex", repeatIndex);
				dataItems.Add("_TotalRepeatItems", totalRepeatItems);

				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(data);
				foreach (PropertyDescriptor property in properties)
					dataItems.Add(property.DisplayName, property.GetValue(data));

				return Expression.Evaluate<bool>(expression, dataItems, true);
			}
			catch (Exception)
			{
				return EvaluateBindingPathAsBoolean(data, expression, true);
			}
		}

		private bool EvaluateBindingPathAsBoolean(object data, string expr, bool defaultValue)
		{
			if (string.IsNullOrEmpty(expr))
				return defaultValue;

			object result = Silhouette.Common.DataBinder.Eval(data, expr, dateFormatString, dateTimeFormatString, measurementFormatter);
			if (result is bool)
				return (bool)result;
			return result != null;
		}

		/// <summary>
		/// Arrays are read by index over their first dimension and lists by enumeration; anything
		/// else, null included, yields nothing. ParseTemplate copies the result into an array, so
		/// it is enumerated once.
		/// </summary>
		private IEnumerable<object> GetEnumerator(object data)
		{
			if (data is Array)
			{
				Array arr = (Array)data;
				for (int i = 0; i < arr.GetLength(0); i++)
					yield return arr.GetValue(i);
			}
			else if (data is IList)
			{
				IList list = (IList)data;
				foreach (object item in list)
					yield return item;
			}
		}
	}
}
