/*
 * Reads and writes a single-file CT study made of a tagged DICOM-style header followed by one
 * pixel-data element. The first item of that element is a table of 2048 frame offsets, and the
 * items after it hold the frames. Writing runs SetParameter, then WriteHeader to a temporary file,
 * WriteFrame once per frame, optional WriteCustomData, and CloseStudy to copy the result into
 * place. Reading starts with IsValid, which opens the source, loads the header into fields and
 * loads the offset table; GetFrame and LoadFrameFromFile then find frames through that table.
 * Bytes come either from a file stream or, when _externalData is set, through base-class data
 * callbacks.
 */
using System;
using System.IO;
using Quavinia.Common.Declarations;

namespace DICOMLib
{
    /// <summary>
    /// QuaviniaStudyManagerRaw class - implements the quering procedures and unification of access to the Quavinia studies. 
    /// Uses the original Quavinia format.
    /// </summary>
    public class QuaviniaStudyManagerRaw : StudyManager
    {
        /// <summary>
        /// Position of the pixel-data element as reported by the header parser. GetFrame adds the
        /// 20-byte element prefix and the 8192-byte offset table to it to reach the first frame
        /// item.
        /// </summary>
        private long _imageOffset;
        /// <summary>
        /// Number of items appended so far in write mode. It indexes the next offset-table slot in
        /// FlushBytesArray and makes WriteFrame refuse once it equals the frame count.
        /// </summary>
        private int _currentFrame;
        /// <summary>
        /// Running byte count of appended items, each counted as its data length plus 8 bytes of
        /// item tag and length. The value before an append becomes that item's table entry.
        /// </summary>
        private int _totalBytes;
        /// <summary>
        /// Frame offsets relative to the first frame item, one int per slot: 2048 slots fill 8192
        /// bytes. Slot 0 always holds 0, so a zero in any later slot marks a frame that was never
        /// written.
        /// </summary>
        private int[] _imageOffsetArray = new int[2048];
        /// <summary>
        /// Writer stream on the temporary file. The first WriteFrame call opens it and CloseStudy
        /// closes it.
        /// </summary>
        private FileStream _outStream;
        /// <summary>
        /// Reader stream on _fileName. IsValid opens it and leaves it open on success so that
        /// ValidateStudy and GetFrame can seek in it.
        /// </summary>
        private FileStream _inStream;
        /// <summary>
        /// Created together with _outStream on the first frame. FlushBytesArray and CloseStudy
        /// write through it.
        /// </summary>
        private BinaryWriter _bw;
        /// <summary>
        /// Shared by ValidateStudy and GetFrame. Each of them sets the stream position before
        /// reading, so neither depends on where the other left it.
        /// </summary>
        private BinaryReader _br;
        /// <summary>
        /// Set to true by IsValid when validation succeeds.
        /// </summary>
        private bool _isValid;

        private string _patientsFirstName = "";
        private string _patientsMiddleName = "";
        private string _patientsLastName = "";
        private string _dicomMediaStorageSOPInstanceUID = "";
        private string _dicomImplementationClassUID = "";
        /// <summary>
        /// WriteHeader writes this as the media storage class in group 0x0002, while the group
        /// 0x0008 class element takes _dicomSOPClassUID.
        /// </summary>
        private const string ENHANCED_CT_IMAGE_STORAGE = "1.2.840.10008.5.1.4.1.1.2.1";
        private const string TRANSFER_SYNTAX_UID = "1.2.840.10008.1.2.1";
        /// <summary>
        /// Group number of the pixel-data element, used when parsing the header and when building
        /// or checking the element prefix.
        /// </summary>
        private const ushort PIXEL_DATA_GROUP_TAG = 0x8101;
        /// <summary>
        /// Element number that follows the group number in the 20-byte prefix.
        /// </summary>
        private const ushort PIXEL_DATA_TAG = 0x0010;
        private string _dicomimageType = "ORIGINAL\\PRIMARY\\VOLUME\\NONE";
        private string _dicomSOPClassUID = "1.2.840.10008.5.1.4.1.1.66";
        private string _dicomSOPInstanceUID = "";
        private string _dicomAccessionNumber = "";
        private string _dicomModality = "CT";
        private string _dicomManufacturer = "Quavinia Systems&Products";
        private string _dicomInstitutionName = "";
        private string _dicomInstitutionAddress = "";
        private string _dicomStationName = "";
        private string _dicomStudyDescription = "";
        private string _dicomManufacturersModelName = "3DCT";
        /// <summary>
        /// Root that the constructor passes to DICOM.GetDICOMUID for each new UID.
        /// </summary>
        private const string QUAVINIA_UID_ROOT = "1.2.826.0.1.3680043.8.882";
        private string _dicomPixelPresentation = "MONOCHROME";
        private string _dicomVolumetricProperties = "VOLUME";
        private string _dicomVolumeBasedCalculationTechnique = "NONE";
        private string _dicomPatientsName = "";
        private string _dicomPatientsUniqueID = "";
        private string _dicomPatientsSex = "";
        private string _dicomOtherPatientIDs = "";
        private string _dicomPatientComments = "";
        private string _dicomDeviceSerialNumber = "";
        private string _dicomSoftwareVersions = "";
        private string _dicomDateofLastCalibration = "";
        private string _dicomTimeofLastCalibration = "";
        private string _dicomPatientPosition = "HFS";
        private string _dicomContentQualification = "PRODUCT";
        private string _dicomStudyInstanceUID = "";
        private string _dicomSeriesInstanceUID = "";
        private string _dicomStudyID = "";
        private int _dicomInstanceNumber = 0;
        private string _dicomFrameofReferenceUID = "";
        private string _dicomImageComments = "";
        private ushort _dicomSamplesPerPixel = 1;
        private string _dicomPhotometricInterpretation = "MONOCHROME2";
        private int _dicomNumberOfFrames = 0;
        private int _dicomDetectorRows = 0;
        private int _dicomDetectorColumns = 0;
        /// <summary>
        /// WriteHeader writes this as (0028,0034) unchanged. ReadHeader does not load it back.
        /// </summary>
        private int[] _dicomPixelAspectRatio = { 1, 1 };
        private ushort _dicomBitsAllocated = 16;
        private ushort _dicomBitsStored = 16;
        private ushort _dicomHighBit = 15;
        private ushort _dicomPixelRepresentation = 0;
        private ushort _dicomSmallestImagePixelValue = 0;
        private ushort _dicomLargestImagePixelValue = 0;
        private string _dicomBurnedInAnnotation = "NO";
        private string _dicomLossyImageCompression = "00";
        private string _dicomPresentationLUTShape = "IDENTITY";
        private double _dicomGantryDetectorTilt = 0.0;
        private double _dicomTableHeight = 0.0;
        private double _dicomRevolutionTime = 0.0;

        /// <summary>
        /// Write after construction and switched to Read by the IsValid getter. CloseStudy and
        /// OverwriteHeader branch on it, and WriteHeader saves a temporary file only in Write mode.
        /// </summary>
        private AccessMode _accessMode;
        /// <summary>
        /// Holds the parsed or pending header elements. Every header field in this class reaches
        /// the file only through its SetDataElement and save methods.
        /// </summary>
        private Root _manager;
        /// <summary>
        /// Temporary file path produced by WriteHeader in write mode. WriteFrame appends to it, and
        /// CloseStudy copies it to _fileName.
        /// </summary>
        private string _fileNameTemp;

        #region DICOM TAGS

        /// <summary>
        /// Study and content times are stored in the header as separate date and time elements,
        /// while the acquisition time is one combined element. ReadHeader and WriteHeader handle
        /// the split.
        /// </summary>
        private DateTime _dicomAcquisitionDateTime;
        private DateTime _dicomContentDateTime;
        private DateTime _dicomStudyDateTime;

        /// <summary>
        /// Null when no birth date is set. SetParameter stores only the date part of a non-null
        /// value.
        /// </summary>
        private DateTime? _dicomPatientsBirthDate;
        private double _dicomAcquisitionDuration;
        private int _dicomSeriesNumber;
        private string _dicomPositionReferenceIndicator;
        private object _dicomDimensionOrganizationSequence;
        private object _dicomDimensionIndexSequence;
        private double _dicomPixelSizeX;
        private double _dicomPixelSizeY;
        private float _dicomLossyImageCompressionRatio;

        private string _dicomLossyImageCompressionMethod;

        /// <summary>
        /// WriteHeader writes this as an undefined-length SQ element (0040,0555).
        /// </summary>
        private object _dicomAcquisitionContextSequence;
        private double _dicomVoxelSizeX;
        private double _dicomVoxelSizeY;
        private double _dicomVoxelSizeZ;
        private double _dicomDataCollectionDiameter;
        private double _dicomSingleCollimationWidth;
        private double _dicomTotalCollimationWidth;
        private double _dicomDistanceSourceToDetector;
        private double _dicomDistanceObjectToDetector;
        private int _dicomExposureTime;
        private double _dicomTubeCurrent;
        private double _dicomTubeVoltage;
        private string _dicomStudyTitle;
        private double _dicomExposure;
        private double _dicomOrbitStart;
        private double _dicomOrbitEnd;
        private double _dicomOrbitAngle;
        private double _dicomWindowCenter;
        private double _dicomWindowWidth;
        private int _dicomIgnoreEdgeLeft;
        private int _dicomIgnoreEdgeRight;
        private double _dicomWAC;
        private double _dicomCentralSlice;
        private double _dicomCubeOffsetX;
        private double _dicomCubeOffsetY;
        private double _dicomTauDetector;
        private double _dicomTauCOR;
        private int _dicomFrameTime;
        private string _dicomPerformingPhysiciansName;
        /// <summary>
        /// The three parts of each physician name are filled by ParseDICOMName on read.
        /// SetParameter joins them with ^ separators whenever one of them changes. They start as
        /// null.
        /// </summary>
        private string _performingPhysiciansFirstName;
        private string _performingPhysiciansLastName;
        private string _performingPhysiciansMiddleName;
        private string _dicomReferringPhysiciansName;
        private string _referringPhysiciansFirstName;
        private string _referringPhysiciansLastName;
        private string _referringPhysiciansMiddleName;
        private string _dicomRequestingPhysiciansName;
        private string _requestingPhysiciansFirstName;
        private string _requestingPhysiciansLastName;
        private string _requestingPhysiciansMiddleName;
        private string _dicomPerformingPhysiciansUniqueID = "";
        private string _dicomReferringPhysiciansUniqueID = "";
        private string _dicomRequestingPhysiciansUniqueID = "";

