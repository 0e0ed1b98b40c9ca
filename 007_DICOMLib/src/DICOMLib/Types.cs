using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;


namespace DICOMLib
{
    public enum AccessMode
    {
        Read = 0,
        Write = 1,
    }

    /// <summary>
    /// Values 0 to 8 name the compression applied to study data. The numeric values may be stored,
    /// so existing numbers should not be reassigned.
    /// </summary>
    public enum CompressionMethod
    {
        None = 0,
        ZLib = 1,
        BZip2 = 2,
        RLE = 3,

        JPEG13Bit = 4,
        JPEG13BitMax = 5,
        JPEG2000 = 6,
        JPEG2000Max = 7,
        Wavelet = 8
    }

    /// <summary>
    /// Receives source and destination files, the caller's state, the total size and the bytes
    /// copied so far. The returned action controls how the copy proceeds.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(System.IO.FileInfo source, System.IO.FileInfo destination, Object state, long totalFileSize, long totalBytesTransferred);

    public enum CopyFileCallbackAction
    {
        Continue = 0,
        Cancel = 1,
        Stop = 2,
        Quiet = 3
    }

    /// <summary>
    /// Lists the flags that specify how the file is to be copied.
    /// </summary>
    [Flags]
    public enum CopyFileOptions : int
    {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// The copy operation fails immediately if the target exists.
        /// </summary>
        FailIfDestinationExists = 0x1,

        /// <summary>
        /// Progress of the copy is tracked in the target file,
        /// allowing the copy to be automatically restarted if interrupted.
        /// </summary>
        Restartable = 0x2,

        /// <summary>
        /// Allow the copying of encrypted files to destinations
        /// that do not support encryption. Use this 
        /// option for archiving on a non-Windows OS.
        /// </summary>
        AllowDecryptedDestination = 0x8,

        /// <summary>
        /// Union of the three options declared above. It leaves out 0x4.
        /// </summary>
        All = FailIfDestinationExists | Restartable | AllowDecryptedDestination //Encrypted files are copied to non-encrypted destinations
    }

    /// <summary>
    /// The progress delegate returns its decision through the out action instead of a return value.
    /// </summary>
    public delegate void CopyFileProgressDelegate(object state, long totalFileSize, long totalBytesTransferred, out CopyFileCallbackAction action);

    public struct DICOMDateTimeHolder
    {
        public string DatePart;
        public string TimePart;
    }

    public enum FrameDataType
    {
        Raw = 0,
        Data = 1,
        Matrix = 2
    }

    /// <summary>
    /// The handler can set cancel to true to request that frame loading stop.
    /// </summary>
    public delegate void FrameLoadedDelegate(int frameNumber, int totalFrames, ref bool cancel);

    /// <summary>
    /// Fetches length bytes starting at offset from outside storage. A false return means the data
    /// is not available.
    /// </summary>
    public delegate bool GetExternalDataDelegate(long offset, long length, out byte[] data);

    public interface IDICOMDataSource
    {
        /// <summary>
        /// Looks up a value by group and element tag. Through cont the source can tell the caller
        /// whether to keep going.
        /// </summary>
        object GetData(ushort groupTag, ushort tag, ref bool cont);
    }

    public delegate void IsCanceledDelegate(ref bool value);

    /// <summary>
    /// Negative values mark an invalid study and 1 is success. The other values each name the frame
    /// or geometry check that failed.
    /// </summary>
    public enum LoadFrameStatus
    {
        InvalidStudy = -1,
        None = 0,
        OK = 1,
        InvalidSlicesX = 2,
        InvalidSlicesY = 3,
        InvalidSlicesZ = 4,
        InvalidPictureHeight = 5,
        InvalidPointsNumber = 6,
        InvalidSliceThickness = 7,
        InvalidTopMargin = 8,
        InvalidVoxelRatio = 9,
        PanoramicPointsNull = 10,
        CurveOffsetPointNull = 11
    }

    public delegate void LoadingStoppedDelegate();

    public enum OpenStudyResult
    {
        None = 0,
        Success = 1,
        Failed = 2,
        OutOfMemory = 3,
        FileNotExists = 4,
        InvalidStudyFile = 5,
        Canceled = 6,
    }

    /// <summary>
    /// Delegate describing arguments passed after parsing DICOM group header.
    /// The delegate accepts:
    ///  the last parsed groupID
    ///  name of the last parsed group
    ///  into number of the last parsed group
    ///  the total count of groups in the DICOM study
    /// </summary>
    public delegate void ParseHeaderDelegate(UInt16 groupID, string groupName, int groupNumber, int totalGroups);

