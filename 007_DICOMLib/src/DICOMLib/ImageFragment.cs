using System;
using System.IO;
using System.Xml;

namespace DICOMLib
{
    //**************************************************************************
    /// <summary>
    /// Provides read and write access to one image fragment. 
    /// </summary>
    //**************************************************************************
    public class ImageFragment
    {
        #region Private members
        private IDICOMDataSource _dataSource;
        private readonly bool _undefinedLength;

        //**********************************************************************
        /// <summary>
        /// Returns the size of the fragment including the header.
        /// </summary>
        //**********************************************************************
        public int TotalLength
        {
            get
            {
                // In undefined-length mode an 8-byte item header is added, made of a 4-byte tag
                // and a 4-byte length. For example, a 100-byte value gives 108.
                return ((_undefinedLength) ? 8 : 0) + Length;
            }
        }


        //**********************************************************************
        /// <summary>
        /// Returns the lenght of the image fragment.
        /// </summary>
        //**********************************************************************
        public int Length
        {
            get
            {
                // A null value, or a value that is not one-dimensional, counts as length 0.
                int returnValue = ((Util.SafeArrayRank(Value) == 1) ? Value.Length : 0);
                return (returnValue);
            }
        }


        //**********************************************************************
        /// <summary>
        /// Backing field of the image value.
        /// </summary>
        //**********************************************************************
        private byte[] _value;

        //**********************************************************************
        /// <summary>
        /// Gets or sets the image value.
        /// </summary>
        //**********************************************************************
        public byte[] Value
        {
            get => _value;
            set => _value = value;
        }


        //**********************************************************************
        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        //**********************************************************************
        internal IDICOMDataSource DataSource
        {
            get
            {
                return (_dataSource);
            }
            set
            {
                _dataSource = value;
            }
        }


        //**********************************************************************
        /// <summary>
        /// Writes the DICOM to a file.
        /// </summary>
        /// 
        /// <param name="bw">Open file/stream to write.</param>
        /// <returns>true if the DICOM fragment is successfully written to disk.</returns>
        /// 
        /// <remarks>This function could be made public if it is required.</remarks>
        //**********************************************************************
        internal bool Save(BinaryWriter bw)
        {
            if (bw == null)
            {
                return (false);
            }

            int length = Length;

            // Save the DICOM image header (the location of image data)
            if (_undefinedLength)
            {
                // This writes as a little-endian Int32, so the bytes on disk are FE FF 00 E0, the
                // group FFFE followed by the element E000.
                bw.Write(DICOM.CItemTag); // Item tag (FFFE,E000)
                // The item length is taken once before writing, so the header matches the data
                // that follows.
                bw.Write(length);
            }

            // Save the image data
            if (Util.SafeArrayRank(Value) == 1)
            {
                // With no value, only the header is written, with length 0, and the call still
                // reports success.
                bw.Write(Value);
            }
            return true;
        }


        //**********************************************************************
        /// <summary>
        /// Writes the DICOM file to a byte array
        /// </summary>
        /// <param name="rabytArray">Reference to the storage array.</param>
        /// <param name="rlngUsedBytes">Reference to a variable in that the new total number of bytes in the array is stored.</param>
        /// <returns>true if the DICOM fragment is successfully written to disk.</returns>
        /// 
        /// <remarks>This function could be made public if it is required.</remarks>
        //**********************************************************************
        internal bool SaveToArray(ref byte[] rabytArray, ref int rlngUsedBytes)
        {
            // Save the DICOM image header (the location of image data)
            if (_undefinedLength)
            {
                // This writes the same item header as Save, so the stream and array outputs stay
                // byte-identical.
                DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, DICOM.CItemTag); // Item tag (FFFE,E000)
                DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, Length);
            }

            // Save the image data
            if (Util.SafeArrayRank(Value) == 1)
            {
                DICOM.ExpandArray(ref rabytArray, ref rlngUsedBytes, Value);
            }
            return true;
        }


        //**********************************************************************
        /// <summary>
        /// Stores the DICOM information to an XmlDocument.
        /// </summary>
        /// <param name="rxmlDICOM">Pointer the the XML document where the information needs to be stored.</param>
        /// <param name="rxmlParent">Pointer to the node in that the image information needs to be saved/added.</param>
        /// <returns>true if the operation was successful.</returns>
        //**********************************************************************
        internal bool SaveToXML(ref XmlDocument rxmlDICOM, XmlNode rxmlParent)
        {
            if (rxmlDICOM == null) return (false);
            if (rxmlParent == null) return (false);

            XmlNode rxmlAsset = rxmlParent.AppendChild(rxmlDICOM.CreateElement("ImageFragment"));
            if (rxmlAsset == null) return (false);
            if (Util.SafeArrayRank(Value) != 1)
            {
                XML.SetAttribute((XmlElement)rxmlAsset, "Value", "");
            }
            else
            {
                // This records only the element count, not the bytes, so the XML form cannot
                // restore the fragment.
                XML.SetAttribute((XmlElement)rxmlAsset, "Value", "Array of " + Value.Length + "elements");
            }
            return (true);
        }


        //**********************************************************************
        /// <summary>
        /// Sets the image fragment.
        /// </summary>
        /// 
        /// <param name="fragment">Image fragment.</param>
        /// <returns>true if the image fragment is set successfully.</returns>
        //**********************************************************************
        public bool SetFragment(byte[] fragment)
        {
            if (Util.SafeArrayRank(fragment) != 1)
            {
                return (false);
            }

            // The array is stored by reference, so later changes by the caller show through Value.
            this.Value = fragment;
            return (true);
        }


        //**********************************************************************
        /// <summary>
        /// Extracts the image data for an image.
        /// </summary>
        /// <param name="rabytArray">Array containing the dicom file.</param>
        /// <param name="firstByte">Location of first fragment byte.</param>
        /// <param name="lastByte">Location of last fragment byte.</param>
        /// <returns>true if the DICOM could be read.</returns>
        //**********************************************************************
        public bool LoadFromArray(ref byte[] rabytArray, int firstByte, int lastByte)
        {
            // Check if the array is 1D
            if (Util.SafeArrayRank(rabytArray) != 1)
            {
                return (false);
            }

            // Check if the sizes are ok
            if (firstByte > rabytArray.Length || lastByte > rabytArray.Length)
            {
                return (false);
            }

            // Create the new array and fill it
            Value = new byte[lastByte - firstByte + 1];
            Buffer.BlockCopy(rabytArray, firstByte, Value, 0, lastByte - firstByte + 1);

            return (true);
        }


        //**********************************************************************
        /// <summary>
        /// Creates a new dataset.
        /// </summary>
        /// 
        /// <param name="undefinedLength">Specifies if undefined length tags will be used.</param>
        //**********************************************************************
        public ImageFragment(bool undefinedLength)
        {
            // The header mode is fixed at construction and decides whether Save, SaveToArray and
            // TotalLength include the 8-byte item header.
            _undefinedLength = undefinedLength;
        }

        #endregion
    }
}