        private ushort _dicomMaxValue;
        private ushort _dicomMinValue;
        private ushort _dicomGainMaxValue;
        private ushort _dicomCutoffValue;

        private string _dicomDeviceType;
        private double _dicomCubeOffsetXUpper;
        private double _dicomCubeOffsetYUpper;
        private double _dicomCubeOffsetZUpper;
        private int _dicomTopCollimation;
        private int _dicomPaddingColCount;
        private int _dicomExtrapColCount;
        private int _dicomHUCorrection;
        private int _dicomZMax;
        private int _dicomZMin;
        private int _dicomOverheadPosition;
        private int _dicomChairPosition;
        /// <summary>
        /// One byte per frame. PrepareBadFrames sizes it to _dicomNumberOfFrames, and WriteHeader
        /// writes it only when it is non-null.
        /// </summary>
        private byte[] _dicomBadFrames;
        private string _dicomAcquisitionProtocol;
        private string _dicomNotes = "";
        private string _dicomReconstructionProtocol = "";

        #endregion
        
        /// <summary>
        /// Default class constructor
        /// </summary>
        public QuaviniaStudyManagerRaw()
            : base()
        {

            // A new instance is set up for writing. IsValid later switches it to reading.
            _accessMode = AccessMode.Write;
            // Default header size for new files. When a study is opened, ReadHeader replaces it
            // with the value stored in (0019,0009).
            _headerSize = 16384;
            _studyType = StudyType.Raw;
            // File access is the default. With _externalData set, reads and writes go through the
            // base-class data events instead of streams.
            _externalData = false;

            // The parser is configured with the same header size and pixel-data group that
            // ValidateStudy and WriteFrame rely on.
            _manager = new Root() { PixelDataGroupTag = PIXEL_DATA_GROUP_TAG, HeaderSize = _headerSize };

            // Forwards header-parse progress from the parser to this manager's own subscribers.
            _manager.ParseHeader += new ParseHeaderDelegate(_manager_ParseHeader);
            // Each UID is generated separately, so a new study gets its own media-storage,
            // implementation, SOP instance, study and series UIDs. ReadHeader overwrites them when
            // a file is opened.
            _dicomMediaStorageSOPInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
            _dicomImplementationClassUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
            _dicomSOPInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
            _dicomStudyInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
            _dicomSeriesInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
        }


        /// <summary>
        /// Processes the progress of header parsing.
        /// </summary>
        void _manager_ParseHeader(ushort groupID, string groupName, int groupNumber, int totalGroups)
        {
            // Passes the parser's progress values through unchanged via the base-class event.
            FireParseHeader(groupID, groupName, groupNumber, totalGroups);
        }



        /// <summary>
        /// Indicates if the Quavinia Study is valid.
        /// </summary>
        public override bool IsValid
        {
            // Reading this property has side effects. It switches to read mode, opens the file
            // and, on success, leaves the reader open and all header fields loaded. It must
            // therefore come before GetFrame, OverwriteHeader and a read-mode CloseStudy.
            get
            {
                // Set even when validation fails, so a later CloseStudy takes the read branch.
                _accessMode = AccessMode.Read;
                int size;
                byte[] header;
                if (!_externalData)
                {
                    
                    FileInfo fi = new FileInfo(_fileName);
                    if (!fi.Exists) return false;
                    // Files of 24596 bytes or fewer are rejected before any stream is opened.
                    if (fi.Length <= 24596) return false;

                    _inStream = File.OpenRead(_fileName);
                    _br = new BinaryReader(_inStream);

                    // ValidateStudy gets only the first 131072 bytes, or the whole file if it is
                    // shorter.
                    size = Math.Min(131072, (int)fi.Length);
                    header = _br.ReadBytes(size);
                }
                else
                { 
                    // The external source is asked for the same 131072-byte window starting at
                    // offset 0.
                    size = 131072;
                
                    // A false return from the callback ends validation; no stream exists to close
                    // on this path.
                    if (!FireGetExternalData(0, size, out header))
                    {
                        return false;
                    }
                        
                }

                // On success the reader stays open for later frame reads.
                if (ValidateStudy(header))
                {
                    _isValid = true;
                    return true;
                }

                // Only file-based streams are closed here, since the external case opened nothing.
                if (!_externalData)
                {
                    _br.Close();
                    _inStream.Close();
                }
            
                return false;
            }
        }


        /// <summary>
        /// Loads the header and checks the private tags and the frame offset table of the study.
        /// </summary>
        /// <param name="header">Bytes of the study header.</param>
        /// <returns>Returns false if the study doesn't have the expected format.</returns>
        private bool ValidateStudy(byte[] header)
        {
            // Parses the header bytes. imageOffset comes back as the position of the pixel-data
            // element, and every later frame offset is built on it.
            bool isHeaderLoaded = _manager.LoadFromArray(header, out bool result, out bool needToSwitchEndian, PIXEL_DATA_GROUP_TAG, out int imageOffset);
            if (!isHeaderLoaded)
            {
                return false;
            }

            // Saved for GetFrame, which works from this position long after validation.
            _imageOffset = imageOffset;
            _manager.RemoveGroup(0x6999);
            // ReadHeader must run before the size fields below, because those are copied from the
            // fields it fills.
            ReadHeader();
            // Copies frame count and frame geometry into the base-class fields that ReadCustomData
            // uses. The Z pixel size is set to 0.
            _numberOfImages = _dicomNumberOfFrames;
            _imageSizeX = _dicomDetectorColumns;
            _imageSizeY = _dicomDetectorRows;
            _imagePixelSizeX = _dicomPixelSizeX;
            _imagePixelSizeY = _dicomPixelSizeY;
            _imagePixelSizeZ = 0.0;
            // The table is cleared before it is refilled, so any failed check below leaves an
            // all-zero table.
            _imageOffsetArray = new int[2048];
            DataElement de = _manager.GetDataElement(0x0019, 0x0010);
            // The private creator (0019,0010) must hold the label that WriteHeader writes, after
            // TrimEnd with a null array strips trailing whitespace. A missing element or a
            // different label fails validation.
            if (de == null || de.Value.ToString().TrimEnd((char[])null) != "QUAVINIA ACQUISITION PARAMETERS") return false;
            // The 20 bytes at the element must match the prefix that WriteFrame builds: group and
            // element tags of 2 bytes each, a fixed 4-byte field, an undefined length, an item tag
            // and an item length of 8192. The 8192 bytes that follow are the offset table.
            if (!_externalData)
            {
                // BinaryReader reads little-endian values, the same order in which BinaryWriter
                // stores the table entries in FlushBytesArray.
                _br.BaseStream.Position = imageOffset;
                if (_br.ReadUInt16() != PIXEL_DATA_GROUP_TAG) return false;
                if (_br.ReadUInt16() != PIXEL_DATA_TAG) return false;
                if (_br.ReadInt32() != 0x0000424F) return false;
                if (_br.ReadInt32() != DICOM.CUndefinedLength) return false;
                if (_br.ReadInt32() != DICOM.CItemTag) return false;
                if (_br.ReadInt32() != 8192) return false;
                // 8192 bytes fill exactly the 2048 ints of the table.
                Buffer.BlockCopy(_br.ReadBytes(8192), 0, _imageOffsetArray, 0, 8192);
            }
            else
            {
                // The external path requests the prefix and the table in one 8212-byte call. It
                // then checks the same fields by their byte positions 0, 2, 4, 8, 12 and 16.
                if (!FireGetExternalData(imageOffset, 20 + 8192, out header)) return false;
                if (BitConverter.ToUInt16(header, 0) != PIXEL_DATA_GROUP_TAG) return false;
                if (BitConverter.ToUInt16(header, 2) != PIXEL_DATA_TAG) return false;
                if (BitConverter.ToInt32(header, 4) != 0x0000424F) return false;
                if (BitConverter.ToInt32(header, 8) != DICOM.CUndefinedLength) return false;
                if (BitConverter.ToInt32(header, 12) != DICOM.CItemTag) return false;
                if (BitConverter.ToInt32(header, 16) != 8192) return false;
                // The table starts right after the 20-byte prefix in the returned buffer.
                Buffer.BlockCopy(header, 20, _imageOffsetArray, 0, 8192);
            }
            return true;
        }


