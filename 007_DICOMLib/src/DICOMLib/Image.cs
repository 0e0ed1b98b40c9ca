/*
 * Holds an image value as an ordered list of ImageFragment objects. LoadFromArray parses
 * encapsulated items from a byte array and appends one fragment per item. The Value setter
 * replaces the list with a single fragment, and the Value getter concatenates the fragment bytes.
 * Save, SaveToArray and SaveToXML hand each fragment in list order to its own writer and stop at
 * the first failure.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DICOMLib
{
    public class Image
    {
        /// <summary>
        /// Item tag (FFFE,E000) as a little-endian Int32 with the group in the low 16 bits, which
        /// is how LoadFromArray reads each tag.
        /// </summary>
        private const int ITEM_TAG = unchecked((int)0xE000FFFE);
        /// <summary>
        /// Sequence delimitation tag (FFFE,E0DD) in the same layout; meeting it ends parsing with
        /// success.
        /// </summary>
        private const int SEQ_DELI_TAG = unchecked((int)0xE0DDFFFE);

        private List<ImageFragment> _fragments = new List<ImageFragment>();
        /// <summary>
        /// Set by the Value setter and LoadFromArray; while true, the Value getter rebuilds
        /// _valueProvided from the fragments.
        /// </summary>
        private bool _refreshValue = true;
        private byte[] _valueProvided;
        private IDICOMDataSource _dataSource;
        private bool _undefinedLength;

      
        public Image(bool undefinedLength)
        {
            _undefinedLength = undefinedLength;
        }

        public int TotalLength
        {
            get
            {
                int length = 0;
                for (int i = 0; i < _fragments.Count; i++)
                {
					length += _fragments[i].TotalLength;
                }

                return length;
            }
        }

        public int Length
        {
            get
            {
                int length = 0;
                return length;
            }
        }

		/// <summary>
		/// The getter joins every fragment's Length bytes, in list order, into one buffer sized by
		/// the sum of those Lengths. The setter replaces all fragments with a single fragment holding the given
		/// bytes.
		/// </summary>
		public byte[] Value
        {
            get
            {
                if (_refreshValue)
                {
                    int length = 0;
                    // The buffer is sized from the sum of fragment Lengths, matching how each copy
                    // below advances by the fragment's Length.
                    int size = 0;
                    for (int i = 0; i < _fragments.Count; i++) size += _fragments[i].Length;
                    _valueProvided = new byte[size];

                    for (int i = 0; i < _fragments.Count; i++)
                    {
                        // Copies only the first Length bytes of each fragment's Value; for
                        // example, fragments of Length 4 and 6 land at offsets 0 and 4 of a
                        // 10-byte buffer.
                        Buffer.BlockCopy(_fragments[i].Value, 0, _valueProvided, length, _fragments[i].Length);
                        length += _fragments[i].Length;
                    }
                }
                return _valueProvided;   
            }
            set
            {
                // A new list replaces the old one, so any previously loaded fragments are dropped.
                _fragments = new List<ImageFragment>();
                ImageFragment fragment = new ImageFragment(_undefinedLength);
                fragment.Value = value;
                
                _fragments.Add(fragment);
                _refreshValue = true;
            }
        }

        internal IDICOMDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        internal bool Save(System.IO.BinaryWriter bw)
        {
		    if( bw == null ) return false;

            // Fragments written before a failing one remain in the stream.
            foreach (ImageFragment fragment in _fragments)
            {
                if (!fragment.Save(bw)) return false;
            }
            return true;
        }

        internal bool SaveToArray(ref byte[] rabytArray, ref int rlngUsedBytes)
        {
			if( Util.SafeArrayRank( rabytArray ) != 1 )
            {
                return false;
            }

            foreach (ImageFragment fragment in _fragments)
            {
                if (!fragment.SaveToArray(ref rabytArray, ref rlngUsedBytes))
                {
                    return false;
                }
            }
            return true;
        }

        internal bool SaveToXML(ref XmlDocument rxmlDICOM, XmlNode rxmlParent)
        {
            if (rxmlDICOM == null) return false;
            if (rxmlParent == null) return false;

            XmlNode xmlItemNode = rxmlParent.AppendChild(rxmlDICOM.CreateElement("Image"));
            if (xmlItemNode == null) return false;

            foreach (ImageFragment fragment in _fragments)
            {
                if (!fragment.SaveToXML(ref rxmlDICOM, xmlItemNode)) return false;
            }
            return true;
        }

        public bool SetImage(byte[] image)
        {
            return true;
        }

        public bool LoadFromArray(byte[] rabytArray, int firstByte, int lastByte)
        {
			if( Util.SafeArrayRank( rabytArray ) != 1 )
            {
                return false;
            }

            int itemLength;
            int totalReadBytes = 0;

            // Each item takes an 8-byte header (4-byte tag, 4-byte length) plus its data; an item
            // at i = 100 with length 6 has data at 108..113, and the next tag is read at 114.
            for (int i = firstByte; i < lastByte; i += 8 + itemLength)
            {
                // Stops before reading a tag past the array end; a negative firstByte also fails
                // here.
                if (i < 0 || rabytArray.Length - i < 4)
                {
                    return false;
                }

                int groupElement = BitConverter.ToInt32(rabytArray, i);

                if (groupElement == ITEM_TAG)
                {
                    if (rabytArray.Length - i < 8)
                    {
                        return false;
                    }

                    itemLength = BitConverter.ToInt32(rabytArray, i + 4);

                    // The long arithmetic keeps i + 8 from overflowing, so a length running past
                    // the array end is rejected.
                    if (itemLength < 0 || (long)itemLength > (long)rabytArray.Length - ((long)i + 8))
                    {
                        return false;
                    }

                    if( itemLength <= 0 && System.Diagnostics.Debugger.IsAttached )
                        System.Diagnostics.Debugger.Break();

                    totalReadBytes += 8 + itemLength;

                    // Fragments are appended to any already present, so a second load adds to the
                    // first.
                    ImageFragment fragment = new ImageFragment(_undefinedLength);
                    // The last index is inclusive, hence the -1; a zero-length item gives the
                    // range i+8 to i+7.
                    fragment.LoadFromArray(ref rabytArray, i + 8, i + 8 + itemLength - 1);
                    _fragments.Add(fragment);
                }
                else if (groupElement == SEQ_DELI_TAG)
                {
                    // Fragments parsed before the delimiter stay in the list.
                    return true;
                }
                else
                {
                    // Any other tag aborts the parse, while fragments already added stay in the
                    // list.
                    return false;
                }
            }
            _refreshValue = true;
            return true;
        }
    }
}
