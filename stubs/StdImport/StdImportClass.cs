/*
 * Stand-in for the vendor import drivers StdImport2.StdImportClass and StdImport1.clsStdImportClass
 * (COM servers that read and write the Galdarel study format, not available here). There is no COM:
 * these plain classes implement the driver interfaces of 004. A driver keeps what is written through
 * it (named parameters, frames, segments) in a file of its own format and reads it back; any other
 * file is "not a study". Members the suite never calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using IStdImport;

namespace StdImport2
{
    public class StdImportClass : IStdImportDriver, IStdImportDriverExt
    {
        private static readonly byte[] Magic = System.Text.Encoding.ASCII.GetBytes("STDIMPORT STAND-IN STUDY\n");

        [Serializable]
        private class Study
        {
            public Dictionary<string, object> Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public List<short[,]> Frames = new List<short[,]>();
            public Dictionary<string, object> Segments = new Dictionary<string, object>();
        }

        private Study _study = new Study();
        private bool _writing;

        public string FileName { get; set; } = "";

        private int IntParameter(string name)
        {
            object value;
            return _study.Parameters.TryGetValue(name, out value) ? Convert.ToInt32(value) : 0;
        }

        public int SizeX { get { return IntParameter("SizeX"); } set { _study.Parameters["SizeX"] = value; } }
        public int SizeY { get { return IntParameter("SizeY"); } set { _study.Parameters["SizeY"] = value; } }
        public int SliceX { get { return IntParameter("SliceX"); } set { _study.Parameters["SliceX"] = value; } }
        public int SliceY { get { return IntParameter("SliceY"); } set { _study.Parameters["SliceY"] = value; } }
        public int SliceZ { get { return IntParameter("SliceZ"); } set { _study.Parameters["SliceZ"] = value; } }

        public object get_Parameter(ref object ParameterName)
        {
            object value;
            return _study.Parameters.TryGetValue(Convert.ToString(ParameterName), out value) ? value : null;
        }

        public void set_Parameter(ref object ParameterName, ref object p1)
        {
            _study.Parameters[Convert.ToString(ParameterName)] = p1;
        }

        private static Study Read(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            using (FileStream stream = File.OpenRead(fileName))
            {
                byte[] head = new byte[Magic.Length];
                if (stream.Read(head, 0, head.Length) != head.Length)
                    return null;
                for (int i = 0; i < head.Length; i++)
                    if (head[i] != Magic[i])
                        return null;
                return new BinaryFormatter().Deserialize(stream) as Study;
            }
        }

        private bool Save()
        {
            if (string.IsNullOrEmpty(FileName))
                return false;
            using (FileStream stream = File.Create(FileName))
            {
                stream.Write(Magic, 0, Magic.Length);
                new BinaryFormatter().Serialize(stream, _study);
            }
            return true;
        }

        public bool IsStudy(ref string FileName, ref bool ReadHeader)
        {
            Study study = Read(FileName);
            if (study == null)
                return false;
            if (ReadHeader)
            {
                _study = study;
                this.FileName = FileName;
                _writing = false;
            }
            return true;
        }

        public bool OpenStudy(ref string FileName)
        {
            this.FileName = FileName;
            Study study = Read(FileName);
            _writing = study == null;
            if (study != null)
                _study = study;
            return study != null;
        }

        public bool WriteHeader()
        {
            _writing = true;
            return Save();
        }

        public bool WriteHeaderExt(ref string FileName)
        {
            if (!string.IsNullOrEmpty(FileName))
                this.FileName = FileName;
            return WriteHeader();
        }

        public bool WriteFrame(ref Array Frame, ref int Offset, ref int StartCol, ref int EndCol)
        {
            short[,] frame = Frame as short[,];
            if (frame == null)
                return false;
            _study.Frames.Add((short[,])frame.Clone());
            _writing = true;
            return true;
        }

        public bool CloseStudy()
        {
            bool result = !_writing || Save();
            _writing = false;
            return result;
        }

        /// <summary>
        /// Gives frame FrameNumber (1-based) as the [x, y] array it was written as, with its value
        /// range; -1 means success. Frames are the stored images, so only the frame and slice
        /// (axial) views are served.
        /// </summary>
        public int LoadFrame(ref string FileName, ref short FrameNumber, ref Array Frame, ref int Max, ref int Min, ref peViewType View)
        {
            if (View != peViewType.vtFrame && View != peViewType.vtSlice)
                return 0;
            if (FileName != this.FileName)
            {
                Study study = Read(FileName);
                if (study == null)
                    return 0;
                _study = study;
                this.FileName = FileName;
            }
            if (FrameNumber < 1 || FrameNumber > _study.Frames.Count)
                return 0;
            short[,] frame = (short[,])_study.Frames[FrameNumber - 1].Clone();
            int max = int.MinValue, min = int.MaxValue;
            foreach (short value in frame)
            {
                max = Math.Max(max, value);
                min = Math.Min(min, value);
            }
            Frame = frame;
            Max = max;
            Min = min;
            return -1;
        }

        public bool WriteSegment(ref string SegType, ref int ResourceNumber, ref object SegmentData, ref peDataType DataType, ref peCompressionMethod Compression)
        {
            _study.Segments[SegType + "/" + ResourceNumber] = SegmentData;
            _writing = true;
            return true;
        }

        public bool LoadSegment(ref string FileName, ref string SegType, ref int ResourceNumber, ref object SegData, ref peDataType DataType, ref peCompressionMethod Compression, ref string RetSegmentType, ref int RetResourceNumber)
        {
            Study study = FileName == this.FileName ? _study : Read(FileName);
            object data;
            if (study == null || !study.Segments.TryGetValue(SegType + "/" + ResourceNumber, out data))
                return false;
            SegData = data;
            RetSegmentType = SegType;
            RetResourceNumber = ResourceNumber;
            return true;
        }

        public object Initialize() { throw new NotSupportedException(); }
        public IStdImportDriver CreateNew() { throw new NotSupportedException(); }
        public int LoadPanoramic(ref string FileName, ref Array Coordinates, ref Array Frame, ref int Max, ref int Min) { throw new NotSupportedException(); }
        public bool WriteFrameExt(ref Array Frame, ref int Offset, ref int ToSizeX) { throw new NotSupportedException(); }
        public bool CloseStudyEx() { throw new NotSupportedException(); }
        public bool WriteFrameAndHeader(ref Array Frame, ref short FrameNumber) { throw new NotSupportedException(); }
        public object ExecuteCustomMethod(ref string MethodName, ref object MethodParams) { throw new NotSupportedException(); }
        public bool WriteRawFrame(ref Array Frame, ref short FrameNumber, ref peCompressionMethod Compression) { throw new NotSupportedException(); }
        public int LoadRawFrame(ref string FileName, ref short FrameNumber, ref Array Frame, ref peCompressionMethod Compression) { throw new NotSupportedException(); }
        public object GetSegments() { throw new NotSupportedException(); }
        public bool GetSegmentInfo(ref int Index, ref string SegmentType, ref int ResourceNumber, ref int DataSize, ref int Compression) { throw new NotSupportedException(); }
        public bool LoadSegmentEx(ref peCompressionMethod OutCompression, ref string FileName, ref string SegType, ref int ResourceNumber, ref object SegData, ref peDataType DataType, ref peCompressionMethod Compression, ref string RetSegmentType, ref int RetResourceNumber, ref bool LastFrame) { throw new NotSupportedException(); }
        public bool LoadSegments(ref Array OutCompression, ref string FileName, ref Array SegType, ref Array ResourceNumber, ref Array SegData, ref Array DataType, ref Array Compression, ref Array RetSegmentType, ref Array RetResourceNumber, ref bool LastFrame) { throw new NotSupportedException(); }
    }
}

namespace StdImport1
{
    /// <summary>The older driver: the same stand-in, tried when StdImport2 rejects a file.</summary>
    public class clsStdImportClass : StdImport2.StdImportClass
    {
    }
}
