/*
 * Keeps application settings in an XmlDocument laid out as a root element, then a Settings
 * element, then Section and Entry elements, each Section and Entry picked out by its Name
 * attribute. Init or InitXML fills the document. The GetValue overloads and GetNodesArray read
 * attributes through XPath queries built from the root name. The SetValue overloads and
 * SetNodesArray write attributes back, building any missing levels first. Values are written
 * through USDataParser and read back through CurrentDataParser, so the two must share a culture
 * for numbers and dates to survive the round trip. Save writes the whole document to the path
 * given at construction, either on request or after every SetValue when write-through is on.
 */
namespace Quavinia.Common.XML
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.IO;
    using Quavinia.Common.XML;
    using System.Data;
    using Quavinia.Common.Globalization;

   public class SettingsXml
    {
        /// <summary>
        /// When true, SetValue(object, entry, section, attributeName) saves the file after each
        /// successful write and returns Save's result.
        /// </summary>
        private bool _writeThrough = false;
        private XmlDocument _settingsDoc = new XmlDocument();
        /// <summary>
        /// Name of the outermost element. When it is empty, SetValue by entry and section builds
        /// nothing, and relative paths are searched from anywhere in the document.
        /// </summary>
        private string _rootNodeName = "";
        /// <summary>
        /// File read by Init and overwritten by Save.
        /// </summary>
        private string _documentPath = "";

        /// <summary>
        /// Template for Section queries. The placeholder is replaced with _rootNodeName each time a
        /// query is built, so a change to RootNodeName takes effect on the next call.
        /// </summary>
        private const string _sectionspath = "//<rootnodename>/Settings/Section";

        /// <summary>
        /// Formats every value written to the file; both parsers start as en-US.
        /// </summary>
        private DataParser _usDataParser = new DataParser();
        /// <summary>
        /// Validates and parses values read from the file. If its culture differs from
        /// USDataParser's, stored numbers and dates may be rejected and replaced by the caller's
        /// defaults.
        /// </summary>
        private DataParser _currentDataParser = new DataParser();

        /// <summary>
        /// Leaves the root name and path empty, so Init fails and SetValue by entry and section
        /// returns false until RootNodeName is set.
        /// </summary>
        public SettingsXml()
        {
            
        }

        public SettingsXml(string rootnodename, string documentpath, bool writeThrough)
        {   
            _documentPath = documentpath;
            _rootNodeName = rootnodename;
            _writeThrough = writeThrough;
        }
      
        /// <summary>
        /// Same as the three-argument constructor with write-through off.
        /// </summary>
        public SettingsXml(string rootnodename, string documentpath)
        {
            _documentPath = documentpath;
            _rootNodeName = rootnodename;
        }
      
        /// <summary>
        /// The live document; edits made through it are written by the next Save.
        /// </summary>
        public XmlDocument Document
        {
            get { return _settingsDoc; }
        }

        public string RootNodeName
        {
            get     { return _rootNodeName; }
            set     { _rootNodeName = value; }
        }

        public bool WriteThrough 
        {
            get { return _writeThrough; }
            set { _writeThrough = value; }
        }
        public DataParser USDataParser
        {
            get { return _usDataParser; }
            set { _usDataParser = value; }
        }
        public DataParser CurrentDataParser
        {
            get { return _currentDataParser; }
            set { _currentDataParser = value; }
        }

        /// <summary>
        /// Loads the file at the constructor path. Any failure, such as a missing file or malformed
        /// XML, is reported only as false.
        /// </summary>
        public bool Init()
        {
            try
            {
                _settingsDoc.Load(_documentPath);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Loads settings from an XML string; Save still writes to the constructor path.
        /// </summary>
        public bool InitXML(string xml)
        {
            try
            {
                _settingsDoc.LoadXml(xml);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Writes the whole document indented, in ISO-8859-1, replacing the file at the constructor
        /// path. Errors creating or writing the file are not caught here and reach the caller.
        /// </summary>
        public bool Save()
        {
            if (_settingsDoc != null)
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings();

                xmlSettings.Indent = true;
                xmlSettings.NewLineOnAttributes = false;
                xmlSettings.NewLineHandling = NewLineHandling.None;
                xmlSettings.Encoding = Encoding.GetEncoding("ISO-8859-1");

                XmlWriter writer = XmlWriter.Create(_documentPath, xmlSettings);

                try
                {
                    _settingsDoc.Save(writer);
                }
                finally
                {
                    // Close flushes the buffered output and releases the file; until then the file may
                    // be incomplete.
                    writer.Close();
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Returns an array of values read from the xml storage source
        /// </summary>
        /// <param name="nodesPath"></param>
        /// <param name="paramArray"></param>
        /// <returns></returns>
        public object GetNodesArray(string nodesPath, params object[] paramArray)
        {
            //returns [y,x]; where y = # of sub nodes, x = (#of parameters) / 3
            //paramArray is a list of multiples of 3
            //paramArray[0] = attribName, paramArray[1] = TypeCode , paramArray[2] = defaultValue
            object outVal = null;
            // Each result column needs three arguments: attribute name, TypeCode and default. Six
            // arguments give two columns. An empty array, or a count that is not a multiple of
            // three, returns null.
            int numOfArgsPerRow = (paramArray.GetUpperBound(0) + 1) / 3;
            if (numOfArgsPerRow == 0)
                return outVal;
            if ((paramArray.GetUpperBound(0) + 1) % 3 != 0)
                return outVal;

            string sectionsNodePath;
            // A leading slash means an absolute XPath, used as given. Otherwise the path is placed
            // under the root, so with root App, Items/Item becomes //App/Items/Item.
            if (nodesPath.Substring(0, 1) == "/")
            {
                sectionsNodePath = nodesPath;
            }
            else
            {
                if (_rootNodeName != "")
                {
                    sectionsNodePath = "//" + _rootNodeName + "/" + nodesPath;
                }
                else
                {
                    sectionsNodePath = "//" + nodesPath;
                }
            }

            XmlNodeList nodes = XML.SafeElementNodeList(_settingsDoc, sectionsNodePath);
            // When no nodes match, the method returns null rather than an empty array.
            if (nodes.Count > 0)
            {
                // One row per matched node in document order and one column per triple; three
                // nodes and six arguments give object[3,2].
                object[,] outValarray = new object[nodes.Count, numOfArgsPerRow];

                int rowCnt = 0;
                int colCnt;

                string attribValue;
                TypeCode typeCode;
                object defVal;
                object outputVal;

                foreach (XmlNode node in nodes)
                {
                    for (colCnt = 0; colCnt < numOfArgsPerRow; colCnt++)
                    {
                        //retreive attribute value
                        attribValue = XML.SafeAttributeValue(node, (string)paramArray[colCnt * 3]);
                        typeCode = (TypeCode)paramArray[(colCnt * 3) + 1];
                        defVal = paramArray[(colCnt * 3) + 2];
                        // A missing, empty or unparsable attribute takes the default from its
                        // triple.
                        outputVal = _valueInType(attribValue, typeCode, defVal);
                        outValarray[rowCnt, colCnt] = outputVal;
                    }
                    rowCnt++;
                }

                outVal = outValarray;
            }
            return outVal;
        }

        /// <summary>
        /// Same as GetNodesArray with params, the triples given as one row of a 2-D array.
        /// </summary>
        public object[,] GetNodesArray(string nodesPath, object[,] paramArray)
        {
            return (object[,])GetNodesArray(nodesPath, paramArray.Cast<object>().ToArray());
        }

        public object GetValue(TypeCode returnType, string entry, string section, string attributeName, object defaultValue)
        {

            object outVal = null;
            string queryPath = _sectionspath.Replace("<rootnodename>", _rootNodeName) +
                "[@Name='" + section + "']/Entry[@Name='" + entry + "']";

            string attributeValue = string.Empty;
            XmlNode node = XML.SafeElementNode(_settingsDoc, queryPath);
            if (node != null)
                attributeValue = XML.SafeAttributeValue(node, attributeName);

            outVal = _valueInType(attributeValue, returnType, defaultValue);
            return outVal;
        }

        /// <summary>
        /// Shortcut for the Value attribute. Returns an empty string when it is absent and does no
        /// type conversion.
        /// </summary>
        public string GetValue(string entry, string section)
        {
            return GetValue(entry, section, "Value");
        }

        /// <summary>
        /// queryPath is used unchanged, without the root prefix; a failed or empty query gives an
        /// empty string.
        /// </summary>
        public string GetCustomValue(string queryPath, string attributeName)
        {
            string outVal;

            outVal = XML.SafeAttributeValue(XML.SafeElementNode(_settingsDoc, queryPath), attributeName);

            return outVal;
        }

        /// <summary>
        /// A missing node and a missing attribute both give an empty string.
        /// </summary>
        public string GetValue(string entry, string section, string attributeName)
        {

            string outVal = "";
            string queryPath = _sectionspath.Replace("<rootnodename>", _rootNodeName) +
                "[@Name='" + section + "']/Entry[@Name='" + entry + "']";
            XmlNode thenode = XML.SafeElementNode(_settingsDoc, queryPath);
            if (thenode != null)
            {
                string s = XML.SafeAttributeValue(thenode, attributeName);
                outVal = s;
            }
            return outVal;
        }

        /// <summary>
        /// Clears all existing children of the parent first; see _setNodesArray for the array
        /// layout.
        /// </summary>
        public bool SetNodesArray(string parentNodePath, string nodeName, object[,,] nodesAttributes)
        {
            return _setNodesArray(parentNodePath, nodeName, nodesAttributes, true);
        }

        public bool SetNodesArray(string parentNodePath, string nodeName, object[,,] nodesAttributes, bool clearParentNodeContents)
        {
            return _setNodesArray(parentNodePath, nodeName, nodesAttributes, clearParentNodeContents);
        }

        /// <summary>
        /// Only updates an element that already exists. Unlike the entry/section overload, it never
        /// builds missing nodes and never saves, even with write-through on. The cast requires the
        /// query to select an element.
        /// </summary>
        public bool SetValue(string queryPath, object paramValue, string attributeName)
        {
            XmlNode node = XML.SafeElementNode(_settingsDoc, queryPath);
            if (node != null)
            {
                string valString = _getUSStringValue(paramValue);

                ((XmlElement)node).SetAttribute(attributeName, valString);
                return true; 
            }

            return false;
        }

        /// <summary>
        /// A null value is ignored and returns false without touching the document.
        /// </summary>
        public bool SetValue(object paramValue, string entry, string section, string attributeName)
        {
            bool outVal = false;
            string valString = "";

            if (paramValue != null)
            {
                // Creates the root, Settings, Section and Entry as needed, so the query below
                // finds the entry.
                if (_prepareDocumentForSectionEntry(entry, section))
                {
                    valString = _getUSStringValue(paramValue);

                    string queryPath = _sectionspath.Replace("<rootnodename>", _rootNodeName) +
                        "[@Name='" + section + "']/Entry[@Name='" + entry + "']";

                   XmlNode paramNode = XML.SafeElementNode(_settingsDoc, queryPath);

                   if (paramNode != null)
                   {
                       ((XmlElement)paramNode).SetAttribute(attributeName, valString);
                       outVal = true;
                       // Save does not catch file errors, so with write-through on they reach the
                       // caller after the attribute has already been set in memory.
                       if (_writeThrough)
                           outVal = Save();
                   }
                }
            }
       
            return outVal;
        }

        /// <summary>
        /// Resolves the path the same way GetNodesArray does and removes only the first match; a
        /// missing node is ignored.
        /// </summary>
        public void DeleteNode(string nodePath)
        {
            string nodeQuery = String.Empty;
            if (nodePath.Substring(0, 1) == "/")
            {
              nodeQuery = nodePath;
            }
            else
            {
                if (_rootNodeName != "")
                {
                    nodeQuery = "//" + _rootNodeName + "/" + nodePath;
                }
                else
                {
                    nodeQuery = "//" + nodePath;
                }
            }
            XmlNode node = XML.SafeElementNode(_settingsDoc, nodeQuery);
            
            if (node != null)
            {
                if(node.ParentNode != null)
                  node.ParentNode.RemoveChild(node);
                
            }
        }

        /// <summary>
        /// Turns a stored string into the requested type using CurrentDataParser. An empty string,
        /// or one that IsValidEntry rejects, returns defVal unchanged, so the caller then gets back
        /// the default's own type.
        /// </summary>
        private object _valueInType(string inValue, TypeCode varType, object defVal)
        {
            object outVal = null;

            bool defValSet = false;

            if (inValue == "" || !CurrentDataParser.IsValidEntry(inValue, varType))
                defValSet = true;

            if (defValSet)
            {
                outVal = defVal;
            }
            else
            {

                switch (varType)
                {
                    case TypeCode.Boolean:
                        // _getUSStringValue writes booleans as True or False; lowering the case
                        // lets them read back as true.
                        outVal = (inValue.ToLower() == "true");
                        break;
                    case TypeCode.Byte:
                        outVal = Convert.ToByte(inValue, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case TypeCode.Int16:
                        outVal = Convert.ToInt16(inValue, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case TypeCode.Int32:
                        outVal = Convert.ToInt32(inValue, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case TypeCode.String:
                        outVal = inValue;
                        break;
                    // DateTime, Double and Single are parsed with the reading culture, which has
                    // already accepted them in IsValidEntry.
                    case TypeCode.DateTime:
                        outVal = CurrentDataParser.GetDate(inValue);
                        break;
                    case TypeCode.Double:
                        outVal = CurrentDataParser.GetDouble(inValue);
                        break;
                    case TypeCode.Single:
                        outVal = CurrentDataParser.GetSingle(inValue);
                        break;
                }
            }

            return outVal;
        
        }

        /// <summary>
        /// given the entry and section paths, this function ensures the tree structure will
        /// be ready for the entry attribute to be stored.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        private bool _prepareDocumentForSectionEntry(string entry, string section)
        {
            XmlNode settingsNode = null;
            XmlNode settingsRootNode = null;
            XmlNode sectionNode = null;
            XmlNode entryNode = null;

            if (_settingsDoc == null) _settingsDoc = new System.Xml.XmlDocument();

            // Without a root name no path can be built, so nothing is created and SetValue reports
            // false.
            if (_rootNodeName == "") return false;

            string queryPath = "//" + _rootNodeName;

            settingsNode = XML.SafeElementNode(_settingsDoc, queryPath);

            // An XmlDocument accepts only one document element, so appending the root here works
            // only while the document is empty. A document with a different root element makes
            // AppendChild throw.
            if (settingsNode == null)
            {
                //try build the missing portion of the tree starting at the root of the document               
                settingsNode = _settingsDoc.AppendChild(_settingsDoc.CreateElement(_rootNodeName));
            }

            queryPath = "//" + _rootNodeName + "/Settings";

            settingsRootNode = XML.SafeElementNode(_settingsDoc, queryPath);

            if (settingsRootNode == null)
            {
                settingsRootNode = settingsNode.AppendChild(_settingsDoc.CreateElement("Settings"));
            }

            // Each level is looked up before it is created, so repeated calls reuse existing
            // Section and Entry elements instead of adding duplicates.
            queryPath = _sectionspath.Replace("<rootnodename>", _rootNodeName) + "[@Name='" + section + "']";
            sectionNode = XML.SafeElementNode(_settingsDoc, queryPath);

            if (sectionNode == null)
            {
                sectionNode = settingsRootNode.AppendChild(_settingsDoc.CreateElement("Section"));
                ((XmlElement)sectionNode).SetAttribute("Name", section);
            }

            queryPath = _sectionspath.Replace("<rootnodename>", _rootNodeName) +
                     "[@Name='" + section + "']/Entry[@Name='" + entry + "']";

            entryNode = XML.SafeElementNode(_settingsDoc, queryPath);

            if (entryNode == null)
            {
                entryNode = sectionNode.AppendChild(_settingsDoc.CreateElement("Entry"));
                ((XmlElement)entryNode).SetAttribute("Name", entry);
            }

            // Returns true once the entry exists, whether or not anything had to be added.
            return true;
        }

        /// <summary>
        /// stores an array of values to the xmldoc
        /// </summary>
        /// <param name="parentNodePath"></param>
        /// <param name="nodesAttributes"></param>
        /// <returns></returns>
        private bool _setNodesArray(string parentNodePath, string nodeName, object[,,] nodesAttributes, bool clearParentNodeContents)
        {
            // Stays false unless at least one element is appended. Clearing alone, or a parent
            // that is not found, returns false.
            bool outval = false;
            string sectionsPath;
            // Resolves a relative path under the root the same way GetNodesArray does.
            if (parentNodePath.Substring(0, 1) == "/")
            {
                sectionsPath = parentNodePath;
            }
            else
            {
                if (_rootNodeName != "")
                {
                    sectionsPath = "//" + _rootNodeName + "/" + parentNodePath;
                }
                else
                {
                    sectionsPath = "//" + parentNodePath;
                }
            }


            XmlNode sectionNode = XML.SafeElementNode(_settingsDoc, sectionsPath);

            //remove current sections

            if (sectionNode != null)
            {

                // A null array with clearing on just empties the parent.
                if (nodesAttributes == null)
                {

                    if (clearParentNodeContents)
                    {
                        while (sectionNode.HasChildNodes)
                        {
                            sectionNode.RemoveChild(sectionNode.FirstChild);
                        }
                    }
                }
                else
                {

                    if (nodesAttributes.Rank == 3)
                    {
                        // Children are removed before adding, so the parent ends up holding only
                        // the new elements.
                        if (clearParentNodeContents)
                        {
                            while (sectionNode.HasChildNodes)
                            {
                                sectionNode.RemoveChild(sectionNode.FirstChild);
                            }
                        }

                        // Dimension 0 is the new element, dimension 1 its attributes, and indexes
                        // 0 and 1 of dimension 2 hold the attribute name and value. For example,
                        // object[2,3,2] adds two elements with three attributes each.
                        for (int n = 0; n <= nodesAttributes.GetUpperBound(0); n++)
                        {

                            XmlNode newNode = sectionNode.AppendChild(_settingsDoc.CreateElement(nodeName));
                            if (newNode != null)
                            {
                                // Values go through _getUSStringValue, so numbers and dates are
                                // stored in the same US form that SetValue uses.
                                for (int j = 0; j <= nodesAttributes.GetUpperBound(1); j++)
                                {
                                    ((XmlElement)newNode).SetAttribute(nodesAttributes[n, j, 0].ToString(), _getUSStringValue(nodesAttributes[n, j, 1]));
                                }
                                outval = true;
                            }
                        }
                    }
                }

            }

            return outval;
        }

        /// <summary>
        /// Formats a value for storage with USDataParser whatever the current culture is; a double
        /// 1234.5 is stored as 1234.5 with a dot. Null, and any type outside the switch, give an
        /// empty string.
        /// </summary>
        private string _getUSStringValue(object inVal)
        {
            //when storing the setting string attribute always in xml, store it using the US std of decimal place and separators 
            string output = string.Empty;
            if (inVal != null)
            {
                switch (Type.GetTypeCode(inVal.GetType()))
                {
                    // Booleans and integers use plain ToString, which gives True or False for
                    // booleans.
                    case TypeCode.Boolean:
                    case TypeCode.Byte:
                    case TypeCode.String:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        output = inVal.ToString();
                        break;
                    case TypeCode.Double:
                        output = USDataParser.FormatDouble((double)inVal);
                        break;
                    case TypeCode.Single:
                        output = USDataParser.FormatSingle((float)inVal);
                        break;
                    case TypeCode.DateTime:
                        output = USDataParser.FormatDate((DateTime)inVal);
                        break;
                    case TypeCode.Decimal:
                        output = USDataParser.FormatDecimal((decimal)inVal);
                        break;
                }
            }

            return output;
        }


    }
}
