/*
 * Holds a COSEM attribute value as an XmlDocument whose Attribute element wraps a tree of
 * SimpleValue, Structure and Array nodes, and converts it to and from text, XML and DLMS bytes. In
 * text, structures are written as {a,b} and arrays as [a,b]. In bytes, each value is a type tag,
 * then an encoded count for complex types, then the children in order. The setters build or update
 * the tree from each input, and the string and byte converters walk it recursively from the first
 * child of Attribute. Null input or the text NULL in any letter case clears Value, which the
 * converters report as NULL or a single zero byte. Failures are logged, then rethrown or wrapped
 * in WrongValueRepresentationException.
 */
using ElneLio;
using CosemAPI.Enums;
using CosemAPI.Properties;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemInterfaceClasses.Base;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using static CosemDlmsUtilities.CosemTypes.CosemDataTypes;

namespace CosemAPI.Attributes
{
	/// <summary>
	/// XML Attribute
	/// </summary>
	public sealed class XMLAttribute : CosemClassAttribute
	{
		/// <summary>
		/// Single logger shared by all instances and the static helpers; every catch block in the
		/// class writes to it before rethrowing or wrapping.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(typeof(XMLAttribute));

		/// <summary>
		/// Konstruktor klasy
		/// </summary>
		/// <param name="name">Nazwa atrybutu</param>
		/// <param name="id">Unikalny ID</param>
		/// <param name="description">Opis atrybutu</param>
		/// <param name="ic">Parent CosemClass</param>
		public XMLAttribute(string name, uint id, string description, CosemClass ic) : base(name, id, description, Types.CHOICE, typeof(XmlDocument), ic)
		{
			// The short name is the class short name plus 8 for each attribute index after the
			// first: with ic.ShortName 256, id 1 gives 256 and id 3 gives 256 + (3 - 1) * 8 = 272.
			ShortName = ic.ShortName + ((int)id - 1) * 8;
			// A new attribute starts with no value, so every converter reports NULL until one of
			// the setters runs.
			Value = null;
		}

		/// <summary>
		/// Konstruktor dla wartości będącej wyborem (cechy choice) i dla wartości prostych niebędących string-iem
		/// </summary>
		/// <param name="name">Nazwa atrybutu</param>
		/// <param name="id">Unikalny ID</param>
		/// <param name="description">Opis atrybutu</param>
		/// <param name="valueCosemType">Typ COSEM atrybutu</param>
		public XMLAttribute(string name, uint id, string description, Types valueCosemType, CosemClass ic) : base(name, id, description, valueCosemType, typeof(XmlDocument), ic)
		{
			// Same short-name rule as the other constructor; this overload only differs in passing
			// the caller's COSEM type instead of CHOICE to the base.
			ShortName = ic.ShortName + ((int)id - 1) * 8;
			Value = null;
		}

		/// <summary>
		/// Konwertuje wartość atrybutu do textowej reprezentacji.
		/// </summary>
		public override string ConvertToStringRepresentation()
		{
			try
			{
				// A null value maps to the literal NULL, the same token the string setter reads
				// back as null.
				if (Value == null) { return "NULL"; }

				XmlDocument xmlRepresentation = (XmlDocument)Value;
				try
				{
					// The '//' path matches the first Attribute element anywhere in the document,
					// not only at the root.
					XmlNode attrNode = xmlRepresentation.SelectSingleNode("//Attribute");
					if (attrNode == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }

					// Only the first child of Attribute is the value; a HexValue element added by
					// the binary setter comes after it and is ignored here.
					return ConvertFromXmlToString(attrNode.FirstChild).ToString();
				}
				catch (Exception ex1) { throw new Exception(Messages.msgUnsuccessfulConvertionToStringRepresentation, ex1); }
			}
			catch (Exception ex2)
			{
				_logger.Error("XMLAttribute.ConvertToStringRepresentation - Unsuccessful convertion of attribute value to textual representation.", ex2);
				// throw; keeps the wrapped exception and its stack after logging.
				throw;
			}
		}