        /// <summary>
        /// Copies each header element into its field, or uses the given default when the element is
        /// missing. UID strings have NUL padding trimmed at both ends. It must run after the header
        /// is loaded into _manager. Its order matters at the end, because PrepareBadFrames sizes
        /// its result from the frame count read earlier.
        /// </summary>
        void ReadHeader()
        {
            _dicomMediaStorageSOPInstanceUID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0002, 0x0003), "").Trim('\0');
            _dicomImplementationClassUID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0002, 0x0012), "").Trim('\0');
            _dicomSOPInstanceUID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0018), "").Trim('\0');
            // When the element is missing, the acquisition time falls back to the current clock
            // time. It is also the fallback for the study and content times below.
            _dicomAcquisitionDateTime = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x002A), DateTime.Now, false);

            // The date and time are read as two elements and concatenated, and the acquisition
            // time is used only when both are empty. Otherwise the result must match
            // yyyyMMddHHmmss exactly, 14 characters. A missing half or fractional seconds make
            // ParseExact throw a FormatException.
            string dateTimeExt = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0020), "") + Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0030), "");
            _dicomStudyDateTime = dateTimeExt == "" ? _dicomAcquisitionDateTime : DateTime.ParseExact(dateTimeExt, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture); ;
            // The content time follows the same rule, using (0008,0023) and (0008,0033).
            dateTimeExt = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0023), "") + Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0033), "");
            _dicomContentDateTime = dateTimeExt == "" ? _dicomAcquisitionDateTime : DateTime.ParseExact(dateTimeExt, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);






            // Plain string elements default to empty text when absent.
            _dicomAccessionNumber = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0050), "");
            _dicomManufacturer = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0070), "");
            _dicomInstitutionName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0080), "");
            _dicomInstitutionAddress = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0081), "");
            _dicomReferringPhysiciansName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x0090), "");
            // ParseDICOMName splits the ^-separated person name into its parts. SetParameter
            // rebuilds the same form as Last^First^Middle.
            ParseDICOMName(_dicomReferringPhysiciansName, out _referringPhysiciansFirstName, out _referringPhysiciansLastName, out _referringPhysiciansMiddleName);
            _dicomStationName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x1010), "");
            _dicomStudyDescription = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x1030), "");
            _dicomPerformingPhysiciansName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x1050), "");
            ParseDICOMName(_dicomPerformingPhysiciansName, out _performingPhysiciansFirstName, out _performingPhysiciansLastName, out _performingPhysiciansMiddleName);
            _dicomManufacturersModelName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0008, 0x1090), "");
            // The patient name is split the same way as the physician names.
            _dicomPatientsName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0010, 0x0010), "");
            ParseDICOMName(_dicomPatientsName, out _patientsFirstName, out _patientsLastName, out _patientsMiddleName);
            _dicomPatientsUniqueID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0010, 0x0020), "");
            // The birth date is read through the nullable helper into a nullable field.
            _dicomPatientsBirthDate = Root.GetNullableDateFromDataElement(_manager.GetDataElement(0x0010, 0x0030), new DateTime(2000, 1, 1), true);
            _dicomPatientsSex = Root.GetValueFromDataElement(_manager.GetDataElement(0x0010, 0x0040), "");
            _dicomOtherPatientIDs = Root.GetValueFromDataElement(_manager.GetDataElement(0x0010, 0x1000), "");
            _dicomPatientComments = Root.GetValueFromDataElement(_manager.GetDataElement(0x0010, 0x4000), "");
            _dicomDeviceSerialNumber = Root.GetValueFromDataElement(_manager.GetDataElement(0x0018, 0x1000), "");
            _dicomSoftwareVersions = Root.GetValueFromDataElement(_manager.GetDataElement(0x0018, 0x1020), "");
            _dicomDateofLastCalibration = Root.GetValueFromDataElement(_manager.GetDataElement(0x0018, 0x1200), "");
            _dicomTimeofLastCalibration = Root.GetValueFromDataElement(_manager.GetDataElement(0x0018, 0x1201), "");
            _dicomPatientPosition = Root.GetValueFromDataElement(_manager.GetDataElement(0x0018, 0x5100), "");
            // Numeric elements fall back to 0 of the matching type when absent.
            _dicomAcquisitionDuration = Root.GetValueFromDataElement(_manager.GetDataElement(0x0018, 0x9073), 0.0);
            // The study and series UIDs replace the ones generated in the constructor, so a
            // rewritten header keeps the opened study's identity.
            _dicomStudyInstanceUID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0020, 0x000D), "").Trim('\0');
            _dicomSeriesInstanceUID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0020, 0x000E), "").Trim('\0');
            _dicomFrameofReferenceUID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0020, 0x0052), "").Trim('\0');
            _dicomRequestingPhysiciansName = Root.GetValueFromDataElement(_manager.GetDataElement(0x0032, 0x1032), "");
            ParseDICOMName(_dicomRequestingPhysiciansName, out _requestingPhysiciansFirstName, out _requestingPhysiciansLastName, out _requestingPhysiciansMiddleName);


            // Header size comes from the private element that WriteHeader writes. If the element
            // is absent the value becomes 0, and OverwriteHeader then refuses to run.
            _headerSize = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x0009), 0);
            // Study type and compression method are stored as strings and converted back here. An
            // unrecognized study type is treated as Raw.
            _studyType = ConvertStudyType(Convert.ToString(Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x0011), "0")));
            if (_studyType == StudyType.Unknown) _studyType = StudyType.Raw;
            _compressionMethod = Compression.ConvertCompressionMethod(Convert.ToString(Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x0012), "0")));
            _dicomStudyTitle = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x0013), "");
            _dicomDeviceType = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x0020), "");
            // These three values define the frame count and frame size. LoadFrameFromFile returns
            // false when any of them is 0.
            _dicomNumberOfFrames = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1001), 0);
            _dicomDetectorRows = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1002), 0);
            _dicomDetectorColumns = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1003), 0);
            // Pixel sizes are taken from the private elements, not from (0028,0030).
            _dicomPixelSizeX = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1004), 0.0);
            _dicomPixelSizeY = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1005), 0.0);
            _dicomSmallestImagePixelValue = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1006), (ushort)0);
            _dicomLargestImagePixelValue = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1007), (ushort)0);
            _dicomWAC = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1008), 0.0);
            _dicomCentralSlice = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1009), 0.0);
            _dicomFrameTime = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1010), 0);
            _dicomDistanceSourceToDetector = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1020), 0.0);
            _dicomDistanceObjectToDetector = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1021), 0.0);
            _dicomDataCollectionDiameter = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1022), 0.0);
            _dicomGantryDetectorTilt = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1023), 0.0);
            _dicomTableHeight = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1024), 0.0);
            _dicomRevolutionTime = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1026), 0.0);
            _dicomSingleCollimationWidth = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1027), 0.0);
            _dicomTotalCollimationWidth = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1028), 0.0);
            _dicomExposureTime = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1030), 0);
            _dicomTubeCurrent = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1031), 0.0);
            _dicomTubeVoltage = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1032), 0.0);
            _dicomExposure = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1033), 0.0);
            _dicomWindowCenter = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1050), 0.0);
            _dicomWindowWidth = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1051), 0.0);
            _dicomOrbitStart = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1060), 0.0);
            _dicomOrbitAngle = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1061), 0.0);
            _dicomOrbitEnd = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1062), 0.0);
            _dicomIgnoreEdgeLeft = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1071), 0);
            _dicomIgnoreEdgeRight = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1072), 0);
            _dicomCubeOffsetX = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1081), 0.0);
            _dicomCubeOffsetY = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1082), 0.0);
            _dicomTauDetector = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1083), 0.0);
            _dicomTauCOR = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1084), 0.0);


            // Physician IDs are kept in the private group because the standard person-name
            // elements hold only names.
            _dicomPerformingPhysiciansUniqueID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1110), "");
            _dicomReferringPhysiciansUniqueID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1111), "");
            _dicomRequestingPhysiciansUniqueID = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1112), "");
            _dicomAcquisitionProtocol = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1120), "");
            _dicomReconstructionProtocol = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1121), "");



            // Value limits are read as ushort, the same type that SetParameter converts to.
            _dicomMaxValue = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1130), (ushort)0);
            _dicomMinValue = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1131), (ushort)0);
            _dicomGainMaxValue = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1132), (ushort)0);
            _dicomCutoffValue = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1135), (ushort)0);
            // Cephalometric movement and the upper frame count go into base-class fields rather
            // than private ones.
            _cephalometricMovement = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1200), 0.0f);
            _numberOfImagesUpper = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1201), 0);
            _dicomCubeOffsetXUpper = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1215), 0.0);
            _dicomCubeOffsetYUpper = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1216), 0.0);
            _dicomCubeOffsetZUpper = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1217), 0.0);
            _dicomTopCollimation = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1220), 0);
            _dicomPaddingColCount = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1221), 0);
            _dicomExtrapColCount = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1222), 0);
            _dicomHUCorrection = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1225), 0);
            _dicomZMin = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1230), 0);
            _dicomZMax = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1231), 0);
            _dicomOverheadPosition = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1260), 0);
            _dicomChairPosition = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1261), 0);
            _dicomNotes = Root.GetValueFromDataElement(_manager.GetDataElement(0x0019, 0x1300), "");
            // Runs last because it needs _dicomNumberOfFrames. The result always has exactly one
            // byte per frame.
            _dicomBadFrames = PrepareBadFrames(_manager.GetDataElement(0x0019, 0x1400));

        }



        /// <summary>
        /// Returns the boxed field for the requested parameter. Cases that only break, and any
        /// parameter not listed, return null. Callers must handle null and cast to the field's own
        /// type, for example int for frame counts, double for sizes and ushort for MaxValue.
        /// </summary>
        public override object GetParameter(StudyParameter parameter)
        {
            object value = null;

            switch (parameter)
            {
               

                case StudyParameter.AcquisitionDateTime:
                    value = _dicomAcquisitionDateTime;
                    break;
                case StudyParameter.ContentDateTime:
                    value = _dicomContentDateTime;
                    break;
                case StudyParameter.StudyDateTime:
                    value = _dicomStudyDateTime;
                    break;
                case StudyParameter.AcquisitionProtocol:
                    value = _dicomAcquisitionProtocol;
                    break;
                // Returned as the StudyType enum, not as the string stored in the header.
                case StudyParameter.StudyType:
                    value = _studyType;
                    break;
                case StudyParameter.NumberOfFrames:
                    value = _dicomNumberOfFrames;
                    break;
                case StudyParameter.FrameSizeX:
                    value = _dicomDetectorColumns;
                    break;
                case StudyParameter.FrameSizeY:
                    value = _dicomDetectorRows;
                    break;
                case StudyParameter.PixelSizeX:
                    value = _dicomPixelSizeX;
                    break;
                case StudyParameter.PixelSizeY:
                    value = _dicomPixelSizeY;
                    break;

                case StudyParameter.PatientsUniqueID:
                    value = _dicomPatientsUniqueID;
                    break;
                case StudyParameter.PatientsFirstName:
                    value = _patientsFirstName;
                    break;
                case StudyParameter.PatientsLastName:
                    value = _patientsLastName;
                    break;
                case StudyParameter.PatientsMiddleName:
                    value = _patientsMiddleName;
                    break;
                // May be null when no birth date is known.
                case StudyParameter.PatientsBirthDate:
                    value = _dicomPatientsBirthDate;
                    break;
                case StudyParameter.PatientsSex:
                    value = _dicomPatientsSex;
                    break;
                case StudyParameter.FrameTime:
                    value = _dicomFrameTime;
                    break;

                // Cases like this one assign nothing, so the caller receives null.
                case StudyParameter.ZMax:
                    break;
                case StudyParameter.ZMin:
                    break;
                case StudyParameter.CubeSizeX:
                    break;
                case StudyParameter.CubeSizeY:
                    break;
                case StudyParameter.CubeSizeZ:
                    break;
                case StudyParameter.ReconstructionDiameter:
                    break;
                case StudyParameter.CentralSlice:
                    value = _dicomCentralSlice;
                    break;
                case StudyParameter.VoxelSizeZ:
                    break;
                case StudyParameter.SourceToDetectorDistance:
                    value = _dicomDistanceSourceToDetector;
                    break;
                case StudyParameter.ObjectToDetectorDistance:
                    value = _dicomDistanceObjectToDetector;
                    break;
                case StudyParameter.TauDetector:
                    value = _dicomTauDetector;

                    break;
                case StudyParameter.TauCenterOfRotation:
                    value = _dicomTauCOR;
                    break;
                case StudyParameter.CubeOffsetXUpper:
                    value = _dicomCubeOffsetXUpper;
                    break;
                case StudyParameter.CubeOffsetYUpper:
                    value = _dicomCubeOffsetYUpper;
                    break;
                case StudyParameter.CubeOffsetZUpper:
                    value = _dicomCubeOffsetZUpper;
                    break;
                case StudyParameter.MaxValue:
                    value = _dicomMaxValue;
                    break;
                case StudyParameter.MinValue:
                    value = _dicomMinValue;
                    break;
                case StudyParameter.GainMaxValue:
                    value = _dicomGainMaxValue;
                    break;
                case StudyParameter.Exposure:
                    value = _dicomExposure;
                    break;
                case StudyParameter.TubeCurrent:
                    value = _dicomTubeCurrent;
                    break;
                case StudyParameter.TubeVoltage:
                    value = _dicomTubeVoltage;

                    break;
                case StudyParameter.CubeOffsetX:
                    break;
                case StudyParameter.CubeOffsetY:
                    break;
                // Returned as the CompressionMethod enum.
                case StudyParameter.CompressionMethod:
                    value = _compressionMethod;
                    break;
                case StudyParameter.CompRatio:
                    break;
                case StudyParameter.WAC:
                    value = _dicomWAC;
                    break;
                case StudyParameter.Notes:
                    value = _dicomNotes;
                    break;
                case StudyParameter.ParentStudyID:
                    break;

                case StudyParameter.StudyTitle:
                    value = _dicomStudyTitle;
                    break;
                case StudyParameter.StudyLocation:
                    break;
                case StudyParameter.ProductID:
                    break;
                case StudyParameter.SoftwareVersion:
                    value = _dicomSoftwareVersions;
                    break;
                case StudyParameter.CutoffValue:
                    value = _dicomCutoffValue;
                    break;
                case StudyParameter.ManufacturersModelName:
                    value = _dicomManufacturersModelName;
                    break;
                case StudyParameter.DeviceSerialNumber:
                    value = _dicomDeviceSerialNumber;
                    break;
                case StudyParameter.StationName:
                    value = _dicomStationName;
                    break;
                case StudyParameter.StudyDescription:
                    value = _dicomStudyDescription;
                    break;
                case StudyParameter.OtherPatientsID:
                    value = _dicomOtherPatientIDs;
                    break;

                case StudyParameter.PerformingPhysiciansUniqueID:
                    value = _dicomPerformingPhysiciansUniqueID;
                    break;
                case StudyParameter.PerformingPhysiciansFirstName:
                    value = _performingPhysiciansFirstName;
                    break;
                case StudyParameter.PerformingPhysiciansLastName:
                    value = _performingPhysiciansLastName;
                    break;
                case StudyParameter.PerformingPhysiciansMiddleName:
                    value = _performingPhysiciansMiddleName;
                    break;
                case StudyParameter.ReferringPhysiciansUniqueID:
                    value = _dicomReferringPhysiciansUniqueID;
                    break;
                case StudyParameter.ReferringPhysiciansFirstName:
                    value = _referringPhysiciansFirstName;
                    break;
                case StudyParameter.ReferringPhysiciansLastName:
                    value = _referringPhysiciansLastName;
                    break;
                case StudyParameter.ReferringPhysiciansMiddleName:
                    value = _referringPhysiciansMiddleName;
                    break;
                case StudyParameter.RequestingPhysiciansUniqueID:
                    value = _dicomRequestingPhysiciansUniqueID;
                    break;
                case StudyParameter.RequestingPhysiciansFirstName:
                    value = _requestingPhysiciansFirstName;
                    break;
                case StudyParameter.RequestingPhysiciansLastName:
                    value = _requestingPhysiciansLastName;
                    break;
                case StudyParameter.RequestingPhysiciansMiddleName:
                    value = _requestingPhysiciansMiddleName;
                    break;
                case StudyParameter.ExposureTime:
                    value = _dicomExposureTime;
                    break;
                case StudyParameter.DeviceType:
                    value = _dicomDeviceType;
                    break;
                case StudyParameter.CollimationTop:
                    value = _dicomTopCollimation;
                    break;
                case StudyParameter.AccessionNumber:
                    break;
                case StudyParameter.OrbitStart:
                    value = _dicomOrbitStart;
                    break;
                case StudyParameter.OrbitEnd:
                    value = _dicomOrbitEnd;
                    break;
                case StudyParameter.OrbitAngle:
                    value = _dicomOrbitAngle;
                    break;
                case StudyParameter.IgnoreEdgeRight:
                    value = _dicomIgnoreEdgeRight;
                    break;
                case StudyParameter.IgnoreEdgeLeft:
                    value = _dicomIgnoreEdgeLeft;
                    break;
                case StudyParameter.InstitutionName:
                    value = _dicomInstitutionName;
                    break;
                case StudyParameter.PaddingColCount:
                    value = _dicomPaddingColCount;
                    break;
                case StudyParameter.ExtrapColCount:
                    value = _dicomExtrapColCount;
                    break;
                case StudyParameter.HUCorrection:
                    value = _dicomHUCorrection;
                    break;
                case StudyParameter.ReconstructionProtocol:
                    value = _dicomReconstructionProtocol;
                    break;
                case StudyParameter.CephalometricMovement:
                    value = _cephalometricMovement;
                    break;
                case StudyParameter.NumberOfFramesUpper:
                    value = _numberOfImagesUpper;
                    break;
                case StudyParameter.OverheadPosition:
                    value = _dicomOverheadPosition;
                    break;
                case StudyParameter.ChairPosition:
                    value = _dicomChairPosition;
                    break;
                // Returns the array itself. Changes made by the caller therefore alter what
                // WriteHeader later writes.
                case StudyParameter.BadFrames:
                    value = _dicomBadFrames;
                    break;
            }

            return value;
        }



        /// <summary>
        /// Converts the boxed value with Convert and stores it. Unlisted parameters and the empty
        /// cases are ignored without error. A value of the wrong kind makes Convert throw. Null
        /// becomes empty text for strings, 0 for numbers and DateTime.MinValue for dates, except
        /// for the birth date, which keeps null.
        /// </summary>
        public override void SetParameter(StudyParameter parameter, object value)
        {
            switch (parameter)
            {
                // The value is turned into a string first, the same form that WriteHeader stores
                // and ReadHeader converts back.
                case StudyParameter.StudyType:
                    _studyType = ConvertStudyType(Convert.ToString(value));
                    break;
                case StudyParameter.AcquisitionDateTime:
                    _dicomAcquisitionDateTime = Convert.ToDateTime(value);
                    break;
                case StudyParameter.AcquisitionProtocol:
                    _dicomAcquisitionProtocol = Convert.ToString(value);
                    break;
                case StudyParameter.ContentDateTime:
                    _dicomContentDateTime = Convert.ToDateTime(value);
                    break;
                case StudyParameter.StudyDateTime:
                    _dicomStudyDateTime = Convert.ToDateTime(value);
                    break;
                case StudyParameter.InstitutionName:
                    _dicomInstitutionName = Convert.ToString(value);
                    break;
                case StudyParameter.InstitutionAddress:
                    _dicomInstitutionAddress = Convert.ToString(value);
                    break;
                case StudyParameter.StationName:
                    _dicomStationName = Convert.ToString(value);
                    break;
                case StudyParameter.StudyDescription:
                    _dicomStudyDescription = Convert.ToString(value);
                    break;
                // Each name part updates its own field and then rebuilds the full name as
                // Last^First^Middle. For example, last A, first B and an empty middle give A^B^.
                case StudyParameter.PatientsFirstName:
                    _patientsFirstName = Convert.ToString(value);
                    _dicomPatientsName = _patientsLastName + "^" + _patientsFirstName + "^" + _patientsMiddleName;
                    break;
                case StudyParameter.PatientsLastName:
                    _patientsLastName = Convert.ToString(value);
                    _dicomPatientsName = _patientsLastName + "^" + _patientsFirstName + "^" + _patientsMiddleName;
                    break;
                case StudyParameter.PatientsMiddleName:
                    _patientsMiddleName = Convert.ToString(value);
                    _dicomPatientsName = _patientsLastName + "^" + _patientsFirstName + "^" + _patientsMiddleName;
                    break;
                case StudyParameter.PatientsUniqueID:
                    _dicomPatientsUniqueID = Convert.ToString(value);
                    break;
                case StudyParameter.PatientsBirthDate:
                    // Null clears the birth date. Any other value keeps only its date part and
                    // drops the time of day.
                    _dicomPatientsBirthDate = value == null ? null : (DateTime?)Convert.ToDateTime(value).Date;
                    break;
                case StudyParameter.PatientsSex:
                    _dicomPatientsSex = Convert.ToString(value);
                    break;
                case StudyParameter.OtherPatientsID:
                    _dicomOtherPatientIDs = Convert.ToString(value);
                    break;
                case StudyParameter.PatientComments:
                    _dicomPatientComments = Convert.ToString(value);
                    break;
                case StudyParameter.DeviceSerialNumber:
                    _dicomDeviceSerialNumber = Convert.ToString(value);
                    break;
                case StudyParameter.LastCalibrationDate:
                    _dicomDateofLastCalibration = Convert.ToString(value);
                    break;
                case StudyParameter.LastCalibrationTime:
                    _dicomTimeofLastCalibration = Convert.ToString(value);
                    break;
                case StudyParameter.AcquisitionDuration:
                    _dicomAcquisitionDuration = Convert.ToDouble(value);
                    break;
                case StudyParameter.StudyID:
                    _dicomStudyID = Convert.ToString(value);
                    break;
                case StudyParameter.SeriesNumber:
                    _dicomSeriesNumber = Convert.ToInt32(value);
                    break;
                case StudyParameter.InstanceNumber:
                    _dicomInstanceNumber = Convert.ToInt32(value);
                    break;
                case StudyParameter.ImageComments:
                    _dicomImageComments = Convert.ToString(value);
                    break;
                // Set the frame count before BadFrames and before writing frames, since both
                // WriteFrame and PrepareBadFrames depend on it.
                case StudyParameter.NumberOfFrames:
                    _dicomNumberOfFrames = Convert.ToInt32(value);
                    break;
                case StudyParameter.FrameSizeX:
                    _dicomDetectorColumns = Convert.ToInt32(value);
                    break;
                case StudyParameter.FrameSizeY:
                    _dicomDetectorRows = Convert.ToInt32(value);
                    break;
                case StudyParameter.PixelSizeX:
                    _dicomPixelSizeX = Convert.ToDouble(value);
                    break;
                case StudyParameter.PixelSizeY:
                    _dicomPixelSizeY = Convert.ToDouble(value);
                    // Setting the Y pixel size also sets the single collimation width to the same
                    // value, which WriteHeader writes to (0019,1027).
                    _dicomSingleCollimationWidth = _dicomPixelSizeY;
                    break;
                case StudyParameter.VoxelSizeX:
                    break;
                case StudyParameter.VoxelSizeY:
                    break;
                case StudyParameter.VoxelSizeZ:
                    break;
                case StudyParameter.DataCollectionDiameter:
                    _dicomDataCollectionDiameter = Convert.ToDouble(value);
                    break;
                case StudyParameter.RevolutionTime:
                    _dicomRevolutionTime = Convert.ToDouble(value);
                    break;
                case StudyParameter.CubeSizeX:
                    break;
                case StudyParameter.CubeSizeY:
                    break;

                case StudyParameter.SourceToDetectorDistance:
                    _dicomDistanceSourceToDetector = Convert.ToDouble(value);
                    break;
                case StudyParameter.ObjectToDetectorDistance:
                    _dicomDistanceObjectToDetector = Convert.ToDouble(value);
                    break;
                case StudyParameter.ReconstructionDiameter:
                    break;
                case StudyParameter.ExposureTime:
                    _dicomExposureTime = Convert.ToInt32(value);
                    break;
                case StudyParameter.TubeCurrent:
                    _dicomTubeCurrent = Convert.ToDouble(value);
                    break;
                case StudyParameter.TubeVoltage:
                    _dicomTubeVoltage = Convert.ToDouble(value);
                    break;
                case StudyParameter.Exposure:
                    _dicomExposure = Convert.ToDouble(value);
                    break;
                case StudyParameter.WindowCenter:
                    _dicomWindowCenter = Convert.ToDouble(value);
                    break;
                case StudyParameter.WindowWidth:
                    _dicomWindowWidth = Convert.ToDouble(value);
                    break;
                case StudyParameter.FrameTime:
                    _dicomFrameTime = Convert.ToInt32(value);
                    break;
                case StudyParameter.ZMax:
                    break;
                case StudyParameter.ZMin:
                    break;
                case StudyParameter.CentralSlice:
                    _dicomCentralSlice = Convert.ToDouble(value);
                    break;
                case StudyParameter.TauDetector:
                    _dicomTauDetector = Convert.ToDouble(value);
                    break;
                case StudyParameter.TauCenterOfRotation:
                    _dicomTauCOR = Convert.ToDouble(value);
                    break;
                case StudyParameter.MaxValue:
                    _dicomMaxValue = Convert.ToUInt16(value);
                    break;
                case StudyParameter.MinValue:
                    _dicomMinValue = Convert.ToUInt16(value);
                    break;
                case StudyParameter.GainMaxValue:
                    _dicomGainMaxValue = Convert.ToUInt16(value);
                    break;
                case StudyParameter.CubeOffsetX:
                    break;
                case StudyParameter.CubeOffsetY:
                    break;
                case StudyParameter.CompressionMethod:
                    // The string form is parsed by Compression.ConvertCompressionMethod, the same
                    // conversion ReadHeader applies to the stored value.
                    _compressionMethod = Compression.ConvertCompressionMethod(Convert.ToString(value));
                    break;
                case StudyParameter.CompRatio:
                    break;
                case StudyParameter.WAC:
                    _dicomWAC = Convert.ToDouble(value);
                    break;
                case StudyParameter.Notes:
                    _dicomNotes = Convert.ToString(value);
                    break;
                case StudyParameter.ParentStudyID:
                    break;
                case StudyParameter.StudyTitle:
                    _dicomStudyTitle = Convert.ToString(value);
                    break;
                case StudyParameter.StudyLocation:
                    break;
                case StudyParameter.ProductID:
                    break;
                case StudyParameter.SoftwareVersion:
                    _dicomSoftwareVersions = Convert.ToString(value);
                    break;
                case StudyParameter.CutoffValue:
                    _dicomCutoffValue = Convert.ToUInt16(value);
                    break;
                case StudyParameter.ManufacturersModelName:
                    _dicomManufacturersModelName = Convert.ToString(value);
                    break;
                case StudyParameter.PerformingPhysiciansUniqueID:
                    _dicomPerformingPhysiciansUniqueID = Convert.ToString(value);
                    break;
                // The physician name parts start as null, and string concatenation treats null as
                // empty. Setting only a first name B therefore gives ^B^.
                case StudyParameter.PerformingPhysiciansFirstName:
                    _performingPhysiciansFirstName = Convert.ToString(value);
                    _dicomPerformingPhysiciansName = _performingPhysiciansLastName + "^" + _performingPhysiciansFirstName + "^" + _performingPhysiciansMiddleName;
                    break;
                case StudyParameter.PerformingPhysiciansLastName:
                    _performingPhysiciansLastName = Convert.ToString(value);
                    _dicomPerformingPhysiciansName = _performingPhysiciansLastName + "^" + _performingPhysiciansFirstName + "^" + _performingPhysiciansMiddleName;
                    break;
                case StudyParameter.PerformingPhysiciansMiddleName:
                    _performingPhysiciansMiddleName = Convert.ToString(value);
                    _dicomPerformingPhysiciansName = _performingPhysiciansLastName + "^" + _performingPhysiciansFirstName + "^" + _performingPhysiciansMiddleName;
                    break;
                case StudyParameter.ReferringPhysiciansUniqueID:
                    _dicomReferringPhysiciansUniqueID = Convert.ToString(value);
                    break;
                case StudyParameter.ReferringPhysiciansFirstName:
                    _referringPhysiciansFirstName = Convert.ToString(value);
                    _dicomReferringPhysiciansName = _referringPhysiciansLastName + "^" + _referringPhysiciansFirstName + "^" + _referringPhysiciansMiddleName;
                    break;
                case StudyParameter.ReferringPhysiciansLastName:
                    _referringPhysiciansLastName = Convert.ToString(value);
                    _dicomReferringPhysiciansName = _referringPhysiciansLastName + "^" + _referringPhysiciansFirstName + "^" + _referringPhysiciansMiddleName;
                    break;
                case StudyParameter.ReferringPhysiciansMiddleName:
                    _referringPhysiciansMiddleName = Convert.ToString(value);
                    _dicomReferringPhysiciansName = _referringPhysiciansLastName + "^" + _referringPhysiciansFirstName + "^" + _referringPhysiciansMiddleName;
                    break;
                case StudyParameter.RequestingPhysiciansUniqueID:
                    _dicomRequestingPhysiciansUniqueID = Convert.ToString(value);
                    break;
                case StudyParameter.RequestingPhysiciansFirstName:
                    _requestingPhysiciansFirstName = Convert.ToString(value);
                    _dicomRequestingPhysiciansName = _requestingPhysiciansLastName + "^" + _requestingPhysiciansFirstName + "^" + _requestingPhysiciansMiddleName;
                    break;
                case StudyParameter.RequestingPhysiciansLastName:
                    _requestingPhysiciansLastName = Convert.ToString(value);
                    _dicomRequestingPhysiciansName = _requestingPhysiciansLastName + "^" + _requestingPhysiciansFirstName + "^" + _requestingPhysiciansMiddleName;
                    break;
                case StudyParameter.RequestingPhysiciansMiddleName:
                    _requestingPhysiciansMiddleName = Convert.ToString(value);
                    _dicomRequestingPhysiciansName = _requestingPhysiciansLastName + "^" + _requestingPhysiciansFirstName + "^" + _requestingPhysiciansMiddleName;
                    break;
                case StudyParameter.DeviceType:
                    _dicomDeviceType = Convert.ToString(value);
                    break;
                case StudyParameter.CollimationTop:
                    _dicomTopCollimation = Convert.ToInt32(value);
                    break;
                case StudyParameter.AccessionNumber:
                    break;
                case StudyParameter.OrbitStart:
                    _dicomOrbitStart = Convert.ToDouble(value);
                    break;
                case StudyParameter.OrbitEnd:
                    _dicomOrbitEnd = Convert.ToDouble(value);
                    break;
                case StudyParameter.OrbitAngle:
                    _dicomOrbitAngle = Convert.ToDouble(value);
                    break;
                case StudyParameter.IgnoreEdgeRight:
                    _dicomIgnoreEdgeRight = Convert.ToInt32(value);
                    break;
                case StudyParameter.IgnoreEdgeLeft:
                    _dicomIgnoreEdgeLeft = Convert.ToInt32(value);
                    break;
                case StudyParameter.PaddingColCount:
                    _dicomPaddingColCount = Convert.ToInt32(value);
                    break;
                case StudyParameter.ExtrapColCount:
                    _dicomExtrapColCount = Convert.ToInt32(value);
                    break;
                case StudyParameter.HUCorrection:
                    _dicomHUCorrection = Convert.ToInt32(value);
                    break;
                case StudyParameter.ReconstructionProtocol:
                    _dicomReconstructionProtocol = Convert.ToString(value);
                    break;
                case StudyParameter.CephalometricMovement:
                    _cephalometricMovement = Convert.ToSingle(value);
                    break;
                case StudyParameter.NumberOfFramesUpper:
                    _numberOfImagesUpper = Convert.ToInt32(value);
                    break;
                case StudyParameter.CubeOffsetXUpper:
                    _dicomCubeOffsetXUpper = Convert.ToDouble(value);
                    break;
                case StudyParameter.CubeOffsetYUpper:
                    _dicomCubeOffsetYUpper = Convert.ToDouble(value);
                    break;
                case StudyParameter.CubeOffsetZUpper:
                    _dicomCubeOffsetZUpper = Convert.ToDouble(value);
                    break;
                case StudyParameter.OverheadPosition:
                    _dicomOverheadPosition = Convert.ToInt32(value);
                    break;
                case StudyParameter.ChairPosition:
                    _dicomChairPosition = Convert.ToInt32(value);
                    break;
                // Any value that is not a byte array of exactly the current frame count is
                // replaced by a zeroed array of that count.
                case StudyParameter.BadFrames:
                    _dicomBadFrames = PrepareBadFrames(value);
                    break;
            }

        }




        /// <summary>
        /// Saves the main parameters of the study temporarily in separate file.
        /// </summary>
        /// <returns></returns>
        public override bool WriteHeader()
        {
            // Pushes every field into the header elements. In write mode it then saves the header
            // to a new temporary file; in read mode it only updates _manager so that
            // OverwriteHeader can write it back. (0002,0001) gets a fixed two-byte value.
            _manager.SetDataElement(0x0002, 0x0001, new byte[] { 0, 1 }); //File Meta Information Group Length
            _manager.SetDataElement(0x0002, 0x0002, ENHANCED_CT_IMAGE_STORAGE);
            // This is the media storage instance UID; ReadHeader reads it back with NUL trimming.
            _manager.SetDataElement(0x0002, 0x0003, _dicomMediaStorageSOPInstanceUID);
            _manager.SetDataElement(0x0002, 0x0010, TRANSFER_SYNTAX_UID);
            _manager.SetDataElement(0x0002, 0x0012, _dicomImplementationClassUID);
            _manager.SetDataElement(0x0002, 0x0013, "3DCT");


            _manager.SetDataElement(0x0008, 0x0016, _dicomSOPClassUID);
            _manager.SetDataElement(0x0008, 0x0018, _dicomSOPInstanceUID);
            // Study and content times are split into date and time parts. ReadHeader concatenates
            // these parts and parses them as yyyyMMddHHmmss, so the parts produced here must fit
            // that pattern together.
            var dtContentAcq = ConvertDateTimeToDICOMFormatStruct(_dicomContentDateTime);
            var dtStudyAcq = ConvertDateTimeToDICOMFormatStruct(_dicomStudyDateTime);
            _manager.SetDataElement(0x0008, 0x0020, dtStudyAcq.DatePart);
            _manager.SetDataElement(0x0008, 0x0023, dtContentAcq.DatePart);
            // The acquisition time is written as one combined element.
            _manager.SetDataElement(0x0008, 0x002a, ConvertDateTimeToDICOMFormat(_dicomAcquisitionDateTime));
            _manager.SetDataElement(0x0008, 0x0030, dtStudyAcq.TimePart);
            _manager.SetDataElement(0x0008, 0x0033, dtContentAcq.TimePart);
            
            _manager.SetDataElement(0x0008, 0x0050, _dicomAccessionNumber);
            _manager.SetDataElement(0x0008, 0x0060, _dicomModality);
            _manager.SetDataElement(0x0008, 0x0070, _dicomManufacturer);
            _manager.SetDataElement(0x0008, 0x0080, _dicomInstitutionName);
            _manager.SetDataElement(0x0008, 0x0081, _dicomInstitutionAddress);
            _manager.SetDataElement(0x0008, 0x0090, _dicomReferringPhysiciansName);
            _manager.SetDataElement(0x0008, 0x1010, _dicomStationName);
            _manager.SetDataElement(0x0008, 0x1030, _dicomStudyDescription);
            _manager.SetDataElement(0x0008, 0x1050, _dicomPerformingPhysiciansName);
            _manager.SetDataElement(0x0008, 0x1090, _dicomManufacturersModelName);

            _manager.SetDataElement(0x0010, 0x0010, _dicomPatientsName);
            _manager.SetDataElement(0x0010, 0x0020, _dicomPatientsUniqueID);
            _manager.SetDataElement(0x0010, 0x0030, ConvertDateToDICOMFormat(_dicomPatientsBirthDate));
            _manager.SetDataElement(0x0010, 0x0040, _dicomPatientsSex);
            _manager.SetDataElement(0x0010, 0x1000, _dicomOtherPatientIDs);
            _manager.SetDataElement(0x0010, 0x4000, _dicomPatientComments);

            
            // Tube voltage goes both to (0018,0060) and to the private (0019,1032) below.
            // ReadHeader loads it only from the private one.
            _manager.SetDataElement(0x0018, 0x0060, _dicomTubeVoltage);
            _manager.SetDataElement(0x0018, 0x1020, _dicomSoftwareVersions);

            _manager.SetDataElement(0x0018, 0x1000, _dicomDeviceSerialNumber);
            _manager.SetDataElement(0x0018, 0x1200, _dicomDateofLastCalibration);
            _manager.SetDataElement(0x0018, 0x1201, _dicomTimeofLastCalibration);
            // Exposure time, tube current and exposure are also written twice, here and in group
            // 0x0019, and read back only from the private group.
            _manager.SetDataElement(0x0018, 0x1150, _dicomExposureTime);
            _manager.SetDataElement(0x0018, 0x1151, _dicomTubeCurrent);
            _manager.SetDataElement(0x0018, 0x1152, _dicomExposure);
            _manager.SetDataElement(0x0018, 0x5100, _dicomPatientPosition);
            _manager.SetDataElement(0x0018, 0x9073, _dicomAcquisitionDuration);
            _manager.SetDataElement(0x0020, 0x000D, _dicomStudyInstanceUID);
            _manager.SetDataElement(0x0020, 0x000E, _dicomSeriesInstanceUID);
            _manager.SetDataElement(0x0020, 0x0010, _dicomStudyID);
            _manager.SetDataElement(0x0020, 0x0011, _dicomSeriesNumber);

            _manager.SetDataElement(0x0020, 0x0013, _dicomInstanceNumber);
            _manager.SetDataElement(0x0020, 0x4000, _dicomImageComments);

            // Samples per pixel, photometric interpretation and the bit layout come from fields
            // that keep their initial values, since SetParameter has no case for them.
            _manager.SetDataElement(0x0028, 0x0002, _dicomSamplesPerPixel);
            _manager.SetDataElement(0x0028, 0x0004, _dicomPhotometricInterpretation);
            _manager.SetDataElement(0x0028, 0x0008, _dicomNumberOfFrames);
            _manager.SetDataElement(0x0028, 0x0010, _dicomDetectorRows);
            _manager.SetDataElement(0x0028, 0x0011, _dicomDetectorColumns);
            // Pixel spacing is written as Y\X, row spacing first, the order the DICOM standard
            // uses. ReadHeader does not read it back and uses (0019,1004) and (0019,1005) instead.
            _manager.SetDataElement(0x0028, 0x0030, _dicomPixelSizeY + "\\" + _dicomPixelSizeX);
            _manager.SetDataElement(0x0028, 0x0034, _dicomPixelAspectRatio);
            _manager.SetDataElement(0x0028, 0x0100, _dicomBitsAllocated);
            _manager.SetDataElement(0x0028, 0x0101, _dicomBitsStored);
            _manager.SetDataElement(0x0028, 0x0102, _dicomHighBit);
            _manager.SetDataElement(0x0028, 0x0103, _dicomPixelRepresentation);

            _manager.SetDataElement(0x0032, 0x1032, _dicomRequestingPhysiciansName);

            // Written as an undefined-length sequence.
            _manager.SetDataElement(0x0040, 0x0555, _dicomAcquisitionContextSequence, "SQ", DICOM.CUndefinedLength, 0);


            // Private group 0x0019 holds the values that ReadHeader restores. The header size and
            // creator label written here are the ones ReadHeader and ValidateStudy check.
            _manager.SetDataElement(0x0019, 0x0009, _headerSize);
            _manager.SetDataElement(0x0019, 0x0010, "QUAVINIA ACQUISITION PARAMETERS");
            // Study type and compression method are stored as their enum names.
            _manager.SetDataElement(0x0019, 0x0011, Convert.ToString(_studyType));
            _manager.SetDataElement(0x0019, 0x0012, Convert.ToString(_compressionMethod));
            _manager.SetDataElement(0x0019, 0x0013, _dicomStudyTitle);
            _manager.SetDataElement(0x0019, 0x0020, _dicomDeviceType);
            _manager.SetDataElement(0x0019, 0x1001, _dicomNumberOfFrames);
            _manager.SetDataElement(0x0019, 0x1002, _dicomDetectorRows);
            _manager.SetDataElement(0x0019, 0x1003, _dicomDetectorColumns);
            _manager.SetDataElement(0x0019, 0x1004, _dicomPixelSizeX);
            _manager.SetDataElement(0x0019, 0x1005, _dicomPixelSizeY);
            _manager.SetDataElement(0x0019, 0x1006, _dicomSmallestImagePixelValue);
            _manager.SetDataElement(0x0019, 0x1007, _dicomLargestImagePixelValue);
            _manager.SetDataElement(0x0019, 0x1008, _dicomWAC);
            _manager.SetDataElement(0x0019, 0x1009, _dicomCentralSlice);
            _manager.SetDataElement(0x0019, 0x1010, _dicomFrameTime);
            _manager.SetDataElement(0x0019, 0x1020, _dicomDistanceSourceToDetector);
            _manager.SetDataElement(0x0019, 0x1021, _dicomDistanceObjectToDetector);
            _manager.SetDataElement(0x0019, 0x1022, _dicomDataCollectionDiameter);
            _manager.SetDataElement(0x0019, 0x1023, _dicomGantryDetectorTilt);
            _manager.SetDataElement(0x0019, 0x1024, _dicomTableHeight);
            // (0019,1025) and (0019,1041) are written as fixed values, and (0019,1040) repeats the
            // acquisition time. ReadHeader reads none of them.
            _manager.SetDataElement(0x0019, 0x1025, "CCW");
            _manager.SetDataElement(0x0019, 0x1026, _dicomRevolutionTime);
            _manager.SetDataElement(0x0019, 0x1027, _dicomSingleCollimationWidth);
            _manager.SetDataElement(0x0019, 0x1028, _dicomTotalCollimationWidth);
            _manager.SetDataElement(0x0019, 0x1030, _dicomExposureTime);
            _manager.SetDataElement(0x0019, 0x1031, _dicomTubeCurrent);
            _manager.SetDataElement(0x0019, 0x1032, _dicomTubeVoltage);
            _manager.SetDataElement(0x0019, 0x1033, _dicomExposure);
            _manager.SetDataElement(0x0019, 0x1040, ConvertDateTimeToDICOMFormat(_dicomAcquisitionDateTime));
            _manager.SetDataElement(0x0019, 0x1041, 0);
            _manager.SetDataElement(0x0019, 0x1050, _dicomWindowCenter);
            _manager.SetDataElement(0x0019, 0x1051, _dicomWindowWidth);
            _manager.SetDataElement(0x0019, 0x1060, _dicomOrbitStart);
            _manager.SetDataElement(0x0019, 0x1061, _dicomOrbitAngle);
            _manager.SetDataElement(0x0019, 0x1062, _dicomOrbitEnd);
            _manager.SetDataElement(0x0019, 0x1071, _dicomIgnoreEdgeLeft);
            _manager.SetDataElement(0x0019, 0x1072, _dicomIgnoreEdgeRight);
            _manager.SetDataElement(0x0019, 0x1081, _dicomCubeOffsetX);
            _manager.SetDataElement(0x0019, 0x1082, _dicomCubeOffsetY);
            _manager.SetDataElement(0x0019, 0x1083, _dicomTauDetector);
            _manager.SetDataElement(0x0019, 0x1084, _dicomTauCOR);
            _manager.SetDataElement(0x0019, 0x1110, _dicomPerformingPhysiciansUniqueID);
            _manager.SetDataElement(0x0019, 0x1111, _dicomReferringPhysiciansUniqueID);
            _manager.SetDataElement(0x0019, 0x1112, _dicomRequestingPhysiciansUniqueID);
            _manager.SetDataElement(0x0019, 0x1120, _dicomAcquisitionProtocol);
            _manager.SetDataElement(0x0019, 0x1121, _dicomReconstructionProtocol);
            _manager.SetDataElement(0x0019, 0x1130, _dicomMaxValue);
            _manager.SetDataElement(0x0019, 0x1131, _dicomMinValue);
            _manager.SetDataElement(0x0019, 0x1132, _dicomGainMaxValue);
            _manager.SetDataElement(0x0019, 0x1135, _dicomCutoffValue);
            _manager.SetDataElement(0x0019, 0x1200, _cephalometricMovement);
            _manager.SetDataElement(0x0019, 0x1201, _numberOfImagesUpper);
            _manager.SetDataElement(0x0019, 0x1215, _dicomCubeOffsetXUpper);
            _manager.SetDataElement(0x0019, 0x1216, _dicomCubeOffsetYUpper);
            _manager.SetDataElement(0x0019, 0x1217, _dicomCubeOffsetZUpper);
            _manager.SetDataElement(0x0019, 0x1220, _dicomTopCollimation);
            _manager.SetDataElement(0x0019, 0x1221, _dicomPaddingColCount);
            _manager.SetDataElement(0x0019, 0x1222, _dicomExtrapColCount);
            _manager.SetDataElement(0x0019, 0x1225, _dicomHUCorrection);
            _manager.SetDataElement(0x0019, 0x1230, _dicomZMin);
            _manager.SetDataElement(0x0019, 0x1231, _dicomZMax);
            _manager.SetDataElement(0x0019, 0x1260, _dicomOverheadPosition);
            _manager.SetDataElement(0x0019, 0x1261, _dicomChairPosition);
            _manager.SetDataElement(0x0019, 0x1300, _dicomNotes);
            // Bad frames are written only when present.
            if (_dicomBadFrames != null) 
                _manager.SetDataElement(0x0019, 0x1400, _dicomBadFrames);

            bool result = true;
            // Marks the study as changed so that CloseStudy copies the temporary file into place.
            _isChanged = true;
            // Only write mode creates a temporary file. WriteFrame needs its name, so WriteHeader
            // must come before the first frame.
            if (_accessMode == AccessMode.Write) result = _manager.SaveToTempFile(out _fileNameTemp);
            return result;

        }

        /// <summary>
        /// Set by WriteHeader. In write mode, CloseStudy skips all finishing work while it is
        /// false.
        /// </summary>
        bool _isChanged;

        /// <summary>
        /// Writes the frame data into a global storage file, and saves the offset pointer. 
        /// At the end of the process writes back the offset table in the header of the storage file. 
        /// </summary>
        /// <param name="frame">2-dimensional array of frame data.</param>
        /// <returns> 
        /// Returns true in case of success and writes in the storage file pixels in one of the formats: 2, 9 or 16-bit. 
        /// If an error occurs the function returns false.
        /// </returns>
        public override bool WriteFrame(ushort[,] frame)
        {
            // Stops accepting frames once the count set through NumFrames or SetParameter is
            // reached. With a count of 0, every call returns false.
            if (_currentFrame == _dicomNumberOfFrames) return false;
            byte[] buff;

            // ZLib and RLE frames are compressed. BZip2 and any other method store the pixels
            // uncompressed at 2 bytes each, so a 512 by 512 frame takes 524288 bytes.
            switch (_compressionMethod)
            {
                case CompressionMethod.ZLib:
                    Compression.CompressFrame(frame, out buff, CompressionMethod.ZLib, 20);
                    break;
                case CompressionMethod.RLE:
                    Compression.CompressFrame(frame, out buff, CompressionMethod.RLE, 20);
                    break;
                case CompressionMethod.BZip2:
                default:                    
                    buff = new byte[frame.Length * 2];
                    // Buffer.BlockCopy copies the two-dimensional array in its row-major memory
                    // order, so bytes run along the second index first.
                    Buffer.BlockCopy(frame,0,buff,0,frame.Length*2);
                    break;
            }

            // On the first frame, the pixel-data prefix with its 2048-slot offset table is
            // appended to the temporary file. Only after that is a writer opened on the file;
            // FlushBytesArray relies on this writer.
            if (_currentFrame == 0)
            {
                byte[] tmp = GetEmptyImageElement(2048, PIXEL_DATA_GROUP_TAG, PIXEL_DATA_TAG);
                // Copies the in-memory table behind the 20-byte prefix. FlushBytesArray later
                // updates each slot in the file as frames arrive.
                Buffer.BlockCopy(_imageOffsetArray, 0, tmp, 20, 8192);
                _manager.Flush(tmp, _fileNameTemp);
                // File.OpenWrite opens at position 0 without truncating, so the header and element
                // already written stay in place. FlushBytesArray seeks before every write.
                _outStream = File.OpenWrite(_fileNameTemp);
                _bw = new BinaryWriter(_outStream);
            }

            // Records the item's offset and appends the frame as one item.
            FlushBytesArray(buff);
            return true;
        }


        /// <summary>
        /// Writes additional non DICOM data in the QUAVINIA frame block. If some issues in formats occurs, returns false.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="data">Contains data of the custom parameter that needs to be written. </param>
        /// <returns> The function returns a boolean value to indicate whether the operation was successful or not.</returns>
        public override bool WriteCustomData(StudyCustomData parameter, object data)
        {
            bool result = false;
            if (data == null) return false;
            // Needs at least one written frame, because the writer exists only after the first
            // WriteFrame call.
            if (_currentFrame == 0) return false;

            switch (parameter)
            {
                // Coefficients are appended as one more item after the frames and take the next
                // offset-table slot. Written after all N frames, they become item N+1, which is
                // where ReadCustomData looks. Only float[,,] data is accepted; other types or
                // parameters return false.
                case StudyCustomData.ExtrapolationCoefficients:
                    {
                        if (data is float[, ,])
                        {
                            float[, ,] coefficients = data as float[, ,];
                            byte[] buffer = new byte[coefficients.Length * 4];
                            // Each float takes 4 bytes in the item, in the array's row-major
                            // order.
                            Buffer.BlockCopy(coefficients, 0, buffer, 0, coefficients.Length * 4);
                            
                            FlushBytesArray(buffer);
                            result = true;
                        }
                    }
                    break;
            }
            return result;
        }



        /// <summary>
        /// Reads additional non DICOM data in the QUAVINIA frame block. If some issues in formats occures, returns false.
        /// </summary>
        /// <param name="parameter">Contains the identifier of the custom parameter to be read.</param>
        /// <param name="data">An out variable in which is saved the requested data that is being read.</param>
        /// <returns>The function returns a boolean value to indicate whether the operation was successful or not. </returns>
        public override bool ReadCustomData(StudyCustomData parameter, out object data)
        {
            bool result = false;
            data = null;
            switch (parameter)
            {
                case StudyCustomData.ExtrapolationCoefficients:
                    {
                        // Reads the item that follows the last frame, number _numberOfImages + 1,
                        // which is where WriteCustomData puts it.
                        result = GetFrame(_numberOfImages + 1, out byte[] buffer);
                        if (result)
                        {
                            // The item must hold 8 floats, 32 bytes, per frame and detector row.
                            // For example, 400 frames of 256 rows need 32 * 400 * 256 = 3276800
                            // bytes. The 32L makes the product use long arithmetic.
                            if (buffer != null && _numberOfImages > 0 && _imageSizeY > 0 &&
                                buffer.Length == 32L * _numberOfImages * _imageSizeY)
                            {
                                // The shape [frames, rows, 8] fixes the layout. CopyMem gets the
                                // first element of each array by reference and a count of 4 bytes
                                // per float.
                                float[,,] coefficients = new float[_numberOfImages, _imageSizeY, 8];
                                WindowsDeclarations.CopyMem(ref coefficients[0, 0, 0], ref buffer[0], 4 * coefficients.Length);
                                data = coefficients;
                            }
                            else
                            {
                                // A size mismatch reports failure with null data, even though the
                                // item was read.
                                result = false;
                                data = null;
                            }
                        }
                    }
                    break;
            }
            return result;

        }



        /// <summary>
        /// Writes bytes array to the temporary study file.
        /// </summary>
        /// <param name="buff">Bytes array of data that needs to be saved.</param>
        private void FlushBytesArray(byte[] buff)
        {
            // Records where this item starts relative to the first frame item, both in memory and
            // in the file's table at _headerSize + 20 + 4 bytes per slot. This assumes the
            // pixel-data element begins exactly at _headerSize in the temporary file. With a first
            // item of 524288 bytes, slot 0 gets 0 and slot 1 gets 524296.
            _imageOffsetArray[_currentFrame] = _totalBytes;
            _bw.BaseStream.Position = _headerSize + 20 + (_currentFrame * 4);
            _bw.Write(_totalBytes);
            // Returns to the end of the file before appending the item tag, the data length and
            // the data.
            _bw.Seek(0, SeekOrigin.End);
            _bw.Write(DICOM.CItemTag);
            _bw.Write(buff.Length);
            _bw.Write(buff);
            // Each item reaches the file before the method returns.
            _bw.Flush();

            _currentFrame++;
            // Each item adds 8 bytes of tag and length on top of its data.
            _totalBytes += buff.Length + 8;

        }



        /// <summary>
        /// Builds the per-frame flag array from the header element. A missing element, or a value
        /// that is not a byte array, gives all zeros. A value exactly one byte longer than the
        /// frame count has its last byte dropped; for 400 frames, a 401-byte value keeps bytes 0 to
        /// 399. Any other length gives all zeros.
        /// </summary>
        private byte[] PrepareBadFrames(DataElement de)
        {
            // The length follows _dicomNumberOfFrames at call time, so a count of 0 gives an empty
            // array.
            byte[] res = new byte[_dicomNumberOfFrames];
            if (de == null) return res;
            byte[] value;
            try
            {
                // A failed cast of a non-byte value is caught and treated like a missing element.
                value = (byte[])de.Value;
            }
            catch (Exception)
            {
                return res;
            }
            if (value.Length == _dicomNumberOfFrames)
            {
                // The element's own array is used directly, without a copy.
                res = value;
            }
            else if (value.Length == _dicomNumberOfFrames + 1)
            {
                Array.Copy(value, res, _dicomNumberOfFrames);
            }
            return res;
        }

        /// <summary>
        /// Unlike the header variant, this one accepts only a byte array of exactly the frame count
        /// and returns it without copying. Null, other types and other lengths give a zeroed array
        /// sized to the current frame count.
        /// </summary>
        private byte[] PrepareBadFrames(object value)
        {
            byte[] res = new byte[_dicomNumberOfFrames];
            if (value == null) return res;
            byte[] data;
            try
            {
                data = (byte[])value;
            }
            catch (Exception)
            {
                return res;
            }
            if (data.Length != _dicomNumberOfFrames)
                return res;
            else return data;

        }



        /// <summary>
        /// Saves the temporary access files.
        /// </summary>
        /// <returns>Returns a boolean value to indicates if the operation has been finished successfully.</returns>
        public override bool CloseStudy()
        {
            // In write mode with changes, it ends the pixel-data sequence and moves the temporary
            // file to _fileName. In read mode it only closes the file reader. Write mode without a
            // WriteHeader call does nothing and returns true.
            bool result = true;
            if (_accessMode == AccessMode.Write)
            {
                if (_isChanged)
                {
                    // The sequence delimiter and its zero length are appended only if frames were
                    // written, since the first WriteFrame opens the writer.
                    if (_bw != null && _outStream != null && _outStream.CanWrite)
                    {
                        _bw.Write(DICOM.CSequenceDelimitationTag);
                        _bw.Write(0);
                        _bw.Flush();
                        _bw.Close();
                        _outStream.Close();
                    }
                    try
                    {
                        // File.Copy without overwrite throws when _fileName already exists. The
                        // catch then returns false, and the temporary file stays because the
                        // delete is skipped.
                        File.Copy(_fileNameTemp, _fileName);
                        File.Delete(_fileNameTemp);
                        result = true;

                    }
                    catch
                    {
                        result = false;
                    }
                }
            }
            else if (_accessMode == AccessMode.Read)
            {
                // External sources have no stream of their own to close.
                if (!_externalData)
                {
                    if (_br != null)
                        _br.Close();
                    if (_inStream != null)
                        _inStream.Close();
                }
            }
            return result;

        }



        /// <summary>
        /// Property that sets or reads the numbers of frames in the study collection.
        /// </summary>
        public override int NumFrames
        {
            // Backed by the same field as the NumberOfFrames parameter.
            get
            {
                return _dicomNumberOfFrames;
            }
            // Setting it before writing limits WriteFrame and sizes the bad-frame arrays.
            // ReadHeader overwrites it from the header when a study is opened.
            set
            {
                _dicomNumberOfFrames = value;
            }
        }




        /// <summary>
        /// Returns the frame whether or not loading succeeded. A failed read therefore yields the
        /// zero-filled array sized columns by rows.
        /// </summary>
        public override ushort[,] Frame(int frameNumber, SliceType vType, float thickness, double[] rotation, bool isMip)
        {
            LoadFrameFromFile(frameNumber, out ushort[,] frame, vType);
            return frame;
        }




        /// <summary>
        /// Shorthand for loading with SliceType.Frame.
        /// </summary>
        public override bool LoadFrameFromFile(int frameNumber, out ushort[,] frame)
        {
            return LoadFrameFromFile(frameNumber, out frame, SliceType.Frame);
        }




        public override bool LoadFrameFromFile(int frameNumber, out ushort[,] frame, SliceType view)
        {
            bool result = false;
            // The frame is allocated as [columns, rows] before any check, so the out array exists
            // even on failure.
            frame = new ushort[_dicomDetectorColumns, _dicomDetectorRows];
            // Nothing can be read while the frame size or frame count is 0, as is the case before
            // a study is opened.
            if (_dicomDetectorRows == 0 || _dicomDetectorColumns == 0 || _dicomNumberOfFrames == 0) return result;
            // Frame numbers are 1-based. Numbers of 0 or less pass this check, but GetFrame
            // rejects them.
            if (frameNumber > _dicomNumberOfFrames) return result;
            byte[] compressedFrame;
            if (GetFrame(frameNumber, out compressedFrame))
            {
                // UncompressFrame decodes the item bytes into frame using the study's compression
                // method. A positive return counts as success.
                int num = Compression.UncompressFrame(compressedFrame, ref frame, _compressionMethod, 20);
                result = num > 0;
            }
            return result;
        }



        /// <summary>
        /// Fetches the raw bytes of item frameNumber, counted from 1, from the file or the external
        /// callback, using the table loaded by ValidateStudy. It returns false without throwing for
        /// numbers outside 1 to 2048, for negative or unused offsets, for a missing item tag, and
        /// for a length that exceeds the data.
        /// </summary>
        public bool GetFrame(int frameNumber, out byte[] frame)
        {
            bool result = false;
            frame = null;

            if (frameNumber < 1 || frameNumber > _imageOffsetArray.Length) return result;

            int offs = _imageOffsetArray[frameNumber - 1];

            if (offs < 0) return result;
            // Slot 0 always holds 0, so 0 is valid only for the first frame. In any other slot it
            // means the slot was never filled.
            if (offs == 0 && frameNumber > 1) return result;

            // The item position is the table entry plus the element position, the 20-byte prefix
            // and the 8192-byte table. With the element at 16384 and an entry of 524296, frame 2
            // starts at 548892.
            long frameOffs = offs + _imageOffset + 20 + 8192;

            if (_externalData)
            {
                // The 8-byte item header is requested first to learn the data length, then exactly
                // that many bytes after it.
                if (!FireGetExternalData(frameOffs, 8, out byte[] tmp) || tmp == null || tmp.Length < 8) return result;
                if (BitConverter.ToInt32(tmp, 0) != DICOM.CItemTag) return result;
                int num = BitConverter.ToInt32(tmp, 4);
                if (num < 0) return result;
                if (!FireGetExternalData(frameOffs + 8, num, out frame) || frame == null || frame.Length < num) return result;
            }
            else
            {
                // The reader is reopened if it was closed, for example by OverwriteHeader or a
                // read-mode CloseStudy.
                if (_inStream == null || !_inStream.CanRead)
                {
                    _inStream = File.OpenRead(_fileName);
                    _br = new BinaryReader(_inStream);
                }
                // At least the 8-byte item header must fit in the file.
                if (frameOffs > _br.BaseStream.Length - 8) return result;
                // Position of the file pointer set to the beginning of the frame data
                _br.BaseStream.Position = frameOffs;
                // Checks if the specified by transfer syntax delimiter is in place.
                if (_br.ReadInt32() != DICOM.CItemTag) return result;
                // Reads the number of bytes in the frame of the image

                int num = _br.ReadInt32();
                // The length must fit in the rest of the file, so ReadBytes returns the whole
                // item.
                if (num < 0 || num > _br.BaseStream.Length - _br.BaseStream.Position) return result;
                frame = _br.ReadBytes(num);
            }
            return true;
        }

        /// <summary>
        /// Overwrites the _headerSize bytes of the study header file. The buffer to be written must exactly fit to available study _header. 
        /// Otherwise the operation will not be successful. Should be used to modify some of the parameters of the study _header without saving the whole image.
        /// </summary>
        /// <returns>Returns false, in case of failure.</returns>
        public override bool OverwriteHeader()
        {
            // Only an opened study can be rewritten, and only when its header size is known from
            // (0019,0009).
            if (_accessMode != AccessMode.Read) return false;
            if (_headerSize == 0) return false;
            // The stored header size is given to the parser before WriteHeader refreshes its
            // elements. In read mode, WriteHeader saves no temporary file.
            _manager.HeaderSize = _headerSize;
            WriteHeader();

            bool result;
            if (!_externalData)
            {
                // The reader is closed before the file is rewritten. GetFrame reopens it on the
                // next frame read.
                _br.Close();
                _inStream.Close();
                result = _manager.OverwriteHeader(_fileName);
            }
            else
            {
                // For external data, the header is written to a scratch file, read back in full
                // and sent to the callback at offset 0. The scratch file is deleted afterwards,
                // and a failed delete is ignored.
                string tmpfile = Path.GetTempFileName();
                result = _manager.OverwriteHeader(tmpfile);
                if (result)
                {
                    byte[] tmp = File.ReadAllBytes(tmpfile);
                    result = FireSetExternalData(0, tmp);
                    try
                    {
                        File.Delete(tmpfile);
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            return result;
        }
    }
}
