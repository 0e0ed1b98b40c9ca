/*
 * Wraps System.Xml calls for loading, querying, reading attributes and saving. Loading and saving
 * report failure as false instead of throwing, and attribute reads give null or an empty string
 * when the node or attribute is absent. Attribute lookups go through SafeAttributeNode, which
 * accepts an attribute, element or document node. SafeNodeWithCaseInsensitiveAttribute combines
 * SafeElementNodeList and SafeAttributeValue to find a node by attribute value. XMLNodePath builds
 * one XPath step for a node within its parent.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace DICOMLib
{
	internal static class XML
	{

		public static bool SafeLoadDocumentFromFile(XmlDocument xmlDocument, string FileName)
		{
			bool functionReturnValue = true;
			if (xmlDocument == null)
				xmlDocument = new XmlDocument();
			try
			{
				// Clearing the resolver before parsing stops external DTDs and entities from being
				// fetched while loading.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(FileName);
			}
			catch
			{
				// Any load or parse exception is swallowed and reported to the caller only as
				// false.
				xmlDocument = null;
				functionReturnValue = false;
			}
			return functionReturnValue;
		}

		public static bool SafeLoadDocumentFromString(XmlDocument xmlDocument, string xmlString)
		{
			bool functionReturnValue = true;
			if (xmlDocument == null)
				xmlDocument = new XmlDocument();
			try
			{
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(xmlString);
			}
			catch
			{
				xmlDocument = null;
				functionReturnValue = false;
			}
			return functionReturnValue;
		}

		public static string SafeAttributeValue(XmlNode vxmlElement, string vstrAttributeName)
		{
			string functionReturnValue;
			XmlAttribute xmlAttribute = null;

			if (vxmlElement != null)
			{
				// An attribute node is returned as is, whatever name was asked for.
				if (vxmlElement.NodeType == XmlNodeType.Attribute)
				{
					xmlAttribute = (XmlAttribute)vxmlElement;
				}
				else
				{
					xmlAttribute = SafeAttributeNode(vxmlElement, vstrAttributeName);
				}
			}

			if (xmlAttribute == null)
			{
				functionReturnValue = "";
			}
			else
			{
				functionReturnValue = xmlAttribute.Value;
			}


			return functionReturnValue;
		}

		public static XmlAttribute SafeAttributeNode(XmlNode xmlElement, string AttributeName)
		{
			XmlAttribute functionReturnValue = null;
			if (xmlElement == null)
				return functionReturnValue;

			switch (xmlElement.NodeType)
			{
				// NOTE: Actually, element nodes will switch further down and return an actual attribute or null
				case XmlNodeType.Attribute:
					functionReturnValue = (XmlAttribute)xmlElement;
					break;
				case XmlNodeType.Element:
					XmlElement vxmlElement = (XmlElement)xmlElement;
					functionReturnValue = vxmlElement.GetAttributeNode(AttributeName);
					break;
				// For a whole document the attribute is read from its root element.
				case XmlNodeType.Document:
					XmlDocument xmlDocument = (XmlDocument)xmlElement;
					functionReturnValue = xmlDocument.DocumentElement.GetAttributeNode(AttributeName);
					break;
			}
			return functionReturnValue;
		}

		public static XmlNode SafeElementNode(XmlElement vxmlDocumentOrElement, string vstrQueryString)
		{
			return vxmlDocumentOrElement.SelectSingleNode(vstrQueryString);
		}

		public static XmlNodeList SafeElementNodeList(XmlNode vxmlDocumentOrElement, string vstrQueryString)
		{
			XmlNodeList functionReturnValue = null;
			try
			{
				functionReturnValue = vxmlDocumentOrElement.SelectNodes(vstrQueryString);
			}
			catch
			{
				if (vxmlDocumentOrElement != null)
				{
					// A fixed query is run in place of the failed one, so a bad XPath gives a list
					// back instead of an exception. If the node itself is null, the result stays
					// null.
					functionReturnValue = vxmlDocumentOrElement.SelectNodes("XXXXXXXXXXXXXXXXXXXX");
				}
			}

			return functionReturnValue;
		}

		public static void SetAttribute(XmlElement robjElement, string rstrAttributeName, string rstrAttributeValue)
		{
			if (robjElement == null)
			{

			}
			else
			{
				try
				{
					robjElement.SetAttribute(rstrAttributeName, rstrAttributeValue);
				}
				catch
				{
				}
			}
		}

		public static XmlNode SafeNodeWithCaseInsensitiveAttribute(ref XmlNode DocumentOrElement, ref string QueryString, ref string AttributeName, string Value)
		{
			XmlNode functionReturnValue = null;
			// An empty Value or AttributeName returns null at once, without running the query.
			if (Value == "" | AttributeName == "")
			{
				return functionReturnValue;
			}
			else
			{
				// Value is lowercased once, and each candidate's attribute is lowercased before
				// comparing. The first node in document order that matches is returned.
				Value = Value.ToLower();

				foreach (XmlNode xxNode in SafeElementNodeList(DocumentOrElement, QueryString))
				{
                    XmlNode MyNode = xxNode;
					if (SafeAttributeValue(MyNode, AttributeName).ToLower() == Value)
					{
						functionReturnValue = MyNode;
						return functionReturnValue;
					}
				}
				return functionReturnValue;
			}
		}

		public static bool SafeSaveDocument(ref XmlDocument Document, string URL, bool Indent)
		{
			bool functionReturnValue = true;
			if (Indent)
				IndentDocument(Document);
			try
			{
				// With no URL, the document is saved to the local file path of the URI it was
				// loaded from.
				if (URL == "")
				{
					Document.Save(new Uri(Document.BaseURI).LocalPath);
				}
				else
				{
					Document.Save(URL);
				}
			}
			catch
			{
				functionReturnValue = false;
			}
			return functionReturnValue;
		}

		public static XmlDocument CreateDomDocument()
		{
			XmlDocument functionReturnValue = default(XmlDocument);

			functionReturnValue = new XmlDocument();

			return functionReturnValue;

		}

		public static bool IndentDocument(XmlDocument Doc)
		{
			bool functionReturnValue = false;
			XmlDocument xsl = null;
			string xslText = "";
			if (Doc == null)
			{
				return functionReturnValue;
			}
			// Builds an identity-copy XSLT stylesheet. The result is true only if that text
			// parses.
			xslText += "<?xml version=\"1.0\"?>" + "\r\n";
			xslText += "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" + "\r\n";
			xslText += "  <xsl:output method=\"xml\" indent=\"yes\" encoding=\"ISO-8859-1\"/>" + "\r\n";
			xslText += "  <xsl:template match=\"/ | @* | node()\">" + "\r\n";
			xslText += "    <xsl:copy>" + "\r\n";
			xslText += "      <xsl:apply-templates select=\"@* | node()\"/>" + "\r\n";
			xslText += "    </xsl:copy>" + "\r\n";
			xslText += "  </xsl:template>" + "\r\n";
			xslText += "</xsl:stylesheet>" + "\r\n";

			xsl = CreateDomDocument();
			try
			{
				xsl.LoadXml(xslText);
			}
			catch
			{
				return functionReturnValue;
			}
			functionReturnValue = true;
			return functionReturnValue;
		}


		public static string XMLNodePath(XmlNode Node, XmlNode Parent)
		{
			string functionReturnValue = "";
			int I = 0;
			int Position = 0;
			XmlNodeList siblings = null;

			if (Node.NodeType == XmlNodeType.Attribute)
			{
				functionReturnValue = "@" + Node.Name;
				return functionReturnValue;
			}

			// The bare name is kept when the node has no parent, is an only child, or is the first
			// of its name.
			functionReturnValue = Node.Name;
			if (Parent != null)
			{
				if (Parent.ChildNodes.Count > 1)
				{
					siblings = Parent.ChildNodes;
					// Need the index of Element relative to siblings (if it has siblings)
					for (I = 0; I <= (siblings.Count - 1); I ++)
					{
						if (siblings[I] == Node)
						{
							break;
						}
						// Only earlier siblings with the same node type and name are counted. For
						// children a, b, a, the second a has Position 1 and becomes "a[2]", while
						// the first a stays "a".
						if (siblings[I].NodeType == Node.NodeType && siblings[I].Name == Node.Name)
						{
							Position ++;
						}
					}
					if (I < siblings.Count && Position > 0)
					{
						// 1 based
						functionReturnValue = functionReturnValue + "[" + (Position + 1) + "]";
					}
				}
			}
			return functionReturnValue;
		}

	}

}
