/*
 * Connects a study file to the StudyManager interface through a COM-style import driver held in
 * _driver, used both for reading and for writing studies. IsValid probes the file with a
 * StdImport2 driver and falls back to a StdImport1 driver, and whichever driver did the last probe
 * serves all later calls. GetParameter and SetParameter translate StudyParameter values to the
 * driver's named parameters and convert types on the way. OpenStudy reads the study type,
 * compression and sizes. For non-projection studies it then loads every axial slice into _cube and
 * pins the slices and their pointer table, so that Frame can hand their addresses to native
 * reslicing routines. CloseStudy closes the driver, releases those pins and clears the state.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace DICOMLib
{
    /// <summary>
    /// Summary description for GaldarelStudyManager.
    /// </summary>
    public class GaldarelStudyManager : StudyManager
    {
        /// <summary>
        /// Driver that every parameter, frame and header call goes through. The constructor sets it
        /// and IsValid replaces it; CloseStudy sets it to null, after which GetParameter only logs
        /// and returns null and LoadFrameFromFile returns false.
        /// </summary>
        private IStdImport.IStdImportDriver _driver;
        /// <summary>
        /// Pinning handles created by OpenStudy: one for each loaded slice, plus one more at index
        /// _numberOfImages for the _cubePtrs table itself. It is null before a cube is loaded and
        /// again after CloseStudy.
        /// </summary>
        private GCHandle[] _cubeHandles;
        /// <summary>
        /// Set to Write by the constructor and switched to Read when IsValid probes a file.
        /// </summary>
        private AccessMode _accessMode;

        /// <summary>
        /// Rescale factor common behavior. Vendor specific value overrides it.
        /// </summary>
        private double _rescaleSlope = 1;


        /// <summary>
        /// Prepares an empty study for writing: a raw study type and a StdImport2 driver. This lets
        /// SetParameter, WriteHeader and WriteFrame run without a prior IsValid call.
        /// </summary>
        public GaldarelStudyManager()
            : base()
        {
            _accessMode = AccessMode.Write;
            _studyType = StudyType.Raw;
            _driver = new StdImport2.StdImportClass();
        }

        /// <summary>
        /// Reading this property has side effects. It switches to read mode and replaces _driver,
        /// so any driver used for writing is discarded. It must run before OpenStudy so that the
        /// driver matching the file format is the one kept.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                _accessMode = AccessMode.Read;

                _driver = new StdImport2.StdImportClass();
                bool readOnly;
                readOnly = true;
                // _fileName and readOnly go by ref, so the driver may change both. The probing
                // driver stays in _driver when it accepts the file.
                bool isValid = _driver.IsStudy(ref _fileName, ref readOnly);

                if (!isValid)
                {
                    // readOnly is set back to true because the first IsStudy call may have changed
                    // it through its ref argument. The second driver then starts from the same
                    // input as the first.
                    readOnly = true;
                    _driver = new StdImport1.clsStdImportClass();
                    // If this second driver also rejects the file, it still stays in _driver and
                    // false is returned.
                    isValid = _driver.IsStudy(ref _fileName, ref readOnly);
                }


                return isValid;
            }

        }

        //
        // Get the specified data from the study
        //
        public override object GetParameter(StudyParameter param)
        {
            // Stays null for unhandled parameters and for any read or conversion that throws.
            // Callers that unbox the result directly need one of the handled parameters to
            // succeed.
            object retVal = null;

            try
            {
                // Each case reads a driver value by name through get_Parameter and converts it to
                // the type callers expect: trimmed strings for names and identifiers, double for
                // sizes, distances and angles, int for counts and pixel offsets, and ushort for
                // grey-level limits. Frame and cube sizes are read from driver properties rather
                // than by name.
                switch (param)
                {
                    // The date and the time are stored under two separate names. The result
                    // combines the date part of the first with the time of day of the second, so
                    // any time carried in AcqDate or any date carried in AcqTime is dropped.
                    case StudyParameter.AcquisitionDateTime:
                        object dataStr = "AcqDate";
                        string strAcqDate = Convert.ToString(_driver.get_Parameter(ref dataStr));

                        dataStr = "AcqTime";
                        string strAcqTime = Convert.ToString(_driver.get_Parameter(ref dataStr));

                        // Convert.ToDateTime parses with the current culture, just as SetParameter
                        // formats with ToShortDateString. Reading therefore depends on the same
                        // culture conventions that were used for writing, and a parse failure ends
                        // in the catch below.
                        DateTime acqDate = Convert.ToDateTime(strAcqDate).Date;
                        TimeSpan acqTime = Convert.ToDateTime(strAcqTime).TimeOfDay;
                        retVal = acqDate.Add(acqTime);
                        break;

                    case StudyParameter.PatientsBirthDate:
                        dataStr = "DOB";
                        string DOB = Convert.ToString(_driver.get_Parameter(ref dataStr));
                        retVal = Convert.ToDateTime(DOB).Date;
                        break;

                    case StudyParameter.OtherPatientsID:
                        dataStr = "ExternalID";
                        // Convert.ToString turns a null driver value into an empty string, so Trim
                        // does not throw here.
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.FrameSizeX:
                        // This is read from the SizeX property, while SetParameter writes it under
                        // the parameter name "SizeX". The same pairing holds for the other frame
                        // and cube size cases.
                        retVal = Convert.ToInt32(_driver.SizeX);
                        break;

                    case StudyParameter.FrameSizeY:
                        retVal = Convert.ToInt32(_driver.SizeY);
                        break;

                    case StudyParameter.CubeSizeX:
                        retVal = Convert.ToInt32(_driver.SliceX);
                        break;

                    case StudyParameter.CubeSizeY:
                        retVal = Convert.ToInt32(_driver.SliceY);
                        break;

                    case StudyParameter.CubeSizeZ:
                        retVal = Convert.ToInt32(_driver.SliceZ);
                        break;

                    // Projection pixel sizes come from "RaySpacing" and "DetectorPixelHeight".
                    // Reconstructed voxel sizes come from "PixelSize" and "SliceThickness"
                    // instead.
                    case StudyParameter.PixelSizeX:
                        dataStr = "RaySpacing";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.PixelSizeY:
                        dataStr = "DetectorPixelHeight";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.VoxelSizeX:
                        dataStr = "PixelSize";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    // VoxelSizeX and VoxelSizeY both read "PixelSize", so in-plane voxels are
                    // always reported as square. SetParameter has no VoxelSizeY case, so writing
                    // VoxelSizeX sets both.
                    case StudyParameter.VoxelSizeY:
                        dataStr = "PixelSize";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.VoxelSizeZ:
                        dataStr = "SliceThickness";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.PatientsFirstName:
                        dataStr = "FirstName";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.PatientsLastName:
                        dataStr = "LastName";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.PatientsSex:
                        dataStr = "Sex";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.StudyType:
                        dataStr = "StudyType";
                        // The untrimmed string is passed to ConvertStudyType. OpenStudy unboxes
                        // this result as a StudyType.
                        retVal = ConvertStudyType(Convert.ToString(_driver.get_Parameter(ref dataStr)));
                        break;

                    case StudyParameter.StudyTitle:
                        dataStr = "StudyTitle";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.StudyDescription:
                        dataStr = "StudyDescription";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.NumberOfFrames:
                        dataStr = "NumFrames";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.PatientsUniqueID:
                        // The unique ID is not read from the driver; it is always an empty string,
                        // and SetParameter ignores it.
                        retVal = "";
                        break;

                    case StudyParameter.CompressionMethod:
                        dataStr = "Compressed";
                        // The raw "Compressed" string is mapped by
                        // Compression.ConvertCompressionMethod. OpenStudy unboxes the result as a
                        // CompressionMethod.
                        retVal = Compression.ConvertCompressionMethod(
                            Convert.ToString(_driver.get_Parameter(ref dataStr)));
                        break;

                    case StudyParameter.WAC:
                        dataStr = "WAC";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CentralSlice:
                        dataStr = "CentralSlice";
                        double centralSlice = Convert.ToDouble(_driver.get_Parameter(ref dataStr));

                        dataStr = "CentralSlicePrecise";
                        double centralSlicePrecise = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        // The precise value wins unless it is exactly zero. For example,
                        // CentralSlice 256 and CentralSlicePrecise 255.5 give 255.5, while
                        // CentralSlicePrecise 0 gives 256. SetParameter writes the same value to
                        // both names.
                        retVal = (centralSlicePrecise == 0) ? centralSlice : centralSlicePrecise;
                        break;

                    case StudyParameter.OrbitStart:
                        dataStr = "OrbitStart";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.OrbitEnd:
                        dataStr = "OrbitEnd";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.OrbitAngle:
                        // The range will be positive if travels counter-clockwise
                        dataStr = "OrbitStart";
                        // OrbitAngle is derived from the two stored values and is never written
                        // itself. For example, start 10 and end 370 give 360, and start 180 and
                        // end 0 give -180.
                        double startRange = Convert.ToDouble(_driver.get_Parameter(ref dataStr));

                        dataStr = "OrbitEnd";
                        double endRange = Convert.ToDouble(_driver.get_Parameter(ref dataStr));

                        retVal = endRange - startRange;
                        break;

                    case StudyParameter.ObjectToDetectorDistance:
                        // Object-to-detector distance is taken from "DistObjDetX"; SetParameter
                        // writes the same name.
                        dataStr = "DistObjDetX";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.SourceToDetectorDistance:
                        dataStr = "DistSrcDet";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CubeOffsetX:
                        dataStr = "TauX";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CubeOffsetY:
                        dataStr = "TauY";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.TauDetector:
                        dataStr = "TauDetector";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.TauCenterOfRotation:
                        dataStr = "TauCorrection";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CubeOffsetXUpper:
                        dataStr = "TauXUpper";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CubeOffsetYUpper:
                        dataStr = "TauYUpper";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CubeOffsetZUpper:
                        dataStr = "TauZUpper";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    // The names cross over: TubeCurrent reads "TubeCurrentPeak" and Exposure reads
                    // "TubeCurrent". SetParameter uses the same pairing, so any change must be
                    // made in both methods.
                    case StudyParameter.TubeCurrent:
                        dataStr = "TubeCurrentPeak";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.Exposure:
                        dataStr = "TubeCurrent";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.TubeVoltage:
                        dataStr = "TubeVoltage";
                        retVal = Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.ExposureTime:
                        dataStr = "ExposureTime";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.FrameTime:
                        dataStr = "FrameTime";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.MaxValue:
                        dataStr = "MaxVal";
                        // Convert.ToUInt16 throws for values outside 0..65535 or non-numeric
                        // strings, so an out-of-range MaxVal makes this method return null. The
                        // same applies to MinVal, GainMaxVal and CutoffValue.
                        retVal = Convert.ToUInt16(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.MinValue:
                        dataStr = "MinVal";
                        retVal = Convert.ToUInt16(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.GainMaxValue:
                        dataStr = "GainMaxVal";
                        retVal = Convert.ToUInt16(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CutoffValue:
                        dataStr = "CutoffValue";
                        retVal = Convert.ToUInt16(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.DeviceSerialNumber:
                        dataStr = "DeviceSerialNumber";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.SoftwareVersion:
                        dataStr = "ProductVersion";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.ManufacturersModelName:
                        dataStr = "DeviceName";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr)).Trim();
                        break;

                    case StudyParameter.DeviceType:
                        dataStr = "DeviceType";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.CollimationTop:
                        dataStr = "TopCollimation";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.IgnoreEdgeRight:
                        dataStr = "IgnoreEdgeRight";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.IgnoreEdgeLeft:
                        dataStr = "IgnoreEdgeLeft";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.PaddingColCount:
                        dataStr = "PaddingColCount";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.ExtrapColCount:
                        dataStr = "ExtrapColCount";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.HUCorrection:
                        dataStr = "HUCorrection";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    // The diameter is derived and not stored: PixelSize times "ElipseHeight". For
                    // example, 0.2 × 800 gives 160. SetParameter has no case for it.
                    case StudyParameter.ReconstructionDiameter:
                        dataStr = "PixelSize";
                        double pixelSize = Convert.ToDouble(_driver.get_Parameter(ref dataStr));

                        dataStr = "ElipseHeight";
                        retVal = pixelSize * Convert.ToDouble(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.ZMin:
                        dataStr = "ZMin";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.ZMax:
                        dataStr = "ZMax";
                        retVal = Convert.ToInt32(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.InstitutionName:
                        dataStr = "InstitutionName";
                        retVal = Convert.ToString(_driver.get_Parameter(ref dataStr));
                        break;

                    case StudyParameter.ReconstructionProtocol:
                        dataStr = "RecProtocol";
                        string protRec = Convert.ToString(_driver.get_Parameter(ref dataStr));
                        // SafeSubstring takes the 48 characters from index 8. Trim() then removes
                        // white space and Trim('\0') removes NUL characters. Because NUL is not
                        // white space, "abc  \0\0" first stays unchanged and then becomes "abc  ".
                        retVal = protRec.SafeSubstring(8, 48).Trim().Trim(new char[] { '\0' });
                        break;

                    case StudyParameter.AcquisitionProtocol:
                        dataStr = "AcqProtocol";
                        string protAcq = Convert.ToString(_driver.get_Parameter(ref dataStr));
                        retVal = protAcq.SafeSubstring(8, 48).Trim().Trim(new char[] { '\0' });
                        break;

                    case StudyParameter.CephalometricMovement:
                        // This value and the next are not read from the driver. They return the
                        // fields filled by ReadCephalometricData during OpenStudy.
                        retVal = _cephalometricMovement;
                        break;

                    case StudyParameter.NumberOfFramesUpper:
                        retVal = _numberOfImagesUpper;
                        break;

                    case StudyParameter.RescaleSlope:
                        // The slope is 1 unless OpenStudy found JPEG13Bit compression, in which
                        // case it is 2. It is not read from the driver and cannot be set through
                        // SetParameter.
                        retVal = this._rescaleSlope;
                        break;
                    default:
                        // Parameters without a case only have their name printed, and null is
                        // returned.
                        Console.WriteLine(param);
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Driver failures, bad casts, parse errors and overflows all end here. The
                // exception is swallowed and null returned, so callers cannot tell a missing value
                // from a failed one.
                Console.WriteLine("ERROR READING PARAMETER " + param);
            }

            return retVal;
        }

        //
        // Set the specified parameter from data. This function assumes a smaller set of parameters as the caller can
        // only change these parameters and other parameters not even looked at.
        //

        public override void SetParameter(StudyParameter param, Object value)
        {
            object retVal = null;

            try
            {
                // Each case writes under the same driver name that GetParameter reads. The
                // caller's object is passed by ref without conversion, so the driver receives
                // whatever type the caller boxed. Only the date cases are formatted to strings
                // first. Parameters without a case, such as VoxelSizeY, OrbitAngle,
                // ReconstructionDiameter or RescaleSlope, store nothing.
                switch (param)
                {
                    case StudyParameter.AcquisitionDateTime:
                        object dataStr = "AcqDate";
                        // The value must be a boxed DateTime. Any other type throws
                        // InvalidCastException, which the catch logs and rethrows.
                        DateTime acqDateTime = (DateTime)value;
                        // The short date string is formatted with the current culture, the same
                        // culture GetParameter parses with.
                        string strAcqDate = Convert.ToString(acqDateTime.ToShortDateString());
                        object data = strAcqDate;
                        _driver.set_Parameter(ref dataStr, ref data);

                        dataStr = "AcqTime";
                        // TimeSpan's default format is used: 14:05:30 becomes "14:05:30", and
                        // 14:05:30.5 becomes "14:05:30.5000000".
                        string strAcqTime = Convert.ToString(acqDateTime.TimeOfDay);
                        data = strAcqTime;
                        _driver.set_Parameter(ref dataStr, ref data);
                        break;

                    case StudyParameter.PatientsBirthDate:
                        dataStr = "DOB";
                        DateTime DOB = (DateTime)value;
                        string strDOB = Convert.ToString(DOB.ToShortDateString());
                        data = strDOB;
                        _driver.set_Parameter(ref dataStr, ref data);
                        break;

                    case StudyParameter.OtherPatientsID:
                        dataStr = "ExternalID";
                        // value is this method's own parameter, so if the driver changes it
                        // through ref, the caller's variable is unaffected.
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.FrameSizeX:
                        // The size is written under the name "SizeX", but GetParameter reads it
                        // back from the driver's SizeX property.
                        dataStr = "SizeX";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.FrameSizeY:
                        dataStr = "SizeY";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeSizeX:
                        dataStr = "SliceX";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeSizeY:
                        dataStr = "SliceY";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeSizeZ:
                        dataStr = "SliceZ";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PixelSizeX:
                        dataStr = "RaySpacing";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PixelSizeY:
                        dataStr = "DetectorPixelHeight";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.VoxelSizeX:
                        dataStr = "PixelSize";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.VoxelSizeZ:
                        dataStr = "SliceThickness";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PatientsFirstName:
                        dataStr = "FirstName";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PatientsLastName:
                        dataStr = "LastName";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PatientsSex:
                        dataStr = "Sex";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.StudyType:
                        dataStr = "StudyType";
                        // The given value is ignored, and the integer 1 is always written.
                        object strVal = (int)1;
                        _driver.set_Parameter(ref dataStr, ref strVal);
                        break;

                    case StudyParameter.StudyTitle:
                        dataStr = "StudyTitle";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.StudyDescription:
                        dataStr = "StudyDescription";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.NumberOfFrames:
                        dataStr = "NumFrames";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PatientsUniqueID:
                        break;

                    case StudyParameter.CompressionMethod:
                        dataStr = "Compressed";
                        // The given value is ignored, and the integer 0 is always written for
                        // "Compressed".
                        object strVal0 = (int)0;
                        _driver.set_Parameter(ref dataStr, ref strVal0);
                        break;

                    case StudyParameter.WAC:
                        dataStr = "WAC";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CentralSlice:
                        dataStr = "CentralSlice";
                        // The same value goes to both names. GetParameter then returns it from
                        // "CentralSlicePrecise", or from "CentralSlice" when it is zero, which
                        // gives the same value.
                        _driver.set_Parameter(ref dataStr, ref value);

                        dataStr = "CentralSlicePrecise";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.OrbitStart:
                        dataStr = "OrbitStart";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.OrbitEnd:
                        dataStr = "OrbitEnd";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ObjectToDetectorDistance:
                        dataStr = "DistObjDetX";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.SourceToDetectorDistance:
                        dataStr = "DistSrcDet";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeOffsetX:
                        dataStr = "TauX";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeOffsetY:
                        dataStr = "TauY";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.TauDetector:
                        dataStr = "TauDetector";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.TauCenterOfRotation:
                        dataStr = "TauCorrection";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeOffsetXUpper:
                        dataStr = "TauXUpper";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeOffsetYUpper:
                        dataStr = "TauYUpper";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CubeOffsetZUpper:
                        dataStr = "TauZUpper";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.TubeCurrent:
                        dataStr = "TubeCurrentPeak";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.Exposure:
                        dataStr = "TubeCurrent";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.TubeVoltage:
                        dataStr = "TubeVoltage";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ExposureTime:
                        dataStr = "ExposureTime";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.FrameTime:
                        dataStr = "FrameTime";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.MaxValue:
                        dataStr = "MaxVal";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.MinValue:
                        dataStr = "MinVal";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.GainMaxValue:
                        dataStr = "GainMaxVal";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CutoffValue:
                        dataStr = "CutoffValue";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.DeviceSerialNumber:
                        dataStr = "DeviceSerialNumber";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.SoftwareVersion:
                        dataStr = "ProductVersion";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ManufacturersModelName:
                        dataStr = "DeviceName";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.DeviceType:
                        dataStr = "DeviceType";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CollimationTop:
                        dataStr = "TopCollimation";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.IgnoreEdgeRight:
                        dataStr = "IgnoreEdgeRight";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.IgnoreEdgeLeft:
                        dataStr = "IgnoreEdgeLeft";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.PaddingColCount:
                        dataStr = "PaddingColCount";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ExtrapColCount:
                        dataStr = "ExtrapColCount";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.HUCorrection:
                        dataStr = "HUCorrection";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ZMin:
                        dataStr = "ZMin";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ZMax:
                        dataStr = "ZMax";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.InstitutionName:
                        dataStr = "InstitutionName";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.ReconstructionProtocol:
                        dataStr = "RecProtocol";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.AcquisitionProtocol:
                        dataStr = "AcqProtocol";
                        _driver.set_Parameter(ref dataStr, ref value);
                        break;

                    case StudyParameter.CephalometricMovement:
                        retVal = _cephalometricMovement;
                        break;

                    case StudyParameter.NumberOfFramesUpper:
                        retVal = _numberOfImagesUpper;
                        break;
                    default:
                        // An unknown parameter is only printed. Nothing is stored and no exception
                        // reaches the caller.
                        Console.WriteLine(param);

                        break;
                }
            }
            catch (System.Exception e)
            {
                // Write failures are logged and passed on to the caller, so a value that was not
                // stored is reported.
                Console.WriteLine("ERROR READING PARAMETER " + param);
                throw;
            }

            return;
        }

        /// <summary>
        /// Only ExtrapolationCoefficients is handled. Any other request returns false with data set
        /// to null, and so does any failed load or unexpected shape below.
        /// </summary>
        public override bool ReadCustomData(StudyCustomData parameter, out object data)
        {
            bool isLoaded = false;
            data = null;
            switch (parameter)
            {
                case StudyCustomData.ExtrapolationCoefficients:
                    // extrapolation coefficients and columns count
                    IStdImport.IStdImportDriverExt ext = _driver as IStdImport.IStdImportDriverExt;
                    // The block named "CRVP" with ID 1 is loaded through the extended driver
                    // interface. The call fills dataPtr, dataType, the compression fields and
                    // blockSize by ref.
                    string blockName = "CRVP";
                    int blockID = 1;
                    object dataPtr = null;
                    IStdImport.peDataType dataType = IStdImport.peDataType.dtMatrix;
                    IStdImport.peCompressionMethod compMethod = IStdImport.peCompressionMethod.cmNone;
                    string compMethodCustom = "";
                    int blockSize = 0;
                    if (ext.LoadSegment(ref _fileName, ref blockName, ref blockID, ref dataPtr, ref dataType, ref compMethod, ref compMethodCustom, ref blockSize))
                    {
                        float[,,] extrapolationData = new float[0, 0, 0];
                        // Only a two-dimensional float matrix is accepted. Any other result leaves
                        // isLoaded false even though LoadSegment succeeded.
                        if (dataPtr is float[,])
                        {
                            float[,] dataPtrTmpFlipped = dataPtr as float[,];
                            // The matrix is transposed: element [i, j] of the driver's array
                            // becomes [j, i], so a 3 × 5 matrix becomes 5 × 3.
                            float[,] dataPtrTmp = new float[dataPtrTmpFlipped.GetLength(1), dataPtrTmpFlipped.GetLength(0)];
                            for (int i = 0; i < dataPtrTmpFlipped.GetLength(0); i++)
                            {
                                for (int j = 0; j < dataPtrTmpFlipped.GetLength(1); j++)
                                    dataPtrTmp[j, i] = dataPtrTmpFlipped[i, j];

                            }
                            // The target array is sized from the fields OpenStudy filled, so
                            // OpenStudy must run first. For example, 400 images with 300 rows give
                            // 400 × 300 × 8 = 960,000 floats.
                            extrapolationData = new float[_numberOfImages, _imageSizeY, 8];

                            // The copy happens only when the transposed matrix has at least as
                            // many elements as the target. Extra source elements are ignored; a
                            // smaller source leaves false and null.
                            if (dataPtrTmp.Length >= extrapolationData.Length)
                            {
                                // The transposed matrix is copied flat in row-major order into the
                                // 3-D array, so its elements fill [image, row, k] with k, from 0
                                // to 7, varying fastest. The length is in bytes, 4 per float:
                                // 960,000 floats give 3,840,000 bytes.
                                Quavinia.Common.Declarations.WindowsDeclarations.CopyMem(ref extrapolationData[0, 0, 0], ref dataPtrTmp[0, 0], 4 * extrapolationData.Length);

                                isLoaded = true;
                                data = extrapolationData;
                            }
                        }
                    }
                    break;
            }
            return isLoaded;
        }

        /// <summary>
        /// This needs a driver that has accepted the file, normally through IsValid. The study type
        /// is read first, then compression and sizes, then cephalometric data. The cube is loaded
        /// last, because loading uses _numberOfImages.
        /// </summary>
        public override OpenStudyResult OpenStudy()
        {
            OpenStudyResult retVal = OpenStudyResult.None;

            _studyType = (StudyType)GetParameter(StudyParameter.StudyType);
            // An unknown study type returns Success at once, leaving sizes, rescale slope and cube
            // untouched.
            if (_studyType == StudyType.Unknown)
            {
                retVal = OpenStudyResult.Success;
                return retVal;
            }
            _compressionMethod = (CompressionMethod)GetParameter(StudyParameter.CompressionMethod);
            // JPEG13Bit compression is the only case that changes the slope, setting it to 2;
            // GetParameter reports it as RescaleSlope.
            if (_compressionMethod == CompressionMethod.JPEG13Bit) _rescaleSlope = 2;
            // Projection studies take frame sizes and detector pixel sizes and set Z spacing to 0.
            // Other studies take cube sizes and voxel sizes.
            if (IsProjection())
            {
                _imageSizeX = Convert.ToInt32(GetParameter(StudyParameter.FrameSizeX));
                _imageSizeY = Convert.ToInt32(GetParameter(StudyParameter.FrameSizeY));
                _numberOfImages = Convert.ToInt32(GetParameter(StudyParameter.NumberOfFrames));
                _imagePixelSizeX = Convert.ToDouble(GetParameter(StudyParameter.PixelSizeX));
                _imagePixelSizeY = Convert.ToDouble(GetParameter(StudyParameter.PixelSizeY));
                _imagePixelSizeZ = 0;
            }
            else
            {
                _imageSizeX = Convert.ToInt32(GetParameter(StudyParameter.CubeSizeX));
                _imageSizeY = Convert.ToInt32(GetParameter(StudyParameter.CubeSizeY));
                _numberOfImages = Convert.ToInt32(GetParameter(StudyParameter.CubeSizeZ));
                _imagePixelSizeX = Convert.ToSingle(GetParameter(StudyParameter.VoxelSizeX));
                _imagePixelSizeY = Convert.ToSingle(GetParameter(StudyParameter.VoxelSizeY));
                _imagePixelSizeZ = Convert.ToSingle(GetParameter(StudyParameter.VoxelSizeZ));
            }

            // HelicalData is read for every study type. The call comes after the size reads,
            // because ReadCephalometricData indexes the array with _numberOfImages.
            object dataStr = "HelicalData";
            var helicalData = _driver.get_Parameter(ref dataStr);
            // The two outputs go straight into the fields GetParameter returns for
            // CephalometricMovement and NumberOfFramesUpper.
            var cephParamsParsed = ReadCephalometricData(helicalData, out _cephalometricMovement, out _numberOfImagesUpper);

            if (!IsProjection())
            {
                try
                {
                    // The cube is held as one separate ushort[,] array for each slice, with slice
                    // frameNumber stored at index frameNumber - 1.
                    _cube = new ushort[_numberOfImages][,];

                    _cubePtrs = null;
                    for (short frameNumber = 1; frameNumber <= _numberOfImages; frameNumber++)
                    {
                        bool isCancel = false;
                        // Listeners can cancel before each slice is read. The loop then stops, and
                        // the slices not yet read stay null; the pinning loop skips them and Frame
                        // returns null while any of them is null.
                        FireIsCanceled(ref isCancel);
                        if (isCancel)
                        {
                            retVal = OpenStudyResult.Failed;
                            break;
                        }

                        ushort[,] tmpFrame;
                            // The read result is not checked. A slice the driver fails to load is
                            // stored as the 0 × 0 array that LoadFrameFromFile starts with, not as
                            // null.
                            bool isLoaded = this.LoadFrameFromFile(frameNumber, out tmpFrame, SliceType.Axial);
                        _cube[frameNumber - 1] = tmpFrame;

                        bool isStop = false;
                        // Progress is reported with a 1-based frame number and the total count. A
                        // stop request discards the whole cube before any pinning, and the method
                        // returns OpenStudyResult.None, since nothing has set retVal yet on that
                        // path.
                        FireFrameLoaded(frameNumber, _numberOfImages, ref isStop);
                        if (isStop)
                        {
                            _cube = null;
                            FireLoadingStopped();
                            return retVal;
                        }

                    }
                    retVal = OpenStudyResult.Success;
                    // The slices and their pointer table stay pinned until CloseStudy, as the native
                    // reslicing of Frame and PanoramicFrame is handed their addresses.
                    _cubeHandles = new GCHandle[_numberOfImages + 1];
                    // The pointer table holds the address of each pinned slice. A slice that was
                    // never loaded leaves IntPtr.Zero in its entry.
                    _cubePtrs = new IntPtr[_numberOfImages];
                    for (int i = 0; i < _numberOfImages; i++)
                    {
                        // Null slices are skipped, which leaves a default handle in their place;
                        // CloseStudy's IsAllocated check passes over such handles.
                        if (_cube[i] == null) continue;
                        _cubeHandles[i] = GCHandle.Alloc(_cube[i], GCHandleType.Pinned);
                        _cubePtrs[i] = Marshal.UnsafeAddrOfPinnedArrayElement(_cube[i], 0);
                    }
                    // The last handle pins the pointer table itself, so its address stays fixed
                    // for the native calls in Frame.
                    _cubeHandles[_numberOfImages] = GCHandle.Alloc(_cubePtrs, GCHandleType.Pinned);
                }
                catch (System.Exception e)
                {
                    // OutOfMemoryException gets its own result; any other exception counts as
                    // Failed. Handles allocated before the exception stay in _cubeHandles, and
                    // CloseStudy frees them.
                    if (e is OutOfMemoryException) retVal = OpenStudyResult.OutOfMemory;
                    else retVal = OpenStudyResult.Failed;
                    _cube = null;
                }
            }
            else
            {
                // Projection studies load nothing into memory here. Frame reads each projection
                // from the file on demand.
                retVal = OpenStudyResult.Success;
            }

            return retVal;
        }

        /// <summary>
        /// Looks for a run of equal values at the end of the HelicalData array. The entry at index
        /// _numberOfImages is the reference. Walking down to index 1, entries are counted while
        /// they equal the reference, and the first mismatch ends the count. Index 0 is never
        /// examined.
        /// </summary>
        private bool ReadCephalometricData(object helicalData, out float cephalometricMovement, out int numberOfFramesUpper)
        {
            int i;
            float minPeakHere, backNew;
            int acceptable = 0;
            bool back;
            bool isValid = false;
            cephalometricMovement = 0;
            numberOfFramesUpper = 0;

            // Cephalometric data is read only when the HelicalData parameter is an array. Any
            // other value, or none, leaves both outputs at 0 and the method returns false. The
            // array is cast as float[], so other element types would throw.
            if (helicalData != null && helicalData.GetType().IsArray)
            {
                float[] segInfo = (float[])helicalData;
                // The array must have an element at index _numberOfImages, which means at least
                // _numberOfImages + 1 elements. Otherwise both outputs stay 0.
                if (_numberOfImages < segInfo.Length)
                {
                    minPeakHere = segInfo[_numberOfImages];
                    // A zero reference sets back to false from the start, so nothing is counted
                    // and the data is rejected.
                    back = minPeakHere != 0;
                    for (i = _numberOfImages; i > 0; i--)
                    {
                        backNew = segInfo[i];
                        if (backNew == minPeakHere && back)
                            acceptable++;
                        else
                            back = false;
                    }
                    // The run must be non-zero, longer than 1, and leave more than one other
                    // frame. Example: with 5 images and entries 1 to 5 equal to 0, 0, 0, 250, 250,
                    // the run is 2 and 5 − 2 = 3, so the data is accepted: movement 250 / 1000 =
                    // 0.25 and 2 upper frames.
                    if (minPeakHere != 0 && acceptable > 1 && _numberOfImages - acceptable > 1)
                    {
                        isValid = true;
                        cephalometricMovement = minPeakHere / 1000.0f;
                        numberOfFramesUpper = acceptable;
                    }
                    else
                    {
                        isValid = false;
                        cephalometricMovement = 0;
                        numberOfFramesUpper = 0;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Without a view, reconstructed studies give an axial slice and all other study types give
        /// a stored projection frame.
        /// </summary>
        public override bool LoadFrameFromFile(int frameNumber, out ushort[,] frame)
        {
            SliceType view = (_studyType == StudyType.Reconstructed) ? SliceType.Axial : SliceType.Frame;
            bool isLoad = LoadFrameFromFile(frameNumber, out frame, view);
            return isLoad;
        }

        /// <summary>
        /// The requested image is always read from the file through the driver, never from the
        /// in-memory cube. The frame number is cast to short, so values above 32767 wrap.
        /// </summary>
        public override bool LoadFrameFromFile(int frameNumber, out ushort[,] frame, SliceType view)
        {
            bool retVal = false;
            // On failure, or when there is no driver, the output is a 0 × 0 array, never null, and
            // the result is false.
            frame = new ushort[0, 0];
            if (_driver != null)
            {
                Array phFrame = null;
                short hFrameNr = (short)frameNumber;
                int maxVal = 0;
                int minVal = 0;
                IStdImport.peViewType viewType = GaldarelViewType(view);
                int loadFrameExitCode = _driver.LoadFrame(ref _fileName, ref hFrameNr, ref phFrame, ref maxVal, ref minVal, ref viewType);
                // The driver reports success with the exit code -1; any other code leaves the
                // frame empty.
                retVal = loadFrameExitCode == -1;
                if (retVal)
                {
                    // The driver array is indexed [x, y], as the managed frame is (the viewer and
                    // the other managers take GetLength(0) as the width). Both dimensions are cast
                    // to ushort, so sizes above 65535 would wrap.
                    ushort dimX = (ushort)phFrame.GetLength(0);
                    ushort dimY = (ushort)phFrame.GetLength(1);
                    frame = new ushort[dimX, dimY];
                    // BlockCopy copies raw bytes, dimX × dimY × 2 of them; a 512 × 512 frame is
                    // 524,288 bytes. Bit patterns carry over unchanged, so a signed 16-bit -1 from
                    // the driver reads as 65535.
                    Buffer.BlockCopy(phFrame, 0, frame, 0, dimX * dimY * sizeof(ushort));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps the library's SliceType to the driver's view type. Any SliceType other than the
        /// four listed falls back to vtSlice.
        /// </summary>
        private static IStdImport.peViewType GaldarelViewType(SliceType vt)
        {
            switch (vt)
            {
                case SliceType.Axial: return IStdImport.peViewType.vtSlice;
                case SliceType.Coronal: return IStdImport.peViewType.vtCoronal;
                case SliceType.Sagittal: return IStdImport.peViewType.vtSagittal;
                case SliceType.Frame: return IStdImport.peViewType.vtFrame;
            }
            return IStdImport.peViewType.vtSlice;
        }

        /// <summary>
        /// Projection frames are read from the file. Axial, coronal and sagittal views are computed
        /// from the pinned in-memory cube by native routines, either as a plain slab or, when a
        /// rotation is given, as a resliced slab centred on the cube. Any other view yields null.
        /// </summary>
        public override ushort[,] Frame(int frameNumber, SliceType view, float thickness, double[] rotation, bool isMip)
        {
            ushort[,] retVal = null;
            if (view == SliceType.Frame)
            {
                LoadFrameFromFile(frameNumber, out retVal, view);
                return retVal;
            }

            // Cube sizes are read again from the driver on each call rather than taken from
            // OpenStudy's fields. GetParameter boxes them as int, which matches the direct
            // unboxing here.
            int cubeX = (int)GetParameter(StudyParameter.CubeSizeX);
            int cubeY = (int)GetParameter(StudyParameter.CubeSizeY);
            int cubeZ = (int)GetParameter(StudyParameter.CubeSizeZ);

            GCHandle dstHandle = new GCHandle();
            GCHandle rotationHandle = new GCHandle();
            try
            {
                // A cube that is not (fully) loaded, e.g. after a cancelled open, gives no frame.
                if (_cube == null || Array.IndexOf(_cube, null) >= 0) return null;
                // The summing method and its attenuation come from base-class helpers and are
                // passed unchanged to both native routines.
                int sumMethod = GetSumMethod(isMip);
                float attn = CalcAttn(sumMethod);

                int slicesPerImage = 0;
                // Each table entry is refreshed on every call. The addresses hold only while the
                // slices stay pinned by OpenStudy's handles. A table rebuilt here after being null
                // is not covered by a pin.
                if (_cubePtrs == null) _cubePtrs = new IntPtr[_numberOfImages];
                for (int i = 0; i < _numberOfImages; i++)
                {
                    _cubePtrs[i] = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(_cube[i], 0);
                }
                IntPtr cubePtr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(_cubePtrs, 0);

                IntPtr dstPtr;
                IntPtr rotationPtr = IntPtr.Zero;
                // The rotation array is pinned only when HasRotation accepts it. Otherwise a zero
                // pointer is passed and the unrotated routine is used.
                if (HasRotation(rotation))
                {
                    rotationHandle = GCHandle.Alloc(rotation, GCHandleType.Pinned);
                    rotationPtr = Marshal.UnsafeAddrOfPinnedArrayElement(rotation, 0);
                }
                const float pixelSize = 1;
                float row;
                switch (view)
                {
                    case SliceType.Axial:
                        // The axial output is cubeX × cubeY. The native routines receive the cube
                        // dimensions in the order Y, X, Z.
                        retVal = new ushort[cubeX, cubeY];
                        dstHandle = GCHandle.Alloc(retVal, GCHandleType.Pinned);
                        dstPtr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(retVal, 0);
                        if (thickness >= 0)
                        {
                            // Thickness becomes the number of neighbouring slices on each side of
                            // the slab. It is clamped at 0 and rounded half to even. For example,
                            // with 0.2 spacing, thickness 1.0 gives (5 − 1) / 2 = 2, and thickness
                            // 2.0 gives 4.5, which rounds to 4. A negative thickness keeps 0.
                            slicesPerImage = Convert.ToInt32(Math.Max(0, ((thickness / _imagePixelSizeZ - 1) / 2)));
                        }

                        if (this.HasRotation(rotation))
                        {

                            // Calculate which stack we are over and tell the overlay code to reslice the dataset with a certain thickness
                            row = frameNumber - (cubeZ + 1) / 2.0f;
                            // row is the frame position relative to the cube's centre. With cubeZ
                            // 400, frame 1 gives 1 − 200.5 = −199.5 and frame 200 gives −0.5.
                            Quavinia.Common.Declarations.QuaviniaDeclarations.LoadSlice4(cubePtr, (ushort)cubeY, (ushort)cubeX, (ushort)cubeZ
                                , pixelSize, dstPtr, (ushort)cubeY, (ushort)cubeX
                                , row, rotationPtr, 0, 1, 2 /*nDir = 2: axial*/, slicesPerImage, sumMethod, attn);
                        }
                        else
                        {
                            // The unrotated path passes the frame number as ushort together with a
                            // direction code: 1 here, 3 for coronal, 2 for sagittal.
                            Quavinia.Common.Declarations.QuaviniaDeclarations.LoadFrame3PtrArr(cubePtr, (ushort)cubeY, (ushort)cubeX, (ushort)cubeZ
                                         , dstPtr, (ushort)frameNumber, 1, slicesPerImage
                                         , sumMethod, attn);
                        }
                        break;

                    case SliceType.Coronal:
                        // The coronal output is cubeY × cubeZ. The slab width uses the Y spacing
                        // and row is centred on cubeX.
                        retVal = new ushort[cubeY, cubeZ];
                        dstHandle = GCHandle.Alloc(retVal, GCHandleType.Pinned);
                        dstPtr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(retVal, 0);
                        if (thickness >= 0)
                        {
                            slicesPerImage = Convert.ToInt32(Math.Max(0, (thickness / _imagePixelSizeY - 1) / 2));
                        }
                        if (this.HasRotation(rotation))
                        {
                            row = frameNumber - (cubeX + 1) / 2.0f;

                            Quavinia.Common.Declarations.QuaviniaDeclarations.LoadSlice4(cubePtr, (ushort)cubeY, (ushort)cubeX, (ushort)cubeZ
                                , pixelSize, dstPtr, (ushort)cubeZ, (ushort)cubeY
                                , row, rotationPtr, 0, 1, 0 /*nDir = 0: coronal, one x, nDir = 2: axial*/, slicesPerImage, sumMethod, attn);
                        }
                        else
                        {
                            Quavinia.Common.Declarations.QuaviniaDeclarations.LoadFrame3PtrArr(cubePtr, (ushort)cubeY, (ushort)cubeX, (ushort)cubeZ
                                         , dstPtr, (ushort)frameNumber, 3, slicesPerImage
                                         , sumMethod, attn);
                        }
                        break;

                    case SliceType.Sagittal:
                        // The sagittal output is cubeX × cubeZ. The slab width uses the X spacing
                        // and row is centred on cubeY.
                        retVal = new ushort[cubeX, cubeZ];
                        dstHandle = GCHandle.Alloc(retVal, GCHandleType.Pinned);
                        dstPtr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(retVal, 0);
                        if (thickness >= 0)
                        {
                            slicesPerImage = Convert.ToInt32(Math.Max(0, ((thickness / _imagePixelSizeX - 1) / 2)));
                        }
                        if (this.HasRotation(rotation))
                        {
                            row = frameNumber - (cubeY + 1) / 2.0f;
                            Quavinia.Common.Declarations.QuaviniaDeclarations.LoadSlice4(cubePtr, (ushort)cubeY, (ushort)cubeX, (ushort)cubeZ
                                , pixelSize, dstPtr, (ushort)cubeZ, (ushort)cubeX
                                , row, rotationPtr, 0, 1, 1 /*nDir = 1: sagittal, one y, nDir = 2: axial*/, slicesPerImage, sumMethod, attn);
                        }
                        else
                        {
                            Quavinia.Common.Declarations.QuaviniaDeclarations.LoadFrame3PtrArr(cubePtr, (ushort)cubeY, (ushort)cubeX, (ushort)cubeZ
                                         , dstPtr, (ushort)frameNumber, 2, slicesPerImage
                                         , sumMethod, attn);
                        }
                        break;
                }
                // Free on the local variable clears that handle, so the finally block's
                // IsAllocated checks skip it on the normal path. The finally block releases the
                // handles when an exception occurred.
                dstHandle.Free();
                if (this.HasRotation(rotation))
                {
                    rotationHandle.Free();
                }
            }
            catch (Exception)
            {
                // A failed reslice is logged and gives null, which callers take as no frame.
                Console.WriteLine("ERROR RESLICING FRAME " + frameNumber);
                retVal = null;
            }
            finally
            {
                // A default GCHandle reports IsAllocated as false, so handles that were never
                // pinned are skipped.
                if (dstHandle.IsAllocated) dstHandle.Free();
                if (rotationHandle.IsAllocated) rotationHandle.Free();
            }

            return retVal;
        }

        /// <summary>
        /// The driver's CloseStudy result is discarded; the base class result is returned. After
        /// this call the study must be opened again, through a new IsValid, before parameters or
        /// frames can be read.
        /// </summary>
        public override bool CloseStudy()
        {
            if (_driver != null)
            {
                bool retVal = _driver.CloseStudy();
            }

            _driver = null;
            // Every slice handle and the pointer-table handle are released here. Default entries
            // for skipped slices are passed over.
            if (_cubeHandles != null)
                foreach (GCHandle handle in _cubeHandles)
                    if (handle.IsAllocated) handle.Free();
            _cubeHandles = null;
            _cubePtrs = null;

            return base.CloseStudy();
        }

        public override bool WriteHeader()
        {
            bool retVal = false;
            bool opened = false;

            // The study is opened with the current file name before FileName is set, and the
            // header is then written by the driver. The result of WriteHeader is returned.
            if (!opened)
                _driver.OpenStudy(ref _fileName);

            // _fileName went by ref to OpenStudy, so FileName receives the name as the driver left
            // it.
            _driver.FileName = _fileName;
            opened = _driver.WriteHeader();
            return opened;
        }

        /// <summary>
        /// Each call passes one whole frame to the driver with no frame index.
        /// </summary>
        public override bool WriteFrame(ushort[,] frame)
        {
            int offset = 0;
            int startCol = 0;
            int endCol = 0;

            Array data;
            // The frame [x, y] is handed to the driver as the [x, y] array of 16-bit values it takes.
            short[,] tmp = new short[frame.GetLength(0), frame.GetLength(1)];
            // Values above 32767 keep their bit pattern as negative shorts: 40000 − 65535 − 1 =
            // −25536, and 65535 becomes −1. Values up to 32767 are unchanged.
            for (int x = 0; x < frame.GetLength(0); x++)
                for (int y = 0; y < frame.GetLength(1); y++)
                    tmp[x, y] = (frame[x, y] > Int16.MaxValue) ? (short)((int)frame[x, y] - (int)UInt16.MaxValue - 1) : ((short)frame[x, y]);
            // The driver takes the frame as an Array passed by ref, so the typed array is assigned
            // to a variable of that type.
            data = tmp;

            // offset, startCol and endCol are passed in as zero. The return values are never
            // checked, and the method reports true whatever the driver does.
            _driver.WriteFrame(ref data, ref offset, ref startCol, ref endCol);

            return true;
        }
    }
}
