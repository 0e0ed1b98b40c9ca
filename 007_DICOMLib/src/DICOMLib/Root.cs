using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DICOMLib
{
    /// <summary>
    /// A DICOM data set as the study managers keep their headers: groups of elements in tag order,
    /// read from a header buffer up to a stop group and written as a 128-byte preamble, "DICM" and
    /// the groups, padded with a (6999,0010) OB element to exactly HeaderSize bytes. Pixel data
    /// added with AddImage follows the header as (PixelDataGroupTag,0010): OW frames one after the
    /// other, or encapsulated OB frames behind an offset table.
    /// </summary>
    public class Root : DICOM
    {
        private const ushort PixelDataTag = 0x0010;
        private const int PreambleLength = 128;

        private readonly SortedList _groups = new SortedList();
        private readonly List<byte[]> _images = new List<byte[]>();
        private string _imageVR = "OB";

        public event ParseHeaderDelegate ParseHeader;

        public Root()
        {
            InitDriver();
            PixelDataGroupTag = 0x7FE0;
        }

        /// <summary>Size the header is padded to; 0 writes it unpadded.</summary>
        public int HeaderSize { get; set; }

        public Group Group(ushort groupID)
        {
            return (Group)_groups[IntToHex(groupID, 2)];
        }

        private Group AddGroup(ushort groupID)
        {
            string accessName;
            ushort mask;
            if (!GetGroupDefinition(groupID, out accessName, out mask))
                return null;
            Group group = new Group(PixelDataGroupTag) { Tag = groupID, AccessName = accessName, Mask = mask };
            _groups.Add(IntToHex(groupID, 2), group);
            return group;
        }

        public void RemoveGroup(ushort groupID)
        {
            _groups.Remove(IntToHex(groupID, 2));
        }

        public bool SetDataElement(ushort group, ushort element, object obj)
        {
            return SetDataElement(group, element, obj, "", 0, 0);
        }

        /// <summary>Creates or replaces an element; dataSize -1 gives an undefined length (vr "SQ": an empty sequence).</summary>
        public bool SetDataElement(ushort group, ushort element, object obj, string vr, int dataSize, int dataOffsetOverride)
        {
            Group objGroup = Group(group) ?? AddGroup(group);
            if (objGroup == null)
                return false;
            objGroup.RemoveDataElement(element);
            return objGroup.AddDataElement(element, obj, vr, dataSize) != null;
        }

        public DataElement GetDataElement(ushort group, ushort element)
        {
            Group objGroup = Group(group);
            return objGroup == null ? null : objGroup.DataElement(element);
        }

        /// <summary>
        /// Reads the elements of a header buffer (with or without preamble) until the first element
        /// of group nStopTag or higher, whose offset goes to ndxStopTag, or until the buffer ends
        /// (then ndxStopTag is where reading ended). Fails when not even one element can be read.
        /// Raises ParseHeader once per group read.
        /// </summary>
        public bool LoadFromArray(byte[] header, out bool bResult, out bool bNeedToSwitchEndian, ushort nStopTag, out int ndxStopTag)
        {
            bResult = false;
            bNeedToSwitchEndian = false;
            ndxStopTag = 0;
            _groups.Clear();
            if (header == null)
                return false;
            int pos = 0;
            if (header.Length >= PreambleLength + 4 && Encoding.ASCII.GetString(header, PreambleLength, 4) == "DICM")
                pos = PreambleLength + 4;
            bool any = false;
            while (pos + 8 <= header.Length)
            {
                ushort groupID = BitConverter.ToUInt16(header, pos);
                if (nStopTag != 0 && groupID >= nStopTag)
                    break;
                DataElement element = new DataElement(PixelDataGroupTag);
                int next = pos;
                bool loaded;
                try
                {
                    loaded = element.LoadFromArray(ref header, ref next);
                }
                catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
                {
                    loaded = false;
                }
                if (!loaded)
                {
                    if (!any)
                        return false;
                    break;
                }
                Group group = Group(groupID) ?? AddGroup(groupID);
                if (group == null)
                    return false;
                if (element.Tag == 0)
                    group.SaveGroupLength = true;
                else
                {
                    group.RemoveDataElement(element.Tag);
                    group.DataElements.Add(IntToHex(element.Tag, 2), element);
                }
                any = true;
                pos = next;
            }
            if (!any)
                return false;
            ndxStopTag = pos;
            int number = 0;
            foreach (Group group in _groups.Values)
            {
                number++;
                if (ParseHeader != null)
                    ParseHeader(group.Tag, group.AccessName, number, _groups.Count);
            }
            bResult = true;
            return true;
        }

        /// <summary>The header as written: preamble, groups, padding to HeaderSize; null when it does not fit.</summary>
        private byte[] HeaderBytes()
        {
            byte[] buffer = new byte[HeaderSize > 0 ? HeaderSize : 1024];
            int used = PreambleLength;
            ExpandArray(ref buffer, ref used, "DICM");
            foreach (Group group in _groups.Values)
            {
                if (!group.SaveToArray(ref buffer, ref used))
                    return null;
            }
            if (HeaderSize > 0)
            {
                int padding = HeaderSize - used - 12;
                if (padding < 0)
                    return null;
                ExpandArray(ref buffer, ref used, GetEmptyOBElement(padding));
            }
            Array.Resize(ref buffer, used);
            return buffer;
        }

        private void WritePixelData(BinaryWriter writer)
        {
            if (_images.Count == 0)
                return;
            writer.Write(PixelDataGroupTag);
            writer.Write(PixelDataTag);
            writer.Write(Encoding.ASCII.GetBytes(_imageVR));
            writer.Write((short)0);
            if (_imageVR != "OB")
            {
                int length = 0;
                foreach (byte[] image in _images)
                    length += image.Length;
                writer.Write(length);
                foreach (byte[] image in _images)
                    writer.Write(image);
                return;
            }
            writer.Write(CUndefinedLength);
            writer.Write(CItemTag);
            writer.Write(4 * _images.Count);
            int offset = 0;
            foreach (byte[] image in _images)
            {
                writer.Write(offset);
                offset += 8 + image.Length;
            }
            foreach (byte[] image in _images)
            {
                writer.Write(CItemTag);
                writer.Write(image.Length);
                writer.Write(image);
            }
            writer.Write(CSequenceDelimitationTag);
            writer.Write(0);
        }

        /// <summary>Writes header and pixel data to a new temporary file.</summary>
        public bool SaveToTempFile(out string fileName)
        {
            fileName = Path.GetTempFileName();
            byte[] header = HeaderBytes();
            if (header == null)
                return false;
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(header);
                WritePixelData(writer);
            }
            return true;
        }

        /// <summary>Writes the header and then the given pixel element bytes to tempDestination (replacing it).</summary>
        public bool Flush(byte[] group, string tempDestination)
        {
            byte[] header = HeaderBytes();
            if (header == null || string.IsNullOrEmpty(tempDestination))
                return false;
            using (FileStream stream = File.Create(tempDestination))
            {
                stream.Write(header, 0, header.Length);
                if (group != null)
                    stream.Write(group, 0, group.Length);
            }
            return true;
        }

        /// <summary>Rewrites the first HeaderSize bytes of a file with the current header; fails if it no longer fits.</summary>
        public bool OverwriteHeader(string fileName)
        {
            if (HeaderSize <= 0)
                return false;
            byte[] header = HeaderBytes();
            if (header == null)
                return false;
            using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
                stream.Write(header, 0, header.Length);
            return true;
        }

        /// <summary>Adds an encapsulated (compressed) frame.</summary>
        public bool AddImage(byte[] sour)
        {
            return AddImage(sour, "OB", -1);
        }

        /// <summary>Adds a frame; vr "OW" keeps the frames as one native pixel element.</summary>
        public bool AddImage(byte[] sour, string vr, int dataSize)
        {
            if (sour == null || (_images.Count > 0 && vr != _imageVR))
                return false;
            _imageVR = vr;
            _images.Add(sour);
            return true;
        }

        /// <summary>
        /// The element's value as T, or defaultValue when the element is missing, empty or not
        /// convertible. Text is parsed with the invariant culture (the first of several values).
        /// </summary>
        public static T GetValueFromDataElement<T>(DataElement de, T defaultValue)
        {
            if (de == null)
                return defaultValue;
            try
            {
                object value = de.Value;
                if (value == null || (value is string && ((string)value).Trim().Length == 0))
                    return defaultValue;
                if (value is T)
                    return (T)value;
                if (typeof(T) == typeof(string))
                {
                    if (value is byte[])
                        return (T)(object)Encoding.ASCII.GetString((byte[])value).TrimEnd('\0', ' ');
                    if (value is Array)
                    {
                        List<string> parts = new List<string>();
                        foreach (object item in (Array)value)
                            parts.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
                        return (T)(object)string.Join("\\", parts);
                    }
                    return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (value is string)
                {
                    string text = ((string)value).Split('\\')[0].Trim().TrimEnd('\0');
                    value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                else if (value is Array && !(value is byte[]))
                    value = ((Array)value).GetValue(0);
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>A DT (or DA) value; defaultValue when missing or not a date (or, with limitYear, out of range).</summary>
        public static DateTime GetValueFromDataElement(DataElement de, DateTime defaultValue, bool limitYear)
        {
            DateTime? date = ParseDate(GetValueFromDataElement(de, ""), defaultValue, limitYear);
            return date ?? defaultValue;
        }

        /// <summary>A DA value; null when missing or empty, defaultValue when not a date (or, with limitYear, before 1900 or in the future).</summary>
        public static DateTime? GetNullableDateFromDataElement(DataElement de, DateTime defaultValue, bool limitYear)
        {
            return ParseDate(GetValueFromDataElement(de, ""), defaultValue, limitYear);
        }

        private static DateTime? ParseDate(string text, DateTime defaultValue, bool limitYear)
        {
            text = text.Trim();
            if (text.Length == 0)
                return null;
            DateTime date;
            if (!DateTime.TryParseExact(text, new[] { "yyyyMMddHHmmss", "yyyyMMddHHmmss.FFFFFF", "yyyyMMddHHmm", "yyyyMMdd" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return defaultValue;
            if (limitYear && (date.Year < 1900 || date > DateTime.Now))
                return defaultValue;
            return date;
        }
    }
}