		/// <summary>
		/// Recursively renders a value node as text: SimpleValue gives its inner text, Structure
		/// gives braces and Array brackets around the children joined by commas. For a Structure
		/// holding SimpleValue 5 and an Array of 1 and 2, the result is {5,[1,2]}.
		/// </summary>
		private static StringBuilder ConvertFromXmlToString(XmlNode node)
		{
			// Any node whose whole inner text is NULL in any letter case renders as NULL before
			// its name is checked, and that includes a complex node.
			if ((null == node) || (node.InnerText.ToUpper() == "NULL")) { return new StringBuilder("NULL"); }

			try
			{
				StringBuilder result = new StringBuilder();
				switch (node.Name)
				{
					case "NullValue": return new StringBuilder("NULL");
					case "SimpleValue": return new StringBuilder(node.InnerText);
					case "Structure":
						{
							XmlNodeList children = node.ChildNodes;
							result.Append('{');
							foreach (XmlNode child in children)
							{
								result.Append(ConvertFromXmlToString(child));
								result.Append(',');
							}
							// A length above 1 means at least one child and its comma were written
							// after the opening brace, so the trailing comma is dropped; an empty
							// structure stays {}.
							if (result.Length > 1) { result = result.Remove(result.Length - 1, 1); }
							result.Append('}');
							return result;
						}
					case "Array":
						{
							XmlNodeList children = node.ChildNodes;
							result.Append('[');
							foreach (XmlNode child in children)
							{
								result.Append(ConvertFromXmlToString(child));
								result.Append(',');
							}
							// Same trailing-comma rule as for structures: an array with no
							// children renders as [].
							if (result.Length > 1) { result = result.Remove(result.Length - 1, 1); }
							result.Append(']');
							return result;
						}
					// Any other element name, HexValue included, is rejected, so text conversion
					// only works on the value tree itself.
					default: throw new NotSupportedException(string.Format(Messages.msgUnknownXmlNodeName, node.Name));
				}
			}
			catch (Exception ex)
			{
				string rawData = node.InnerXml;
				string sDiagInfo = string.Format("Wrong xml representation: {0}.", rawData);
				_logger.Error("XMLAttribute.ConvertFromXmlToString - Unsuccessful converting of attribute value from xml representation to textual representation. " + sDiagInfo, ex);
				// Each recursion level catches, logs and wraps, so an error deep in the tree gives
				// one log entry and one nested WrongValueRepresentationException per enclosing
				// level.
				throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, rawData, ex);
			}
		}

		/// <summary>
		/// Konwersja reprezentacji XML atrybutu do reprezentacji XML
		/// </summary>
		/// <param name="showDescriptions">Czy komentarze (opisy) mają być wstawione do danych wynikowych (wartości atrybutu w postaci XML)</param> 
		/// <param name="showHexValues">Informacja o tym, czy podczas konwersji do reprezentacji xml dodać pole HexValue z reprezentacją binarną.</param>
		public override XmlDocument ConvertToXMLRepresentation(bool showDescriptions, bool showHexValues, bool showClassNode)
		{
			try
			{
				// A null value is rendered by the inherited helper; a non-null value is copied
				// into a fresh header.
				if (Value == null) { return XmlRepresentationOfNullValue(showDescriptions, showHexValues, showClassNode); }
				else { return XmlRepresentationOfNotNullValue(showDescriptions, showHexValues, showClassNode); }
			}
			catch (Exception ex)
			{
				_logger.Error("XMLAttribute.ConvertToXMLRepresentation - Unsuccessful conversion of attribute value to xml representation.", ex);
				// Any failure from either path is logged and rethrown as a plain Exception, with
				// the original kept as the inner exception.
				throw new Exception(Messages.msgUnsuccessfulConvertionToXmlRepresentation, ex);
			}
		}

		/// <summary>
		/// Creates a new header with the requested flags and copies the stored Attribute inner XML
		/// into it, so the caller gets a separate document and Value is not changed.
		/// showDescriptions only affects the header; Type and count attributes already in the
		/// stored tree are copied as they are.
		/// </summary>
		private XmlDocument XmlRepresentationOfNotNullValue(bool showDescriptions, bool showHexValues, bool showClassNode)
		{
			try
			{
				XmlNode valueNode = ((XmlDocument)Value).SelectSingleNode("//Attribute");
				if (valueNode == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }

				XmlDocument xmlRepresentation = CreateXmlRepresentationHeader(showDescriptions, showClassNode);

				XmlNode node = xmlRepresentation.SelectSingleNode("//Attribute");
				if (node == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }

				// Assigning InnerXml replaces any children the header may already have under
				// Attribute.
				node.InnerXml = valueNode.InnerXml;

				// HexValue exists only when the value came from bytes; when it is absent the
				// removal does nothing.
				if (!showHexValues) { RemoveHexValueNodeFromXmlNode(node); }

				return xmlRepresentation;
			}
			catch (Exception ex)
			{
				_logger.Error("XMLAttribute.XmlRepresentationOfNotNullValue - Unsuccessful preparing of xml representation of not null attribute value.", ex);
				throw;
			}
		}

