/*
 * Static helpers that wrap XmlNode lookups so that failures become null, empty strings or typed
 * fallbacks instead of exceptions. SafeElementNode and SafeElementNodeList run XPath queries.
 * SafeAttributeValue reads an attribute and can convert it through a DataParser. GetParamValue
 * combines the two to read the Value attribute of a named Entry child, the same Entry layout that
 * SettingsXml uses. Callers cannot tell a missing node, a missing attribute and an empty attribute
 * apart. The save helpers turn any exception into false.
 */
namespace Quavinia.Common.XML
{
    /// <summary>
    /// This module contains helper functions that deal with DOM (document object model) XML
    /// manipulation.  Specificially, abstracting the more involved method calls, and
    /// providing added functionaility such as Safe Attribute reading and writing
    /// </summary>
    /// 
    using System;
    using System.Xml;


    using System.Data;
    using Quavinia.Common.Globalization;

    public static class XML
    {
        #region GENERAL XML NODE/ATTRIBUTE METHODS

        /// <summary>
        /// Any failure ends in the catch and returns an empty string: a null node, a node without
        /// an attribute collection (XmlNode.Attributes is null for non-elements), or a missing
        /// attribute.
        /// </summary>
        public static string SafeAttributeValue(XmlNode inNode, string attributeName)
        {
            string outValue;

            try
            {
                outValue = inNode.Attributes.GetNamedItem(attributeName).Value;
            }
            catch
            {
                outValue = "";
            }

            return outValue;
        }

        /// <summary>
        /// The query runs relative to parentNode. If it matches nothing, the attribute reads as
        /// empty and the type's fallback value is returned.
        /// </summary>
        public static object SafeAttributeValue(XmlNode parentNode, string query, string attributeName, TypeCode outType)
        {
            XmlNode node = SafeElementNode(parentNode, query);

            return SafeAttributeValue(node, attributeName, outType, new DataParser());
        }

        /// <summary>
        /// Uses a new DataParser, so doubles, singles and dates are read in en-US form.
        /// </summary>
        public static object SafeAttributeValue(XmlNode inNode, string attributeName, TypeCode outType)
        {
            return SafeAttributeValue(inNode, attributeName, outType, new DataParser());
        }

        /// <summary>
        /// Converts the attribute to outType. Empty or unparsable input gives false, 0 or
        /// DateTime.MinValue depending on the type, so a stored zero cannot be told from a missing
        /// value. TypeCodes outside the switch return null.
        /// </summary>
        public static object SafeAttributeValue(XmlNode inNode, string attributeName, TypeCode outType, DataParser dp)
        {
            object output = null;

            string attribValue;

            //get the raw value
            try
            {
                attribValue = inNode.Attributes.GetNamedItem(attributeName).Value;
            }
            catch
            {
                attribValue = "";
            }

            int intVal;
            short shortVal;

            switch (outType)
                {
                    case TypeCode.Boolean:
                        bool blVal;
                        // Boolean.TryParse accepts True or False in any letter case.
                        if (Boolean.TryParse(attribValue, out blVal))
                        {
                            output = blVal; 
                        }
                        else
                        {
                            output = false;
                        }
                        break;
                    case TypeCode.Byte:
                        byte bytVal;
                        if (Byte.TryParse(attribValue, out bytVal))
                        {
                            output = bytVal;
                        }
                        else
                        {
                            output = (byte)0; 
                        }
                        break;
                    // An unparsable non-empty value also comes back as DateTime.MinValue, because
                    // GetDate returns that value on failure.
                    case TypeCode.DateTime:
                        //use the DataParser to parse the DaTeTimE froM a XMl atTribute vAlue
                        if (attribValue == "")
                        {
                         output = DateTime.MinValue;
                        }
                        else
                        {
                         output = dp.GetDate(attribValue);
                        }

                        break;
                    case TypeCode.Double:
                        // The empty case is handled here; other unparsable text gets 0 from
                        // GetDouble.
                        if (attribValue == "")
                        {
                          output = 0d;
                        }
                        else
                        {
                        //use DataParser
                        output = dp.GetDouble(attribValue);
                        }
                        break;
                    case TypeCode.Int16:
                        // Integer parsing uses the thread culture rather than dp.
                        if (Int16.TryParse(attribValue, out shortVal))
                        {
                            output = shortVal;
                        }
                        else
                        {
                            output = (short)0; 
                        }
                        break;
                    case TypeCode.Int32:
                  
                        if (Int32.TryParse(attribValue, out intVal))
                        {
                            output = intVal;
                        }
                        else
                        {
                            output = 0; 
                        }
                        break;

                    case TypeCode.Single:
                        if (attribValue == "")
                        {
                          output = 0f;
                        }
                        else
                        {
                        output = dp.GetSingle(attribValue);
                        }
                        break;
                    case TypeCode.String:
                        output = attribValue;

                        break;
                }

            return output;
        }

