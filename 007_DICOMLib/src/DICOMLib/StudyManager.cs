/*
 * Defines the base study manager for CT study files. It holds scan geometry and format fields and
 * exposes them as properties. Its virtual load, write and parameter members return empty or
 * failing results in the base version, so subclasses must override them. A static factory tries
 * the known study managers in a fixed order and returns the first whose IsValid holds. Loading
 * code reports progress, cancellation, header parsing and external data access through events
 * raised by the Fire helpers. PanoramicFrame pins managed arrays and passes them, with the cube's
 * pointer array, to native routines that build a panoramic image; static helpers map strings and
 * dates to enum values and DICOM text, and build pixel-data element headers.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Quavinia.Common.Declarations;

namespace DICOMLib
{
    /// <summary>
    /// The fields are protected so subclasses can fill them while reading a study. This class only
    /// reads them back through properties and in PanoramicFrame.
    /// </summary>
    public class StudyManager
    {
        #region Protected fields
        protected string _fileName = "";
        protected StudyType _studyType = StudyType.Unknown;
        protected CompressionMethod _compressionMethod = CompressionMethod.None;
        protected float _compressionRatio = 0;
        protected int _numberOfImages = 0;
        protected int _imageSizeX = 0;
        protected int _imageSizeY = 0;
        protected double _imagePixelSizeX = 0;
        protected double _imagePixelSizeY = 0;
        protected double _imagePixelSizeZ = 0;
        /// <summary>
        /// Written by the NumFrames setter, but the base NumFrames getter returns 0 no matter what
        /// is stored, so a meaningful count comes only from an override.
        /// </summary>
        private int _numberOfFrames = 0;
        protected int _headerSize = 0;
        protected bool _saveImmediately = false;
        protected float _cephalometricMovement = 0;
        protected int _numberOfImagesUpper = 0;
        /// <summary>
        /// Both flags are only stored and returned by their properties; nothing else in this class
        /// reads them.
        /// </summary>
        protected bool _fireCopyFileProgressEvent = false;
        protected bool _externalData = false;

        /// <summary>
        /// The loaded volume. PanoramicFrame reports InvalidStudy while it is null, and CloseStudy
        /// sets it back to null.
        /// </summary>
        protected ushort[][,] _cube;
        /// <summary>
        /// An array of native pointers into the cube's data. PanoramicFrame passes the address of
        /// the element at its offset to native code. UnsafeAddrOfPinnedArrayElement does not pin
        /// anything, so that address is meaningful only while this array stays pinned, which a
        /// handle such as _handleCubePtrsData can provide.
        /// </summary>
        protected IntPtr[] _cubePtrs;
        protected GCHandle[] _handleCubeData;
        protected GCHandle _handleCubePtrsData;
        protected IntPtr _cubeData;
        #endregion

        #region Public events
        /// <summary>
        /// Subscribers are reached only through the Fire methods below. Each checks for null first,
        /// so raising an event with no handlers does nothing or yields a default result.
        /// </summary>
        public event FrameLoadedDelegate FrameLoaded;
        public event LoadingStoppedDelegate LoadingStopped;
        public event IsCanceledDelegate IsCanceled;
        public event ParseHeaderDelegate ParseHeader;
        public event CopyFileProgressDelegate CopyFileProgress;
        public event GetExternalDataDelegate GetExternalData;
        public event SetExternalDataDelegate SetExternalData;
        #endregion

        #region Public properties
        /// <summary>
        /// GetStudyManager sets this before it reads IsValid, so an IsValid override can rely on
        /// the name being present.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        public StudyType StudyType
        {
            get { return _studyType; }
            set { _studyType = value; }
        }
        public CompressionMethod Compressionmethod
        {
            get { return _compressionMethod; }
            set { _compressionMethod = value; }
        }
        public float CompressionRatio
        {
            get { return _compressionRatio; }
            set { _compressionRatio = value; }
        }
        public int NumberOfImages
        {
            get { return _numberOfImages; }
            set { _numberOfImages = value; }
        }
        public int ImageSizeX
        {
            get { return _imageSizeX; }
            set { _imageSizeX = value; }
        }
        public int ImageSizeY
        {
            get { return _imageSizeY; }
            set { _imageSizeY = value; }
        }
        public double ImagePixelSizeX
        {
            get { return _imagePixelSizeX; }
            set { _imagePixelSizeX = value; }
        }
        public double ImagePixelSizeY
        {
            get { return _imagePixelSizeY; }
            set { _imagePixelSizeY = value; }
        }
        public double ImagePixelSizeZ
        {
            get { return _imagePixelSizeZ; }
            set { _imagePixelSizeZ = value; }
        }
        public int HeaderSize
        {
            get { return _headerSize; }
            set { _headerSize = value; }
        }
        public bool SaveImmediately
        {
            get { return _saveImmediately; }
            set { _saveImmediately = value; }
        }
        /// <summary>
        /// Both values must be nonzero. For example, a movement of 2.5 with NumberOfImagesUpper at
        /// 0 gives false.
        /// </summary>
        public bool IsCephalometric
        {
            get { return _cephalometricMovement != 0 && NumberOfImagesUpper != 0; }
        }
        public float CephalometricMovement
        {
            get { return _cephalometricMovement; }
            set { _cephalometricMovement = value; }
        }
        public int NumberOfImagesUpper
        {
            get { return _numberOfImagesUpper; }
            set { _numberOfImagesUpper = value; }
        }
        public bool FireCopyFileProgressEvent
        {
            get { return _fireCopyFileProgressEvent; }
            set { _fireCopyFileProgressEvent = value; }
        }
        public bool ExternalData
        {
            get { return _externalData; }
            set { _externalData = value; }
        }
        /// <summary>
        /// The base getter returns 0 and ignores the value the setter stores in _numberOfFrames.
        /// </summary>
        virtual public int NumFrames
        {
            get { return 0; }
            set { _numberOfFrames = value; }
        }

        /// <summary>
        /// Read-only. It returns null until a subclass assigns _cube, and null again after
        /// CloseStudy.
        /// </summary>
        public Array Cube
        {
            get { return _cube; }
        }
        #endregion

        #region Public functions
        /// <summary>
        /// PanoramicFrame relies on overrides of this method. Convert.ToInt16 and Convert.ToSingle
        /// turn the base null into 0, which then fails the size checks.
        /// </summary>
        virtual public object GetParameter(StudyParameter param)
        {
            return null;
        }
        /// <summary>
        /// The base ignores every parameter and value, so writes are lost unless a subclass
        /// overrides this.
        /// </summary>
        virtual public void SetParameter(StudyParameter param, object value)
        {
            // Not implemented
        }
        /// <summary>
        /// GetStudyManager uses this as its format probe. The base reports false, so only an
        /// override can claim a file.
        /// </summary>
        virtual public bool IsValid
        {
            get { return false; }
        }
        /// <summary>
        /// Loads a frame from the file (not the cube)
        /// </summary>
        /// <param name="frameNumber">number of frame to be loaded</param>
        /// <param name="frame">
        /// out parameter where loaded frame returns. 
        /// Given that it could be huge, one should avoid storing this info in memory.
        /// If study is a reconstructed slice, then use LoadFrameFromFile(int, out, SliceType)
        /// </param>
        /// <returns>
        /// Function returns "true" is frame has been loaded successfully or "false" otherwise.
        /// </returns>
        virtual public bool LoadFrameFromFile(int frameNumber, out ushort[,] frame)
        {
            // An out parameter must be assigned, so the base returns an empty 0-by-0 array with
            // false rather than null.
            frame = new ushort[0, 0];
            return false;
        }
        virtual public bool LoadFrameFromFile(int frameNumber, out ushort[,] frame, SliceType view)
        {
            frame = new ushort[0, 0];
            return false;
        }
        /// <summary>
        /// The base opens nothing and still reports Success.
        /// </summary>
        virtual public OpenStudyResult OpenStudy()
        {
            return OpenStudyResult.Success;
        }
        /// <summary>
        /// Drops only the reference to the cube and always reports true.
        /// </summary>
        virtual public bool CloseStudy()
        {
            _cube = null;
            return true;
        }
        virtual public UInt16[,] Frame(int frameNumber, SliceType vType, float thickness, double[] rotation, bool isMip)
        {
            // This method should be overriden in external study manager.
            return null;
        }
        /// <summary>
        /// Reports whether a flattened 3x3 matrix differs from the identity. Null means no
        /// rotation. Otherwise indexes 0 to 8 are read, so the array needs at least nine elements.
        /// The entries at 0, 4 and 8 must be exactly 1 and all others exactly 0. For example,
        /// [1,0,0,0,1,0,0,0,1] gives false, while a 0.9999 on the diagonal gives true.
        /// </summary>
        protected bool HasRotation(double[] rotation)
        {
            if (rotation == null)
                return false;
            int maxRot = 8;
            for (int i = 0; i <= maxRot;i++ )
            {
                if ((i == 0) || (i == 4) || (i == 8))
                {
                    if (rotation[i] != 1)
                        return true;
                }
                else
                {
                    if ((i == 1) || (i == 2) || (i == 3) || (i == 5) || (i == 6) || (i == 7))
                    {
                        if (rotation[i] != 0)
                            return true;
                    }
                }
            }
            return false;
         }
        /// <summary>
        /// cancel is forced to false first, so only a handler that sets it to true can stop
        /// loading. With several handlers, each receives the value left by the previous one, and
        /// the last one's value is returned.
        /// </summary>
        public void FireFrameLoaded(int frameNumber, int totalFrames, ref bool cancel)
        {
            cancel = false;
            if (FrameLoaded != null)
            {
                FrameLoaded(frameNumber, totalFrames, ref cancel);
            }
        }
        /// <summary>
        /// With no subscriber this does nothing, so header parsing goes on silently.
        /// </summary>
        public void FireParseHeader(UInt16 groupID, string groupName, int groupNumber, int totalGroups)
        {
            if (ParseHeader != null)
            {
                ParseHeader(groupID, groupName, groupNumber, totalGroups);
            }
        }
        /// <summary>
        /// action starts at Continue and changes only if a handler assigns it. With several
        /// handlers, the last handler's choice is the one returned.
        /// </summary>
        public void FireCopyFileProgress(object state, Int64 totalFileSize, Int64 totalBytesTransferred, out CopyFileCallbackAction action)
        {
            action = CopyFileCallbackAction.Continue;
            if (CopyFileProgress != null)
            {
                CopyFileProgress(state, totalFileSize, totalBytesTransferred, out action);
            }
        }
        public void FireLoadingStopped()
        {
            if (LoadingStopped != null)
                LoadingStopped();
        }
        /// <summary>
        /// Unlike FireFrameLoaded, this does not reset the flag, so with no subscriber the caller's
        /// value comes back unchanged.
        /// </summary>
        public void FireIsCanceled(ref bool isCanceled)
        {
            if (IsCanceled != null)
                IsCanceled(ref isCanceled);
        }
        /// <summary>
        /// With no handler, data is null and the result is false. With several handlers, the return
        /// value and data come from the last one invoked.
        /// </summary>
        public bool FireGetExternalData(Int64 offset, Int64 length, out byte[] data)
        {
            if (GetExternalData != null)
            {
                return GetExternalData(offset, length, out data);
            }
            else
            {
                data = null;
                return false;
            }
        }
        /// <summary>
        /// Returns false when nobody is subscribed, so callers cannot tell a missing handler from a
        /// failed write.
        /// </summary>
        public bool FireSetExternalData(Int64 offset, byte[] data)
        {
            if (SetExternalData != null)
            {
                return SetExternalData(offset, data);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns a manager for the first format whose IsValid override accepts the file, trying
        /// them in the order below. Each probe gets a fresh instance with FileName already set.
        /// </summary>
        static public StudyManager GetStudyManager(string fileName)
        {
            // Only the empty string is rejected here; a null name is passed on to the probes.
            if (fileName == "")
                return null;

            // Order matters: a file accepted by more than one manager always goes to the one tried
            // first.
            StudyManager studyManager = new QuaviniaStudyManager() {FileName = fileName};

            if (studyManager.IsValid)
                return studyManager;

            studyManager = new QuaviniaStudyManagerRaw {FileName = fileName};

            if (studyManager.IsValid)
                return studyManager;

            studyManager = new GaldarelStudyManager();
            studyManager.FileName = fileName;
            if (studyManager.IsValid)
                return studyManager;
            // No manager recognised the file.
            return null;
        }
        /// <summary>
        /// Same probe order as the one-argument overload, but each candidate gets the caller's
        /// header callback before IsValid is read. Any ParseHeader event raised while a candidate
        /// checks the file therefore reaches the caller, including from candidates that then reject
        /// it.
        /// </summary>
        static public StudyManager GetStudyManager(string fileName, ParseHeaderDelegate parseFunction)
        {
            if (fileName == "")
                return null;

            StudyManager studyManager = new QuaviniaStudyManager() {FileName = fileName};
            // Subscribes through Invoke, so the handler list holds a wrapper around parseFunction
            // rather than parseFunction itself.
            studyManager.ParseHeader += parseFunction.Invoke;
            if (studyManager.IsValid)
                return studyManager;

            studyManager = new QuaviniaStudyManagerRaw { FileName = fileName };
            studyManager.ParseHeader += parseFunction.Invoke;
            if (studyManager.IsValid)
                return studyManager;

            studyManager = new GaldarelStudyManager();
            studyManager.FileName = fileName;
            studyManager.ParseHeader += parseFunction.Invoke;
            if (studyManager.IsValid)
                return studyManager;
            return null;
        }

        /// <summary>
        /// Matches case-insensitively by lowercasing first; for example, "VoxelSizeX" becomes
        /// "voxelsizex" and returns VoxelSizeX. Unrecognised names return None. A null name throws
        /// a NullReferenceException at ToLower.
        /// </summary>
        static public StudyParameter StudyParameterFromString(string name)
        {
            name = name.ToLower();
            StudyParameter param = StudyParameter.None;
            
            switch (name)
            {
                case "accessionnumber": return StudyParameter.AccessionNumber;
                case "acquisitiondatetime": return StudyParameter.AcquisitionDateTime;
                case "acquisitionduration": return StudyParameter.AcquisitionDuration;
                case "acquisitionprotocol": return StudyParameter.AcquisitionProtocol;
                case "badframes": return StudyParameter.BadFrames;
                case "centralslice": return StudyParameter.CentralSlice;
                case "chairposition": return StudyParameter.ChairPosition;
                case "collimationtop": return StudyParameter.CollimationTop;
                case "compratio": return StudyParameter.CompRatio;
                case "compressionmethod": return StudyParameter.CompressionMethod;
                case "contentdatetime": return StudyParameter.ContentDateTime;
                case "cubeoffsetx": return StudyParameter.CubeOffsetX;
                case "cubeoffsety": return StudyParameter.CubeOffsetY;
                case "cubesizex": return StudyParameter.CubeSizeX;
                case "cubesizey": return StudyParameter.CubeSizeY;
                case "cubesizez": return StudyParameter.CubeSizeZ;
                case "cutoffvalue": return StudyParameter.CutoffValue;
                case "datacollectiondiameter": return StudyParameter.DataCollectionDiameter;
                case "deviceserialnumber": return StudyParameter.DeviceSerialNumber;
                case "devicetype": return StudyParameter.DeviceType;
                case "enableextrapolation": return StudyParameter.EnableExtrapolation;
                case "exposure": return StudyParameter.Exposure;
                case "exposuretime": return StudyParameter.ExposureTime;
                case "extrapcolcount": return StudyParameter.ExtrapColCount;
                case "framesizex": return StudyParameter.FrameSizeX;
                case "framesizey": return StudyParameter.FrameSizeY;
                case "frametime": return StudyParameter.FrameTime;
                case "gainmaxvalue": return StudyParameter.GainMaxValue;
                case "hucorrection": return StudyParameter.HUCorrection;
                case "ignoreedgeleft": return StudyParameter.IgnoreEdgeLeft;
                case "ignoreedgeright": return StudyParameter.IgnoreEdgeRight;
                case "imagecomments": return StudyParameter.ImageComments;
                case "instancenumber": return StudyParameter.InstanceNumber;
                case "institutionaddress": return StudyParameter.InstitutionAddress;
                case "institutionname": return StudyParameter.InstitutionName;
                case "lastcalibrationdate": return StudyParameter.LastCalibrationDate;
                case "lastcalibrationtime": return StudyParameter.LastCalibrationTime;
                case "manufacturersmodelname": return StudyParameter.ManufacturersModelName;
                case "maxvalue": return StudyParameter.MaxValue;
                case "minvalue": return StudyParameter.MinValue;
                case "notes": return StudyParameter.Notes;
                case "numberofframes": return StudyParameter.NumberOfFrames;
                case "numberofframesupper": return StudyParameter.NumberOfFramesUpper;
                case "objecttodetectordistance": return StudyParameter.ObjectToDetectorDistance;
                case "orbitangle": return StudyParameter.OrbitAngle;
                case "orbitend": return StudyParameter.OrbitEnd;
                case "orbitstart": return StudyParameter.OrbitStart;
                case "otherpatientsid": return StudyParameter.OtherPatientsID;
                case "overheadposition": return StudyParameter.OverheadPosition;
                case "paddingcolcount": return StudyParameter.PaddingColCount;
                case "parentstudyid": return StudyParameter.ParentStudyID;
                case "patientcomments": return StudyParameter.PatientComments;
                case "patientsbirthdate": return StudyParameter.PatientsBirthDate;
                case "patientsfirstname": return StudyParameter.PatientsFirstName;
                case "patientslastname": return StudyParameter.PatientsLastName;
                case "patientsmiddlename": return StudyParameter.PatientsMiddleName;
                case "patientssex": return StudyParameter.PatientsSex;
                case "patientsuniqueid": return StudyParameter.PatientsUniqueID;
                case "performingphysiciansfirstname": return StudyParameter.PerformingPhysiciansFirstName;
                case "performingphysicianslastname": return StudyParameter.PerformingPhysiciansLastName;
                case "performingphysiciansmiddlename": return StudyParameter.PerformingPhysiciansMiddleName;
                case "performingphysiciansuniqueid": return StudyParameter.PerformingPhysiciansUniqueID;
                case "pixelsizex": return StudyParameter.PixelSizeX;
                case "pixelsizey": return StudyParameter.PixelSizeY;
                case "planningraw": return StudyParameter.PlanningRaw;
                case "planningrec": return StudyParameter.PlanningRec;
                case "productid": return StudyParameter.ProductID;
                case "reconstructiondiameter": return StudyParameter.ReconstructionDiameter;
                case "reconstructionprotocol": return StudyParameter.ReconstructionProtocol;
                case "referringphysiciansfirstname": return StudyParameter.ReferringPhysiciansFirstName;
                case "referringphysicianslastname": return StudyParameter.ReferringPhysiciansLastName;
                case "referringphysiciansmiddlename": return StudyParameter.ReferringPhysiciansMiddleName;
                case "referringphysiciansuniqueid": return StudyParameter.ReferringPhysiciansUniqueID;
                case "revolutiontime": return StudyParameter.RevolutionTime;
                case "seriesnumber": return StudyParameter.SeriesNumber;
                case "softwareversion": return StudyParameter.SoftwareVersion;
                case "sourcetodetectordistance": return StudyParameter.SourceToDetectorDistance;
                case "stationname": return StudyParameter.StationName;
                case "studydescription": return StudyParameter.StudyDescription;
                case "studyid": return StudyParameter.StudyID;
                case "studylocation": return StudyParameter.StudyLocation;
                case "studytitle": return StudyParameter.StudyTitle;
                case "studytype": return StudyParameter.StudyType;
                case "taucenterofrotation": return StudyParameter.TauCenterOfRotation;
                case "taudetector": return StudyParameter.TauDetector;
                case "cephalometricmovement": return StudyParameter.CephalometricMovement;
                case "cubeoffsetxupper": return StudyParameter.CubeOffsetXUpper;
                case "cubeoffsetyupper": return StudyParameter.CubeOffsetYUpper;
                case "cubeoffsetzupper": return StudyParameter.CubeOffsetZUpper;
                case "tubecurrent": return StudyParameter.TubeCurrent;
                case "tubevoltage": return StudyParameter.TubeVoltage;
                case "voxelsizex": return StudyParameter.VoxelSizeX;
                case "voxelsizey": return StudyParameter.VoxelSizeY;
                case "voxelsizez": return StudyParameter.VoxelSizeZ;
                case "wac": return StudyParameter.WAC;
                case "windowcenter": return StudyParameter.WindowCenter;
                case "windowwidth": return StudyParameter.WindowWidth;
                case "zmax": return StudyParameter.ZMax;
                case "zmin": return StudyParameter.ZMin;
                case "requestingphysiciansfirstname": return StudyParameter.RequestingPhysiciansFirstName;
                case "requestingphysicianslastname": return StudyParameter.RequestingPhysiciansLastName;
                case "requestingphysiciansmiddlename": return StudyParameter.RequestingPhysiciansMiddleName;
                case "requestingphysiciansuniqueid": return StudyParameter.RequestingPhysiciansUniqueID;
            }

            return param;

        }
        /// <summary>
        /// Lowercases, then matches exactly, so "Axial" and "AXIAL" both give Axial. The 3D type
        /// must be spelled "_3d", with the underscore. Anything else returns None.
        /// </summary>
        static public SliceType SliceTypeFromString(string name)
        {
            name = name.ToLower();
            SliceType sliceType = SliceType.None;
            
            switch (name)
            {
                case "axial": return SliceType.Axial;
                case "coronal": return SliceType.Coronal;
                case "sagittal": return SliceType.Sagittal;
                case "frame": return SliceType.Frame;
                case "panoramic": return SliceType.Panoramic;
                case "oblique": return SliceType.Oblique;
                case "tmjleft": return SliceType.TMJLeft;
                case "tmjright": return SliceType.TMJRight;
                case "crosssection": return SliceType.CrossSection;
                case "crosssectionoblique": return SliceType.CrossSectionOblique;
                case "crosssectiontmjleft": return SliceType.CrossSectionTMJLeft;
                case "crosssectiontmjright": return SliceType.CrossSectionTMJRight;
                case "_3d": return SliceType._3D;
            }
            
            return sliceType;
        }

        /// <summary>
        /// Convenience overload covering the full cube height. The height comes from CubeSizeZ and
        /// the top margin is 0.
        /// </summary>
        public UInt16[,] PanoramicFrame(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2,
                                        float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool isMip, out LoadFrameStatus loadResult)
        {
            // Convert.ToInt16 throws an OverflowException if CubeSizeZ is above 32767. A null
            // parameter yields 0, which later gives InvalidPictureHeight.
            int height = Convert.ToInt16(GetParameter(StudyParameter.CubeSizeZ));

            UInt16[,] frame = PanoramicFrame(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, 0,
                                             height, rotationMatrix, isOriginalRotMatrix, isMip, out loadResult);
            return frame;
        }
		
        /// <summary>
        /// Builds a panoramic image along a curve through the cube. It reads cube sizes and voxel
        /// size through GetParameter. It pins the output and the point arrays, and calls one of two
        /// native routines: one for the original orientation, one that takes a rotation matrix. It
        /// returns the filled frame when the native result is nonzero, otherwise null.
        /// </summary>
        public UInt16[,] PanoramicFrame(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness, int topMargin, int height,
                                        double[] rotationMatrix, bool isOriginalRotMatrix, bool isMip, out LoadFrameStatus loadResult)
        {
            // Statuses are recorded as the checks run, and later assignments overwrite earlier
            // ones. The status returned is the last one recorded, and None becomes OK at the end.
            loadResult = LoadFrameStatus.None;
            UInt16[,] frameData = null;
            if (_cube != null)
            {
                int pointsNumber = 0;
                if (panoramicPoints != null)
                {
                    // The point count is the length of the first dimension. A [200, n] array gives
                    // 200 points and an output with 200 columns.
                    pointsNumber = panoramicPoints.GetUpperBound(0) + 1;
                }
                else
                {
                    loadResult = LoadFrameStatus.PanoramicPointsNull;
                }

                // Casting through Int16 means a size above 32767 throws, and a negative value
                // wraps. For example, -1 becomes 65535, so the zero checks below only catch an
                // exact 0.
                UInt16 sx = (UInt16)Convert.ToInt16(GetParameter(StudyParameter.CubeSizeX));
                UInt16 sy = (UInt16)Convert.ToInt16(GetParameter(StudyParameter.CubeSizeY));
                UInt16 sz = (UInt16)Convert.ToInt16(GetParameter(StudyParameter.CubeSizeZ));

                float vx = Convert.ToSingle(GetParameter(StudyParameter.VoxelSizeX));
                float voxelRatio = 1f;

                // isMip selects sum method 3, otherwise 0. The method also fixes the attenuation
                // passed to the native code: -0.995 for 3 and 0 for 0.
                int sumMethod = GetSumMethod(isMip);
                float attenuation = CalcAttn(sumMethod);

                // Converts the thickness into a half-width in voxels. For thickness 2.0 and voxel
                // size 0.2: (10 - 1) / 2 = 4.5, truncated to 4. For thickness 0.3: (1.5 - 1) / 2 =
                // 0.25, giving 0. Any thickness up to three voxels, including 0, gives 0 and the
                // single-curve path.
                float numberOfSlices = (thickness / vx - 1) / 2;
                int sliceThickness = (Int32)numberOfSlices;
                // In the original orientation the top margin is applied by starting the pointer
                // array at that index. The rotated path instead receives topMargin as its own
                // argument, so the pointer array starts at 0.
                int offset = topMargin;
                if (!isOriginalRotMatrix)
                    offset = 0;

                // These size checks run only when panoramicPoints was present. The first failing
                // check decides the status.
                if (loadResult == LoadFrameStatus.None)
                {
                    if (sx <= 0)
                    {
                        loadResult = LoadFrameStatus.InvalidSlicesX;
                    }
                    else if (sy <= 0)
                    {
                        loadResult = LoadFrameStatus.InvalidSlicesY;
                    }
                    else if (pointsNumber == 0)
                    {
                        loadResult = LoadFrameStatus.InvalidPointsNumber;
                    }
                    else if (height <= 0)
                    {
                        loadResult = LoadFrameStatus.InvalidPictureHeight;
                    }
                }

                if (loadResult == LoadFrameStatus.None)
                {
                // Address of the pointer array element at offset. This is only valid while
                // _cubePtrs stays pinned.
                IntPtr srcData = Marshal.UnsafeAddrOfPinnedArrayElement(_cubePtrs, offset);

                // One column per curve point and one row per unit of height. The array stays
                // pinned until frame_ptr is freed, so the native code can write into it through
                // sliceData.
                UInt16[,] frame = new UInt16[pointsNumber, height];
                GCHandle frame_ptr = GCHandle.Alloc(frame, GCHandleType.Pinned);
                IntPtr sliceData = Marshal.UnsafeAddrOfPinnedArrayElement(frame, 0);

                Int32 result = 0;
                try
                {
                // With zero thickness, the panoramic curve itself is passed as both curve
                // arguments.
                if (sliceThickness == 0)
                {
                    GCHandle panoramicPointsPtr = GCHandle.Alloc(panoramicPoints, GCHandleType.Pinned);
                    try
                    {
                    IntPtr panorPoints = Marshal.UnsafeAddrOfPinnedArrayElement(panoramicPoints, 0);
                    // The original-orientation routine takes no matrix. The other branch pins
                    // rotationMatrix and passes the full depth sz, the explicit top margin and the
                    // voxel ratio.
                    if (isOriginalRotMatrix)
                    {
                        result = QuaviniaDeclarations.LoadPanoramic3PtrArr(srcData, sx, sy, (UInt16)height,
                                                                         panorPoints, panorPoints,
                                                                         pointsNumber,
                                                                         sliceThickness,
                                                                         sliceData, sumMethod, attenuation);
                    }
                    else
                    {
                        GCHandle transformationMatrixPtr = GCHandle.Alloc(rotationMatrix, GCHandleType.Pinned);
                        try
                        {
                        IntPtr transfMatrix = Marshal.UnsafeAddrOfPinnedArrayElement(rotationMatrix, 0);
                        result = QuaviniaDeclarations.LoadPanoramicSlice4(srcData, sy, sx, sz,
                                                                        panorPoints, panorPoints, pointsNumber,
                                                                        sliceThickness,
                                                                        sliceData, transfMatrix, 0,
                                                                        (UInt16)height,
                                                                        (UInt16)topMargin, voxelRatio,
                                                                        sumMethod, attenuation);
                        // Freed right after the native call returns. Each Alloc in this method is
                        // matched by one Free, so arrays are not left pinned in the managed heap.
                        }
                        finally
                        {
                        transformationMatrixPtr.Free();
                        }
                    }
                    }
                    finally
                    {
                    panoramicPointsPtr.Free();
                    }
                }
                else
                {
                    // For a thick slab, the two offset curves bound the band that the native code
                    // combines.
                    if (sliceThickness < 0)
                    {
                        loadResult = LoadFrameStatus.InvalidSliceThickness;
                    }
                    if (offsetCurvePoints1 == null || offsetCurvePoints2 == null)
                    {
                        loadResult = LoadFrameStatus.CurveOffsetPointNull;
                    }
                    // Pinning only starts when both offset curves exist. This check does not block
                    // on an InvalidSliceThickness status.
                    if (loadResult != LoadFrameStatus.CurveOffsetPointNull)
                    {
                        GCHandle offsetPoints1 = GCHandle.Alloc(offsetCurvePoints1, GCHandleType.Pinned);
                        try
                        {
                        IntPtr offsetPts1 = Marshal.UnsafeAddrOfPinnedArrayElement(offsetCurvePoints1, 0);
                        GCHandle offsetPoints2 = GCHandle.Alloc(offsetCurvePoints2, GCHandleType.Pinned);
                        try
                        {
                        IntPtr offsetPts2 = Marshal.UnsafeAddrOfPinnedArrayElement(offsetCurvePoints2, 0);
                        if (isOriginalRotMatrix)
                        {
                            result = QuaviniaDeclarations.LoadPanoramic3PtrArr(srcData, sx, sy, (UInt16)height,
                                                                             offsetPts1, offsetPts2,
                                                                             pointsNumber,
                                                                             sliceThickness,
                                                                             sliceData, sumMethod, attenuation);
                        }
                        else
                        {
                            // Extra checks that apply only when a rotation matrix is used.
                            if (sz <= 0)
                            {
                                loadResult = LoadFrameStatus.InvalidSlicesY;
                            }
                            else if (topMargin < 0)
                            {
                                loadResult = LoadFrameStatus.InvalidTopMargin;
                            }
                            GCHandle transfMatrix = GCHandle.Alloc(rotationMatrix, GCHandleType.Pinned);
                            try
                            {
                            IntPtr transformationMatrix = Marshal.UnsafeAddrOfPinnedArrayElement(rotationMatrix, 0);
                            if (voxelRatio <= 0)
                            {
                                loadResult = LoadFrameStatus.InvalidVoxelRatio;
                            }
                            if (loadResult == LoadFrameStatus.None)
                            result = QuaviniaDeclarations.LoadPanoramicSlice4(srcData, sy, sx, sz,
                                                                            offsetPts1, offsetPts2,
                                                                            pointsNumber,
                                                                            sliceThickness,
                                                                            sliceData, transformationMatrix, 0,
                                                                            (UInt16) height,
                                                                            (UInt16) topMargin, voxelRatio,
                                                                            sumMethod, attenuation);
                            }
                            finally
                            {
                            transfMatrix.Free();
                            }

                        }
                        }
                        finally
                        {
                        offsetPoints2.Free();
                        }
                        }
                        finally
                        {
                        offsetPoints1.Free();
                        }
                    }
                }
                }
                finally
                {
                // The output can be unpinned now because the native routines have returned.
                frame_ptr.Free();
                }

                // A zero native result returns null. The status can still be OK when no check
                // failed, so callers should test the returned array as well.
                if (result != 0)
                {
                    frameData = frame;
                }
                }
            }
            else
            {
                loadResult = LoadFrameStatus.InvalidStudy;
            }
            if (loadResult == LoadFrameStatus.None)
                loadResult = LoadFrameStatus.OK;
            return frameData;
        }

        /// <summary>
        /// Only 0 and 3 come out of this method, so CalcAttn sees only those two cases from this
        /// class.
        /// </summary>
        protected int GetSumMethod(bool isMip)
        {
            return isMip ? 3 : 0;
        }

        /// <summary>
        /// Maps a summation method to the attenuation passed to the native routines. Methods 0 and
        /// 1, and any unlisted value, give 0; 2 gives -0.003; 3 gives -0.995.
        /// </summary>
        protected float CalcAttn(int sumMethod)
        {
            float attenuation = 0;
            // Calculate attenuation based on the summation method
            switch (sumMethod)
            {
                case 0:
                    attenuation = 0;
                    break;
                case 1:
                    attenuation = 0f;
                    break;
                case 2:
                    attenuation = -0.003f;
                    break;
                case 3:
                    attenuation = -0.995f;
                    break;
            }
            return attenuation;
        }
        virtual public bool WriteHeader()
        {
            return false;
        }
        virtual public bool OverwriteHeader()
        {
            return false;
        }
        virtual public bool WriteFrame(UInt16[,] frame)
        {
            return false;
        }
        virtual public bool WriteSingleFrame(UInt16[,] frame, string filePath)
        {
            return false;
        }
        virtual public bool WriteCustomData(StudyCustomData parameter, object data)
        {
            return false;
        }
        virtual public bool ReadCustomData(StudyCustomData parameter, out object data)
        {
            data = null;
            return false;
        }
        /// <summary>
        /// Reads the stored _studyType. Plain Slices, Helical and Unknown count as neither
        /// reconstructed nor projection.
        /// </summary>
        public bool IsReconstructed()
        {
            return (_studyType == StudyType.Reconstructed) || (_studyType == StudyType.SlicesReconstructed);
        }
        public bool IsProjection()
        {
            return (_studyType == StudyType.Raw) || (_studyType == StudyType.Offset) || (_studyType == StudyType.Gain)
                   || (_studyType == StudyType.Snapshot) || (_studyType == StudyType.SlicesRaw);
        }
        /// <summary>
        /// Static forms of the two checks above, for a study type not yet held by a manager. They
        /// must keep the same sets of types as the instance versions.
        /// </summary>
        public static bool IsReconstructed(StudyType studyType)
        {
            return (studyType == StudyType.Reconstructed) || (studyType == StudyType.SlicesReconstructed);
        }
        public static bool IsProjection(StudyType studyType)
        {
            return (studyType == StudyType.Raw) || (studyType == StudyType.Offset) || (studyType == StudyType.Gain)
                   || (studyType == StudyType.Snapshot) || (studyType == StudyType.SlicesRaw);
        }
        /// <summary>
        /// Accepts either the numeric code or the exact, case-sensitive name. For example, "4" and
        /// "Reconstructed" both give Reconstructed. Helical is matched only by "6". Codes 7 to 9,
        /// other spellings and null all fall to Unknown, because switching on a null string reaches
        /// default.
        /// </summary>
        static public StudyType ConvertStudyType(string studyType)
        {
            StudyType sType;
            switch (studyType)
            {
                default:
                    sType = StudyType.Unknown;
                    break;
                case ("0"):
                case ("Unknown"):
                    sType = StudyType.Unknown;
                    break;
                case ("1"):
                case ("Raw"):
                    sType = StudyType.Raw;
                    break;
                case ("2"):
                case ("Gain"):
                    sType = StudyType.Gain;
                    break;
                case ("3"):
                case ("Offset"):
                    sType = StudyType.Offset;
                    break;
                case ("4"):
                case ("Reconstructed"):
                    sType = StudyType.Reconstructed;
                    break;
                case ("5"):
                case ("Snapshot"):
                    sType = StudyType.Snapshot;
                    break;
                case ("6"):
                    sType = StudyType.Helical;
                    break;
                case ("10"):
                case ("Slices"):
                    sType = StudyType.Slices;
                    break;
                case ("11"):
                case ("SlicesRaw"):
                    sType = StudyType.SlicesRaw;
                    break;
                case ("12"):
                case ("SlicesReconstructed"):
                    sType = StudyType.SlicesReconstructed;
                    break;
            }
            return sType;
        }
        
        /// <summary>
        /// Splits a DICOM person name on '^' in the order last, first, middle, trimming each part.
        /// For example, "A^B^C" gives last A, first B, middle C. Components after the third are
        /// dropped. An empty string gives all three empty, because Split always returns at least
        /// one element. A null name throws.
        /// </summary>
        static public void ParseDICOMName(string name, out string firstName, out string lastName, out string middleName)
        {
            firstName = "";
            lastName = "";
            middleName = "";
            string[] nameContent = name.Split('^');
            if (nameContent.Length > 0)
                lastName = nameContent[0].Trim();
            if (nameContent.Length > 1)
                firstName = nameContent[1].Trim();
            if (nameContent.Length > 2)
                middleName = nameContent[2].Trim();
        }
        /// <summary>
        /// Produces 14 digits with a 24-hour clock. For example, 5 March 2021 at 14:07:09 gives
        /// "20210305140709".
        /// </summary>
        static public string ConvertDateTimeToDICOMFormat(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMddHHmmss");
        }
        static public string ConvertDateToDICOMFormat(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd");
        }
        /// <summary>
        /// A missing date gives an empty string instead of throwing.
        /// </summary>
        static public string ConvertDateToDICOMFormat(DateTime? dateTime)
        {
            return !dateTime.HasValue ? string.Empty : ConvertDateToDICOMFormat(dateTime.Value);
        }
        /// <summary>
        /// Splits the same moment into an eight-digit date and a six-digit time, for fields that
        /// store date and time separately.
        /// </summary>
        static public DICOMDateTimeHolder ConvertDateTimeToDICOMFormatStruct(DateTime dateTime)
        {
            DICOMDateTimeHolder dicomDateTime = new DICOMDateTimeHolder()
                                                    {
                                                        DatePart = dateTime.ToString("yyyyMMdd"),
                                                        TimePart = dateTime.ToString("HHmmss")
                                                    };
            return dicomDateTime;
        }

        /// <summary>
        /// Curve-based views along the arch or the joints count as panoramic. Cross-section types
        /// are handled by IsCrossSection.
        /// </summary>
        static public bool IsPanoramic(SliceType sliceType)
        {
            switch (sliceType)
            {
                case (SliceType.Panoramic):
                case (SliceType.Oblique):
                case (SliceType.TMJLeft):
                case (SliceType.TMJRight):
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Includes the selection variants, so a type such as CrossSectionSelection returns true
        /// even though SliceTypeFromString never produces it.
        /// </summary>
        static public bool IsCrossSection(SliceType sliceType)
        {
            switch (sliceType)
            {
                case (SliceType.CrossSection):
                case (SliceType.CrossSectionTMJLeft):
                case (SliceType.CrossSectionTMJRight):
                case (SliceType.CrossSectionOblique):
                case (SliceType.CrossSectionSelection):
                case (SliceType.CrossSectionSelectionTMJLeft):
                case (SliceType.CrossSectionSelectionTMJRight):
                case (SliceType.CrossSectionSelectionOblique):
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Builds a zero-filled pixel-data element header followed by a table with four bytes per
        /// frame. The length is 20 + 4 * numFrames; for 3 frames that is 32 bytes, with 12 stored
        /// at bytes 16 to 19 and the last 12 bytes left zero.
        /// </summary>
        static public byte[] GetEmptyImageElement(int numFrames, int pixelDataGroupTag, int pixelDataTag)
        {
            byte[] img = new byte[12 + 8 + 4 * numFrames];
            // BitConverter follows the machine byte order, little-endian on Windows. The low two
            // bytes of each tag are written, and any bits above 16 are dropped.
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataGroupTag), 0, img, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataTag), 0, img, 2, 2);
            // Bytes 4 and 5 get a fixed two-byte code and bytes 6 and 7 stay zero.
            Buffer.BlockCopy(new byte[2] { 0x4F, 0x42 }, 0, img, 4, 2);
            // -1 fills bytes 8 to 11 with 0xFF. Bytes 12 to 15 get a fixed 32-bit value.
            Buffer.BlockCopy(BitConverter.GetBytes(DICOM.CUndefinedLength), 0, img, 8, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(DICOM.CItemTag), 0, img, 12, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(4 * numFrames), 0, img, 16, 4);
            return img;
        }
        /// <summary>
        /// Twelve bytes: the tag pair, a fixed two-byte code at 4 and 5, and bytes 6 to 11 left
        /// zero.
        /// </summary>
        static public byte[] GetEmptyUncompressedImageElement(int pixelDataGroupTag, int pixelDataTag)
        {
            byte[] img = new byte[12];
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataGroupTag), 0, img, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataTag), 0, img, 2, 2);
            Buffer.BlockCopy(new byte[2] { 0x4F, 0x57 }, 0, img, 4, 2);
            return img;
        }
        /// <summary>
        /// Same tag and code layout as the uncompressed form, but only eight bytes long, so just
        /// bytes 6 and 7 stay zero.
        /// </summary>
        static public byte[] GetEmptySingleImageElement(int pixelDataGroupTag, int pixelDataTag)
        {
            byte[] img = new byte[8];
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataGroupTag), 0, img, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataTag), 0, img, 2, 2);
            Buffer.BlockCopy(new byte[2] { 0x4F, 0x57 }, 0, img, 4, 2);
            return img;
        }
        /// <summary>
        /// Only the two tag halves, four bytes in total, with no code or length fields.
        /// </summary>
        static public byte[] GetEmptyImplicitSingleImageElement(int pixelDataGroupTag, int pixelDataTag)
        {
            byte[] img = new byte[4];
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataGroupTag), 0, img, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(pixelDataTag), 0, img, 2, 2);
            return img;
        }
        #endregion
    }

}