		private static void RemoveDescriptionsFromXmlNode(XmlNode node)
		{
			try
			{
				if ((node == null) || (node.NodeType != XmlNodeType.Element)) { return; }

				XmlAttributeCollection attributesCollection = node.Attributes;
				if (attributesCollection != null)
				{
					List<XmlAttribute> attributesToRemove = new List<XmlAttribute>();
					foreach (XmlAttribute attr in attributesCollection) { if (attr.Name != "Id") { attributesToRemove.Add(attr); } }
					for (int i = 0; i < attributesToRemove.Count; i++) { attributesCollection.Remove(attributesToRemove[i]); }
				}

				foreach (XmlNode childNode in node.ChildNodes) { RemoveDescriptionsFromXmlNode(childNode); }
			}
			catch (Exception ex)
			{
				_logger.Error("XMLAttribute.RemoveDescriptionsFromXmlNode - Unsuccessful removing of descriptions from xml node.", ex);
				throw;
			}
		}

		/// <summary>
		/// Removes the first HexValue element found. The '//' path searches the whole owner
		/// document, and RemoveChild detaches the match from node, so the element must be a direct
		/// child of node, which is where SetValueFromDLMSRepresentation puts it.
		/// </summary>
		private static void RemoveHexValueNodeFromXmlNode(XmlNode node)
		{
			try
			{
				if (node == null) { return; }

				XmlNode hexValueNode = node.SelectSingleNode("//HexValue");
				if (hexValueNode != null) { node.RemoveChild(hexValueNode); }
			}
			catch (Exception ex)
			{
				_logger.Error("XMLAttribute.RemoveHexValueNodeFromXmlNode - Unsuccessful removing of hex value node from parent xml node.", ex);
				throw;
			}
		}

		/// <summary>
		/// Konwertuje wartość atrybutu do reprezentacji binarnej.
		/// </summary>
		public override byte[] ConvertToDLMSRepresentation()
		{
			try
			{
				// A null value encodes as one zero byte, the same leading byte that
				// SetValueFromDLMSRepresentation reads back as null.
				if (Value == null) { return (new List<byte>() { 0 }).ToArray(); }

				XmlDocument xmlRepresentation = (XmlDocument)Value;
				try
				{
					XmlNode attrNode = xmlRepresentation.SelectSingleNode("//Attribute");
					if (attrNode == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }

					// Only the first child is encoded; a trailing HexValue sibling is not part of
					// the bytes.
					return ConvertFromXmlToDlms(attrNode.FirstChild);
				}
				catch (Exception ex2) { throw new Exception(Messages.msgUnsuccessfulConvertionToDlmsRepresentation, ex2); }
			}
			catch (Exception ex)
			{
				_logger.Error("XMLAttribute.ConvertToDLMSRepresentation - Unsuccessful convertion of attribute value to binary representation.", ex);
				throw;
			}
		}

