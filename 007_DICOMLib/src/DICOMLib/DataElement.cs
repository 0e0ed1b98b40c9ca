/*
 * Holds and encodes a single DICOM data element. Initialize picks a VR, from the dictionary
 * through ChooseVR or from the value's type, and SetValue encodes the value into bytes.
 * LoadFromArray parses an element from a buffer, handing sequence items to Item and encapsulated
 * pixel data to Image. SaveToArray writes header and content back through DICOM.ExpandArray, and
 * Save and SaveToXML build on it and on Value. Lengths are computed from the current content
 * (items, image or bytes) rather than stored, so they follow every edit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace DICOMLib
{
    /// <summary>
    /// One DICOM data element: tag, value representation and value. Values are kept encoded as
    /// they are written (little endian, explicit VR unless read implicit); a sequence (SQ) holds
    /// items, and undefined-length pixel data holds an Image of fragments.
    /// </summary>
    public class DataElement
    {
        /// <summary>
        /// These VRs use a 12-byte explicit header: two reserved bytes, then a 32-bit length. All
        /// other VRs use a 16-bit length in an 8-byte header.
        /// </summary>
        private static readonly string[] LongVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        /// <summary>
        /// Handed to each Item this element creates, whether it is loading or extending a sequence.
        /// </summary>
        private readonly ushort _pixelDataGroupTag;
        /// <summary>
        /// Stays UN until Initialize or LoadFromArray sets a VR.
        /// </summary>
        private string _vr = "UN";
        private byte[] _data = new byte[0];
        private List<Item> _items;
        private Image _image;
        /// <summary>
        /// Set from a valueLength of -1 or a stream length equal to DICOM.CUndefinedLength. It adds
        /// 8 bytes for the closing delimiter on save.
        /// </summary>
        private bool _undefinedLength;

        public DataElement(ushort pixelDataGroupTag)
        {
            _pixelDataGroupTag = pixelDataGroupTag;
        }

        public bool Implicit { get; set; }
        public ushort GroupTag { get; private set; }
        public ushort Tag { get; private set; }
        public string AccessName { get; private set; } = "";
        public string ValueRepresentation { get { return _vr; } }
        internal IDICOMDataSource DataSource { get; set; }

        /// <summary>The items of a sequence; null for any other element.</summary>
        public List<Item> Items { get { return _items; } }

        private bool IsLongVR { get { return Array.IndexOf(LongVRs, _vr) >= 0; } }

        /// <summary>
        /// Implicit elements use tag (4) plus a 32-bit length (4). Explicit elements use tag, VR
        /// and a 16-bit length (8), or tag, VR, two reserved bytes and a 32-bit length (12).
        /// </summary>
        private int HeaderLength { get { return !Implicit && IsLongVR ? 12 : 8; } }

        /// <summary>Length of the value field in bytes; -1 for an undefined length.</summary>
        public int Length
        {
            get { return _undefinedLength ? -1 : ContentLength; }
        }

        private int ContentLength
        {
            get
            {
                // A sequence's content length is the sum of each item's TotalLength.
                if (_items != null)
                {
                    int length = 0;
                    foreach (Item item in _items)
                        length += item.TotalLength;
                    return length;
                }
                return _image != null ? _image.TotalLength : _data.Length;
            }
        }

        /// <summary>Bytes the element takes in a stream: header, value and any delimiter.</summary>
        public int TotalLength
        {
            // An explicit US element holding one value takes 8 + 2 = 10 bytes. An undefined-length
            // element adds 8 for the delimiter tag and its zero length.
            get { return HeaderLength + ContentLength + (_undefinedLength ? 8 : 0); }
        }

        /// <summary>
        /// The decoded value, in the main type of its VR in the dictionary: text VRs give the
        /// string without its padding, binary numbers give one value or an array, the others
        /// the bytes; a sequence gives its items.
        /// </summary>
        public object Value
        {
            get
            {
                if (_items != null)
                    return _items;
                if (_image != null)
                    return _image.Value;
                short min, max;
                Type mainType;
                byte padding;
                // The dictionary supplies the .NET type to decode to and the padding byte handed
                // to the converter.
                DICOM.GetValueRepresentationParameters(_vr, null, out min, out max, out mainType, out padding);
                // With no known main type, or a byte-array type, the stored bytes are returned as
                // they are.
                if (mainType == null || mainType == typeof(byte[]))
                    return _data;
                // An empty value gives "" for text VRs and null for the others.
                if (_data.Length == 0)
                    return mainType == typeof(string) ? "" : null;
                object value = null;
                // A local reference is passed by ref so that the converter can reassign its
                // argument without replacing _data.
                byte[] data = _data;
                // several binary values come back as an array for the types the converter packs
                bool packed = mainType == typeof(short) || mainType == typeof(int) || mainType == typeof(float) || mainType == typeof(double);
                // A failed conversion makes Value null rather than throwing.
                if (!DICOM.ConvertByteArrayToMainType(ref data, mainType, ref value, padding, (short)(packed ? 2 : 0)))
                    return null;
                // Trailing NULs, which SetValue uses to pad UI values, are removed here.
                if (mainType == typeof(string))
                    value = ((string)value).TrimEnd('\0');
                return value;
            }
        }

        public bool Initialize(ushort groupTag, ushort tag, object value)
        {
            // An empty VR makes ChooseVR pick one with type checking on, and length 0 means a
            // defined length.
            return Initialize(groupTag, tag, value, "", 0, true);
        }

        /// <summary>
        /// Sets tag and value. The VR is the given one, or the first VR of the dictionary entry
        /// that accepts the value's type, or one chosen from the value's type for tags the
        /// dictionary lacks. A valueLength of -1 makes an undefined length (sequences).
        /// </summary>
        public bool Initialize(ushort groupTag, ushort tag, object value, string vr, int valueLength, bool checkType)
        {
            // The dictionary must be loaded before ChooseVR and SetValue look up VR parameters.
            DICOM.InitDriver();
            GroupTag = groupTag;
            Tag = tag;
            _vr = string.IsNullOrEmpty(vr) ? ChooseVR(value, checkType) : vr;
            // Any other valueLength is ignored; the written length always comes from the content.
            _undefinedLength = valueLength == -1;
            // Only one of items, image or bytes is in use at a time, and ContentLength relies on
            // this.
            _items = null;
            _image = null;
            // A sequence starts empty and its value argument is ignored. Items come later through
            // SetDataElement or LoadFromArray.
            if (_vr == "SQ")
            {
                _items = new List<Item>();
                return true;
            }
            return SetValue(value);
        }

        private string ChooseVR(object value, bool checkType)
        {
            System.Collections.Specialized.OrderedDictionary definitions;
            string accessName;
            bool retired;
            // This lookup also records the dictionary's access name for the tag, which SaveToXML
            // writes out.
            DICOM.GetElementDefinition(GroupTag, Tag, out definitions, out accessName, out retired);
            AccessName = accessName;
            // Dictionary VRs are tried in order. A null value, or checkType false, takes the first
            // one; otherwise the first VR that accepts the value's type is taken.
            foreach (string key in definitions.Keys)
            {
                if (value == null || !checkType || DICOM.CheckValueType(key, value.GetType(), true))
                    return key;
            }
            // If no VR accepts the type, the first dictionary VR is still used, and SetValue may
            // then fail to encode the value.
            if (definitions.Count > 0)
                return (string)((System.Collections.DictionaryEntry)GetFirst(definitions)).Key;
            if (value == null)
                return "UN";
            try
            {
                // For arrays other than byte[], the element type decides, so int[] maps like int.
                // A byte[] is looked up as itself.
                Type type = value.GetType().IsArray && value.GetType() != typeof(byte[]) ? value.GetType().GetElementType() : value.GetType();
                string fromType = DICOM.GetValueRepresenation(type);
                return fromType == "" ? "UN" : fromType;
            }
            catch (ArgumentOutOfRangeException)
            {
                // An ArgumentOutOfRangeException from the lookup gives UN, the same as an empty
                // result.
                return "UN";
            }
        }

        /// <summary>
        /// Returns the first entry in insertion order, or null when the dictionary is empty; the
        /// caller checks Count first.
        /// </summary>
        private static object GetFirst(System.Collections.Specialized.OrderedDictionary definitions)
        {
            foreach (System.Collections.DictionaryEntry entry in definitions)
                return entry;
            return null;
        }

        /// <summary>
        /// A VR counts as text only when the dictionary maps it to string; an unknown VR is not
        /// text.
        /// </summary>
        private static bool IsText(string vr)
        {
            short min, max;
            Type mainType;
            byte padding;
            return DICOM.GetValueRepresentationParameters(vr, null, out min, out max, out mainType, out padding) && mainType == typeof(string);
        }

        /// <summary>
        /// Strings split at the DICOM backslash, arrays split element by element, and anything else
        /// stays one value. So "1\2\3" gives three strings.
        /// </summary>
        private static object[] Values(object value)
        {
            if (value is string)
                return ((string)value).Split('\\');
            Array array = value as Array;
            if (array == null)
                return new[] { value };
            object[] values = new object[array.Length];
            int i = 0;
            foreach (object item in array)
                values[i++] = item;
            return values;
        }

        /// <summary>
        /// DA keeps the date as yyyyMMdd, TM keeps the time as HHmmss, and other VRs get both
        /// joined. Invariant culture keeps a point as the decimal mark.
        /// </summary>
        private static string ToText(object value, string vr)
        {
            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                return vr == "DA" ? dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                     : vr == "TM" ? dt.ToString("HHmmss", CultureInfo.InvariantCulture)
                     : dt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Encodes the value for the element's VR.</summary>
        private bool SetValue(object value)
        {
            // Starts empty, so a null value or any failure below leaves the element with no bytes.
            _data = new byte[0];
            if (value == null)
                return true;
            try
            {
                if (IsText(_vr))
                {
                    string text;
                    // A string is stored as given, backslashes included. Other values are
                    // converted one by one and joined, so a DS value of {1.5, 2} gives "1.5\2".
                    if (value is string)
                        text = (string)value;
                    else
                    {
                        string[] parts = Array.ConvertAll(Values(value), v => ToText(v, _vr));
                        text = string.Join("\\", parts);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    // Values must have an even length, so one byte is appended: NUL for UI, a
                    // space otherwise. "ABC" becomes "ABC " (4 bytes).
                    if (bytes.Length % 2 == 1)
                    {
                        Array.Resize(ref bytes, bytes.Length + 1);
                        bytes[bytes.Length - 1] = (byte)(_vr == "UI" ? 0 : 0x20);
                    }
                    _data = bytes;
                    return true;
                }
                MemoryStream stream = new MemoryStream();
                // BinaryWriter writes little endian, matching the stored encoding.
                BinaryWriter writer = new BinaryWriter(stream);
                switch (_vr)
                {
                    // Conversions are range-checked, so 70000 for US throws OverflowException and
                    // the method returns false.
                    case "US": foreach (object v in Values(value)) writer.Write(Convert.ToUInt16(v, CultureInfo.InvariantCulture)); break;
                    case "SS": foreach (object v in Values(value)) writer.Write(Convert.ToInt16(v, CultureInfo.InvariantCulture)); break;
                    case "UL":
                    // AT is written the same way as UL, as one 32-bit value per entry.
                    case "AT": foreach (object v in Values(value)) writer.Write(Convert.ToUInt32(v, CultureInfo.InvariantCulture)); break;
                    case "SL": foreach (object v in Values(value)) writer.Write(Convert.ToInt32(v, CultureInfo.InvariantCulture)); break;
                    case "FL": foreach (object v in Values(value)) writer.Write(Convert.ToSingle(v, CultureInfo.InvariantCulture)); break;
                    case "FD": foreach (object v in Values(value)) writer.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture)); break;
                    default:
                        // OB, OW, OF, UN and the like take the bytes of the value as they lie.
                        Array array = value as Array;
                        // Only arrays of primitive types can be block-copied; anything else makes
                        // the method return false.
                        if (array == null || !array.GetType().GetElementType().IsPrimitive)
                            return false;
                        byte[] raw = new byte[Buffer.ByteLength(array)];
                        Buffer.BlockCopy(array, 0, raw, 0, raw.Length);
                        writer.Write(raw);
                        // An odd byte count gets one zero byte to keep the length even.
                        if (raw.Length % 2 == 1)
                            writer.Write((byte)0);
                        break;
                }
                writer.Flush();
                _data = stream.ToArray();
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // Conversion failures return false with _data left empty; other exceptions
                // propagate.
                return false;
            }
        }

        /// <summary>
        /// Parses one element at pos (explicit VR when a known VR follows the tag, else implicit
        /// with the VR from the dictionary) and moves pos past it, items and delimiters included.
        /// </summary>
        public bool LoadFromArray(ref byte[] buffer, ref int pos)
        {
            DICOM.InitDriver();
            // At least a tag and a 4-byte field (8 bytes) must remain from pos.
            if (buffer == null || pos < 0 || pos + 8 > buffer.Length)
                return false;
            GroupTag = BitConverter.ToUInt16(buffer, pos);
            Tag = BitConverter.ToUInt16(buffer, pos + 2);
            string vr = Encoding.ASCII.GetString(buffer, pos + 4, 2);
            Type mainType;
            int length, start;
            // Explicit VR is assumed only when the two bytes after the tag are upper-case letters
            // naming a dictionary VR or SQ. It is never assumed in group 0xFFFE.
            if (GroupTag != 0xFFFE && vr.Length == 2 && char.IsUpper(vr[0]) && char.IsUpper(vr[1])
                && (DICOM.GetValueRepresentationParameters(vr, out mainType) || vr == "SQ"))
            {
                Implicit = false;
                _vr = vr;
                // Called only to fill AccessName; the VR read from the stream is kept.
                ChooseVR(null, false);
                if (IsLongVR)
                {
                    if (pos + 12 > buffer.Length)
                        return false;
                    length = BitConverter.ToInt32(buffer, pos + 8);
                    start = pos + 12;
                }
                else
                {
                    // Short form: a 16-bit length at offset 6 and the value from offset 8. A US
                    // element of length 2 therefore spans 10 bytes.
                    length = BitConverter.ToUInt16(buffer, pos + 6);
                    start = pos + 8;
                }
            }
            else
            {
                Implicit = true;
                // The VR comes from the dictionary, or is UN when the tag is unknown, and the
                // 32-bit length follows the tag directly.
                _vr = ChooseVR(null, false);
                length = BitConverter.ToInt32(buffer, pos + 4);
                start = pos + 8;
            }
            _undefinedLength = length == DICOM.CUndefinedLength;
            _items = null;
            _image = null;
            _data = new byte[0];

            if (_vr == "SQ")
            {
                _items = new List<Item>();
                // A defined-length sequence ends at start + length. An undefined one may run to
                // the buffer end and must meet a delimiter.
                int end = _undefinedLength ? buffer.Length : start + length;
                if (length < -1 || end > buffer.Length)
                    return false;
                int p = start;
                // A defined-length sequence is complete when its bytes are used up; an undefined
                // one only once the delimiter is read.
                bool delimited = !_undefinedLength;
                while (p < end)
                {
                    if (p + 8 > buffer.Length)
                        return false;
                    // Group and element are read together as one int, to compare with the item and
                    // delimiter constants.
                    int itemTag = BitConverter.ToInt32(buffer, p);
                    if (itemTag == DICOM.CSequenceDelimitationTag)
                    {
                        p += 8;
                        delimited = true;
                        break;
                    }
                    if (itemTag != DICOM.CItemTag)
                        return false;
                    Item item = new Item(_pixelDataGroupTag) { DataSource = DataSource };
                    // A zero-length item is skipped past its 8-byte header but still added, so
                    // item numbering is kept.
                    if (BitConverter.ToInt32(buffer, p + 4) == 0)
                        p += 8;
                    else
                    {
                        object itemValue = null;
                        // p is passed by reference so the item's parse moves it past the item.
                        if (!item.LoadFromArray(ref buffer, ref p, ref itemValue, false))
                            return false;
                    }
                    _items.Add(item);
                }
                if (!delimited)
                    return false;
                // With a defined length, pos moves to the declared end.
                pos = _undefinedLength ? p : end;
                return true;
            }
            // Only non-sequence elements reach this point; here an undefined length means
            // pixel-data fragments follow.
            if (_undefinedLength)
            {
                // Encapsulated pixel data: items up to the sequence delimiter.
                int p = start;
                while (true)
                {
                    if (p + 8 > buffer.Length)
                        return false;
                    int itemTag = BitConverter.ToInt32(buffer, p);
                    int itemLength = BitConverter.ToInt32(buffer, p + 4);
                    if (itemTag == DICOM.CSequenceDelimitationTag)
                        break;
                    // Each fragment must be an item whose length fits in the rest of the buffer. p
                    // then skips its header and data.
                    if (itemTag != DICOM.CItemTag || itemLength < 0 || itemLength > buffer.Length - p - 8)
                        return false;
                    p += 8 + itemLength;
                }
                _image = new Image(true) { DataSource = DataSource };
                // Image parses the fragments between start and the delimiter, and pos then moves
                // past the delimiter's 8 bytes.
                if (!_image.LoadFromArray(buffer, start, p))
                    return false;
                pos = p + 8;
                return true;
            }
            // A plain value must fit in what remains of the buffer; its bytes are copied without
            // decoding.
            if (length < 0 || length > buffer.Length - start)
                return false;
            _data = new byte[length];
            Buffer.BlockCopy(buffer, start, _data, 0, length);
            pos = start + length;
            return true;
        }

        /// <summary>On a sequence: sets an element in item number dataOffsetOverride, adding items as needed.</summary>
        public bool SetDataElement(ushort group, ushort element, object obj, int dataOffsetOverride)
        {
            if (_items == null || dataOffsetOverride < 0)
                return false;
            // On an empty sequence, index 2 adds three empty items and sets the element in the
            // third.
            while (_items.Count <= dataOffsetOverride)
                _items.Add(new Item(_pixelDataGroupTag) { DataSource = DataSource });
            return _items[dataOffsetOverride].SetDataElement(group, element, obj);
        }

        /// <summary>On a sequence: the element of item number dataOffsetOverride, or null.</summary>
        public DataElement GetDataElement(ushort group, ushort element, int dataOffsetOverride)
        {
            if (_items == null || dataOffsetOverride < 0 || dataOffsetOverride >= _items.Count)
                return null;
            return _items[dataOffsetOverride].GetDataElement(group, element);
        }

        internal bool Save(BinaryWriter bw)
        {
            if (bw == null)
                return false;
            // The buffer is sized from TotalLength, and only the bytes SaveToArray reports as used
            // are written.
            byte[] bytes = new byte[TotalLength];
            int used = 0;
            if (!SaveToArray(ref bytes, ref used))
                return false;
            bw.Write(bytes, 0, used);
            return true;
        }

        internal bool SaveToArray(ref byte[] array, ref int usedBytes)
        {
            // Group and element are each written as a 16-bit value, cast to short.
            DICOM.ExpandArray(ref array, ref usedBytes, (short)GroupTag);
            DICOM.ExpandArray(ref array, ref usedBytes, (short)Tag);
            // For an undefined length this is -1, whose 32-bit form has every bit set.
            int length = Length;
            // Implicit: a 32-bit length follows the tag, with no VR.
            if (Implicit)
                DICOM.ExpandArray(ref array, ref usedBytes, length);
            else
            {
                DICOM.ExpandArray(ref array, ref usedBytes, _vr);
                if (IsLongVR)
                {
                    // Long VRs take two reserved zero bytes, then a 32-bit length.
                    DICOM.ExpandArray(ref array, ref usedBytes, (short)0);
                    DICOM.ExpandArray(ref array, ref usedBytes, length);
                }
                else
                {
                    // A short VR's length must fit 16 bits; a longer one fails the save rather
                    // than being cut.
                    if (length > ushort.MaxValue)
                        return false;
                    // The unchecked cast keeps lengths from 32768 to 65535 from throwing; the bits
                    // still carry the unsigned value.
                    DICOM.ExpandArray(ref array, ref usedBytes, unchecked((short)length));
                }
            }
            if (_items != null)
            {
                foreach (Item item in _items)
                    if (!item.SaveToArray(ref array, ref usedBytes))
                        return false;
            }
            else if (_image != null)
            {
                if (!_image.SaveToArray(ref array, ref usedBytes))
                    return false;
            }
            else if (_data.Length > 0)
                DICOM.ExpandArray(ref array, ref usedBytes, _data);
            // The closing delimiter is the sequence delimitation tag plus a zero length, the 8
            // bytes counted in TotalLength.
            if (_undefinedLength)
            {
                DICOM.ExpandArray(ref array, ref usedBytes, DICOM.CSequenceDelimitationTag);
                DICOM.ExpandArray(ref array, ref usedBytes, 0);
            }
            return true;
        }

        internal bool SaveToXML(ref XmlDocument xmlDocument, XmlNode parent)
        {
            if (xmlDocument == null || parent == null)
                return false;
            XmlElement node = (XmlElement)parent.AppendChild(xmlDocument.CreateElement("DataElement"));
            XML.SetAttribute(node, "Group", DICOM.IntToHex(GroupTag, 2));
            XML.SetAttribute(node, "Tag", DICOM.IntToHex(Tag, 2));
            XML.SetAttribute(node, "VR", _vr);
            XML.SetAttribute(node, "AccessName", AccessName);
            // A sequence writes one child node per item and no Value attribute.
            if (_items != null)
            {
                foreach (Item item in _items)
                    if (!item.SaveToXML(ref xmlDocument, node))
                        return false;
                return true;
            }
            object value = Value;
            Array array = value as Array;
            // Scalars are written as invariant text and byte arrays only by their count, such as
            // "Array of 512 bytes". Other arrays are written as backslash-joined values.
            string text = array == null ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : value is byte[] ? "Array of " + array.Length + " bytes"
                : string.Join("\\", Array.ConvertAll(Values(value), v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            XML.SetAttribute(node, "Value", text);
            return true;
        }
    }
}