        /// <summary>
        /// Returns the first match, or null. An invalid XPath or a null node is caught and also
        /// gives null, so null does not separate a bad query from an absent node.
        /// </summary>
        public static XmlNode SafeElementNode(XmlNode inNode, string queryPath)
        {
            XmlNode outNode;
            try
            {
                outNode = inNode.SelectSingleNode(queryPath);
            }
            catch
            {
                outNode = null;
            }

            return outNode;
        }

        /// <summary>
        /// No match gives an empty list, while an invalid query or a null node gives null, so
        /// callers must check for null before reading Count.
        /// </summary>
        public static XmlNodeList SafeElementNodeList(XmlNode inNode, string queryPath)
        {
            XmlNodeList outNodes;

            try
            {
                outNodes = inNode.SelectNodes(queryPath);
            }
            catch
            {
                outNodes = null;
            }

            return outNodes;
        }

        /// <summary>
        /// Returns the attribute object or null, which lets callers tell a missing attribute from
        /// an empty one.
        /// </summary>
        public static XmlAttribute SafeAttributeNode(XmlNode inNode, string attributeName)
        {
            XmlAttribute outNode;

            try
            {
                outNode = (XmlAttribute)inNode.Attributes.GetNamedItem(attributeName);
            }
            catch
            {
                outNode = null;
            }

            return outNode;
        }

        #endregion

        #region GENERAL XML DOCUMENT METHODS

        /// <summary>
        /// Returns false for a null or non-element node, because the cast or the call then throws
        /// inside the try.
        /// </summary>
        private static bool SetNodeAttribute(XmlNode xmlNode, string attName, string attValue)
        {
            try
            {
                ((XmlElement)xmlNode).SetAttribute(attName, attValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static XmlDocument CreateDomDocument()
        {
            return new XmlDocument();
        }

        /// <summary>
        /// A null document returns false at once.
        /// </summary>
        public static bool IndentDocument(XmlDocument Doc)
        {
            bool outVal = false;
            XmlDocument xslDoc;
            string xsl;

            if (Doc == null)
            { 
                return outVal; 
            }

            // Builds an XSLT identity stylesheet that copies every node and attribute, with
            // indented ISO-8859-1 output.
            xsl = "";
            xsl = xsl + "<?xml version=\"1.0\"?>\r\n";
            xsl = xsl + "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">\r\n";
            xsl = xsl + "  <xsl:output method=\"xml\" indent=\"yes\" encoding=\"ISO-8859-1\"/>\r\n";
            xsl = xsl + "  <xsl:template match=\"/ | @* | node()\">\r\n";
            xsl = xsl + "    <xsl:copy>\r\n";
            xsl = xsl + "      <xsl:apply-templates select=\"@* | node()\"/>\r\n";
            xsl = xsl + "    </xsl:copy>\r\n";
            xsl = xsl + "  </xsl:template>\r\n";
            xsl = xsl + "</xsl:stylesheet>\r\n";
            xslDoc = CreateDomDocument();

            try
            {
                //load the xslDoc
                xslDoc.LoadXml(xsl);
            }
            catch
            {
                return outVal;
            }

            outVal = true;

            return outVal;
        }

        /// <summary>
        /// Saves the document to the passed url, or to its base uri when url is empty.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="url"></param>
        /// <param name="indent"></param>
        /// <returns></returns>
        public static bool SafeSaveDocument(ref XmlDocument document, string url, bool indent)
        {
            // With an empty url the document is saved to its BaseURI, which is set only when the
            // document was loaded from a location. A document filled by LoadXml has an empty
            // BaseURI, so the save fails and the method returns false.
            try
            {
                if (indent)
                    IndentDocument(document);

                if (url == "")
                    document.Save(new Uri(document.BaseURI).LocalPath);
                else
                    document.Save(url);

            }
            catch
            {
                return false;
            }

            return true;
        }


        #endregion

        /// <summary>
        /// Reads the Value attribute of the child Entry whose Name is paramName. A missing entry
        /// gives the type's fallback value, not a caller default.
        /// </summary>
        public static object GetParamValue(XmlNode node,string paramName,TypeCode typeCode)
        {
            return SafeAttributeValue(node,"Entry[@Name='" + paramName + "']","Value",typeCode);
        }

        /// <summary>
        /// Only a missing Entry or a failing query yields defaultValue. An Entry whose Value is
        /// missing or unparsable still yields the type fallback, such as 0 or false.
        /// </summary>
        public static object GetParamValue(XmlNode node, string paramName, TypeCode typeCode, object defaultValue)
        {
            //checks the Entry Node at the passed node, returning the default if it is not found
            DataParser dp = new DataParser();
            object outObj;
            try
            {

              XmlNode outNode = node.SelectSingleNode("Entry[@Name='" + paramName + "']");

              if (outNode == null)
              {
                  outObj = defaultValue;
              }
              else
              {

                  outObj = SafeAttributeValue(outNode, "Value", typeCode,dp);
              }

            }
            catch
            {
              outObj = defaultValue;
            }


            return outObj;
         
        }


    }
}
