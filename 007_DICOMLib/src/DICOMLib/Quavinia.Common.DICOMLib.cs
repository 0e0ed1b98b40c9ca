/*
 * Reads and writes CT volume studies stored as one multi-frame DICOM file, connecting the
 * StudyManager API to the header model held in a Root instance (_manager). On the read path, the
 * IsValid getter loads the first 524288 header bytes from disk or through the external-data event.
 * It calls ReadHeader to copy tags into fields and checks the pixel data element to build a
 * per-frame offset table. OpenStudy then reads each frame, decompresses it into a pinned UInt16
 * array and collects the pointers that Frame passes to native slice routines. On the write path,
 * callers set values through SetParameter, call WriteHeader, feed frames to WriteFrame and finish
 * with CloseStudy, which copies a temp file to _fileName. _accessMode, set to Write by the
 * constructor and to Read by IsValid, decides which path OpenStudy, WriteHeader, OverwriteHeader
 * and CloseStudy take.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;             // BinaryReader, FileInfo
using Quavinia.Common;
using Quavinia.Common.Declarations;
using Quavinia.Common.Diagnostics;

namespace DICOMLib
{
    /// <summary>
    /// State is a flat set of fields, one per tag value: SetParameter and GetParameter map
    /// StudyParameter values onto them, ReadHeader fills them from a loaded header, and WriteHeader
    /// copies them back into _manager. Fields such as _imageSizeX, _imageSizeY, _numberOfImages,
    /// _headerSize, _cube, _cubeData and _saveImmediately are not declared here and so come from
    /// StudyManager; several must stay in step with their _dicom counterparts.
    /// </summary>
    public class QuaviniaStudyManager : StudyManager
	{
		/// <summary>
		/// Name parts are kept separately so SetParameter can rebuild _dicomPatientsName as
		/// last^first^middle after any one of them changes; ReadHeader splits the stored name back
		/// into these three through ParseDICOMName.
		/// </summary>
		private string _patientsFirstName = "";
		private string _patientsMiddleName = "";
		private string _patientsLastName = "";
		private string _dicomMediaStorageSOPInstanceUID = "";
		private string _dicomImplementationClassUID = "";
		private string _dicomIrradiationEventUID = "";

		/// <summary>
		/// A backslash separates the values of a multi-valued DICOM string; WriteHeader writes this
		/// default to (0008,0008) as it stands, and no setter in this class changes it.
		/// </summary>
		private string _dicomimageType = "ORIGINAL\\PRIMARY\\VOLUME\\NONE";
		/// <summary>
		/// Same value as ENHANCED_CT_IMAGE_STORAGE; it goes to the SOP Class UID (0008,0016), while
		/// the file meta SOP class (0002,0002) is written from the constant directly.
		/// </summary>
		private string _dicomSOPClassUID = "1.2.840.10008.5.1.4.1.1.2.1";
		private string _dicomSOPInstanceUID = "";
		private string _dicomAccessionNumber = "";
		private string _dicomModality = "CT";
		private string _dicomManufacturer = "Quavinia Systems & Products";
		private string _dicomInstitutionName = "";
		private string _dicomInstitutionAddress = "";
		private string _dicomStationName = "";
		private string _dicomStudyDescription = "";
		private string _dicomManufacturersModelName = "3DCT";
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
        /// <summary>
        /// Written to (0020,0013); it is set only through SetParameter(InstanceNumber), because
        /// ReadHeader does not read it back.
        /// </summary>
        private int _dicomInstanceNumber = 0;
		private string _dicomFrameofReferenceUID = "";
		private string _dicomImageComments = "";
		private UInt16 _dicomSamplesPerPixel = 1;
		private string _dicomPhotometricInterpretation = "MONOCHROME2";
		private int _dicomNumberOfImages = 0;
		private int _dicomImageRows = 0;
		private int _dicomImageColumns = 0;
		/// <summary>
		/// Pixel aspect ratio as two integers written to (0028,0034); {1, 1} describes square
		/// pixels.
		/// </summary>
		private int[] _dicomPixelAspectRatio = {1, 1};


		/// <summary>
		/// Bits allocated, bits stored and high bit describe full 16-bit unsigned samples (pixel
		/// representation 0), which matches the UInt16 frames that WriteFrame receives.
		/// </summary>
		private UInt16 _dicomBitsAllocated = 16;
		private UInt16 _dicomBitsStored = 16;
		private UInt16 _dicomHighBit = 15;
		private UInt16 _dicomPixelRepresentation = 0;
		private UInt16 _dicomSmallestImagePixelValue = 0;
		private UInt16 _dicomLargestImagePixelValue = 0;
		private string _dicomBurnedInAnnotation = "NO";
		private string _dicomLossyImageCompression = "00";
		private string _dicomPresentationLUTShape = "IDENTITY";

		private double _dicomGantryDetectorTilt = 0;
		private double _dicomTableHeight = 0;
		private double _dicomRevolutionTime = 0;
		private int _dicomNumberOfFrames = 0;
		private string _dicomPerformingPhysiciansUniqueID = "";
		private string _dicomReferringPhysiciansUniqueID = "";
		private string _dicomRequestingPhysiciansUniqueID = "";
		/// <summary>
		/// WriteHeader writes slope and intercept both into the pixel value transformation
		/// functional group and into private group 0x0019. A new study starts with slope 2, but
		/// ReadHeader uses 1.0 when the element is missing. The JPEG13Bit compress and decompress
		/// calls also receive the slope.
		/// </summary>
		private double _dicomRescaleSlope = 2;
		private double _dicomRescaleIntercept = -1024;
		/// <summary>
		/// Six direction cosines, row vector then column vector, written to (0020,0037) inside the
		/// shared plane orientation group and copied to private element (0019,1250).
		/// </summary>
		private string _dicomPlaneOrientationSequence = "0.00000\\-1.00000\\0.00000\\1.00000\\0.00000\\0.00000";
		private string _dicomNotes="";
		/// <summary>
		/// SOP Class UID of the DICOM Enhanced CT Image Storage class, written to (0002,0002).
		/// </summary>
		private const String ENHANCED_CT_IMAGE_STORAGE = "1.2.840.10008.5.1.4.1.1.2.1";
        /// <summary>
        /// Prefix passed to DICOM.GetDICOMUID for each UID that the constructor generates.
        /// </summary>
        private const String QUAVINIA_UID_ROOT = "1.2.826.0.1.3680043.8.882";

        /// <summary>
        /// WriteHeader writes this transfer syntax to (0002,0010) only when the compression method
        /// is JPEG13Bit. Every other method, ZLib and RLE included, gets explicit VR little endian.
        /// </summary>
        private const String TRANSFER_SYNTAX_UID_JPEG_EXTENDED =
            "1.2.840.10008.1.2.4.51";
        private const String TRANSFER_SYNTAX_UID_EXPLICIT_VR_LITTLE_ENDIAN =
            "1.2.840.10008.1.2.1";
        /// <summary>
        /// Group and element of the DICOM Pixel Data element (7FE0,0010). IsValid requires these
        /// two values at _imageOffset, and WriteFrame passes them when it flushes the empty image
        /// element.
        /// </summary>
        private const ushort PIXEL_DATA_GROUP_TAG = 0x7FE0;
        private const ushort PIXEL_DATA_TAG = 0x0010;
        /// <summary>
        /// Group holding the shared (9229) and per-frame (9230) functional groups sequences.
        /// IsValid passes it as the stop tag when loading the header, and ReadHeader takes all its
        /// values from other groups.
        /// </summary>
        private const ushort GROUP_5200_TAG = 0x5200;

        /// <summary>
        /// Header model that owns the data elements. The constructor subscribes to its ParseHeader
        /// event, and WriteHeader, OverwriteHeader, WriteFrame and CloseStudy all work through it.
        /// </summary>
        private Root _manager = null;
        private bool _isValid = false;
        /// <summary>
        /// Only WriteHeader sets this flag. CloseStudy saves and copies the temp file only when it
        /// is true, so a write-mode study closed without calling WriteHeader leaves _fileName
        /// untouched.
        /// </summary>
        private bool _isChanged = false;
		/// <summary>
		/// Path of the temp file produced by _manager.SaveToTempFile. WriteFrame appends frames to
		/// it in immediate mode, and CloseStudy copies it to _fileName and then deletes it.
		/// </summary>
		private string _fileNameTemp;
		/// <summary>
		/// The stream and writer are opened by the first immediate-mode WriteFrame and closed by
		/// CloseStudy.
		/// </summary>
		private FileStream _outStream;
        private BinaryWriter _bw;
		private DateTime _dicomAcquisitionDateTime;
		private DateTime _dicomContentDateTime;
		private DateTime _dicomStudyDateTime;
		private DateTime? _dicomPatientsBirthDate;
        private double _dicomAcquisitionDuration;
		private Int32 _dicomSeriesNumber;
		private String _dicomPositionReferenceIndicator;
		private Object _dicomDimensionOrganizationSequence;
		private Object _dicomDimensionIndexSequence;
		private Single _dicomLossyImageCompressionRatio;
		private string _dicomLossyImageCompressionMethod;
		private Object _dicomAcquisitionContextSequence;
		private Single _dicomVoxelSizeX;
		private Single _dicomVoxelSizeY;
		private Single _dicomVoxelSizeZ;
		private double _dicomDataCollectionDiameter;
		private double _dicomSingleCollimationWidth;
		private double _dicomTotalCollimationWidth;
		private double _dicomDistanceSourceToDetector;
		private double _dicomDistanceObjectToDetector;
		private double _dicomReconstructionDiameter;
		private Int32 _dicomExposureTime;
		private double _dicomTubeCurrent;
		private double _dicomTubeVoltage;
		private double _dicomExposure;
		private double _dicomWindowCenter;
		private double _dicomWindowWidth;
		private Int32 _dicomDetectorRows;
		private Int32 _dicomDetectorColumns;
		private double _dicomPixelSizeX;
		private double _dicomPixelSizeY;
		private double _dicomOrbitStart;
		private double _dicomOrbitEnd;
		private double _dicomOrbitAngle;
		private Int32 _dicomIgnoreEdgeLeft;
		private Int32 _dicomIgnoreEdgeRight;
		private double _dicomWAC;
		private double _dicomCentralSlice;
		private double _dicomCubeOffsetX;
		private double _dicomCubeOffsetY;
		private double _dicomTauDetector;
		private double _dicomTauCOR;
		private string _dicomStudyTitle;
		private Int32 _dicomFrameTime;
		private string _dicomPerformingPhysiciansName;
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
		private UInt16 _dicomMaxValue;
		private UInt16 _dicomMinValue;
		private UInt16 _dicomGainMaxValue;
		private UInt16 _dicomCutoffValue;
		private string _dicomDeviceType;
		private double _dicomCubeOffsetXUpper;
		private double _dicomCubeOffsetYUpper;
		private double _dicomCubeOffsetZUpper;
		private double _dicomUpperAngle;
		private Int32 _dicomTopCollimation;
		private Int32 _dicomPaddingColCount;
		private Int32 _dicomExtrapColCount;
		private Int32 _dicomHUCorrection;
		private Int32 _dicomZMax;
		private Int32 _dicomZMin;
		private Int32 _dicomOverheadPosition;
		private Int32 _dicomChairPosition;
		private string _dicomAcquisitionProtocol;
		private string _dicomReconstructionProtocol;
		/// <summary>
		/// Per-frame byte offsets measured from the pixel data. For raw data, frame i starts
		/// 2*i*X*Y bytes in. For compressed data the values are either read from the stored offset
		/// table in IsValid or accumulated from _totalBytes while writing.
		/// </summary>
		private Int32[] _imageOffsetArray;
		/// <summary>
		/// File position of the pixel data element; IsValid sets it to _headerSize, as read back
		/// from private element (0019,0009).
		/// </summary>
		private Int32 _imageOffset;
		/// <summary>
		/// Number of frames already written in immediate mode; the value 0 makes WriteFrame flush
		/// the header and open the streams first.
		/// </summary>
		private Int32 _currentFrame;
		/// <summary>
		/// Running byte count of the compressed items written so far. Each item counts as its data
		/// plus 8 bytes of item tag and length, and the total becomes the next frame's offset-table
		/// entry.
		/// </summary>
		private Int32 _totalBytes;
		/// <summary>
		/// Starts as Write in the constructor and is switched to Read by the IsValid getter.
		/// OpenStudy and OverwriteHeader act only in Read mode; WriteHeader's temp save and
		/// CloseStudy's save happen only in Write mode.
		/// </summary>
		private AccessMode _accessMode;

		/// <summary>
		/// Prepares a new study for writing, with a 524288-byte (512 KiB) header block, the
		/// reconstructed study type, and data on disk rather than supplied through events. Seven
		/// UIDs are generated from QUAVINIA_UID_ROOT; ReadHeader replaces each of them with the
		/// stored value when an existing file is validated.
		/// </summary>
		public QuaviniaStudyManager()
		{
			_accessMode = AccessMode.Write;
			_headerSize = 524288;
			_studyType = DICOMLib.StudyType.Reconstructed;
			_externalData = false;

			// HeaderSize gets the same 524288 that _headerSize holds; OverwriteHeader later resets
			// it to the value read from the file.
			_manager = new Root { PixelDataGroupTag = PIXEL_DATA_GROUP_TAG, HeaderSize = _headerSize };
			_manager.ParseHeader += new ParseHeaderDelegate(_manager_ParseHeader);

			_dicomMediaStorageSOPInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
			_dicomImplementationClassUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
			_dicomSOPInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
			_dicomStudyInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
			_dicomSeriesInstanceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
			_dicomFrameofReferenceUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);
			_dicomIrradiationEventUID = DICOM.GetDICOMUID(QUAVINIA_UID_ROOT);

		}

		/// <summary>
		/// Relays each header-group progress notification from _manager to this study's own
		/// ParseHeader subscribers through FireParseHeader.
		/// </summary>
		void _manager_ParseHeader(ushort groupID, string groupName, int groupNumber, int totalGroups)
		{
			// raise the ParseHeader event returned from the DICOM library
			FireParseHeader(groupID, groupName, groupNumber, totalGroups);
		}

		#region StudyManager Members
		/// <summary>
		/// Open the selected file and parse all global header;
		/// return true if study is valid
		/// </summary>
		public override bool IsValid
		{
			// As side effects, this getter switches to Read mode, fills the header fields through
			// ReadHeader and builds _imageOffsetArray, all of which OpenStudy depends on, so it
			// must run before OpenStudy. The do/while(false) block lets each failed check break
			// straight to the shared cleanup with result still false.
			get
			{
				// The mode is set before any check, so a failed validation still leaves the study
				// in Read mode.
				_accessMode = AccessMode.Read;

				// the size of the manager.GetHeaderBytes
				int iHeaderBytesSize = 524288;
				FileStream fileStream = null;
				BinaryReader reader = null;
				bool result = false;
				byte[] headerBytes;

				do
				{
					// On disk, the first iHeaderBytesSize bytes are read; BinaryReader.ReadBytes
					// returns fewer if the file is shorter. With external data, the same range is
					// requested through the GetExternalData event, and a refusal ends validation.
					if (!_externalData)
					{
						// check whether the selected file exists or not
						FileInfo fInfo = new FileInfo(_fileName);
						// A missing file returns directly, skipping the cleanup because no stream
						// exists yet.
						if (!fInfo.Exists)
							return false;

						// open the selected study for read
						fileStream = File.OpenRead(_fileName);
						reader = new BinaryReader(fileStream);

						// first header group, used to determine the header size
						headerBytes = reader.ReadBytes(iHeaderBytesSize);
					}
					else
					{
						if (!FireGetExternalData(
							offset: 0,
							length: iHeaderBytesSize,
							data: out headerBytes))
						{
							break;
						}
					}

					// check whether the dicom header is valid or not
					bool bResult;
					bool bNeedToSwitchEndian;
					int ndx;
					// Parses the header bytes into _manager up to the stop tag GROUP_5200_TAG, and
					// a false return ends validation. The endian and stop-index outputs are not
					// used afterwards.
					if (!_manager.LoadFromArray(
							header: headerBytes,
							bResult: out bResult,
							bNeedToSwitchEndian: out bNeedToSwitchEndian,
							nStopTag: GROUP_5200_TAG,
							ndxStopTag: out ndx))
					{
						break;
					}

					_manager.RemoveGroup(0x6999);

					// inspect the study header to parse all global header
					// populate the all header variables
					ReadHeader();

					// ReadHeader has just set _dicomNumberOfImages from (0028,0008). A missing
					// element reads as 0, and a zero or negative frame count makes the study
					// invalid.
					_numberOfImages = _dicomNumberOfImages;
					if (_numberOfImages <= 0)
						break;

					// The base-class pixel sizes take the voxel sizes, which ReadHeader has
					// already replaced with 0.4 when the stored value was 0.
					_imagePixelSizeX = _dicomVoxelSizeX;
					_imagePixelSizeY = _dicomVoxelSizeY;
					_imagePixelSizeZ = _dicomVoxelSizeZ;

					// start the second element is the header size,
					// Calculate imageOffset -> positionaje + group + tag = size of each image.					
					_imageOffset = _headerSize;
					// _headerSize comes from private element (0019,0009) with default 0, so a file
					// without that element fails here.
					if (_imageOffset <= 0)
						break;

					// Holds one offset per frame; whichever pixel-data layout branch below matches
					// fills it.
					_imageOffsetArray = new Int32[_numberOfImages];

					// Before seeking, the file must hold the 20-byte element-and-item prefix plus
					// 4 bytes of table per frame after _imageOffset. For 300 frames that is 524288
					// + 20 + 300*4 = 525508 bytes. The same length check applies to both layouts.
					if (!_externalData)
					{
						// check if never the array of slices went over the end of the _fileDescriptor used
						if (_imageOffset + (2 * sizeof(ushort)) + sizeof(int) + (3 * sizeof(int))
							+ (_numberOfImages * sizeof(int)) > reader.BaseStream.Length)
							break;

						// The pixel data element must start exactly at _imageOffset, with its
						// group and element read as two little-endian ushorts.
						reader.BaseStream.Position = _imageOffset;
						if (reader.ReadUInt16() != PIXEL_DATA_GROUP_TAG)
							break;

						if (reader.ReadUInt16() != PIXEL_DATA_TAG)
							break;

						// The next four bytes choose between two layouts. 0x424F is handled as an
						// undefined-length element carrying an item with the offset table; 0x574F
						// is handled as one raw block holding all frames. Any other value is
						// rejected.
						int vrField = reader.ReadInt32();
						if (vrField == 0x424F)
						{
							// After the undefined length and the item tag, the item length must
							// equal 4 bytes per frame (1200 for 300 frames). Those bytes are
							// block-copied directly into the Int32 offset table.
							if (reader.ReadInt32() != DICOM.CUndefinedLength)
								break;
							if (reader.ReadInt32() != DICOM.CItemTag)
								break;
							if (reader.ReadInt32() != (Int16)sizeof(Int32) * _numberOfImages)
								break;
							System.Buffer.BlockCopy(
								src: reader.ReadBytes((Int16)sizeof(Int32) * _numberOfImages),
								srcOffset: 0,
								dst: _imageOffsetArray,
								dstOffset: 0,
								count: (Int16)sizeof(Int32) * _numberOfImages);
						}
						else if (vrField == 0x574F)
						{
							// The element length must equal X * Y * frames * 2 bytes, since frames
							// are stored back to back with no table; for example 512*512*300*2 =
							// 157,286,400.
							if (reader.ReadInt32() != _imageSizeX * _imageSizeY * _numberOfImages * (Int16)sizeof(Int16))
								break;
							// Offsets are computed here rather than read: frame ctr starts
							// 2*ctr*X*Y bytes in, so with 512 x 512 frames, frame 3 starts at
							// 1,572,864.
							for (Int16 ctr = 0; ctr < _numberOfImages; ctr++)
								_imageOffsetArray[ctr] = 2 * ctr * _imageSizeX * _imageSizeY;
						}
						else
							break;
					}
					else
					{
						byte[] vrBytes;
						// External data repeats the same checks on byte arrays fetched through the
						// GetExternalData event, with offsets measured from the start of the
						// study. It first fetches 8 bytes for tag and layout value, then the
						// fields and table that follow.
						if (!FireGetExternalData(
							offset: _imageOffset,
							length: 2 * sizeof(ushort) + sizeof(int),
							data: out vrBytes))
						{
							break;
						}

						if (BitConverter.ToUInt16(
							vrBytes, 0) != PIXEL_DATA_GROUP_TAG)
						{
							break;
						}

						if (BitConverter.ToUInt16(
							vrBytes, 2) != PIXEL_DATA_TAG)
						{
							break;
						}

						int vrField =
							BitConverter.ToInt32(vrBytes, 4);
						if (vrField == 0x424F)
						{
							// The 12 bytes after the 8-byte prefix hold the undefined length, the
							// item tag and the table length, read at offsets 0, 4 and 8 of the
							// returned array.
							if (!FireGetExternalData(
								offset: _imageOffset + 2 * sizeof(ushort) + sizeof(int),
								length: 3 * sizeof(int),
								data: out vrBytes))
							{
								break;
							}
							if (BitConverter.ToInt32(
								vrBytes, 0) != DICOM.CUndefinedLength)
							{
								break;
							}
							if (BitConverter.ToInt32(
								vrBytes, 4) != DICOM.CItemTag)
							{
								break;
							}
							if (BitConverter.ToInt32(
								vrBytes, 8) != (Int16)sizeof(Int32) * _numberOfImages)
							{
								break;
							}

							// The table itself starts 20 bytes after _imageOffset, the same place
							// the on-disk branch reads it from.
							if (!FireGetExternalData(
								offset: _imageOffset + 2 * sizeof(ushort) + sizeof(int) + 3 * sizeof(int),
								length: (Int16)sizeof(Int32) * _numberOfImages,
								data: out vrBytes))
							{
								break;
							}

							System.Buffer.BlockCopy(
								src: vrBytes,
								srcOffset: 0,
								dst: _imageOffsetArray,
								dstOffset: 0,
								count: (Int16)sizeof(Int32) * _numberOfImages);
						}
						else if (vrField == 0x574F)
						{
							// For the raw layout through events, only the 4-byte element length is
							// fetched and compared with X*Y*frames*2.
							if (!FireGetExternalData(
								offset: _imageOffset + 2 * sizeof(ushort) + sizeof(int),
								length: sizeof(int),
								data: out vrBytes))
							{
								break;
							}
							if (BitConverter.ToInt32(
								vrBytes, 0) !=
								_imageSizeX * _imageSizeY * _numberOfImages * sizeof(Int16))
							{
								break;
							}
							for (Int16 ctr = 0; ctr < _numberOfImages; ctr++)
								_imageOffsetArray[ctr] = 2 * ctr * _imageSizeX * _imageSizeY;
						}
						else
							break;
					}

					// _isValid and result become true only on this path; every earlier break
					// returns false.
					_isValid = true;
					result = true;
				} while (false);

				// Only the on-disk branch opened a reader and a stream; with external data both
				// stay null and nothing is closed.
				if (!_externalData)
				{
					reader.Close();
					fileStream.Close();
				}
				
				return result;
			}
		}

		/// <summary>
		/// Return the Raw Study data as array of ushort[,]
		/// for Axial View
		/// </summary>
		/// <param name="frameNumber">one-based frame number</param>
		/// <param name="frame">OUT - Requested Frame</param>
		/// <returns>bool - true if success</returns>
		public override bool LoadFrameFromFile(Int32 frameNumber, out UInt16[,] frame)
		{
			bool success = false;

			// call LoadFrameFromFile with 4 parameters and SliceType.Axial for view
			success = LoadFrameFromFile(frameNumber, out frame, SliceType.Axial);

			return success;
		}

		/// <summary>
		/// Wraps Frame with thickness 0, no rotation and no MIP; thickness 0 yields overlap max(0,
		/// -0.5) = 0. A null result, for example for SliceType.Frame, is replaced by a zeroed
		/// X-by-Y array and the method returns false.
		/// </summary>
		public override bool LoadFrameFromFile(Int32 frameNumber, out UInt16[,] frame, SliceType view)
		{
			bool success = true;

			// Get each image from file
			frame = Frame(frameNumber, view, 0f, null, false);

			if (frame == null)
			{
				// fill frame with 0
				frame = new UInt16[_imageSizeX, _imageSizeY];
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Extracts one 2-D slice by calling native routines on _cubeData, the pinned array of
		/// per-slice pointers that OpenStudy builds, so OpenStudy must have succeeded first. The
		/// output array is pinned for the native call and released afterwards. SliceType.Frame
		/// returns null at once.
		/// </summary>
		public override UInt16[,] Frame(Int32 frameNumber, SliceType view,
			Single thickness, double[] rotation, bool isMip)
		{
			UInt16[,] frame = null;

			if (view == SliceType.Frame)
			{
				return frame;
			}

			// X and Y are the in-plane sizes from the header, and _numberOfImages is the slice
			// count; all three are cast to UInt16 for the native calls.
			int iFrameSizeX = _imageSizeX;	//LOC_NUMBER_COLS;
			int iFrameSizeY = _imageSizeY;	//LOC_NUMBER_ROWS;
			int iNumberOfImages = _numberOfImages;	//NumberOfSlices;
			
			// Any exception is swallowed and frame is returned as it stands, which is null only if
			// the failure came before the array was allocated.
			try
			{

				// The summation mode and attenuation are derived from isMip and passed unchanged
				// to every native call below.
				int SumMethod = GetSumMethod(isMip);
				float Attn = CalcAttn(SumMethod);

				Int32 overlap = 0;
				GCHandle handleData = new GCHandle();
				IntPtr ptrData = IntPtr.Zero;
				GCHandle handleRotation = new GCHandle();
				IntPtr ptrRotation = IntPtr.Zero;


				// The rotation array is pinned only when HasRotation accepts it. The same test
				// later decides whether its handle is freed and whether the rotating LoadSlice4 or
				// the plain LoadFrame3PtrArr is called.
				if (HasRotation(rotation))
				{
					// pin down the allocated memory
					handleRotation = GCHandle.Alloc(rotation, GCHandleType.Pinned);

					//get pointers to our pinned array
					ptrRotation = Marshal.UnsafeAddrOfPinnedArrayElement(rotation, 0);
				}

				float FrameStep = 1;

				switch (view)
				{
					case SliceType.Axial:
						frame = new UInt16[iFrameSizeX, iFrameSizeY];

						// pin down the allocated memory 
						handleData = GCHandle.Alloc(frame, GCHandleType.Pinned);
						// get pointers to our pinned array
						ptrData = Marshal.UnsafeAddrOfPinnedArrayElement(frame, 0);

						// Converts thickness to a half-width in slices: overlap = max(0,
						// (thickness / voxel Z - 1) / 2), rounded by Convert.ToInt32 with ties
						// going to even. With 0.4 slices, thickness 2.0 gives (5 - 1) / 2 = 2, and
						// thickness 1.0 gives 0.75, which rounds to 1. A negative thickness leaves
						// 0.
						if (thickness >= 0)
						{
							overlap = Convert.ToInt32(Math.Max(0d, ((thickness / _imagePixelSizeZ) - 1d) / 2d));
						}

						if (HasRotation(rotation))
						{
							// The start slice is measured from the volume centre: with 300 slices,
							// frameNumber 150 gives 150 - 301/2 = -0.5.
							Single StartSlice = frameNumber - (iNumberOfImages + 1) / 2.0f;
							Quavinia.Common.Declarations.QuaviniaDeclarations.LoadSlice4(
								header: _cubeData,
								headersize: (UInt16)iFrameSizeY,
								rows: (UInt16)iFrameSizeX,
								cols: (UInt16)iNumberOfImages,
								framestep: FrameStep,
								data: ptrData,
								dateRows: (UInt16)iFrameSizeY,
								dateCols: (UInt16)iFrameSizeX,
								startSlice: StartSlice,
								rotation: ptrRotation,
								numBuffers: (UInt16)0,
								bufferSize: (UInt16)1,
								viewMatrix: 2,
								overlap: overlap,
								method: SumMethod,
								attn: Attn);
						}
						else
						{
							// Without rotation, the slice index goes in as z, and a per-view
							// constant differs between the calls: 1 here, 2 and 3 in the sagittal
							// and coronal calls.
							QuaviniaDeclarations.LoadFrame3PtrArr(
								header: _cubeData,
								headersize: (UInt16)iFrameSizeY,
								rows: (UInt16)iFrameSizeX,
								cols: (UInt16)iNumberOfImages,
								data: ptrData,
								z: (UInt16)frameNumber,
								numBuffers: (UInt16)1,
								overlap: overlap,
								method: SumMethod,
								attn: Attn);
						}

						break;

					// A sagittal slice keeps one y (of the Height the viewer counts them over), a coronal one one x.
					case SliceType.Sagittal:
						// The sagittal output is X by slice count, and its thickness is measured
						// against pixel size Y.
						frame = new UInt16[iFrameSizeX, iNumberOfImages];

						// pin down the allocated memory 
						handleData = GCHandle.Alloc(frame, GCHandleType.Pinned);
						// get pointers to our pinned array
						ptrData = Marshal.UnsafeAddrOfPinnedArrayElement(frame, 0);

						if (thickness >= 0)
						{
							overlap = Convert.ToInt32(Math.Max(0d, ((thickness / _imagePixelSizeY) - 1d) / 2d));
						}

						if (HasRotation(rotation))
						{
							// The sagittal start slice is centred on Y: with Y = 512, frameNumber
							// 256 gives 256 - 256.5 = -0.5. This rotating call passes viewMatrix
							// 1, against 2 for axial and 0 for coronal.
							Single StartSlice = frameNumber - (iFrameSizeY + 1) / 2.0f;

							QuaviniaDeclarations.LoadSlice4(
								 header: _cubeData,
								 headersize: (UInt16)iFrameSizeY,
								 rows: (UInt16)iFrameSizeX,
								 cols: (UInt16)iNumberOfImages,
								 framestep: FrameStep,
								 data: ptrData,
								 dateRows: (UInt16)iNumberOfImages,
								 dateCols: (UInt16)iFrameSizeX,
								 startSlice: StartSlice,
								 rotation: ptrRotation,
								 numBuffers: (UInt16)0,
								 bufferSize: (UInt16)1,
								 viewMatrix: 1,
								 overlap: overlap,
								 method: SumMethod,
								 attn: Attn);
						}
						else
						{
							QuaviniaDeclarations.LoadFrame3PtrArr(
								_cubeData,
								(UInt16)iFrameSizeY,
								(UInt16)iFrameSizeX,
								(UInt16)iNumberOfImages,
								ptrData,
								(UInt16)frameNumber,
								2,
								overlap,
								SumMethod,
								Attn);
						}

						break;

					case SliceType.Coronal:
						// The coronal output is Y by slice count; its thickness is measured
						// against pixel size X, and its start slice is centred on X.
						frame = new UInt16[iFrameSizeY, iNumberOfImages];

						// pin down the allocated memory 
						handleData = GCHandle.Alloc(frame, GCHandleType.Pinned);
						// get pointers to our pinned array
						ptrData = Marshal.UnsafeAddrOfPinnedArrayElement(frame, 0);

						if (thickness >= 0)
						{
							overlap = Convert.ToInt32(Math.Max(0d, ((thickness / _imagePixelSizeX) - 1d) / 2d));
						}

						if (HasRotation(rotation))
						{
							Single StartSlice = frameNumber - (iFrameSizeX + 1) / 2.0F;

							QuaviniaDeclarations.LoadSlice4(
								 header: _cubeData,
								 headersize: (UInt16)iFrameSizeY,
								 rows: (UInt16)iFrameSizeX,
								 cols: (UInt16)iNumberOfImages,
								 framestep: FrameStep,
								 data: ptrData,
								 dateRows: (UInt16)iNumberOfImages,
								 dateCols: (UInt16)iFrameSizeY,
								 startSlice: StartSlice,
								 rotation: ptrRotation,
								 numBuffers: (UInt16)0,
								 bufferSize: (UInt16)1,
								 viewMatrix: 0,
								 overlap: overlap,
								 method: SumMethod,
								 attn: Attn);
						}
						else
						{
							QuaviniaDeclarations.LoadFrame3PtrArr(
								_cubeData,
								(UInt16)iFrameSizeY,
								(UInt16)iFrameSizeX,
								(UInt16)iNumberOfImages,
								ptrData,
								(UInt16)frameNumber,
								3,
								overlap,
								SumMethod,
								Attn);
						}
						break;
				}

				// unpin the memory
				handleData.Free();

				// The handle is freed only when it was pinned above; HasRotation is evaluated
				// again on the same array, so both tests give the same answer.
				if (HasRotation(rotation))
				{
					handleRotation.Free();
				}
			}
			catch (System.Exception)
			{
			}

			return frame;
		}

		/// <summary>
		/// Return the value of requested study parameter
		/// </summary>
		/// <param name="parameter">Study Parameter</param>
		/// <returns>Object -  the value of study parameter</returns>
		public override Object GetParameter(StudyParameter parameter)
		{
			// Unknown parameters, as well as CompRatio, ParentStudyID, StudyLocation and
			// ProductID, return null. Values come back boxed in the field's own type, such as
			// Single for voxel sizes, UInt16 for MaxValue, and DateTime or null for
			// PatientsBirthDate, so callers must unbox to that type. Some parameters that
			// SetParameter accepts, such as WindowCenter, WindowWidth, InstitutionAddress and
			// RevolutionTime, have no case here and also return null.
			Object retVal = null;

			switch (parameter)
			{
				case StudyParameter.PatientsUniqueID:
					retVal = _dicomPatientsUniqueID;
					break;

				case StudyParameter.PatientsFirstName:
					retVal = _patientsFirstName;
					break;

				case StudyParameter.PatientsLastName:
					retVal = _patientsLastName;
					break;

				case StudyParameter.PatientsMiddleName:
					retVal = _patientsMiddleName;
					break;

				case StudyParameter.PatientsBirthDate:
					retVal = _dicomPatientsBirthDate;
					break;

				case StudyParameter.PatientsSex:
					retVal = _dicomPatientsSex;
					break;

				case StudyParameter.PatientComments:
					retVal = _dicomPatientComments;
					break;

				case StudyParameter.StudyType:
					retVal = _studyType;
					break;

				case StudyParameter.CompressionMethod:
					retVal = _compressionMethod;
					break;

				case StudyParameter.FrameTime:
					retVal = _dicomFrameTime;
					break;

				case StudyParameter.ZMax:
					retVal = _dicomZMax;
					break;

				case StudyParameter.ZMin:
					retVal = _dicomZMin;
					break;

				case StudyParameter.CubeSizeX:
					retVal = _imageSizeX;
					break;

				case StudyParameter.CubeSizeY:
					retVal = _imageSizeY;
					break;

				// CubeSizeZ returns the frame count read from (0028,0008), while CubeSizeX and
				// CubeSizeY return the base-class in-plane sizes.
				case StudyParameter.CubeSizeZ:
					retVal = _dicomNumberOfImages;
					break;

				case StudyParameter.CentralSlice:
					retVal = _dicomCentralSlice;
					break;

				case StudyParameter.VoxelSizeX:
					retVal = _dicomVoxelSizeX;
					break;

				case StudyParameter.VoxelSizeY:
					retVal = _dicomVoxelSizeY;
					break;

				case StudyParameter.VoxelSizeZ:
					retVal = _dicomVoxelSizeZ;
					break;

				case StudyParameter.NumberOfFrames:
					retVal = _dicomNumberOfFrames;
					break;

				// FrameSizeX and FrameSizeY report detector columns and rows, not the
				// reconstructed image size.
				case StudyParameter.FrameSizeX:
					retVal = _dicomDetectorColumns;
					break;

				case StudyParameter.FrameSizeY:
					retVal = _dicomDetectorRows;
					break;

				case StudyParameter.PixelSizeX:
					retVal = _dicomPixelSizeX;
					break;

				case StudyParameter.PixelSizeY:
					retVal = _dicomPixelSizeY;
					break;

				case StudyParameter.SourceToDetectorDistance:
					retVal = _dicomDistanceSourceToDetector;
					break;

				case StudyParameter.ObjectToDetectorDistance:
					retVal = _dicomDistanceObjectToDetector;
					break;

				case StudyParameter.TauDetector:
					retVal = _dicomTauDetector;
					break;

				case StudyParameter.TauCenterOfRotation:
					retVal = _dicomTauCOR;
					break;

				case StudyParameter.CubeOffsetXUpper:
					retVal = _dicomCubeOffsetXUpper;
					break;

				case StudyParameter.CubeOffsetYUpper:
					retVal = _dicomCubeOffsetYUpper;
					break;

				case StudyParameter.CubeOffsetZUpper:
					retVal = _dicomCubeOffsetZUpper;
					break;

				case StudyParameter.MaxValue:
					retVal = _dicomMaxValue;
					break;

				case StudyParameter.MinValue:
					retVal = _dicomMinValue;
					break;

				case StudyParameter.GainMaxValue:
					retVal = _dicomGainMaxValue;
					break;

				case StudyParameter.Exposure:
					retVal = _dicomExposure;
					break;

				case StudyParameter.TubeVoltage:
					retVal = _dicomTubeVoltage;
					break;

				case StudyParameter.TubeCurrent:
					retVal = _dicomTubeCurrent;
					break;

				case StudyParameter.CubeOffsetX:
					retVal = _dicomCubeOffsetX;
					break;

				case StudyParameter.CubeOffsetY:
					retVal = _dicomCubeOffsetY;
					break;

				case StudyParameter.CompRatio:
					break;

				case StudyParameter.WAC:
					retVal = _dicomWAC;
					break;

				case StudyParameter.Notes:
					retVal = _dicomNotes;
					break;

				case StudyParameter.ParentStudyID:
					break;

				case StudyParameter.StudyTitle:
					retVal = _dicomStudyTitle;
					break;

				case StudyParameter.StudyLocation:
					break;

				case StudyParameter.ProductID:
					break;

				case StudyParameter.SoftwareVersion:
					retVal = _dicomSoftwareVersions;
					break;

				case StudyParameter.CutoffValue:
					retVal = _dicomCutoffValue;
					break;

				case StudyParameter.ManufacturersModelName:
					retVal = _dicomManufacturersModelName;
					break;

				case StudyParameter.DeviceSerialNumber:
					retVal = _dicomDeviceSerialNumber;
					break;

				case StudyParameter.OtherPatientsID:
					retVal = _dicomOtherPatientIDs;
					break;

				case StudyParameter.PerformingPhysiciansUniqueID:
					retVal = _dicomPerformingPhysiciansUniqueID;
					break;

				case StudyParameter.PerformingPhysiciansFirstName:
					retVal = _performingPhysiciansFirstName;
					break;

				case StudyParameter.PerformingPhysiciansLastName:
					retVal = _performingPhysiciansLastName;
					break;

				case StudyParameter.PerformingPhysiciansMiddleName:
					retVal = _performingPhysiciansMiddleName;
					break;

				case StudyParameter.ReferringPhysiciansUniqueID:
					retVal = _dicomReferringPhysiciansUniqueID;
					break;

				case StudyParameter.ReferringPhysiciansFirstName:
					retVal = _referringPhysiciansFirstName;
					break;

				case StudyParameter.ReferringPhysiciansLastName:
					retVal = _referringPhysiciansLastName;
					break;

				case StudyParameter.ReferringPhysiciansMiddleName:
					retVal = _referringPhysiciansMiddleName;
					break;

				case StudyParameter.RequestingPhysiciansUniqueID:
					retVal = _dicomRequestingPhysiciansUniqueID;
					break;

				case StudyParameter.RequestingPhysiciansFirstName:
					retVal = _requestingPhysiciansFirstName;
					break;

				case StudyParameter.RequestingPhysiciansLastName:
					retVal = _requestingPhysiciansLastName;
					break;

				case StudyParameter.RequestingPhysiciansMiddleName:
					retVal = _requestingPhysiciansMiddleName;
					break;

				case StudyParameter.ExposureTime:
					retVal = _dicomExposureTime;
					break;

				case StudyParameter.DeviceType:
					retVal = _dicomDeviceType;
					break;

				case StudyParameter.CollimationTop:
					retVal = _dicomTopCollimation;
					break;

				case StudyParameter.OrbitStart:
					retVal = _dicomOrbitStart;
					break;

				case StudyParameter.OrbitEnd:
					retVal = _dicomOrbitEnd;
					break;

				case StudyParameter.OrbitAngle:
					retVal = _dicomOrbitAngle;
					break;

				case StudyParameter.IgnoreEdgeRight:
					retVal = _dicomIgnoreEdgeRight;
					break;

				case StudyParameter.IgnoreEdgeLeft:
					retVal = _dicomIgnoreEdgeLeft;
					break;

				case StudyParameter.AcquisitionDateTime:
					retVal = _dicomAcquisitionDateTime;
					break;

				case StudyParameter.AcquisitionProtocol:
					retVal = _dicomAcquisitionProtocol;
					break;

				case StudyParameter.InstitutionName:
					retVal = _dicomInstitutionName;
					break;

				case StudyParameter.PaddingColCount:
					retVal = _dicomPaddingColCount;
					break;

				case StudyParameter.ExtrapColCount:
					retVal = _dicomExtrapColCount;
					break;

				case StudyParameter.HUCorrection:
					retVal = _dicomHUCorrection;
					break;

				case StudyParameter.ReconstructionDiameter:
					retVal = _dicomReconstructionDiameter;
					break;

				case StudyParameter.ReconstructionProtocol:
					retVal = _dicomReconstructionProtocol;
					break;

				case StudyParameter.CephalometricMovement:
					retVal = _cephalometricMovement;
					break;

				case StudyParameter.NumberOfFramesUpper:
					retVal = _numberOfImagesUpper;
					break;

				case StudyParameter.UpperAngle:
					retVal = _dicomUpperAngle;
					break;

				case StudyParameter.ContentDateTime:
					retVal = _dicomContentDateTime;
					break;

                case StudyParameter.StudyDateTime:
                    retVal = _dicomStudyDateTime;
					break;

				case StudyParameter.AccessionNumber:
					retVal = _dicomAccessionNumber;
					break;

				case StudyParameter.StationName:
					retVal = _dicomStationName;
					break;

				case StudyParameter.StudyDescription:
					retVal = _dicomStudyDescription;
					break;

				case StudyParameter.LastCalibrationDate:
					retVal = _dicomDateofLastCalibration;
					break;

				case StudyParameter.LastCalibrationTime:
					retVal = _dicomTimeofLastCalibration;
					break;

				case StudyParameter.AcquisitionDuration:
					retVal = _dicomAcquisitionDuration;
					break;

				case StudyParameter.StudyID:
					retVal = _dicomStudyID;
					break;

				case StudyParameter.SeriesNumber:
					retVal = _dicomSeriesNumber;
					break;

                case StudyParameter.InstanceNumber:
					retVal = _dicomInstanceNumber;
					break;

				case StudyParameter.ImageComments:
					retVal = _dicomImageComments;
					break;

				case StudyParameter.PlaneOrientationSequence:
					retVal = _dicomPlaneOrientationSequence;
					break;

				case StudyParameter.OverheadPosition:
					retVal = _dicomOverheadPosition;
					break;

				case StudyParameter.ChairPosition:
					retVal = _dicomChairPosition;
					break;

				case StudyParameter.RescaleSlope:
					retVal = _dicomRescaleSlope;
					break;
			}

			return retVal;
		}

		/// <summary>
		/// Set the value of study parameter
		/// </summary>
		/// <param name="parameter">Study Parameter</param>
		/// <param name="value">Object - set to a Value</param>
		public override void SetParameter(StudyParameter parameter, Object value)
		{
			// Values go through the Convert class, so null becomes "" for strings and 0 for
			// numbers, and out-of-range input throws; Convert.ToUInt16 with 70000 for CubeSizeX
			// raises OverflowException. Parameters without a case are ignored, as are CompRatio,
			// ParentStudyID, StudyLocation, ProductID and AccessionNumber.
			switch (parameter)
			{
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

				case StudyParameter.PatientsUniqueID:
					_dicomPatientsUniqueID = Convert.ToString(value);
					break;

				// Each name-part update rebuilds the combined name as last^first^middle from the
				// current three parts, so the parts may arrive in any order. For example, last "L"
				// and first "F" with middle unset give "L^F^".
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

				// This is a direct cast, not a Convert call: value must be a DateTime or null, and
				// anything else throws InvalidCastException.
				case StudyParameter.PatientsBirthDate:
					_dicomPatientsBirthDate = (DateTime?)value;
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

				// Updates both the DICOM field and the base-class count. WriteFrame sizes
				// _imageOffsetArray and stops accepting frames based on these, so this must be set
				// before frames are written.
				case StudyParameter.CubeSizeZ:
					_dicomNumberOfImages = Convert.ToInt32(value);
					_numberOfImages = _dicomNumberOfImages;
					break;

				// Also copies X into _dicomImageRows, and the next case copies Y into
				// _dicomImageColumns; WriteHeader writes these to (0028,0010) and (0028,0011).
				case StudyParameter.CubeSizeX:
					_imageSizeX = Convert.ToUInt16(value);
					_dicomImageRows = _imageSizeX;
					break;

				case StudyParameter.CubeSizeY:
					_imageSizeY = Convert.ToUInt16(value);
					_dicomImageColumns = _imageSizeY;
					break;

				case StudyParameter.VoxelSizeX:
					_dicomVoxelSizeX = Convert.ToSingle(value);
					break;

				case StudyParameter.VoxelSizeY:
					_dicomVoxelSizeY = Convert.ToSingle(value);
					break;

				case StudyParameter.VoxelSizeZ:
					_dicomVoxelSizeZ = Convert.ToSingle(value);
					break;

				case StudyParameter.DataCollectionDiameter:
					_dicomDataCollectionDiameter = Convert.ToDouble(value);
					break;

				case StudyParameter.RevolutionTime:
					_dicomRevolutionTime = Convert.ToDouble(value);
					break;

				case StudyParameter.NumberOfFrames:
					_dicomNumberOfFrames = Convert.ToInt32(value);
					break;

				case StudyParameter.FrameSizeX:
					_dicomDetectorColumns = Convert.ToInt32(value);
					break;
				// Total collimation is recomputed from the current single collimation width, which
				// the PixelSizeY case sets. PixelSizeY must therefore come first: 0.2 then 600
				// rows gives 120, while the reverse order uses the old width.
				case StudyParameter.FrameSizeY:
					_dicomDetectorRows = Convert.ToInt32(value);
					_dicomTotalCollimationWidth = _dicomSingleCollimationWidth * _dicomDetectorRows;
					break;

				case StudyParameter.PixelSizeX:
					_dicomPixelSizeX = Convert.ToDouble(value);
					break;

				// Pixel size Y also serves as the single collimation width written into the CT
				// acquisition details group.
				case StudyParameter.PixelSizeY:
					_dicomPixelSizeY = Convert.ToDouble(value);
					_dicomSingleCollimationWidth = Convert.ToDouble(value);
					break;

				case StudyParameter.SourceToDetectorDistance:
					_dicomDistanceSourceToDetector = Convert.ToDouble(value);
					break;

				case StudyParameter.ObjectToDetectorDistance:
					_dicomDistanceObjectToDetector = Convert.ToDouble(value);
					break;

				case StudyParameter.ReconstructionDiameter:
					_dicomReconstructionDiameter = Convert.ToDouble(value);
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
					_dicomZMax = Convert.ToInt32(value);
					break;

				case StudyParameter.ZMin:
					_dicomZMin = Convert.ToInt32(value);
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

				case StudyParameter.CubeOffsetXUpper:
					_dicomCubeOffsetXUpper = Convert.ToDouble(value);
					break;

				case StudyParameter.CubeOffsetYUpper:
					_dicomCubeOffsetYUpper = Convert.ToDouble(value);
					break;

				case StudyParameter.CubeOffsetZUpper:
					_dicomCubeOffsetZUpper = Convert.ToDouble(value);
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
					_dicomCubeOffsetX = Convert.ToDouble(value);
					break;

				case StudyParameter.CubeOffsetY:
					_dicomCubeOffsetY = Convert.ToDouble(value);
					break;

				// The text is mapped by Compression.ConvertCompressionMethod; the result picks the
				// transfer syntax in WriteHeader and the encoding in WriteFrame.
				case StudyParameter.CompressionMethod:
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

				// Physician names are rebuilt as last^first^middle in the same way as the patient
				// name, separately for the performing, referring and requesting roles.
				case StudyParameter.PerformingPhysiciansFirstName:
					_performingPhysiciansFirstName = Convert.ToString(value);
					_dicomPerformingPhysiciansName = _performingPhysiciansLastName + "^"
						+ _performingPhysiciansFirstName + "^" + _performingPhysiciansMiddleName;
					break;

				case StudyParameter.PerformingPhysiciansLastName:
					_performingPhysiciansLastName = Convert.ToString(value);
					_dicomPerformingPhysiciansName = _performingPhysiciansLastName + "^"
						+ _performingPhysiciansFirstName + "^" + _performingPhysiciansMiddleName;
					break;

				case StudyParameter.PerformingPhysiciansMiddleName:
					_performingPhysiciansMiddleName = Convert.ToString(value);
					_dicomPerformingPhysiciansName = _performingPhysiciansLastName + "^"
						+ _performingPhysiciansFirstName + "^" + _performingPhysiciansMiddleName;
					break;

				case StudyParameter.ReferringPhysiciansUniqueID:
					_dicomReferringPhysiciansUniqueID = Convert.ToString(value);
					break;

				case StudyParameter.ReferringPhysiciansFirstName:
					_referringPhysiciansFirstName = Convert.ToString(value);
					_dicomReferringPhysiciansName = _referringPhysiciansLastName + "^"
						+ _referringPhysiciansFirstName + "^" + _referringPhysiciansMiddleName;
					break;

				case StudyParameter.ReferringPhysiciansLastName:
					_referringPhysiciansLastName = Convert.ToString(value);
					_dicomReferringPhysiciansName = _referringPhysiciansLastName + "^"
						+ _referringPhysiciansFirstName + "^" + _referringPhysiciansMiddleName;
					break;

				case StudyParameter.ReferringPhysiciansMiddleName:
					_referringPhysiciansMiddleName = Convert.ToString(value);
					_dicomReferringPhysiciansName = _referringPhysiciansLastName + "^"
						+ _referringPhysiciansFirstName + "^" + _referringPhysiciansMiddleName;
					break;

				case StudyParameter.RequestingPhysiciansUniqueID:
					_dicomRequestingPhysiciansUniqueID = Convert.ToString(value);
					break;

				case StudyParameter.RequestingPhysiciansFirstName:
					_requestingPhysiciansFirstName = Convert.ToString(value);
					_dicomRequestingPhysiciansName = _requestingPhysiciansLastName + "^"
						+ _requestingPhysiciansFirstName + "^" + _requestingPhysiciansMiddleName;
					break;

				case StudyParameter.RequestingPhysiciansLastName:
					_requestingPhysiciansLastName = Convert.ToString(value);
					_dicomRequestingPhysiciansName = _requestingPhysiciansLastName + "^"
						+ _requestingPhysiciansFirstName + "^" + _requestingPhysiciansMiddleName;
					break;

				case StudyParameter.RequestingPhysiciansMiddleName:
					_requestingPhysiciansMiddleName = Convert.ToString(value);
					_dicomRequestingPhysiciansName = _requestingPhysiciansLastName + "^"
						+ _requestingPhysiciansFirstName + "^" + _requestingPhysiciansMiddleName;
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

				// These are stored in base-class fields, which WriteHeader writes to private
				// elements (0019,1200) and (0019,1201).
				case StudyParameter.CephalometricMovement:
					_cephalometricMovement = Convert.ToSingle(value);
					break;

				case StudyParameter.NumberOfFramesUpper:
					_numberOfImagesUpper = Convert.ToInt32(value);
					break;

				case StudyParameter.UpperAngle:
					_dicomUpperAngle = Convert.ToDouble(value);
					break;

				case StudyParameter.PlaneOrientationSequence:
					_dicomPlaneOrientationSequence = Convert.ToString(value);
					break;

				case StudyParameter.StudyDateTime:
					_dicomStudyDateTime = Convert.ToDateTime(value);
					break;

				case StudyParameter.OverheadPosition:
					_dicomOverheadPosition = Convert.ToInt32(value);
					break;

				case StudyParameter.ChairPosition:
					_dicomChairPosition = Convert.ToInt32(value);
					break;

				case StudyParameter.RescaleSlope:
					_dicomRescaleSlope = Convert.ToDouble(value);
					break;
			}
		}

		/// <summary>
		/// Write Study header - overwrites any existing information
		/// </summary>
		/// <returns>TRUE if successfull</returns>
		public override bool WriteHeader()
		{
			// Copies the fields into _manager one element at a time, starting with file meta group
			// 0x0002, whose version element is the two bytes 0 and 1.
			_manager.SetDataElement(
				group: 0x0002,
				element: 0x0001,
				obj: new byte[] { 0, 1 });

			_manager.SetDataElement(
				group: 0x0002,
				element: 0x0002,
				obj: ENHANCED_CT_IMAGE_STORAGE);

			_manager.SetDataElement(
				group: 0x0002,
				element: 0x0003,
				obj: _dicomMediaStorageSOPInstanceUID);

			// Only JPEG13Bit selects the JPEG transfer syntax. The method is also stored as text
			// in (0019,0012), which is how ReadHeader restores _compressionMethod.
			switch (_compressionMethod)
			{
				case CompressionMethod.JPEG13Bit:
					{
						// save dicom compressed study format used for historical purposes
						_manager.SetDataElement(
							group: 0x0002,
							element: 0x0010,
							obj: "" + TRANSFER_SYNTAX_UID_JPEG_EXTENDED);
						break;
					}
				default:
					{
						_manager.SetDataElement(
							group: 0x0002,
							element: 0x0010,
							obj: "" + TRANSFER_SYNTAX_UID_EXPLICIT_VR_LITTLE_ENDIAN);
						break;
					}
			}

			_manager.SetDataElement(
				group: 0x0002,
				element: 0x0012,
				obj: _dicomImplementationClassUID);

			_manager.SetDataElement(
				group: 0x0002,
				element: 0x0013,
				obj: "3DCT");

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0008,
				obj: _dicomimageType);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0016,
				obj: _dicomSOPClassUID);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0018,
				obj: _dicomSOPInstanceUID);

			// Study and content timestamps are each split into a date element and a time element.
			// ReadHeader joins each pair and parses it as yyyyMMddHHmmss, so the two parts must
			// concatenate to exactly that pattern, or DateTime.ParseExact throws when the file is
			// reopened.
			DICOMDateTimeHolder contentDateTimeStruct = ConvertDateTimeToDICOMFormatStruct(_dicomContentDateTime);
			DICOMDateTimeHolder studyDateTimeStruct = ConvertDateTimeToDICOMFormatStruct(_dicomStudyDateTime);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0020,
				obj: studyDateTimeStruct.DatePart);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0023,
				obj: contentDateTimeStruct.DatePart);

			// The acquisition datetime is written whole to (0008,002A); ReadHeader reads it as
			// element 42 and uses DateTime.Now when it is missing.
			_manager.SetDataElement(
				group: 0x0008,
				element: 0x002A,
				obj: ConvertDateTimeToDICOMFormat(_dicomAcquisitionDateTime));

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0030,
				obj: studyDateTimeStruct.TimePart);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0033,
				obj: contentDateTimeStruct.TimePart);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0050,
				obj: _dicomAccessionNumber);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0060,
				obj: _dicomModality);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0070,
				obj: _dicomManufacturer);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0080,
				obj: _dicomInstitutionName);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0081,
				obj: _dicomInstitutionAddress);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x0090,
				obj: _dicomReferringPhysiciansName);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x1010,
				obj: _dicomStationName);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x1030,
				obj: _dicomStudyDescription);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x1050,
				obj: _dicomPerformingPhysiciansName);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x1090,
				obj: _dicomManufacturersModelName);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x9205,
				obj: _dicomPixelPresentation);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x9206,
				obj: _dicomVolumetricProperties);

			_manager.SetDataElement(
				group: 0x0008,
				element: 0x9207,
				obj: _dicomVolumeBasedCalculationTechnique);

			_manager.SetDataElement(
				group: 0x0010,
				element: 0x0010,
				obj: _dicomPatientsName);

			_manager.SetDataElement(
				group: 0x0010,
				element: 0x0020,
				obj: _dicomPatientsUniqueID);

			// A null birth date is passed to ConvertDateToDICOMFormat as it is; ReadHeader reads
			// the element back through GetNullableDateFromDataElement.
			_manager.SetDataElement(
				group: 0x0010,
				element: 0x0030,
				obj: ConvertDateToDICOMFormat(_dicomPatientsBirthDate));

			_manager.SetDataElement(
				group: 0x0010,
				element: 0x0040,
				obj: _dicomPatientsSex);

			_manager.SetDataElement(
				group: 0x0010,
				element: 0x1000,
				obj: _dicomOtherPatientIDs);

			_manager.SetDataElement(
				group: 0x0010,
				element: 0x4000,
				obj: _dicomPatientComments);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x1000,
				obj: _dicomDeviceSerialNumber);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x1020,
				obj: _dicomSoftwareVersions);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x1200,
				obj: _dicomDateofLastCalibration);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x1201,
				obj: _dicomTimeofLastCalibration);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x5100,
				obj: _dicomPatientPosition);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x9004,
				obj: _dicomContentQualification);

			_manager.SetDataElement(
				group: 0x0018,
				element: 0x9037,
				obj: "NONE");

			// Acquisition duration goes to (0018,9073), the tag ReadHeader reads as (24, 36979).
			_manager.SetDataElement(
				group: 0x0018,
				element: 0x9073,
				obj: _dicomAcquisitionDuration);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x000D,
				obj: _dicomStudyInstanceUID);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x000E,
				obj: _dicomSeriesInstanceUID);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x0010,
				obj: _dicomStudyID);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x0011,
				obj: _dicomSeriesNumber);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x0013,
				obj: _dicomInstanceNumber);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x0052,
				obj: _dicomFrameofReferenceUID);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x1040,
				obj: _dicomPositionReferenceIndicator);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x4000,
				obj: _dicomImageComments);

			// Sequences are written with the SQ value representation and DICOM.CUndefinedLength;
			// their content is whatever the Object field holds.
			_manager.SetDataElement(
				group: 0x0020,
				element: 0x9221,
				obj: _dicomDimensionOrganizationSequence,
				vr: "SQ", 
				dataSize: DICOM.CUndefinedLength, 
				dataOffsetOverride: 0);

			_manager.SetDataElement(
				group: 0x0020,
				element: 0x9222,
				obj: _dicomDimensionIndexSequence,
				vr: "SQ", 
				dataSize: DICOM.CUndefinedLength, 
				dataOffsetOverride: 0);

			// Describes the image pixels: one sample, MONOCHROME2, the frame count, and the rows
			// and columns set through CubeSizeX and CubeSizeY.
			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0002,
				obj: _dicomSamplesPerPixel);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0004,
				obj: _dicomPhotometricInterpretation);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0008,
				obj: _dicomNumberOfImages);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0010,
				obj: _dicomImageRows);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0011,
				obj: _dicomImageColumns);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0034,
				obj: _dicomPixelAspectRatio);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0100,
				obj: _dicomBitsAllocated);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0101,
				obj: _dicomBitsStored);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0102,
				obj: _dicomHighBit);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0103,
				obj: _dicomPixelRepresentation);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0106,
				obj: _dicomSmallestImagePixelValue);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0107,
				obj: _dicomLargestImagePixelValue);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x0301,
				obj: _dicomBurnedInAnnotation);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x2110,
				obj: _dicomLossyImageCompression);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x2112,
				obj: _dicomLossyImageCompressionRatio);

			_manager.SetDataElement(
				group: 0x0028,
				element: 0x2114,
				obj: _dicomLossyImageCompressionMethod);

			_manager.SetDataElement(
				group: 0x0032,
				element: 0x1032,
				obj: _dicomRequestingPhysiciansName);

			_manager.SetDataElement(
				group: 0x0040,
				element: 0x0555,
				obj: _dicomAcquisitionContextSequence,
				vr: "SQ", 
				dataSize: DICOM.CUndefinedLength, 
				dataOffsetOverride: 0);

			_manager.SetDataElement(
				group: 0x2050,
				element: 0x0020,
				obj: _dicomPresentationLUTShape);

			// The shared functional groups sequence is created empty and fetched back so that
			// nested macros can be added to it. Each macro below follows the same pattern: create
			// an empty element, fetch it, then set its children.
			_manager.SetDataElement(
				group: GROUP_5200_TAG,
				element: 0x9229,
				obj: null,
				vr: "SQ",
				dataSize: DICOM.CUndefinedLength,
				dataOffsetOverride: 0);

			DataElement shared_functional_sequence =
				_manager.GetDataElement(
					group: GROUP_5200_TAG,
					element: 0x9229);
			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9301,
				obj: null,
				dataOffsetOverride: 0);

			DataElement de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9301,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9302,
				obj: "SEQUENCED",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9333,
				obj: "NO",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9334,
				obj: "NO",
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9304,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9304,
				dataOffsetOverride: 0);
			// CT acquisition details: diameter, tilt and table height come from fields, the
			// rotation direction is fixed to CCW, and revolution time and collimation widths
			// follow; the total width was derived in SetParameter(FrameSizeY).
			de1.SetDataElement(
				group: 0x0018,
				element: 0x0090,
				obj: _dicomDataCollectionDiameter,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1120,
				obj: _dicomGantryDetectorTilt,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1130,
				obj: _dicomTableHeight,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1140,
				obj: "CCW",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9305,
				obj: _dicomRevolutionTime,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9306,
				obj: _dicomSingleCollimationWidth,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9307,
				obj: _dicomTotalCollimationWidth,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9308,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9308,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9309,
				obj: 0,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9312,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9312,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1110,
				obj: _dicomDistanceSourceToDetector,
				dataOffsetOverride: 0);
			// The second distance is source-to-detector minus object-to-detector, so 700 and 200
			// give 500.
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9335,
				obj: _dicomDistanceSourceToDetector - _dicomDistanceObjectToDetector,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9314,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9314,
				dataOffsetOverride: 0);
			// In the reconstruction group, the reconstruction diameter and orbit angle come from
			// fields, and the remaining values are fixed strings.
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1100,
				obj: _dicomReconstructionDiameter,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1210,
				obj: "STANDARD",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9315,
				obj: "FILTER_BACK_PROJ",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9316,
				obj: "BONE",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9319,
				obj: _dicomOrbitAngle,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9320,
				obj: "NONE",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9322,
				obj: new double[2] { _dicomVoxelSizeX, _dicomVoxelSizeX },
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9321,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9321,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9323,
				obj: "NONE",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9328,
				obj: _dicomExposureTime,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9330,
				obj: _dicomTubeCurrent,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9332,
				obj: _dicomExposure,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x9345,
				obj: null,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9325,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9325,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x0060,
				obj: _dicomTubeVoltage,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1160,
				obj: "NONE",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x1190,
				obj: 0,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9329,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9329,
				dataOffsetOverride: 0);
			// The frame type macro repeats the image-type, presentation, volumetric and
			// calculation strings as literals, so changing the matching fields does not change
			// these copies.
			de1.SetDataElement(
				group: 0x0008,
				element: 0x9007,
				obj: "ORIGINAL\\PRIMARY\\VOLUME\\NONE",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0008,
				element: 0x9205,
				obj: "MONOCHROME",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0008,
				element: 0x9206,
				obj: "VOLUME",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0008,
				element: 0x9207,
				obj: "NONE",
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0018,
				element: 0x9477,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0018,
				element: 0x9477,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0008,
				element: 0x3010,
				obj: _dicomIrradiationEventUID,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0020,
				element: 0x9071,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0020,
				element: 0x9071,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0008,
				element: 0x2218,
				obj: null,
				dataOffsetOverride: 0);

			DataElement de2 = de1.GetDataElement(
				group: 0x0008,
				element: 0x2218,
				dataOffsetOverride: 0);
			// Anatomy is a fixed coded entry with code value, scheme designator and meaning,
			// inside the frame anatomy group, together with laterality "U".
			de2.SetDataElement(
				group: 0x0008,
				element: 0x100,
				obj: "T-D1100",
				dataOffsetOverride: 0);
			de2.SetDataElement(
				group: 0x0008,
				element: 0x102,
				obj: "SRT",
				dataOffsetOverride: 0);
			de2.SetDataElement(
				group: 0x0008,
				element: 0x104,
				obj: "Head",
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0020,
				element: 0x9072,
				obj: "U",
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0020,
				element: 0x9116,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0020,
				element: 0x9116,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0020,
				element: 0x0037,
				obj: _dicomPlaneOrientationSequence,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0028,
				element: 0x9110,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0028,
				element: 0x9110,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0018,
				element: 0x0050,
				obj: _dicomVoxelSizeZ,
				dataOffsetOverride: 0);
			// Pixel spacing is one string "Y\X" built by float-to-string concatenation, written
			// next to the slice thickness taken from voxel size Z.
			de1.SetDataElement(
				group: 0x0028,
				element: 0x0030,
				obj: _dicomVoxelSizeY + "\\" + _dicomVoxelSizeX,
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0028,
				element: 0x9132,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0028,
				element: 0x9132,
				dataOffsetOverride: 0);
			// The VOI LUT group holds the window centre and width from SetParameter and a fixed
			// explanation string.
			de1.SetDataElement(
				group: 0x0028,
				element: 0x1050,
				obj: _dicomWindowCenter,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0028,
				element: 0x1051,
				obj: _dicomWindowWidth,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0028,
				element: 0x1055,
				obj: "BONE",
				dataOffsetOverride: 0);

			shared_functional_sequence.SetDataElement(
				group: 0x0028,
				element: 0x9145,
				obj: null,
				dataOffsetOverride: 0);

			de1 = shared_functional_sequence.GetDataElement(
				group: 0x0028,
				element: 0x9145,
				dataOffsetOverride: 0);
			// The transformation group holds intercept and slope with rescale type "HU". The same
			// pair is also written to (0019,1052) and (0019,1053), which are the copies ReadHeader
			// reads.
			de1.SetDataElement(
				group: 0x0028,
				element: 0x1052,
				obj: _dicomRescaleIntercept,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0028,
				element: 0x1053,
				obj: _dicomRescaleSlope,
				dataOffsetOverride: 0);
			de1.SetDataElement(
				group: 0x0028,
				element: 0x1054,
				obj: "HU",
				dataOffsetOverride: 0);

			// The per-frame functional groups sequence gets one item per frame, so
			// _dicomNumberOfImages must already be set; with 0 frames the sequence stays empty.
			_manager.SetDataElement(
				group: GROUP_5200_TAG,
				element: 0x9230,
				obj: null,
				vr: "SQ",
				dataSize: DICOM.CUndefinedLength,
				dataOffsetOverride: 0);

			DataElement perFrameFunctionalGroupsSequence =
				_manager.GetDataElement(
					group: GROUP_5200_TAG,
					element: 0x9230);

			// Calls on perFrameFunctionalGroupsSequence pass ctr as dataOffsetOverride, so each
			// frame gets its own item; nested elements use 0 within that item.
			for (Int32 ctr = 0; ctr < _dicomNumberOfImages; ctr++)
			{
				perFrameFunctionalGroupsSequence.SetDataElement(
				   group: 0x0018,
				   element: 0x9326,
				   obj: null,
				   dataOffsetOverride: ctr);

				de1 =
					perFrameFunctionalGroupsSequence.GetDataElement(
						group: 0x0018,
						element: 0x9326,
						dataOffsetOverride: ctr);

				// Frames step toward negative z by voxel size Z. The product is computed in single
				// precision, and rounding to 4 decimals removes float noise: ctr 3 with 0.4f gives
				// -1.2000000476837158, which is stored as -1.2.
				double slice_position =
					Math.Round((double)(-ctr * _dicomVoxelSizeZ), 4);
				// The same {0, 0, position} array feeds both position elements of the CT position
				// group and the image position of the plane position group, so all three always
				// agree.
				double[] slice_object
					= new double[3] { 0, 0, slice_position };
				de1.SetDataElement(
					group: 0x0018,
					element: 0x9313,
					obj: slice_object,
					dataOffsetOverride: 0);
				de1.SetDataElement(
					group: 0x0018,
					element: 0x9318,
					obj: slice_object,
					dataOffsetOverride: 0);
				de1.SetDataElement(
					group: 0x0018,
					element: 0x9327,
					obj: slice_position,
					dataOffsetOverride: 0);

				perFrameFunctionalGroupsSequence.SetDataElement(
					  group: 0x0020,
					  element: 0x9111,
					  obj: null,
					  dataOffsetOverride: ctr);

				de1 =
					perFrameFunctionalGroupsSequence.GetDataElement(
						group: 0x0020,
						element: 0x9111,
						dataOffsetOverride: ctr);

				// Every frame gets the same acquisition datetime in both of its datetime elements,
				// plus a duration of 0.
				de1.SetDataElement(
					group: 0x0018,
					element: 0x9074,
					obj: ConvertDateTimeToDICOMFormat(_dicomAcquisitionDateTime),
					dataOffsetOverride: 0);
				de1.SetDataElement(
					group: 0x0018,
					element: 0x9151,
					obj: ConvertDateTimeToDICOMFormat(_dicomAcquisitionDateTime),
					dataOffsetOverride: 0);
				de1.SetDataElement(
					group: 0x0018,
					element: 0x9220,
					obj: 0,
					dataOffsetOverride: 0);

				perFrameFunctionalGroupsSequence.SetDataElement(
					  group: 0x0020,
					  element: 0x9113,
					  obj: null,
					  dataOffsetOverride: ctr);

				de1 =
					perFrameFunctionalGroupsSequence.GetDataElement(
						group: 0x0020,
						element: 0x9113,
						dataOffsetOverride: ctr);

				de1.SetDataElement(
					group: 0x0020,
					element: 0x0032,
					obj: slice_object,
					dataOffsetOverride: 0);

				// Two more per-frame elements are added without content.
				perFrameFunctionalGroupsSequence.SetDataElement(
						group: 0x0008,
						element: 0x1140,
						obj: null,
						dataOffsetOverride: ctr);

				perFrameFunctionalGroupsSequence.SetDataElement(
						group: 0x0008,
						element: 0x9124,
						obj: null,
						dataOffsetOverride: ctr);
			}

			// Private group 0x0019 holds the values ReadHeader restores, and ReadHeader addresses
			// them in decimal: (0019,0009) header size is read as (25, 9), and (0019,1090) voxel
			// size X as (25, 4240). IsValid later uses this header size as the pixel data offset.
			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0009,
				obj: _headerSize);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0010,
				obj: "QUAVINIA RECONSTRUCTION PARAMETERS");

			// Enum values are written through string concatenation, which gives their names.
			// ReadHeader converts them back with ConvertStudyType and
			// Compression.ConvertCompressionMethod, passing "0" when the element is missing.
			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0011,
				obj: "" + _studyType);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0012,
				obj: "" + _compressionMethod);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0013,
				obj: _dicomStudyTitle);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0020,
				obj: _dicomDeviceType);

			// The image size is also stored privately. ReadHeader prefers these values and falls
			// back to (0028,0011) and (0028,0010) only when they read as 0.
			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0030,
				obj: _imageSizeX);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x0031,
				obj: _imageSizeY);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1001,
				obj: _dicomNumberOfFrames);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1002,
				obj: _dicomDetectorRows);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1003,
				obj: _dicomDetectorColumns);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1004,
				obj: _dicomPixelSizeX);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1005,
				obj: _dicomPixelSizeY);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1006,
				obj: _dicomSmallestImagePixelValue);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1007,
				obj: _dicomLargestImagePixelValue);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1008,
				obj: _dicomWAC);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1009,
				obj: _dicomCentralSlice);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1010,
				obj: _dicomFrameTime);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1020,
				obj: _dicomDistanceSourceToDetector);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1021,
				obj: _dicomDistanceObjectToDetector);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1022,
				obj: _dicomDataCollectionDiameter);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1023,
				obj: _dicomGantryDetectorTilt);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1024,
				obj: _dicomTableHeight);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1025,
				obj: "CCW");

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1026,
				obj: _dicomRevolutionTime);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1027,
				obj: _dicomSingleCollimationWidth);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1028,
				obj: _dicomTotalCollimationWidth);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1030,
				obj: _dicomExposureTime);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1031,
				obj: _dicomTubeCurrent);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1032,
				obj: _dicomTubeVoltage);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1033,
				obj: _dicomExposure);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1040,
				obj: ConvertDateTimeToDICOMFormat(_dicomAcquisitionDateTime));

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1041,
				obj: 0);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1050,
				obj: _dicomWindowCenter);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1051,
				obj: _dicomWindowWidth);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1052,
				obj: _dicomRescaleIntercept);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1053,
				obj: _dicomRescaleSlope);


			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1060,
				obj: _dicomOrbitStart);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1061,
				obj: _dicomOrbitAngle);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1062,
				obj: _dicomOrbitEnd);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1071,
				obj: _dicomIgnoreEdgeLeft);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1072,
				obj: _dicomIgnoreEdgeRight);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1081,
				obj: _dicomCubeOffsetX);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1082,
				obj: _dicomCubeOffsetY);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1083,
				obj: _dicomTauDetector);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1084,
				obj: _dicomTauCOR);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1090,
				obj: _dicomVoxelSizeX);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1091,
				obj: _dicomVoxelSizeY);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1092,
				obj: _dicomVoxelSizeZ);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1093,
				obj: _dicomReconstructionDiameter);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1110,
				obj: _dicomPerformingPhysiciansUniqueID);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1111,
				obj: _dicomReferringPhysiciansUniqueID);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1112,
				obj: _dicomRequestingPhysiciansUniqueID);


			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1120,
				obj: _dicomAcquisitionProtocol);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1121,
				obj: _dicomReconstructionProtocol);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1130,
				obj: _dicomMaxValue);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1131,
				obj: _dicomMinValue);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1132,
				obj: _dicomGainMaxValue);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1135,
				obj: _dicomCutoffValue);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1200,
				obj: _cephalometricMovement);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1201,
				obj: _numberOfImagesUpper);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1215,
				obj: _dicomCubeOffsetXUpper);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1216,
				obj: _dicomCubeOffsetYUpper);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1217,
				obj: _dicomCubeOffsetZUpper);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1218,
				obj: _dicomUpperAngle);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1220,
				obj: _dicomTopCollimation);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1221,
				obj: _dicomPaddingColCount);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1222,
				obj: _dicomExtrapColCount);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1225,
				obj: _dicomHUCorrection);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1230,
				obj: _dicomZMin);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1231,
				obj: _dicomZMax);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1240,
				obj: _dicomIrradiationEventUID);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1250,
				obj: _dicomPlaneOrientationSequence);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1260,
				obj: _dicomOverheadPosition);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1261,
				obj: _dicomChairPosition);

			_manager.SetDataElement(
				group: 0x0019,
				element: 0x1300,
				obj: _dicomNotes);

			// Marks the header as changed so that CloseStudy saves. In immediate-save Write mode
			// the header is saved to a temp file now, and the first WriteFrame flushes into that
			// file, so WriteHeader must come before the first WriteFrame. In Read mode, as used by
			// OverwriteHeader, nothing is saved here.
			_isChanged = true;
			bool res = true;
			if (_saveImmediately && _accessMode == AccessMode.Write)
				res = _manager.SaveToTempFile(out _fileNameTemp);

			return res;
		}

		/// <summary>
		/// Overwrite study header (no reading of the header should be done before)
		/// </summary>
		/// <returns>TRUE if success</returns>
		public override bool OverwriteHeader()
		{
			// Returns false unless _accessMode is Read, which in this class only the IsValid
			// getter sets, and unless a nonzero header size was read. The header is then rebuilt
			// from the current fields by WriteHeader, which skips its temp save in Read mode.
			if (_accessMode != AccessMode.Read)
				return false;

			if (_headerSize == 0)
				return false;

			// Reapplies _headerSize, as read from (0019,0009), to _manager before the header is
			// rebuilt and written.
			_manager.HeaderSize = _headerSize;
			WriteHeader();

            bool res;
			if (!_externalData)
			{
				res = _manager.OverwriteHeader(_fileName);
			}
			else
			{
				// For external data, the header is rendered into a temp file, its full contents
				// are handed to the SetExternalData event at offset 0, and the temp file is
				// deleted, ignoring deletion errors. The temp file is not deleted if
				// _manager.OverwriteHeader returns false.
				string temp_file = Path.GetTempFileName();
                res = _manager.OverwriteHeader(temp_file);
				if (res)
				{
					byte[] temp_data = File.ReadAllBytes(temp_file);
					res = FireSetExternalData(0, temp_data);
					try
					{
						File.Delete(temp_file);
					}
					catch (Exception)
					{
					}
				}
			}

			return res;
		}

		/// <summary>
		/// This function writes the specified frame to study
		/// </summary>
		public override bool WriteFrame(UInt16[,] frame)
		{
			// Save Dicom Image
			if (_saveImmediately && _currentFrame == _dicomNumberOfImages)
			{
				// In immediate mode, frames are refused once _currentFrame reaches
				// _dicomNumberOfImages.
				return false;
			}

			// The buffer is sized for raw 16-bit samples at 2 bytes each; for the compressed
			// methods, Compression.CompressFrame replaces it through its out parameter.
			byte[] tempData = new byte[frame.Length * 2];

			switch (_compressionMethod)
			{
				case CompressionMethod.ZLib:
				case CompressionMethod.RLE:
					// convert the image to compressed format
					Compression.CompressFrame(frame, out tempData, _compressionMethod, 20);
					break;

				// JPEG13Bit compression also receives the rescale slope; OpenStudy passes
				// _dicomRescaleSlope, read from (0019,1053), when decompressing.
				case CompressionMethod.JPEG13Bit:
					// convert the image to compressed format
					Compression.CompressFrame(frame, out tempData, CompressionMethod.JPEG13Bit, 20, _dicomRescaleSlope);
					break;

				// Uncompressed frames are copied byte for byte, so a 512 x 512 frame gives 524288
				// bytes.
				default:
					// convert the image to raw format
					System.Buffer.BlockCopy(frame, 0, tempData, 0, frame.Length * 2);
					break;

			}

			// add image to the manager
			bool result = false;

			if (_saveImmediately)
			{
				// On the first immediate-mode frame, _manager flushes an empty image element into
				// the temp file named by WriteHeader; JPEG13Bit gets an element built for the
				// frame count, other methods a plain uncompressed element.
				if (_currentFrame == 0)
				{
					if (_compressionMethod == CompressionMethod.JPEG13Bit)
						_manager.Flush(
							group: StudyManager.GetEmptyImageElement(
								numFrames: _numberOfImages,
								pixelDataGroupTag: PIXEL_DATA_GROUP_TAG,
								pixelDataTag: PIXEL_DATA_TAG),
							tempDestination: _fileNameTemp);
					else
						_manager.Flush(
							group: StudyManager.GetEmptyUncompressedImageElement(
								pixelDataGroupTag: PIXEL_DATA_GROUP_TAG,
								pixelDataTag: PIXEL_DATA_TAG),
							tempDestination: _fileNameTemp);

					// File.OpenWrite opens the temp file at position 0 without truncating it; the
					// writes below seek explicitly, and the stream stays open until CloseStudy.
					_outStream = File.OpenWrite(_fileNameTemp);
					_bw = new BinaryWriter(_outStream);

					// The offset array is created here only if it is still null, sized by
					// _numberOfImages from SetParameter(CubeSizeZ).
					if (_imageOffsetArray == null)
						_imageOffsetArray = new Int32[_numberOfImages];
				}

				if (_compressionMethod == CompressionMethod.JPEG13Bit)
				{
					// A compressed frame's offset is the byte count of the earlier items. The
					// entry goes into the table at headerSize + 20 + 4 * frame, which matches the
					// layout IsValid reads: 4 bytes each of tag, layout value, undefined length,
					// item tag and table length. With a 524288-byte header, frame 2 goes at
					// 524316.
					_imageOffsetArray[_currentFrame] = _totalBytes;
					_bw.BaseStream.Position = _headerSize + (2 * sizeof(ushort)) + sizeof(Int32) + (3 * sizeof(Int32)) + _currentFrame * sizeof(Int32);
					_bw.Write(_totalBytes);
					// After the table entry, the writer returns to the end of the file and appends
					// an item tag, the length and the compressed bytes. If the first frame is 1000
					// bytes, _totalBytes becomes 1008, and the second frame's entry is 1008.
					_bw.Seek(0, SeekOrigin.End);
					_bw.Write(DICOM.CItemTag);
					_bw.Write(tempData.Length);
					_bw.Write(tempData);
					_bw.Flush();
					_totalBytes += tempData.Length + 2 * sizeof(Int32);
				}
				else
				{
					// Uncompressed frames are appended back to back, matching the 2*i*X*Y offsets
					// that IsValid computes.
					_bw.Seek(0, SeekOrigin.End);
					_bw.Write(tempData);
					_bw.Flush();
				}

				_currentFrame++;
				result = true;
			}
			else
			{
				// Without immediate saving, frames are collected in _manager and written by
				// CloseStudy through SaveToTempFile; uncompressed frames are added as OW with data
				// size 0.
				if (_compressionMethod != CompressionMethod.None)
					result = _manager.AddImage(sour: tempData);
                else
                    result = _manager.AddImage(sour: tempData, vr: "OW", dataSize: 0);
			}

			return result;
		}

		/// <summary>
		/// Close currently opened study
		/// </summary>
		public override bool CloseStudy()
		{
			// The pinned volume is released first, whatever the mode: its handles are freed before
			// the slice arrays and the pointer array are dropped.
			bool result = true;
            if (_cube != null)
            {
                DeallocateGCHandles();
                for (int i = 0; i < _cube.Length; i++)
                {
                    _cube[i] = null;
                }
                _cubePtrs = null;
                _cube = null;
            }

            // Only a write-mode study whose header was written is saved. Read-mode studies,
            // including those changed by OverwriteHeader, are only released.
            if (_accessMode == AccessMode.Write)
            {
                if (_isChanged)
                {
                    if (_saveImmediately)
                    {
                        if (_bw != null && _outStream != null && _outStream.CanWrite)
                        {
							// A JPEG13Bit stream ends with the sequence delimitation tag and a
							// zero length after the last item.
							if (_compressionMethod == CompressionMethod.JPEG13Bit)
							{
								_bw.Write(DICOM.CSequenceDelimitationTag);			// 0xE0DD FFFF
								_bw.Write(0);					// no length
								_bw.Flush();
							}
							_bw.Close();
							_outStream.Close();
						}
					}
					else
					{
						// Without immediate saving, the whole study held in _manager is written to
						// a temp file here; on failure the method returns false without touching
						// _fileName.
						result = _manager.SaveToTempFile(out _fileNameTemp);
						if (!result)
							return false;
                    }

                    try
                    {
						// The temp file is copied to _fileName, with progress reported through
						// CopyFileCb when requested. File.Copy without an overwrite flag throws if
						// _fileName already exists, and any copy exception makes the result false.
						if (FireCopyFileProgressEvent)
						{
							FileInfo sourceFI = new FileInfo(_fileNameTemp);
							FileInfo destinationFI = new FileInfo(_fileName);

							FileRoutines.CopyFile(
								sourceFile: sourceFI,
								destinationFile: destinationFI,
								options: CopyFileOptions.None,
								progressHandler: CopyFileCb);
						}
						else
						{
							File.Copy(_fileNameTemp, _fileName);
						}
					}
					catch (Exception)
					{
						result = false;
					}

					// The temp file is deleted whether or not the copy succeeded, and deletion
					// errors are ignored.
					try
					{
						File.Delete(_fileNameTemp);
					}
					catch (Exception)
					{
                    }
                }
            }

			return result;
		}
		#endregion

		/// <summary>
		/// This function reads the header and converts the DICOM tags
		/// into the study fields
		/// </summary>
		private void ReadHeader()
		{
			// Group and element numbers here are decimal: (2, 3) is (0002,0003) and (8, 24) is
			// (0008,0018). NUL characters are trimmed from both ends of each UID.
			_dicomMediaStorageSOPInstanceUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(2, 3), "").Trim('\x00');
			_dicomImplementationClassUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(2, 18), "").Trim('\x00');
			_dicomSOPInstanceUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 24), "").Trim('\x00');

			// A missing acquisition datetime becomes DateTime.Now, and the study and content
			// timestamps below fall back to it.
			_dicomAcquisitionDateTime = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 42), DateTime.Now, false);
			// Date (8,32) and time (8,48) are joined and parsed as yyyyMMddHHmmss. A missing pair
			// gives "" and takes the acquisition datetime. Any other length or format makes
			// ParseExact throw FormatException, which nothing in IsValid catches.
			String studyDateTime = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 32), "")
				+ Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 48), "");
			_dicomStudyDateTime = studyDateTime == ""
				? _dicomAcquisitionDateTime
				: DateTime.ParseExact(
				studyDateTime,
				"yyyyMMddHHmmss",
				System.Globalization.CultureInfo.InvariantCulture);
			String contentDateTime = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 35), "")
				+ Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 51), "");
			_dicomContentDateTime = contentDateTime == ""
				? _dicomAcquisitionDateTime
				: DateTime.ParseExact(
				contentDateTime,
				"yyyyMMddHHmmss",
				System.Globalization.CultureInfo.InvariantCulture);

			_dicomAccessionNumber = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 80), "");
			_dicomManufacturer = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 112), "");
			_dicomInstitutionName = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 128), "");
			_dicomInstitutionAddress = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 129), "");
			_dicomReferringPhysiciansName = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 144), "");
			// Each combined name is split back into first, last and middle parts, so GetParameter
			// can return the parts even though only the combined name is stored.
			ParseDICOMName(
				_dicomReferringPhysiciansName,
				out _referringPhysiciansFirstName,
				out _referringPhysiciansLastName,
				out _referringPhysiciansMiddleName);
			_dicomStationName = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 4112), "");
			_dicomStudyDescription = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 4144), "");
			_dicomPerformingPhysiciansName = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 4176), "");
			ParseDICOMName(
				_dicomPerformingPhysiciansName,
				out _performingPhysiciansFirstName,
				out _performingPhysiciansLastName,
				out _performingPhysiciansMiddleName);
			_dicomManufacturersModelName = Root.GetValueFromDataElement(
				_manager.GetDataElement(8, 4240), "");
			_dicomPatientsName = Root.GetValueFromDataElement(
				_manager.GetDataElement(16, 16), "");
			ParseDICOMName(
				_dicomPatientsName,
				out _patientsFirstName,
				out _patientsLastName,
				out _patientsMiddleName);
			_dicomPatientsUniqueID = Root.GetValueFromDataElement(
				_manager.GetDataElement(16, 32), "");
			_dicomPatientsBirthDate = Root.GetNullableDateFromDataElement(
				_manager.GetDataElement(16, 48),
				new DateTime(2000, 1, 1),
				limitYear: true);
			_dicomPatientsSex = Root.GetValueFromDataElement(
				_manager.GetDataElement(16, 64), "");
			_dicomOtherPatientIDs = Root.GetValueFromDataElement(
				_manager.GetDataElement(16, 4096), "");
			_dicomPatientComments = Root.GetValueFromDataElement(
				_manager.GetDataElement(16, 16384), "");
			_dicomDeviceSerialNumber = Root.GetValueFromDataElement(
				_manager.GetDataElement(24, 4096), "");
			_dicomSoftwareVersions = Root.GetValueFromDataElement(
				_manager.GetDataElement(24, 4128), "");
			_dicomDateofLastCalibration = Root.GetValueFromDataElement(
				_manager.GetDataElement(24, 4608), "");
			_dicomTimeofLastCalibration = Root.GetValueFromDataElement(
				_manager.GetDataElement(24, 4609), "");
			_dicomPatientPosition = Root.GetValueFromDataElement(
				_manager.GetDataElement(24, 20736), "");
			_dicomAcquisitionDuration = Root.GetValueFromDataElement(
				_manager.GetDataElement(24, 36979), 0.0);
			_dicomStudyInstanceUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(32, 13), "").Trim('\x00');
			_dicomSeriesInstanceUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(32, 14), "").Trim('\x00');
			_dicomFrameofReferenceUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(32, 82), "").Trim('\x00');
			// Frame count from (0028,0008); IsValid rejects the study when it reads as 0 or less.
			_dicomNumberOfImages = Root.GetValueFromDataElement(
				_manager.GetDataElement(40, 8), 0);
			_dicomImageRows = Root.GetValueFromDataElement(
				_manager.GetDataElement(40, 16), (UInt16)0);
			_dicomImageColumns = Root.GetValueFromDataElement(
				_manager.GetDataElement(40, 17), (UInt16)0);
			_dicomRequestingPhysiciansName = Root.GetValueFromDataElement(
				_manager.GetDataElement(50, 4146), "");
			ParseDICOMName(
				_dicomRequestingPhysiciansName,
				out _requestingPhysiciansFirstName,
				out _requestingPhysiciansLastName,
				out _requestingPhysiciansMiddleName);

			// Header size from (0019,0009), default 0. IsValid uses it as the pixel data offset,
			// and OverwriteHeader refuses to run while it is 0.
			_headerSize = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 9), 0);
			// Study type text from (0019,0011); a missing element passes "0" to ConvertStudyType,
			// and an Unknown result is replaced by Reconstructed.
			_studyType = ConvertStudyType(Convert.ToString(
				Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 17), "0")));
			if (_studyType == DICOMLib.StudyType.Unknown)
					_studyType = DICOMLib.StudyType.Reconstructed;
			_compressionMethod = Compression.ConvertCompressionMethod(Convert.ToString(
				Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 18), "0")));
			_dicomStudyTitle = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 19), "");
			_dicomDeviceType = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 32), "");
			// The private image size (0019,0030) wins; when it reads as 0, X falls back to columns
			// (0028,0011), and below Y falls back to rows (0028,0010).
			_imageSizeX = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 48), (UInt16)0);
			if (_imageSizeX == 0)
				_imageSizeX = _dicomImageColumns;
			_imageSizeY = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 49), (UInt16)0);
			if (_imageSizeY == 0)
				_imageSizeY = _dicomImageRows;
			_dicomNumberOfFrames = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4097), 0);
			_dicomDetectorRows = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4098), 0);
			_dicomDetectorColumns = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4099), 0);
			_dicomPixelSizeX = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4100), 0.0);
			_dicomPixelSizeY = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4101), 0.0);
			_dicomSmallestImagePixelValue = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4102), (UInt16)0);
			_dicomLargestImagePixelValue = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4103), (UInt16)0);
			_dicomWAC = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4104), 0.0);
			_dicomCentralSlice = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4105), 0.0);
			_dicomFrameTime = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4112), 0);
			_dicomDistanceSourceToDetector = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4128), 0.0);
			_dicomDistanceObjectToDetector = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4129), 0.0);
			_dicomDataCollectionDiameter = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4130), 0.0);
			_dicomGantryDetectorTilt = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4131), 0.0);
			_dicomTableHeight = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4132), 0.0);
			_dicomRevolutionTime = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4134), 0.0);
			_dicomSingleCollimationWidth = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4135), 0.0);
			_dicomTotalCollimationWidth = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4136), 0.0);
			_dicomExposureTime = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4144), 0);
			_dicomTubeCurrent = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4145), 0.0);
			_dicomTubeVoltage = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4146), 0.0);
			_dicomExposure = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4147), 0.0);
			_dicomWindowCenter = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4176), 0.0);
			_dicomWindowWidth = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4177), 0.0);
			// A missing intercept gives -1024 and a missing slope gives 1.0, while a new study
			// starts with slope 2.
			_dicomRescaleIntercept = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4178), -1024.0);
			_dicomRescaleSlope = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4179), 1.0);
			_dicomOrbitStart = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4192), 0.0);
			_dicomOrbitAngle = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4193), 0.0);
			_dicomOrbitEnd = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4194), 0.0);
			_dicomIgnoreEdgeLeft = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4209), 0);
			_dicomIgnoreEdgeRight = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4210), 0);
			_dicomCubeOffsetX = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4225), 0.0);
			_dicomCubeOffsetY = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4226), 0.0);
			_dicomTauDetector = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4227), 0.0);
			_dicomTauCOR = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4228), 0.0);
			// A voxel size that is missing or stored as 0 is replaced by 0.4 on each axis, so the
			// pixel sizes IsValid copies for Frame's thickness division are nonzero.
			_dicomVoxelSizeX = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4240), (Single)0);
			if (_dicomVoxelSizeX == 0)
				_dicomVoxelSizeX = 0.4f;
			_dicomVoxelSizeY = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4241), (Single)0);
			if (_dicomVoxelSizeY == 0)
				_dicomVoxelSizeY = 0.4f;
			_dicomVoxelSizeZ = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4242), (Single)0);
			if (_dicomVoxelSizeZ == 0)
				_dicomVoxelSizeZ = 0.4f;
			_dicomReconstructionDiameter = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4243), 0.0);
			_dicomPerformingPhysiciansUniqueID = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4368), "");
			_dicomReferringPhysiciansUniqueID = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4369), "");
			_dicomRequestingPhysiciansUniqueID = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4370), "");
			_dicomAcquisitionProtocol = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4384), "");
			_dicomReconstructionProtocol = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4385), "");
			_dicomMaxValue = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4400), (UInt16)0);
			_dicomMinValue = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4401), (UInt16)0);
			_dicomGainMaxValue = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4402), (UInt16)0);
			_dicomCutoffValue = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4405), (UInt16)0);
			_cephalometricMovement = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4608), (Single)0);
			_numberOfImagesUpper = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4609), 0);
			_dicomCubeOffsetXUpper = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4629), 0.0);
			_dicomCubeOffsetYUpper = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4630), 0.0);
			_dicomCubeOffsetZUpper = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4631), 0.0);
			_dicomUpperAngle = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4632), 0.0);
			_dicomTopCollimation = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4640), 0);
			_dicomPaddingColCount = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4641), 0);
			_dicomExtrapColCount = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4642), 0);
			_dicomHUCorrection = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4645), 0);
			_dicomZMin = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4656), 0);
			_dicomZMax = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4657), 0);
			// The irradiation event UID generated in the constructor is replaced by the private
			// copy (0019,1240), or by an empty string when that element is absent.
			_dicomIrradiationEventUID = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4672), "");
			_dicomPlaneOrientationSequence = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4688), "");
			_dicomOverheadPosition = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4704), 0);
			_dicomChairPosition = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4705), 0);
			_dicomNotes = Root.GetValueFromDataElement(
				_manager.GetDataElement(25, 4864), "");
		}

		#region Open Study

		/// <summary>
		/// This function allocates memory and opens the specified workspace
		/// </summary>
		/// <returns>
		/// OpenStudyResult (.None, .Success, .FileNotExists, .InvalidHeaderFile,
		/// .InvalidStudyFile, .NotEnoughMemoryFreeStore, .OutOfMemory, .Failed) 
		/// </returns>
		public override OpenStudyResult OpenStudy()
		{
			// Outside Read mode this reports Success without doing anything, so IsValid must be
			// called first. The method relies on _imageOffsetArray, _imageOffset, the image sizes
			// and _compressionMethod, all of which IsValid sets.
			if (_accessMode != AccessMode.Read)
				return OpenStudyResult.Success;

			// result code of openning and reading image file
			OpenStudyResult retVal = OpenStudyResult.None;

			FileInfo fInfo = new FileInfo(_fileName);
			if (!fInfo.Exists)
				return OpenStudyResult.FileNotExists;
			FileStream fileStream = File.OpenRead(_fileName);
			BinaryReader reader = new BinaryReader(fileStream);

			try
			{
				// The volume is a jagged array of per-slice UInt16[X, Y] arrays. Each slice is
				// pinned and its address stored in _cubePtrs, and _cubePtrs is itself pinned so
				// that _cubeData can point at it; Frame hands that pointer to the native routines.
				_cube = new UInt16[_numberOfImages][,];
				_handleCubeData = new GCHandle[_numberOfImages];
				_cubePtrs = new IntPtr[_numberOfImages];

				// allocating memory space
				_handleCubePtrsData = GCHandle.Alloc(_cubePtrs, GCHandleType.Pinned);

				// get pointers to our memory space
				_cubeData = Marshal.UnsafeAddrOfPinnedArrayElement(
					_cubePtrs, 0);

				// load image file into memory
				for (short ctr = 0; ctr < _numberOfImages; ctr++)
				{
					// Cancellation is polled before each frame; cancelling yields Failed, and the
					// handles are freed after the loop.
					bool op_cancelled = false;
					FireIsCanceled(ref op_cancelled);
					if (op_cancelled)
					{
						retVal = OpenStudyResult.Failed;
						break;
					}

					Int64 offset;
					int length;
					byte[] data;

					_cube[ctr] = new UInt16[_imageSizeX, _imageSizeY];

					if (_compressionMethod == CompressionMethod.None)
					{
						// frames follow the 12-byte OW element header (tag, VR, length)
						offset = _imageOffsetArray[ctr] + _imageOffset
							+ 2 * sizeof(ushort) + 2 * sizeof(int);

						if (!_externalData)
							reader.BaseStream.Position = offset;

						// In the raw layout the read length is X * Y * 2 bytes, for example 512 *
						// 512 * 2 = 524288.
						length = _imageSizeX * _imageSizeY * sizeof(UInt16);
					}
					else
					{
						// In the compressed layout, item i starts at its table value plus
						// _imageOffset, plus the 20-byte element-and-item prefix, plus 4 bytes of
						// table per frame. With a 524288-byte header, 300 frames and a table entry
						// of 1008, that is 524288 + 20 + 1200 + 1008 = 526516; the item tag and
						// its length are read there.
						offset = _imageOffsetArray[ctr]
							+ _imageOffset
							+ 2 * sizeof(ushort)
							+ sizeof(int)
							+ 3 * sizeof(int)
							+ _numberOfImages * sizeof(int);

						if (!_externalData)
						{
							// make sure offset is right
							reader.BaseStream.Position = offset;
							// Check rather item is sq-delim-item == FFFE E0DD
							if (reader.ReadInt32() != DICOM.CItemTag)
							{
								retVal = OpenStudyResult.InvalidStudyFile;
								break;
							}
							// read int32 length.
							length = reader.ReadInt32();
						}
						else
						{
							// The external path fetches the same 8-byte item tag and length
							// through the event, then moves offset past them so that the data
							// request starts at the frame bytes.
							if (!FireGetExternalData(
								offset: offset,
								length: 8,
								data: out data))
							{
								retVal = OpenStudyResult.InvalidStudyFile;
								break;
							}
							if (BitConverter.ToInt32(data, 0) != DICOM.CItemTag)
							{
								retVal = OpenStudyResult.InvalidStudyFile;
								break;
							}

							length = BitConverter.ToInt32(data, 4);
							offset += 8;
						}
					}

					if (!_externalData)
					{
						// The length is checked against the bytes left in the file, so a bad
						// length ends loading with InvalidStudyFile before any read.
						if (length < 0
							|| length > reader.BaseStream.Length - reader.BaseStream.Position)
						{
							retVal = OpenStudyResult.InvalidStudyFile;
							break;
						}
						data = new byte[length];
						System.Buffer.BlockCopy(reader.ReadBytes(length), 0, data, 0, length);
					}
					else
					{
						// For external data only negative values are rejected here; the event
						// decides whether the requested range exists.
						if (length < 0 || offset < 0 || !FireGetExternalData(
							offset: offset,
							length: length,
							data: out data))
						{
							retVal = OpenStudyResult.InvalidStudyFile;
							break;
						}
					}

					// Decompression writes into _cube[ctr] by reference, with quality 20 and the
					// stored rescale slope, mirroring the arguments WriteFrame used.
					int error_code = 
						Compression.UncompressFrame(
							compressedFrame: data,
							frame: ref _cube[ctr],
							compressionMethod: _compressionMethod,
							compressionQuality: 20,
							rescaleSlope: _dicomRescaleSlope);

					// allocating memory space
					_handleCubeData[ctr] =
						GCHandle.Alloc(_cube[ctr], GCHandleType.Pinned);

					// get pointers to our memory space
					_cubePtrs[ctr] =
						Marshal.UnsafeAddrOfPinnedArrayElement(
						_cube[ctr], 0);

					// Subscribers see a 1-based frame number and may ask to stop. Stopping frees
					// the handles, drops the volume, raises LoadingStopped and reports
					// InvalidStudyFile.
					bool interrupt_requested = false;
					FireFrameLoaded(
						frameNumber: ctr + 1,
						totalFrames: _numberOfImages,
						cancel: ref interrupt_requested);

					if (interrupt_requested)
					{
						// deallocate array we were attempting to load
						DeallocateGCHandles();

						// set the workspace to null
						_cube = null;

						// fire our loading stopped event
						FireLoadingStopped();

						retVal = OpenStudyResult.InvalidStudyFile;
						break;
					}
				}

				// retVal is still None only when every frame loaded, and it then becomes Success.
				if (retVal == OpenStudyResult.None)
					retVal = OpenStudyResult.Success;
			}
			catch (Exception e)
			{
				// Exceptions are logged; OutOfMemoryException maps to OutOfMemory and anything
				// else to Failed, and the partly built volume is dropped.
				Log.Write(e);

				if (e is OutOfMemoryException)
					retVal = OpenStudyResult.OutOfMemory;
				else
					retVal = OpenStudyResult.Failed;

				_cube = null;
			}

			// Any result other than Success releases the pinned handles.
			if (retVal != OpenStudyResult.Success)
			{
				// dealocate memory objects
				DeallocateGCHandles();
			}

			if (!_externalData)
			{
				// close the file
				reader.Close();
				fileStream.Close();
			}

			return retVal;
		}

		/// <summary>
		/// Frees each allocated slice handle and the handle on the pointer array, then drops the
		/// handle array. Because IsAllocated is checked and the array is nulled, a second call from
		/// CloseStudy or an OpenStudy error path frees nothing more.
		/// </summary>
		private void DeallocateGCHandles()
		{
			if (_handleCubeData != null && _handleCubeData.Length != 0)
				for (int item = 0; item < _handleCubeData.Length; item++)
					if (_handleCubeData[item].IsAllocated)
						_handleCubeData[item].Free();

			if (_handleCubePtrsData.IsAllocated)
				_handleCubePtrsData.Free();

            _handleCubeData = null;
        }
        #endregion

		/// <summary>
		/// Adapter passed to FileRoutines.CopyFile: it forwards each progress report through
		/// FireCopyFileProgress and returns the action that call sets.
		/// </summary>
		private CopyFileCallbackAction CopyFileCb(FileInfo source, FileInfo destination, object state, Int64 totalFileSize, Int64 totalBytesTransferred)
		{
			CopyFileCallbackAction result;
			FireCopyFileProgress(state, totalFileSize, totalBytesTransferred, out result);
			return result;
		}
	}
}
