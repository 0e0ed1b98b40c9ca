/*
 * Static helpers for a DICOM data dictionary that is loaded from an embedded XML resource.
 * InitDriver must run first: it fills the shared XML document and a table of value representations
 * keyed by VR code, and every lookup below reads that shared state. Group and element lookups
 * match a tag against each definition's Mask and Tag attributes. VR queries return length limits,
 * padding and the .NET main type, which the conversion methods then use to turn raw value bytes or
 * backslash-separated strings into typed values. ExpandArray appends values into a growing byte
 * buffer, and the remaining methods build UIDs and empty OB elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace DICOMLib
{
    public partial class DICOM
    {
        public ushort PixelDataGroupTag;
        public const string CReserved = "\0\0";
        /// <summary>
        /// Shared dictionary document. InitDriver fills it, and the group, element and access-name
        /// lookups read it; before InitDriver has run, DocumentElement is null.
        /// </summary>
        private static readonly XmlDocument XmlDICOMDefinitions = new XmlDocument();
        /// <summary>
        /// Maps a VR code string such as "US" to its ValueRepresentation. Lookups index it by code
        /// and cast the result, so an unknown code yields null.
        /// </summary>
        private static readonly SortedList XmlDICOMValueRepresentations = new SortedList();

        /// <summary>
        /// Length value used where no explicit length is given; it is -1 as a signed int.
        /// </summary>
        public const int CUndefinedLength = -1;
        public const int CSequenceDelimitationTag = -522321922;
        public const int CEmptyTag = 0;
        public const int CItemTag = -536805378;
        public const int CItemDelimitationTag = -535953410;
        public const int CSequenceTag = 20819;

        private const string CxmlResourceId = "DICOMDEFINITIONS";
        /// <summary>
        /// Paths relative to the root element: groups are read as Groups/Group under
        /// DocumentElement.
        /// </summary>
        private const string CGroupsXMLPath = "Groups";
        private const string CGroupXMLPath = "Groups/Group";
        /// <summary>
        /// Selected from the document node, so the root element must be named DICOM for the VR
        /// section to be found.
        /// </summary>
        private const string CValueRepresentationsXMLPath = "DICOM/ValueRepresentations";
        private const string CDataElementsXMLPath = "Groups/Group/DataElements";
        private const string CDataElementXMLPath = "Groups/Group/DataElements/DataElement";
        private const string CxmlFileName = "\\DICOM.XML";



        /// <summary>
        /// Uppercase hex, left-padded to two digits per byte; for example, value 0x0A with
        /// numberOfBytes 2 gives "000A". A value wider than the requested width is returned
        /// unpadded and untruncated.
        /// </summary>
        public static string IntToHex(ushort value, short numberOfBytes)
        {
            // http://en.wikipedia.org/wiki/Hexadecimal

            string output = Convert.ToString(value, 16).ToUpperInvariant();
            return output.PadLeft(2 * numberOfBytes, '0');

        }

        /// <summary>
        /// Set only after the VR section has been read, so later InitDriver calls return at once
        /// without reloading.
        /// </summary>
        public static bool InitDriverInitialized = false;

        /// <summary>
        /// Loads the dictionary XML from the resource string into XmlDICOMDefinitions, then reads
        /// every child of DICOM/ValueRepresentations into the VR table. Returns true on first
        /// success or on any later call. If the ValueRepresentations node is absent it returns
        /// false and leaves the flag unset, so the next call loads the document again.
        /// </summary>
        public static bool InitDriver()
        {
            bool blnResult = false;
            if (InitDriverInitialized)  
                return true;

            Boolean blnXML;
            ValueRepresentation VRTemp;

            System.Resources.ResourceManager rm = new ResourceManager("Quavinia.Common.DICOMLib.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());

            // XML.SafeLoadDocumentFromString reports success as a bool, and that result decides
            // whether the message box is shown.
            blnXML = XML.SafeLoadDocumentFromString(XmlDICOMDefinitions, rm.GetString("DICOMDICTIONARY"));
            if (!blnXML)
	        {
                MessageBox.Show("DICOM Dictionary cannot be loaded. Application will end.");
                Application.Exit();
	        }

            // Value Representation
            XmlNode VR = XmlDICOMDefinitions.SelectSingleNode(CValueRepresentationsXMLPath);
            if (VR != null)
            {
                foreach (XmlNode node in VR.ChildNodes)
                {
                    VRTemp = new ValueRepresentation();
                    VRTemp.Name = XML.SafeAttributeValue(node, "Name");
                    VRTemp.VR = XML.SafeAttributeValue(node, "VR");
                    // TryParse leaves LengthMin at 0 when the attribute is missing or not a
                    // number.
                    short.TryParse(XML.SafeAttributeValue(node, "LengthMin"), out VRTemp.LengthMin);
                    short.TryParse(XML.SafeAttributeValue(node, "MaxLength"), out VRTemp.LengthMax);
                    // A missing, unparsable or zero MaxLength ends up as -1, and
                    // GetValueRepresentationParameters hands it out as valueLengthMax.
                    if (VRTemp.LengthMax == 0)
                        VRTemp.LengthMax = -1;
                    VRTemp.CSType = XML.SafeAttributeValue(node, "CSType");
                    VRTemp.CSMainType = XML.SafeAttributeValue(node, "CSMainType");
                    // PaddingChar is read as a decimal byte value; an unparsable value gives 0.
                    // The conversion methods use it to trim trailing padding.
                    byte.TryParse(XML.SafeAttributeValue(node, "PaddingChar"), out VRTemp.PaddingChar);

                    // SortedList.Add throws on a duplicate key, so each VR code may appear only
                    // once in the resource.
                    XmlDICOMValueRepresentations.Add(VRTemp.VR, VRTemp);
                }

                InitDriverInitialized = true;

                blnResult = true;  // There is no error if no nodes at all...
            }

            return blnResult;
        }

        /// <summary>
        /// Finds the first group whose masked tag matches groupTag, then the first element in that
        /// group whose masked tag matches tag. It returns the element's AccessName, its RET flag
        /// and one Parameter per child node, keyed by VR. For example, a group with Mask FF00 and
        /// Tag 5000 matches groupTag 0x5012, because 0x5012 &amp; 0xFF00 = 0x5000.
        /// </summary>
        public static bool GetElementDefinition(ushort groupTag, ushort tag, out OrderedDictionary definitions, out string accessName, out bool retired)
        {
            bool blnResult = false;
            definitions = new OrderedDictionary();
            retired = false;

            accessName = "";

            XmlNode dataElementDefinitions;

            ushort Mask;
            ushort Tag;

            // Group order in the XML matters: the first masked match wins, so a more specific
            // definition must come before a broader one.
            foreach (XmlNode x in XML.SafeElementNode(XmlDICOMDefinitions.DocumentElement, CGroupsXMLPath).ChildNodes)
            {
                // Mask and Tag attributes are parsed as base-16 text, for example "FF00".
                Mask = Convert.ToUInt16(XML.SafeAttributeValue(x, "Mask"), 16);
                Tag = Convert.ToUInt16(XML.SafeAttributeValue(x, "Tag"), 16);
                if ((groupTag & Mask) == Tag)
                {
                    dataElementDefinitions = x.SelectSingleNode("DataElements");

                    foreach (XmlNode y in dataElementDefinitions.ChildNodes)
                    {
                        Mask = Convert.ToUInt16(XML.SafeAttributeValue(y, "Mask"), 16);
                        Tag = Convert.ToUInt16(XML.SafeAttributeValue(y, "Tag"), 16);
                        if ((tag & Mask) == Tag)
                        {
                            blnResult = true;

                            // Boolean.TryParse accepts only "true" or "false" in any case;
                            // anything else leaves retired false.
                            Boolean.TryParse(XML.SafeAttributeValue(y, "RET"), out retired);
                            accessName = XML.SafeAttributeValue(y, "AccessName");

                            Parameter parameter;
                            foreach (XmlNode n in y.ChildNodes)
                            {
                                parameter = new Parameter();
                                parameter.VR = XML.SafeAttributeValue(n, "VR");
                                // MinVM defaults to 0 when missing, while MaxVM falls back to -1
                                // when it cannot be parsed.
                                short.TryParse(XML.SafeAttributeValue(n, "MinVM"), out parameter.MinVM);
                                if (!short.TryParse(XML.SafeAttributeValue(n, "MaxVM"), out parameter.MaxVM))
                                    parameter.MaxVM = -1;

                                // Parameters are stored in document order under their VR name
                                // through Util.AddItem, so callers can read them either by VR or
                                // by position.
                                Util.AddItem(parameter, parameter.VR, definitions);
                            }

                            break;
                        }

                    }

                    // The search stops after the first matching group even when no element in it
                    // matched, so blnResult can be false although a later group would have
                    // matched.
                    break;
                }
            }

            return blnResult;
        }

        /// <summary>
        /// Returns true when valueType is one of the C# types that the VR accepts. When
        /// multiplicity is allowed and the type itself is rejected, an array type is tested by its
        /// element type instead. For example, int[] passes for a VR that accepts Int32 only when
        /// vblnMultiplicity is true.
        /// </summary>
        public static bool CheckValueType(string vstrValueRepresentation, Type valueType, bool vblnMultiplicity)
        {
            ValueRepresentation VRTemp = (ValueRepresentation)XmlDICOMValueRepresentations[vstrValueRepresentation];
            if (VRTemp == null)
            {
                return false;
            }

            int intCSTypesCount = VRTemp.CSTypes.Count;
            // An unknown VR, a VR without CS types, or a null type is always rejected before
            // CheckType is consulted.
            if (intCSTypesCount == 0 || valueType == null)
                return false;

            bool blnResult = VRTemp.CheckType(valueType);

            if (!blnResult && vblnMultiplicity)
            {
                if (valueType.IsArray)
                    blnResult = VRTemp.CheckType(valueType.GetElementType());
            }

            return blnResult;
        }

        /// <summary>
        /// Copies the length limits and padding byte of the VR and chooses the main type for
        /// valueType. A null valueType, or a VR with exactly one main type, yields the first main
        /// type. With several main types, only a direct match of valueType is accepted.
        /// </summary>
        public static bool GetValueRepresentationParameters(string valueRepresentation, Type valueType, out short valueLengthMin, out short valueLengthMax, out Type mainType, out byte paddingChar)
        {
            valueLengthMin = 0;
            valueLengthMax = 0;
            paddingChar = 0;
            mainType = null;

            ValueRepresentation VRTemp = (ValueRepresentation)XmlDICOMValueRepresentations[valueRepresentation];
            if (VRTemp == null)
                return false;

            valueLengthMin = VRTemp.LengthMin;
            valueLengthMax = VRTemp.LengthMax;
            paddingChar = VRTemp.PaddingChar;


            int csMainTypesCount = VRTemp.CSMainTypes.Count;
            // A VR without main types still counts as success: the lengths and padding are set,
            // and mainType stays null.
            if (csMainTypesCount == 0)
                return true;

            Boolean blnContainsKey;
            if (valueType == null)
            {
                mainType = VRTemp.CSMainTypes.ElementAt(0).Value;
            }
            else
            {
                if (csMainTypesCount == 1)
                {
                    mainType = VRTemp.CSMainTypes.ElementAt(0).Value;
                }
                else
                {
                    // First try to find direct match.
                    blnContainsKey = VRTemp.CheckMainType(valueType);
                    if (blnContainsKey)
                    {
                        mainType = valueType;
                    }
                    else
                    {
                        // No direct match: mainType is set to the first main type as a fallback,
                        // but false tells the caller that valueType was not among them.
                        mainType = VRTemp.CSMainTypes.ElementAt(0).Value;
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Short form that ignores the value's type and returns the first main type of the VR;
        /// false when the VR is unknown or has no main types.
        /// </summary>
        public static bool GetValueRepresentationParameters(string valueRepresentation, out Type mainType)
        {
            mainType = null;

            ValueRepresentation VRTemp = (ValueRepresentation)XmlDICOMValueRepresentations[valueRepresentation];
            if (VRTemp == null)
                return false;

            int csMainTypesCount = VRTemp.CSMainTypes.Count;
            if (csMainTypesCount == 0)
                return false;

            mainType = VRTemp.CSMainTypes.ElementAt(0).Value;

            return true;

        }


        /// <summary>
        /// Maps a .NET type to a VR code for the types it lists; bool, char, sbyte, byte, long,
        /// ulong and decimal yield an empty string. Any type not listed, including arrays other
        /// than byte[], throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetValueRepresenation(Type type)
        {
            string strReturn = string.Empty;

            if (type == typeof(bool))
            { }
            else if (type == typeof(char))
            { }
            else if (type == typeof(sbyte))
            { }
            else if (type == typeof(byte))
            { }
            else if (type == typeof(short))
                strReturn = "SS";
            else if (type == typeof(ushort))
                strReturn = "US";
            else if (type == typeof(int))
                strReturn = "SL";
            else if (type == typeof(uint))
                strReturn = "UL";
            else if (type == typeof(long))
            { }
            else if (type == typeof(ulong))
            { }
            else if (type == typeof(float))
                strReturn = "FL";
            else if (type == typeof(double))
                strReturn = "FD";
            else if (type == typeof(decimal))
            { }
            else if (type == typeof(DateTime))
                strReturn = "DT";
            else if (type == typeof(string))
                strReturn = "LT";
            else if (type == typeof(Byte[]))
                strReturn = "OB";
            else
                throw new ArgumentOutOfRangeException("type");

            return strReturn;
        }

        /// <summary>
        /// Finds the element definition carrying the given access name by XPath, then reads its Tag
        /// and Mask and the Tag and Mask of the Group two levels up, the
        /// DataElement→DataElements→Group nesting. It returns true only when all four values were
        /// read.
        /// </summary>
        public static bool DataElementDefinitionFromAccessName(string accessName,
                                                            out ushort groupTag, out ushort groupMask, out ushort deTag, out ushort deMask)
        {
            bool blnResult = false;

            groupTag = 0;
            groupMask = 0;
            deTag = 0;
            deMask = 0;

            // An empty name is rejected before any XPath is built.
            if (accessName == "" || XmlDICOMDefinitions == null)
                return false;

            XmlNode dataElementDefinitions;

            // accessName is placed inside double quotes in the XPath, so a name that contains a
            // double quote breaks the expression.
            dataElementDefinitions = XML.SafeElementNode(XmlDICOMDefinitions.DocumentElement, CGroupsXMLPath + "/" + "Group" + "/" + "DataElements" + "/" + "DataElement[@accessName=\"" + accessName + "\"]");
            if (dataElementDefinitions != null)
            {
                deTag = Convert.ToUInt16(XML.SafeAttributeValue(dataElementDefinitions, "Tag"), 16);
                deMask = Convert.ToUInt16(XML.SafeAttributeValue(dataElementDefinitions, "Mask"), 16);
                XmlNode parentNode = dataElementDefinitions.ParentNode;
                if (parentNode != null)
                {
                    XmlNode parentNode2 = parentNode.ParentNode;
                    if (parentNode2 != null)
                    {
                        groupTag = Convert.ToUInt16(XML.SafeAttributeValue(parentNode2, "Tag"), 16);
                        groupMask = Convert.ToUInt16(XML.SafeAttributeValue(parentNode2, "Mask"), 16);

                        blnResult = true;

                    }

                }

            }

            return blnResult;
        }

        /// <summary>
        /// Searches upward from tag for the first hex key, four uppercase digits such as "0010",
        /// that is not yet in groupsOrElements. The range is limited by the free bits of mask. For
        /// example, tag 0x0010 with mask 0xFFF0 checks keys "0010" to "001F". The ref tag ends at
        /// the free value, and the return is that value, or 0 when every key in the range is taken.
        /// </summary>
        public static ushort FindFreeTag(ref ushort tag, ushort mask, SortedList groupsOrElements)
        {
            ushort calcMask = 65535;
            // 65535 - mask equals the bitwise complement of mask, which is the number of extra
            // tags that the mask leaves open.
            calcMask = (ushort)(calcMask - mask);

            ushort ultimateTag = (ushort)(tag + calcMask);

            bool isFound = false;
            string hex;

            while (!isFound && tag <= ultimateTag)
            {
                // The key format must match the way groupsOrElements is keyed: uppercase,
                // zero-padded to four hex digits.
                hex = Convert.ToString(tag, 16).ToUpperInvariant().PadLeft(2 * 2, '0');

                if (groupsOrElements[hex] == null) { isFound = true; } else { tag = (ushort)(tag + 1); }
            }

            ushort tagOut = (isFound ? tag : (ushort)0);

            return tagOut;
        }

        /// <summary>
        /// Check if the given tag is free for the given mask. The tag list is not checked here.
        /// Just check for mask size.
        /// </summary>
        /// <param name="vintTag"></param>
        /// <param name="vintMask"></param>
        /// <param name="vintFirstTag"></param>
        /// <returns></returns>
        public static bool IsTagOK(Int16 vintTag, Int16 vintMask, Int16 vintFirstTag)
        {
            // The sum is computed as Int32, so vintFirstTag + 65535 cannot overflow Int16.
            bool blnResult = (vintTag <= (Int32)vintFirstTag + ushort.MaxValue - vintMask);
            return blnResult;
        }

        /// <summary>
        /// Same masked group match as GetElementDefinition, returning the first matching group's
        /// AccessName and Mask. It relies on InitDriver having loaded the document.
        /// </summary>
        public static bool GetGroupDefinition(ushort groupTag, out string groupAccessName, out ushort groupMask)
        {
            bool blnResult = false;

            groupAccessName = "";
            groupMask = 0;

            if (XmlDICOMDefinitions == null)
                return false;

            ushort Mask;
            ushort Tag;

            foreach (XmlNode x in XML.SafeElementNode(XmlDICOMDefinitions.DocumentElement, CGroupsXMLPath).ChildNodes)
            {
                Mask = Convert.ToUInt16(XML.SafeAttributeValue(x, "Mask"), 16);
                Tag = Convert.ToUInt16(XML.SafeAttributeValue(x, "Tag"), 16);
                if ((groupTag & Mask) == Tag)
                {
                    groupAccessName = XML.SafeAttributeValue(x, "AccessName");
                    groupMask = Mask;
                    blnResult = true;
                    break;
                }
            }

            return blnResult;
        }

        /// <summary>
        /// Each ExpandArray overload appends at usedBytes and advances it. When capacity runs out,
        /// the array grows to the next multiple of 1024 bytes, so baseArray.Length is usually
        /// larger than the data and callers must track usedBytes. For example, usedBytes 1023 in a
        /// 1024-byte array plus 4 bytes gives 1027, which rounds to 2048.
        /// </summary>
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, byte appendBytes)
        {
            int origLength = baseArray.Length;
            int totalBytes = usedBytes + 1;

            if (totalBytes > origLength)
            {
                // ((total - 1) / 1024 + 1) * 1024 rounds up without changing a total that is
                // already a multiple; 1024 stays 1024, and 1025 becomes 2048.
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            baseArray[usedBytes] = appendBytes;
            usedBytes += 1;
        }

        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, short appendBytes)
        {
            int origLength = baseArray.Length;
            int totalBytes = usedBytes + 2;
            // BitConverter.GetBytes uses the machine's byte order, so numbers are written in host
            // order.
            byte[] tempArray = BitConverter.GetBytes(appendBytes);

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(tempArray, 0, baseArray, usedBytes, 2);
            usedBytes += 2;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, int appendBytes)
        {
            int origLength = baseArray.Length;
            int totalBytes = usedBytes + 4;
            byte[] tempArray = BitConverter.GetBytes(appendBytes);

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(tempArray, 0, baseArray, usedBytes, 4);
            usedBytes += 4;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, float appendBytes)
        {
            int origLength = baseArray.Length;
            int totalBytes = usedBytes + 4;
            byte[] tempArray = BitConverter.GetBytes(appendBytes);

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(tempArray, 0, baseArray, usedBytes, 4);
            usedBytes += 4;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, double appendBytes)
        {
            int origLength = baseArray.Length;
            int totalBytes = usedBytes + 8;
            byte[] tempArray = BitConverter.GetBytes(appendBytes);

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(tempArray, 0, baseArray, usedBytes, 8);
            usedBytes += 8;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, byte[] appendBytes)
        {
            int addLength = appendBytes.Length;
            int origLength = baseArray.Length;

            int totalBytes = usedBytes + addLength;

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }
            
            Array.Copy(appendBytes, 0, baseArray, usedBytes, addLength);
            usedBytes += addLength;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, short[] appendBytes)
        {
            // Byte length is the element count times the element size, because Buffer.BlockCopy
            // counts bytes, not elements.
            int addLength = appendBytes.Length * 2;
            int origLength = baseArray.Length;

            int totalBytes = usedBytes + addLength;

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(appendBytes, 0, baseArray, usedBytes, addLength);
            usedBytes += addLength;
        }

        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, int[] appendBytes)
        {
            int addLength = appendBytes.Length * 4;
            int origLength = baseArray.Length;

            int totalBytes = usedBytes + addLength;

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(appendBytes, 0, baseArray, usedBytes, addLength);
            usedBytes += addLength;
        }

        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, float[] appendBytes)
        {
            int addLength = appendBytes.Length * 4;
            int origLength = baseArray.Length;

            int totalBytes = usedBytes + addLength;

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(appendBytes, 0, baseArray, usedBytes, addLength);
            usedBytes += addLength;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, double[] appendBytes)
        {
            int addLength = appendBytes.Length * 8;
            int origLength = baseArray.Length;

            int totalBytes = usedBytes + addLength;

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            Buffer.BlockCopy(appendBytes, 0, baseArray, usedBytes, addLength);
            usedBytes += addLength;
        }
        public static void ExpandArray(ref byte[] baseArray, ref int usedBytes, string appendBytes)
        {
            // addLength is the number of UTF-8 bytes, which exceeds the char count for non-ASCII text.
            int addLength = Encoding.UTF8.GetByteCount(appendBytes);
            int origLength = baseArray.Length;

            int totalBytes = usedBytes + addLength;

            if (totalBytes > origLength)
            {
                totalBytes = (((totalBytes - 1) / 1024) + 1) * 1024;
                Array.Resize(ref baseArray, totalBytes);
            }

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            // GetBytes emits no byte order mark, so the copied length matches GetByteCount.
            Buffer.BlockCopy(encoding.GetBytes(appendBytes), 0, baseArray, usedBytes, addLength);
            usedBytes += addLength;
        }

        #region -----------------  Conversion -----------------
        /// <summary>
        /// Decodes a raw value field into mainType and stores the result in value. Mode 1 treats
        /// the bytes as UTF-8 text and splits on backslashes. Mode 2 treats them as packed binary
        /// numbers of the main type's size. Any other mode, or a mode with only one value, falls
        /// through to a single-value decode. It returns false for an unsupported type in the chosen
        /// path.
        /// </summary>
        public static bool ConvertByteArrayToMainType(ref byte[] byteArray, Type mainType, ref object value, byte paddingChar, short canContainMultipleValues)
        {
            Int16 s;
            int i;
            UInt16 e;
            UInt32 f;

            Single d;
            Double h;
            string text;


            Int16[] shortValues = new Int16[] { };
            int[] intValues = new int[] { };
            float[] floatValues = new float[] { };
            double[] doubleValues = new double[] { };
            string[] stringValues = new string[] { };

            int start, end, index;
            Boolean blnMutipleValues = false;

            // Util.SafeArrayRank reporting 0 ends the conversion with false before any bytes are
            // read.
            if (Util.SafeArrayRank(byteArray) == 0)
                return false;

            end = byteArray.Length;

            // First check if string contains more than one value.
            string[] parts;
            UTF8Encoding UTF8;
            Int16 valueSize, length;
            if (canContainMultipleValues == 1)
            {
                UTF8 = new UTF8Encoding();
                text = UTF8.GetString(byteArray);
                // A backslash anywhere in the text switches to multi-value parsing; without one,
                // mode 1 falls through to the single-value path below, which reads numbers as
                // binary.
                blnMutipleValues = (text.IndexOf(@"\") + 1) > 0;
                if (blnMutipleValues)
                {
                    // Truncate right-sided padding chars.
                    index = text.Length;
                    // Scans from the end for the first character that is not the padding byte and
                    // cuts the text there. For example, "1\2 " with padding 0x20 becomes "1\2",
                    // which gives Int16 values {1, 2}.
                    while (index >= 1)
                    {
                        if (Convert.ToByte(text.Substring(index - 1).ToCharArray()[0]) != paddingChar)
                        {
                            end = index;
                            break;
                        };
                        index--;
                    }

                    text = text.Substring(0, end);

                    parts = text.Split('\\');

                    if (mainType == typeof(Int16))
                    {
                        shortValues = new Int16[parts.Length];
                        value = shortValues;
                    }
                    else if (mainType == typeof(Int32))
                    {
                        intValues = new int[parts.Length];
                        value = intValues;
                    }
                    else if (mainType == typeof(Single))
                    {
                        floatValues = new float[parts.Length];
                        value = floatValues;
                    }
                    else if (mainType == typeof(Double))
                    {
                        doubleValues = new double[parts.Length];
                        value = doubleValues;
                    }
                    else if (mainType == typeof(string))
                    {
                        stringValues = new string[parts.Length];
                        value = stringValues;
                    }
                    else
                    {
                        return false;
                    }

                    // Convert values
                    for (index = 0; index < parts.Length; index++)
                    {
                        // Int16 and Int32 parsing uses the current culture, while Single and
                        // Double use the invariant culture; a part that does not parse throws
                        // instead of returning false.
                        if (mainType == typeof(Int16))
                            shortValues[index] = Int16.Parse(parts[index]);
                        else if (mainType == typeof(Int32))
                            intValues[index] = Int32.Parse(parts[index]);
                        else if (mainType == typeof(Single))
                            floatValues[index] = Single.Parse(parts[index], CultureInfo.InvariantCulture);
                        else if (mainType == typeof(Double))
                            doubleValues[index] = Double.Parse(parts[index], CultureInfo.InvariantCulture);
                        else if (mainType == typeof(string))
                            stringValues[index] = parts[index];
                        else
                            return false;
                    }
                }


            }
            // Check if array contains multiple byte formated values
            else if (canContainMultipleValues == 2)
            {
                // UInt16 and UInt32 are not listed here, so mode 2 returns false for them,
                // although the single-value path below supports them.
                if (mainType == typeof(Int16))
                    valueSize = 2;
                else if (mainType == typeof(Int32))
                    valueSize = 4;
                else if (mainType == typeof(Single))
                    valueSize = 4;
                else if (mainType == typeof(Double))
                    valueSize = 8;
                else
                    return false;

                // Integer division drops trailing bytes that do not fill a whole value; for
                // example, 10 bytes of Int32 give length 2, and the last 2 bytes are ignored.
                length = (Int16)(end / valueSize);

                // A field holding exactly one value, or less than one, is decoded by the
                // single-value path instead.
                blnMutipleValues = (length) > 1;

                if (blnMutipleValues)
                {
                    if (mainType == typeof(Int16))
                    {
                        shortValues = new Int16[length];
                        value = shortValues;
                    }
                    else if (mainType == typeof(Int32))
                    {
                        intValues = new int[length];
                        value = intValues;
                    }
                    else if (mainType == typeof(Single))
                    {
                        floatValues = new float[length];
                        value = floatValues;
                    }

                    else if (mainType == typeof(Double))
                    {
                        doubleValues = new double[length];
                        value = doubleValues;
                    }
                    else
                        return false;

                    for (index = 0; index <= length - 1; index++)
                    {
                        if (mainType == typeof(Int16))
                        {
                            s = BitConverter.ToInt16(byteArray, index * 2);
                            shortValues[index] = s;

                        }
                        else if (mainType == typeof(Int32))
                        {
                            i = BitConverter.ToInt32(byteArray, index * 4);
                            intValues[index] = i;
                        }
                        else if (mainType == typeof(Single))
                        {
                            d = BitConverter.ToSingle(byteArray, index * 4);
                            floatValues[index] = d;

                        }
                        else if (mainType == typeof(Double))
                        {
                            h = BitConverter.ToDouble(byteArray, index * 8);
                            doubleValues[index] = h;

                        }
                        else
                            return false;
                    }
                }
            }
            // Convert string or single value.
            if (!blnMutipleValues)
            {
                // Single values are read from offset 0 in host byte order; BitConverter throws if
                // the array is shorter than the type.
                if (mainType == typeof(Int16))
                {
                    s = BitConverter.ToInt16(byteArray, 0);
                    value = s;

                }
                else if (mainType == typeof(Int32))
                {
                    i = BitConverter.ToInt32(byteArray, 0);
                    value = i;

                }
                else if (mainType == typeof(UInt16))
                {
                    e = BitConverter.ToUInt16(byteArray, 0);
                    value = e;

                }

                else if (mainType == typeof(UInt32))
                {
                    f = BitConverter.ToUInt32(byteArray, 0);
                    value = f;

                }

                else if (mainType == typeof(Single))
                {
                    d = BitConverter.ToSingle(byteArray, 0);
                    value = d;
                }
                else if (mainType == typeof(Double))
                {
                    h = BitConverter.ToDouble(byteArray, 0);
                    value = h;

                }
                else if (mainType == typeof(string))
                {
                    // First strip off padding characters.
                    start = 0;
                    // Finds the last byte that is not padding; start becomes the count of bytes to
                    // keep. When every byte is padding, start stays 0 and the result is an empty
                    // string.
                    index = byteArray.Length - 1;
                    while (index >= 0)
                    {
                        if (byteArray[index] != paddingChar)
                        {
                            start = index + 1;
                            break;
                        }
                        ;
                        index--;
                    }

                    UTF8 = new UTF8Encoding();
                    text = UTF8.GetString(byteArray, 0, start);
                    value = text;
                }
                else if (mainType == typeof(Byte[]))
                {
                    value = byteArray;
                }
                else if (mainType == typeof(Int16[]))
                {
                    // Rounds the element count up; for example, 5 bytes give 3 Int16 values, and
                    // the byte the array does not supply stays zero.
                    Int16[] buff = new Int16[(byteArray.Length - 1) / 2 + 1];
                    Buffer.BlockCopy(byteArray, 0, buff, 0, byteArray.Length);
                    value = buff;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Conversion from a string Value Field into one of the main types:
        /// Int16, Int32, Single, Double, or string.
        /// 
        /// First check, if the given string contains multiple numbers (in case the Data Element could contain multiple numbers).
        /// If blnMultiple = True a Single dimension array containing all the numbers will be returned in "value."
        /// 
        /// If blnMultiple = False the first found number is converted nad returned.
        /// </summary>
        public static bool ConvertStringToMainType(string value, Type mainType, out object outValue, short canContainMultipleValues)
        {
            // blnResult here means that a separator was found, not overall success; the method
            // returns true on every supported type.
            bool blnResult = false;
            string[] strArray;

            Int16[] shortValues = new Int16[] { };
            int[] intValues = new int[] { };
            float[] floatValues = new float[] { };
            double[] doubleValues = new double[] { };
            string[] stringValues = new string[] { };

            outValue = null;

            // First check if string contains more than one value.
            if (canContainMultipleValues > 0)
                blnResult = (value.IndexOf(@"\") + 1) > 0;

            if (blnResult)
            {
                // If it contains more than one value set info.
                strArray = value.Split('\\');

                // Create array for value.
                if (mainType == typeof(Int16))
                {
                    shortValues = new Int16[strArray.Length];
                    outValue = shortValues;
                }
                else if (mainType == typeof(Int32))
                {
                    intValues = new int[strArray.Length];
                    outValue = intValues;
                }
                else if (mainType == typeof(Single))
                {
                    floatValues = new float[strArray.Length];
                    outValue = floatValues;
                }
                else if (mainType == typeof(Double))
                {
                    doubleValues = new double[strArray.Length];
                    outValue = doubleValues;
                }
                else if (mainType == typeof(string))
                {
                    stringValues = new string[strArray.Length];
                    outValue = stringValues;
                }
                else
                    return false;

                // Convert values
                for (int i = 0; i < strArray.Length; i++)
                {
                    // Int16 and Int32 use current-culture parsing, and Single and Double use the
                    // invariant culture; invalid text throws FormatException rather than returning
                    // false.
                    if (mainType == typeof(Int16))
                        shortValues[i] = Int16.Parse(strArray[i]);
                    else if (mainType == typeof(Int32))
                        intValues[i] = Int32.Parse(strArray[i]);
                    else if (mainType == typeof(Single))
                        floatValues[i] = Single.Parse(strArray[i], CultureInfo.InvariantCulture);
                    else if (mainType == typeof(Double))
                        doubleValues[i] = Double.Parse(strArray[i], CultureInfo.InvariantCulture);
                    else if (mainType == typeof(string))
                        stringValues[i] = strArray[i];
                    else
                        return false;
                }
            }
            else
            {
                // If string contains only a single value.
                if (mainType == typeof(Int16))
                    outValue = Int16.Parse(value);
                else if (mainType == typeof(Int32))
                    outValue = Int32.Parse(value);
                else if (mainType == typeof(Single))
                    outValue = Single.Parse(value, CultureInfo.InvariantCulture);
                else if (mainType == typeof(Double))
                    outValue = Double.Parse(value, CultureInfo.InvariantCulture);
                else if (mainType == typeof(string))
                    outValue = value;
                else
                    return false;
            }

            return true;
        }
        #endregion

        #region -----------------  Implicit, Explicit, ImageStream -----------------
        /// <summary>
        /// Returns false for a VR code missing from the table; for every known code the result is
        /// true.
        /// </summary>
        public static bool CheckImplicit(string valueRepresentation)
        {
            ValueRepresentation VRTemp = (ValueRepresentation)XmlDICOMValueRepresentations[valueRepresentation];
            if (VRTemp == null)
            {
                return false;
            }

            bool blnImplicit = true;
            return blnImplicit;
        }



        #endregion

        /// <summary>
        /// Builds a UID suffix from a new GUID: its 32 hex digits without dashes are read as three
        /// 8-digit chunks at offsets 0, 8 and 16, each written as a decimal uint, and joined with
        /// dots. The last 8 hex digits are not used. For example, the chunk "0000000A" becomes
        /// "10".
        /// </summary>
        public static string GetDICOMUID(string root)
        {
            Guid MyGuid = Guid.NewGuid();
            string ident = MyGuid.ToString();

            ident = ident.Replace("-", string.Empty);

            string newValue1 = ParseHexUInt32(ident, 0).ToString();
            string newValue2 = ParseHexUInt32(ident, 8).ToString();
            string newValue3 = ParseHexUInt32(ident, 16).ToString();

            // No separator is added between root and the first number, so a root that needs a
            // trailing dot must already contain it.
            return root + string.Format("{0}.{1}.{2}", newValue1, newValue2, newValue3);
        }

        private static uint ParseHexUInt32(string s, int start)
        {
            // Substring throws if fewer than 8 characters remain after start; the GUID text always
            // supplies 32.
            return uint.Parse(s.Substring(start, 8), System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Builds an element of 12 header bytes followed by numBytes zero bytes. Bytes 0–3 hold the
        /// group and element numbers, bytes 4–7 hold the VR, and bytes 8–11 hold numBytes as an
        /// Int32. For example, numBytes 4 gives a 16-byte array with 4 in the length field.
        /// </summary>
        public static byte[] GetEmptyOBElement(int numBytes)
        {
            byte[] retArray = new byte[12 + numBytes];
            // Both numbers are written with BitConverter, so their byte order is the host's.
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)0x6999), 0, retArray, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)0x0010), 0, retArray, 2, 2);

            // Add "OB"
            byte[] OB = new byte[4] { 0x4f, 0x42, 0x00, 0x00 };
            // The two zero bytes after the VR letters complete the 4-byte VR slot before the
            // 4-byte length.
            Buffer.BlockCopy(OB, 0, retArray, 4, 4);

            // Update length
            Buffer.BlockCopy(BitConverter.GetBytes(numBytes), 0, retArray, 8, 4);

            // update data
            Buffer.BlockCopy(new byte[numBytes], 0, retArray, 12, numBytes);

            return retArray;
        }
    }
}