		/// <summary>
		/// Recursively encodes a value node to bytes. Structure and Array write their tag, then the
		/// child count encoded by ConvertComplexTypeSizeToDlms, then each child's bytes in document
		/// order; a SimpleValue takes its type from its Type attribute.
		/// </summary>
		private static byte[] ConvertFromXmlToDlms(XmlNode node)
		{
			// A missing node, or inner text NULL in any case, yields a single zero byte, matching
			// the NullValue case below.
			if ((null == node) || (node.InnerText.ToUpper() == "NULL")) { return (new byte[1]); }

			try
			{
				List<byte> result = new List<byte>();
				switch (node.Name)
				{
					case "NullValue": result.Add(0); return result.ToArray();
					case "SimpleValue":
						{
							XmlAttributeCollection attrsCollection = node.Attributes;
							if ((null == attrsCollection) || (attrsCollection.Count == 0)) { throw new Exception(string.Format("Nieprawidłowy węzeł \"{0}\". Brak atrybutów.", node.Name)); }
							XmlNode typeNode = attrsCollection.GetNamedItem("Type");
							if (null == typeNode) { throw new Exception(string.Format("Nieprawidłowy węzeł \"{0}\". Brak atrybutu \"{1}\".", node.Name, "Type")); }
							string sSimpleCosemType = typeNode.Value;
							// The Type attribute is matched to the Types enum ignoring case, so
							// octet_string and OCTET_STRING are both accepted; an unknown name
							// makes Enum.Parse throw, which ends in the wrapping catch.
							Types cosemType = (Types)Enum.Parse(typeof(Types), sSimpleCosemType, true);

							bool isSimpleType = CosemDataTypes.CheckIfCosemTypeIsSimple(cosemType);
							bool isEnumType = (Types.ENUM == cosemType);
							// Only simple types and ENUM may sit in a SimpleValue; a complex type
							// named here is rejected.
							if (!isSimpleType && !isEnumType) { throw new Exception(string.Format("Nieprawidłowa wartość węzła \"{0}\".", node.Name) + " " + Messages.msgSimpleDataTypeExpected); }

							// Octet strings are written in full here: the tag, then a length equal
							// to half the hex text length, then the raw bytes. For the text 0A0B0C
							// the length is 6 / 2 = 3, and three bytes follow.
							if (cosemType == Types.OCTET_STRING)
							{
								result.Add((byte)cosemType);

								string hexString = node.InnerText;
								byte[] convertedLength = CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(hexString.Length / 2);
								result.AddRange(convertedLength);
							}

							byte[] convertedAttrValue;
							if (cosemType == Types.OCTET_STRING)
							{
								string hexString = node.InnerText;
								convertedAttrValue = TypeConverter.ConvertHexStringToBytes(hexString);
							}
							else { convertedAttrValue = CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms(node.InnerText, cosemType, CosemDataTypes.MapToSystemType(cosemType)); }

							result.AddRange(convertedAttrValue);

							return result.ToArray();
						}
					case "Structure":
						{
							XmlNodeList children = node.ChildNodes;
							result.Add((byte)Types.STRUCTURE);
							// The count is taken from ChildNodes.Count before the children are
							// written, so it equals the number of recursive calls below.
							byte[] convertedLength = CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(children.Count);
							result.AddRange(convertedLength);
							foreach (XmlNode child in children) { result.AddRange(ConvertFromXmlToDlms(child)); }
							return result.ToArray();
						}
					case "Array":
						{
							XmlNodeList children = node.ChildNodes;
							result.Add((byte)Types.ARRAY);
							// Arrays are encoded exactly like structures apart from the ARRAY tag;
							// the children are not checked for a common type.
							byte[] convertedLength = CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(children.Count);
							result.AddRange(convertedLength);
							foreach (XmlNode child in children) { result.AddRange(ConvertFromXmlToDlms(child)); }
							return result.ToArray();
						}
					default: throw new NotSupportedException(string.Format("Nierozpoznana nazwa węzła: \"{0}\".", node.Name));
				}
			}
			catch (Exception ex)
			{
				string rawData = node.InnerXml;
				string sDiagInfo = string.Format("Xml representation: {0}.", rawData);
				_logger.Error("XMLAttribute.ConvertFromXmlToDlms - Unsuccessful converting of attribute value from xml representation to binary representation. " + sDiagInfo, ex);
				throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, rawData, ex);
			}
		}

		/// <summary>
		/// Ustawia wartość atrybutu w oparciu o jego reprezentację w postaci textu.
		/// </summary>
		public override void SetValueFromStringRepresentation(string strAttrValue)
		{
			try
			{
				// Null, or NULL in any letter case, clears the value instead of building a tree.
				if ((strAttrValue == null) || (strAttrValue.ToUpper() == "NULL"))
				{
					// Przypisanie wartości NULL
					Value = null;
					return;
				}

				try
				{
					// With no value yet, a new tree is built from the text alone; with an existing
					// value, the text is written into that tree, so its Type attributes and shape
					// are kept.
					if (Value == null)
					{
						// Atrybut nie ma przypisanej żadnej wartości. Utworzenie pustego szkieletu reprezentacji xml.
						XmlDocument attrValue = CreateXmlRepresentationHeader(true, false);

						// Konwersja textu na xml
						XmlElement attrValueNode = (XmlElement)attrValue.SelectSingleNode("//Attribute");
						if (attrValueNode == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }
						// Nodes built from text have no Type attribute on SimpleValue, only the
						// count attributes, because showDescriptions is true.
						XmlElement simpleNode = ConvertFromStringToXmlNode(strAttrValue, attrValue, true);
						attrValueNode.AppendChild(simpleNode);
						Value = attrValue;
						return;
					}
					else
					{
						// Atrybut ma już przypisaną wartość. Aktualizację dokonuje się poprzez modyfikację istniejącej reprezentacji xml.
						XmlNode attrValueNode = ((XmlDocument)Value).SelectSingleNode("//Attribute");
						// Passing the Attribute element starts SetNodeValueFromString at its
						// Attribute case, which steps down into the first child.
						SetNodeValueFromString(strAttrValue, attrValueNode);
						return;
					}
				}
				catch (Exception ex)
				{
					string sValue = strAttrValue;
					// Errors from either branch are wrapped together with the offending text; the
					// outer catch then logs and rethrows them.
					throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, sValue, ex);
				}
			}
			catch (Exception ex)
			{
				string sValue = strAttrValue ?? "null";
				string sDiagInfo = string.Format("Wrong textual representation: {0}.", sValue);
				_logger.Error("XMLAttribute.SetValueFromStringRepresentation - Unsuccessful attribute value setting. " + sDiagInfo, ex);
				throw;
			}
		}

		/// <summary>
		/// Writes text into an existing value tree without changing its node types: a SimpleValue
		/// gets the text, a Structure fills its existing fields in order, and an Array is rebuilt
		/// with one copy of a template item per value.
		/// </summary>
		private void SetNodeValueFromString(string strNodeValue, XmlNode node)
		{
			// NULL in any case sets the node's text to NULL; on a complex node this replaces its
			// children with that text.
			if ((strNodeValue == null) || (strNodeValue.ToUpper() == "NULL")) { node.InnerText = "NULL"; return; }
			// An empty string is kept as empty text for a SimpleValue; for any other node it goes
			// on and fails the bracket checks.
			if ((node.Name == "SimpleValue") && (strNodeValue == "")) { node.InnerText = ""; return; }

			// Trimming happens after the empty and NULL checks, so spaces around braces and
			// brackets are tolerated.
			strNodeValue = strNodeValue.Trim();

			switch (node.Name)
			{
				case "Attribute":
					XmlNode childNode = node.FirstChild;
					SetNodeValueFromString(strNodeValue, childNode);
					return;
				case "SimpleValue":
					node.InnerText = strNodeValue;
					return;
				case "Structure":
					// Outer braces are required and stripped before splitting; the pieces from
					// DecomposeStringToSequenceOfValues then fill the fields by position.
					if (!(strNodeValue.StartsWith("{")) || !(strNodeValue.EndsWith("}"))) { throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, strNodeValue); }
					strNodeValue = strNodeValue.Remove(0, 1);
					strNodeValue = strNodeValue.Remove(strNodeValue.Length - 1, 1);
					List<string> sValues = CosemAPIUtilities.DecomposeStringToSequenceOfValues(strNodeValue);

					int i1 = 0;
					// The loop runs over the existing children, so the text must give at least as
					// many values as the structure has fields; extra values are not used and the
					// field count never changes.
					foreach (XmlNode child in node.ChildNodes)
					{
						SetNodeValueFromString(sValues[i1], child);
						i1++;
					}
					return;
				case "Array":
					if (!(strNodeValue.StartsWith("[")) || !(strNodeValue.EndsWith("]"))) { throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, strNodeValue); }
					strNodeValue = strNodeValue.Remove(0, 1);
					strNodeValue = strNodeValue.Remove(strNodeValue.Length - 1, 1);
					List<string> xmlValues = CosemAPIUtilities.DecomposeStringToSequenceOfValues(strNodeValue);

					int i = 0;
					{
						XmlNode exampleNode = null;
						{
							XmlNodeList childNodesCollection = node.ChildNodes;
							// The first existing item is deep-cloned as the template, so new items
							// share its node names and Type attributes.
							if (childNodesCollection.Count != 0)  // Kopiowanie istniejącego child node
							{
								exampleNode = childNodesCollection[0].CloneNode(true);
							}
							else // Wykreowanie węzła child do skopiowania (zakładana reprezentacja: octet-string)
							{
								// With no existing item, a template Structure of two OCTET_STRING
								// SimpleValue fields is built and appended; RemoveAll below
								// removes it again.
								XmlElement structureNode = ((XmlDocument)Value).CreateElement("Structure");
								structureNode.SetAttribute("NumberOfFields", "2");
								XmlElement simpleValueNode1 = ((XmlDocument)Value).CreateElement("SimpleValue");
								simpleValueNode1.SetAttribute("Type", "OCTET_STRING");
								XmlElement simpleValueNode2 = ((XmlDocument)Value).CreateElement("SimpleValue");
								simpleValueNode2.SetAttribute("Type", "OCTET_STRING");
								structureNode.AppendChild(simpleValueNode1);
								structureNode.AppendChild(simpleValueNode2);
								exampleNode = structureNode;
								node.AppendChild(exampleNode);
							}
						}
						{
							List<XmlNode> copiesCollection = new List<XmlNode>();
							// Each value gets its own deep copy of the template, filled
							// recursively, so every value must fit the template's shape.
							foreach (string value in xmlValues)
							{
								XmlNode elementCopy = exampleNode.CloneNode(true);
								SetNodeValueFromString(value, elementCopy);
								copiesCollection.Add(elementCopy);
								i++;
							}
							// A value that fails throws before this point, so the old items are
							// only removed once every copy has been filled. RemoveAll on an
							// element also clears its attributes, so a NumberOfItems attribute is
							// not kept.
							node.RemoveAll();
							foreach (XmlNode copy in copiesCollection) { node.AppendChild(copy); }
						}
					}
					return;
				// Any other node name, NullValue included, cannot take text and is rejected.
				default: throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, strNodeValue);
			}
		}

		/// <summary>
		/// Metoda konwertuje textową reprezentację atrybutu do postaci XML
		/// </summary>
		/// <param name="strAttrValue">Tekstowa reprezentacja wartości atrybutu</param>
		/// <param name="xmlRepresentation">Dokument XML utworzony w celu przechowania reprezentacji XML przetwarzanego obiektu</param>
		/// <param name="showDescriptions">Czy komentarze (opisy) mają być wstawione do danych wynikowych (wartości atrybutu w postaci XML)?</param> 
		public static XmlElement ConvertFromStringToXmlNode(string strAttrValue, XmlDocument xmlRepresentation, bool showDescriptions)
		{
			try
			{
				// NULL becomes a SimpleValue with the text NULL rather than a NullValue element.
				if ((strAttrValue == null) || (strAttrValue.ToUpper() == "NULL"))
				{
					// Przypisanie wartości NULL
					XmlElement nullValueNode = xmlRepresentation.CreateElement("SimpleValue");
					nullValueNode.InnerText = "NULL";
					return nullValueNode;
				}

				// Brackets are checked before braces, and only on the untrimmed text, so leading
				// or trailing spaces make the whole string a SimpleValue.
				if ((strAttrValue.StartsWith("[")) && (strAttrValue.EndsWith("]")))
				{
					// Przypisanie wartości tablicy
					XmlElement arrayNode = xmlRepresentation.CreateElement("Array");
					strAttrValue = strAttrValue.Remove(0, 1);
					strAttrValue = strAttrValue.Remove(strAttrValue.Length - 1, 1);
					// Each piece returned by DecomposeStringToSequenceOfValues becomes one child
					// by recursion; with three pieces the Array gets three children and, when
					// showDescriptions is set, NumberOfItems set to 3.
					List<string> sValues = CosemAPIUtilities.DecomposeStringToSequenceOfValues(strAttrValue);

					for (int i = 0; i < sValues.Count; i++)
					{
						XmlElement childNode = ConvertFromStringToXmlNode(sValues[i], xmlRepresentation, showDescriptions);
						arrayNode.AppendChild(childNode);
					}

					if (showDescriptions) { arrayNode.SetAttribute("NumberOfItems", sValues.Count.ToString()); }

					return arrayNode;
				}

				if ((strAttrValue.StartsWith("{")) && (strAttrValue.EndsWith("}")))
				{
					// Przypisanie wartości struktury
					XmlElement structNode = xmlRepresentation.CreateElement("Structure");
					strAttrValue = strAttrValue.Remove(0, 1);
					strAttrValue = strAttrValue.Remove(strAttrValue.Length - 1, 1);
					List<string> sValues = CosemAPIUtilities.DecomposeStringToSequenceOfValues(strAttrValue);

					for (int i = 0; i < sValues.Count; i++)
					{
						XmlElement childNode = ConvertFromStringToXmlNode(sValues[i], xmlRepresentation, showDescriptions);
						structNode.AppendChild(childNode);
					}

					if (showDescriptions) { structNode.SetAttribute("NumberOfFields", sValues.Count.ToString()); }

					return structNode;
				}

				// Przypisanie wartości prostej (simple)
				XmlElement simpleValueNode = xmlRepresentation.CreateElement("SimpleValue");
				// Any other text is stored as it is, with no Type attribute.
				simpleValueNode.InnerText = strAttrValue;
				return simpleValueNode;
			}
			catch (Exception ex)
			{
				string sValue1 = (xmlRepresentation == null) ? "null" : xmlRepresentation.InnerXml;
				string sValue2 = strAttrValue ?? "null";
				string sDiagInfo = string.Format("Textual representation: {0}. Xml representation: {1}", sValue2, sValue1);
				_logger.Error("XMLAttribute.ConvertFromStringToXmlNode - Unsuccessful converting of value from textual representation to xml representation. " + sDiagInfo, ex);
				// Failures are logged with both the text and the document content, then rethrown
				// as WrongValueRepresentationException.
				throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, sValue2, ex);
			}
		}

		/// <summary>
		/// Ustawia wartość atrybutu w oparciu o jego reprezentację w postaci xml.
		/// </summary>
		/// <param name="xmlAttrValue">Reprezentacja xml wartości atrybutu.</param>
		public override void SetValueFromXMLRepresentation(XmlDocument xmlAttrValue)
		{
			try
			{
				if (xmlAttrValue == null)
				{
					// Przypisanie wartości NULL
					Value = null;
					return;
				}

				try
				{
					// The document is deep-cloned, so later changes by the caller do not reach
					// Value. Value is set before the Type check below, so a failure there still
					// leaves the clone stored.
					Value = (XmlDocument)xmlAttrValue.Clone();
					XmlNode node = xmlAttrValue.SelectSingleNode("//Attribute");
					if (node != null)
					{
						// Only a SimpleValue directly under Attribute updates
						// ValueCosemTypeWhenChoice; a Structure or Array leaves it unchanged.
						XmlNode simpleNode = node.SelectSingleNode("SimpleValue");
						// Here the Type name must match the enum exactly, since this Enum.Parse
						// does not ignore case; a missing Type attribute throws and is wrapped
						// below.
						if (simpleNode != null) { ValueCosemTypeWhenChoice = (Types)Enum.Parse(typeof(Types), simpleNode.Attributes["Type"].Value); }
					}
				}
				catch (Exception ex)
				{
					string sValue = xmlAttrValue.InnerXml;
					throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, sValue, ex);
				}
			}
			catch (Exception ex)
			{
				string sValue = xmlAttrValue == null ? "null" : xmlAttrValue.InnerXml;
				string sDiagInfo = string.Format("Wrong xml representation: {0}.", sValue);
				_logger.Error("XMLAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " + sDiagInfo, ex);
				throw;
			}
		}

		/// <summary>
		/// Ustawia wartość atrybutu na podstawie jego reprezentacji w postaci xml.
		/// </summary>
		/// <param name="attributeNode">Węzeł xml zawierający reprezentacja xmal wartości atrybutu.</param>
		public override void SetValueFromXMLRepresentation(XmlNode attributeNode)
		{
			try
			{
				if (attributeNode == null)
				{
					// Przypisanie wartości NULL
					Value = null;
					return;
				}

				try
				{
					// Unlike the document overload, this one copies the node's inner XML into a
					// fresh header and sets Value last, so a failure leaves the previous value in
					// place.
					XmlDocument attrValue = CreateXmlRepresentationHeader(true, false);
					XmlNode attrValueNode = attrValue.SelectSingleNode("//Attribute");
					if (attrValueNode == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }

					attrValueNode.InnerXml = attributeNode.InnerXml;

					XmlNode simpleNode = attributeNode.SelectSingleNode("SimpleValue");
					// Same case-sensitive Type rule as the document overload.
					if (simpleNode != null) { ValueCosemTypeWhenChoice = (Types)Enum.Parse(typeof(Types), simpleNode.Attributes["Type"].Value); }

					Value = attrValue;
				}
				catch (Exception ex)
				{
					string sValue = attributeNode.InnerXml;
					throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, sValue, ex);
				}
			}
			catch (Exception ex)
			{
				string sValue = attributeNode == null ? "null" : attributeNode.InnerXml;
				string sDiagInfo = string.Format("Wrong xml representation: {0}.", sValue);
				_logger.Error("XMLAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " + sDiagInfo, ex);
				throw;
			}
		}

		/// <summary>
		/// Ustawia wartość atrybutu w oparciu o jego reprezentację w postaci binarnej.
		/// </summary>
		public override void SetValueFromDLMSRepresentation(byte[] dlmsAttrValue)
		{
			try
			{
				// Null, empty input or a leading zero byte clears the value; any bytes after a
				// leading zero are not read.
				if ((dlmsAttrValue == null) || (dlmsAttrValue.Length == 0) || (dlmsAttrValue[0] == 0))
				{
					// Atrybut ma wartość NULL. Żadne czytanie z tablicy bajtów nie ma miejsca.
					Value = null;
					return;
				}

				try
				{
					// The leading byte is the type tag of the whole value and is kept as the
					// choice type.
					ValueCosemTypeWhenChoice = (Types)dlmsAttrValue[0];
					XmlDocument xmlRepresentation = CreateXmlRepresentationHeader(true, false);
					XmlElement attrValueNode = (XmlElement)xmlRepresentation.SelectSingleNode("//Attribute");
					if (attrValueNode == null) { throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute")); }

					int idx = 0;
					// idx starts at 0 and ConvertFromDlmsToXml advances it through the array;
					// bytes left after the first complete value are not decoded, but they do
					// appear in HexValue.
					XmlElement simpleNode = ConvertFromDlmsToXml(dlmsAttrValue, ref idx, xmlRepresentation, true);

					XmlElement hexValueNode = xmlRepresentation.CreateElement("HexValue");
					// BitConverter writes uppercase hex pairs joined by dashes; removing the
					// dashes turns bytes 12 00 05 into the text 120005.
					hexValueNode.InnerText = BitConverter.ToString(dlmsAttrValue).Replace("-", "");

					attrValueNode.AppendChild(simpleNode);
					// HexValue is appended after the value node, so the string and byte
					// converters, which read the first child, skip it.
					attrValueNode.AppendChild(hexValueNode);

					Value = xmlRepresentation;
				}
				catch (Exception ex)
				{
					string sValue = BitConverter.ToString(dlmsAttrValue).Replace("-", "");
					throw new WrongValueRepresentationException(Messages.msgWrongBinaryRepresentation, sValue, ex);
				}
			}
			catch (Exception ex)
			{
				string sValue = dlmsAttrValue == null ? "null" : BitConverter.ToString(dlmsAttrValue).Replace("-", "");
				string sDiagInfo = string.Format("Wrong binary representation: {0}.", sValue);
				_logger.Error("XMLAttribute.SetValueFromDLMSRepresentation - Unsuccessful attribute value setting. " + sDiagInfo, ex);
				throw;
			}
		}

		/// <summary>
		/// Decodes one value starting at idx and leaves idx just past it; the recursive calls share
		/// idx, so each one starts where the previous one ended.
		/// </summary>
		private static XmlElement ConvertFromDlmsToXml(byte[] dlmsAttrValue, ref int idx, XmlDocument xmlRepresentation, bool showDescriptions)
		{
			try
			{
				if (dlmsAttrValue == null)
				{
					XmlElement nullSimpleValue = xmlRepresentation.CreateElement("SimpleValue");
					if (showDescriptions) { nullSimpleValue.SetAttribute("Type", Types.NULL_DATA.ToString()); }
					nullSimpleValue.InnerText = "NULL";
					return nullSimpleValue;
				}

				Types cosemType = (Types)dlmsAttrValue[idx];
				idx++;

				// Compact arrays are read with the same count-then-items layout as ordinary arrays
				// and produce the same Array element.
				if ((cosemType == Types.ARRAY) || (cosemType == Types.COMPACT_ARRAY))
				{
					XmlElement arrayNode = xmlRepresentation.CreateElement("Array");
					// GetCosemComplexTypeSize reads the count and moves idx past it before the
					// items are decoded.
					int nItems = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref idx);
					if (showDescriptions) { arrayNode.SetAttribute("NumberOfItems", nItems.ToString()); }
					for (int i = 0; i < nItems; i++)
					{
						XmlElement childNode = ConvertFromDlmsToXml(dlmsAttrValue, ref idx, xmlRepresentation, showDescriptions);
						arrayNode.AppendChild(childNode);
					}
					return arrayNode;
				}

				if (cosemType == Types.STRUCTURE)
				{
					XmlElement structNode = xmlRepresentation.CreateElement("Structure");
					int nItems = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref idx);
					if (showDescriptions) { structNode.SetAttribute("NumberOfFields", nItems.ToString()); }
					for (int i = 0; i < nItems; i++)
					{
						XmlElement childNode = ConvertFromDlmsToXml(dlmsAttrValue, ref idx, xmlRepresentation, showDescriptions);
						structNode.AppendChild(childNode);
					}
					return structNode;
				}

				XmlElement simpleValueNode = xmlRepresentation.CreateElement("SimpleValue");
				if (showDescriptions) { simpleValueNode.SetAttribute("Type", cosemType.ToString()); }
				// The index before the value is saved so the string length prefix can be read a
				// second time for NumberOfChars without disturbing idx.
				int currIdx = idx;
				object value = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(dlmsAttrValue, ref idx, cosemType, CosemDataTypes.MapToSystemType(cosemType));
				if (showDescriptions)
				{
					if (((cosemType == Types.OCTET_STRING) || (cosemType == Types.VISIBLE_STRING) || (cosemType == Types.UTF8_STRING)) && (value != null))
					{
						// Reading again from the saved index returns the length prefix of the
						// string value, because the converter has already moved idx past the whole
						// value.
						ushort valueLength = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref currIdx);
						simpleValueNode.SetAttribute("NumberOfChars", valueLength.ToString());
					}
				}
				// A null result from the converter is shown as NULL.
				simpleValueNode.InnerText = value == null ? "NULL" : value.ToString();
				return simpleValueNode;
			}
			catch (Exception ex)
			{
				string sValue1 = dlmsAttrValue == null ? "null" : BitConverter.ToString(dlmsAttrValue).Replace("-", "");
				string sValue2 = xmlRepresentation == null ? "null" : xmlRepresentation.InnerXml;
				string sDiagInfo = string.Format("Binary representation: {0}. Xml representation: {1}", sValue1, sValue2);
				_logger.Error("XMLAttribute.ConvertFromDlmsToXml - Unsuccessful converting of value from binary representation to xml representation. " + sDiagInfo, ex);
				// As in the other recursive helpers, each level logs and wraps, and the message
				// carries the full input bytes as hex.
				throw new WrongValueRepresentationException(Messages.msgWrongBinaryRepresentation, sValue1, ex);
			}
		}
	}
}