    /// <summary>
    /// Marker is marshalled as exactly four inline bytes, so the array must hold four elements when
    /// the struct is marshalled.
    /// </summary>
    public struct RLEHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] public Byte[] Marker;

        public Int32 Method;
        public Int16 Xs;
        public Int16 Ys;
        public Int32 Size;
    }

    public enum SaveDirections
    {
        All = 0,
        Header = 1,
        Images = 2,
    }

    public delegate bool SetExternalDataDelegate(long offset, byte[] data);

    /// <summary>
    /// The gaps in the numbering are deliberate. Cross-section kinds sit at 20 and up, selection
    /// kinds at 30 and up, and each decade mirrors the order plain, TMJ left, TMJ right, oblique.
    /// </summary>
    public enum SliceType
    {
        None = 0,

        Coronal = 1,
        Sagittal = 2,
        Axial = 3,
        Panoramic = 6,
        Oblique = 7,

        Frame = 8,
        TMJLeft = 10,
        TMJRight = 11,

        CrossSection = 20,
        CrossSectionTMJLeft = 21,
        CrossSectionTMJRight = 22,
        CrossSectionOblique = 23,

        CrossSectionSelection = 30,
        CrossSectionSelectionTMJLeft = 31,
        CrossSectionSelectionTMJRight = 32,
        CrossSectionSelectionOblique = 33,

        _3D = 40,

        // views of the viewer's nerve canal with no counterpart above
        Axial_Reversed = 41,
        ThreeH = 42,
        Fusion = 43,
        Overlay = 44
    }

    public enum StudyCustomData
    {
        ExtrapolationCoefficients = 0
    }

    /// <summary>
    /// Numbers identify parameters and may be persisted, so new entries should be appended rather
    /// than inserted.
    /// </summary>
    public enum StudyParameter
    {
        None = 0,

        AcquisitionDateTime = 1,

        NumberOfFrames = 2,
        FrameSizeX = 3,
        FrameSizeY = 4,

        PixelSizeX = 5,
        PixelSizeY = 6,

        PatientsUniqueID = 7,
        OtherPatientsID = 8,
        PatientsFirstName = 9,
        PatientsLastName = 10,
        PatientsMiddleName = 11,
        PatientsBirthDate = 12,
        PatientsSex = 13,

        PerformingPhysiciansUniqueID = 14,
        PerformingPhysiciansFirstName = 15,
        PerformingPhysiciansLastName = 16,
        PerformingPhysiciansMiddleName = 17,

        ReferringPhysiciansUniqueID = 18,
        ReferringPhysiciansFirstName = 19,
        ReferringPhysiciansLastName = 20,
        ReferringPhysiciansMiddleName = 21,

        RequestingPhysiciansUniqueID = 22,
        RequestingPhysiciansFirstName = 23,
        RequestingPhysiciansLastName = 24,
        RequestingPhysiciansMiddleName = 25,

        StudyTitle = 26,
        StudyType = 27,

        CompressionMethod = 28,

        MaxValue = 29,
        MinValue = 30,

        GainMaxValue = 31,
        CutoffValue = 32,

        FrameTime = 33,
        ExposureTime = 34,
        Exposure = 35,
        TubeCurrent = 36,
        TubeVoltage = 37,

        OrbitStart = 38,
        OrbitEnd = 39,
        OrbitAngle = 40,

        CubeSizeX = 41,
        CubeSizeY = 42,
        CubeSizeZ = 43,

        VoxelSizeX = 44,
        VoxelSizeY = 45,
        VoxelSizeZ = 46,

        WAC = 47,
        CollimationTop = 48,

        CentralSlice = 49,
        IgnoreEdgeLeft = 50,
        IgnoreEdgeRight = 51,

        SourceToDetectorDistance = 52,
        ObjectToDetectorDistance = 53,
        HUCorrection = 54,

        PlanningRaw = 55,
        PlanningRec = 56,

        StudyDescription = 57,
        InstitutionName = 58,
        InstitutionAddress = 59,

        DeviceSerialNumber = 60,
        SoftwareVersion = 61,

        StationName = 62,
        ManufacturersModelName = 63,

        DeviceType = 64,
        StudyLocation = 65,
        AcquisitionProtocol = 66,

        TauDetector = 67,
        TauCenterOfRotation = 68,

        ContentDateTime = 69,
        AcquisitionDuration = 70,
        StudyID = 71,
        SeriesNumber = 72,
        InstanceNumber = 73,

        ImageComments = 74,

        ZMax = 75,
        ZMin = 76,
        CubeOffsetX = 77,
        CubeOffsetY = 78,
        CompRatio = 79,

        Notes = 80,

        ParentStudyID = 81,
        ProductID = 82,

        AccessionNumber = 83,
        PatientComments = 84,

        LastCalibrationDate = 85,
        LastCalibrationTime = 86,

        DataCollectionDiameter = 87,
        RevolutionTime = 88,
        ReconstructionDiameter = 89,

        WindowCenter = 90,
        WindowWidth = 91,

        BadFrames = 92,

        ReconstructionProtocol = 93,
        CephalometricMovement = 94,
        NumberOfFramesUpper = 95,
        CubeOffsetXUpper = 96,
        CubeOffsetYUpper = 97,
        CubeOffsetZUpper = 98,
        UpperAngle = 99,

        PaddingColCount = 100,
        ExtrapColCount = 101,
        EnableExtrapolation = 102,
        StudyDateTime = 103,
        PlaneOrientationSequence = 104,
        OverheadPosition = 105,
        ChairPosition = 106,
        RescaleSlope = 107,
    }

    /// <summary>
    /// Values from 10 upward form a separate group for slice-based studies.
    /// </summary>
    public enum StudyType
    {
        Unknown = 0,
        Raw = 1,
        Gain = 2,
        Offset = 3,
        Reconstructed = 4,
        Snapshot = 5,
        Helical = 6,

        Slices = 10,
        SlicesRaw = 11,
        SlicesReconstructed = 12
    }
}
