/*
 * Declares the COM interop surface of a study import component: a driver, an extended driver, a
 * reconstruction engine and an event class, each bound to its COM coclass by Guid. The extern
 * members have no managed body; the runtime forwards each call to the COM object, matched through
 * the implemented interfaces and the DispId values. CustomEvent notifications reach managed code
 * through the sink helper, which implements the event source interface and forwards each call to
 * its stored delegate. Almost every parameter is [In, Out] by ref, so values written by the COM
 * side come back to the caller's variables.
 */
namespace IStdImport
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// FHidden hides the type from type library browsers, and ClassInterfaceType.None means COM
    /// sees this object only through __IStdImportEvents, not through an automatic class interface.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class __IStdImportEvents_SinkHelper : __IStdImportEvents
    {
        public int m_dwCookie = 0;
        /// <summary>
        /// Target of every CustomEvent call the sink receives; while it is null, incoming events
        /// are dropped.
        /// </summary>
        public __IStdImportEvents_CustomEventEventHandler m_CustomEventDelegate = null;

        /// <summary>
        /// Internal constructor, so only code in this assembly can create a sink.
        /// </summary>
        internal __IStdImportEvents_SinkHelper()
        {
        }

        /// <summary>
        /// Entry point the COM event source calls; a, b and c stay by ref, so a handler that
        /// reassigns them passes the new values back to the raising side.
        /// </summary>
        public void CustomEvent(ref object a, ref string b, ref VBA.Collection c)
        {
            // Without this check, an event arriving before a handler is attached, or after it is
            // cleared, would throw NullReferenceException inside the COM callback.
            if (m_CustomEventDelegate != null)
            {
                m_CustomEventDelegate(ref a, ref b, ref c);
            }
        }
    }

    /// <summary>
    /// ComSourceInterfaces lists the source interface names as a string with two trailing null
    /// characters. FCanCreate lets clients instantiate the coclass, FPreDeclId marks it as having a
    /// predefined instance, and FAppObject marks it as an application object.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("IStdImport.__IStdImportEvents\0\0"), Guid("D8E7524F-1EB9-47A5-8EB3-BD3BC91D5F67"), TypeLibType(TypeLibTypeFlags.FPreDeclId | TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FAppObject)]
    public class IStdImportEventsClass : _IStdImportEvents, IStdImportEvents, __IStdImportEvents_Event
    {
        /// <summary>
        /// Subscribing here goes through __IStdImportEvents_Event; handlers take the same three
        /// by-ref arguments as the sink helper's CustomEvent.
        /// </summary>
        public virtual extern event __IStdImportEvents_CustomEventEventHandler CustomEvent;

        /// <summary>
        /// Parent is marshalled as an IDispatch pointer and EventName as a BSTR, while
        /// EventParameters is passed as an array.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FHidden), DispId(0x60030000)]
        public virtual extern void RaiseCustomEvent([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Parent, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string EventName, [In, Out] ref object[] EventParameters);
        /// <summary>
        /// Same as RaiseCustomEvent, but the parameters arrive as a VBA.Collection marshalled as an
        /// interface pointer instead of an array.
        /// </summary>
        [DispId(0x60030001), TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void RaiseCustomEventCollection([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Parent, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string EventName, [In, Out, MarshalAs(UnmanagedType.Interface)] ref VBA.Collection PropertiesCollection);
    }

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("814D20F5-6024-4200-BA02-BF8233D0ADAF"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class IStdImportDriverClass : _IStdImportDriver, IStdImportDriver
    {
        /// <summary>
        /// UnmanagedType.Struct on an object return marshals it as a VARIANT, so the result can be
        /// any automation type.
        /// </summary>
        [DispId(0x60030005)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Initialize();
        [DispId(0x60030006)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IStdImportDriver CreateNew();
        /// <summary>
        /// get_Parameter and set_Parameter share DispId 0x68030003 and carry SpecialName, so
        /// together they form one COM property indexed by ParameterName; p1 in the setter is the
        /// assigned value.
        /// </summary>
        [DispId(0x68030003), SpecialName]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_Parameter([In, Out, MarshalAs(UnmanagedType.Struct)] ref object ParameterName);
        [DispId(0x68030003), SpecialName]
        public virtual extern void set_Parameter([In, Out, MarshalAs(UnmanagedType.Struct)] ref object ParameterName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object p1);
        /// <summary>
        /// ReadHeader is optional and defaults to true when omitted.
        /// </summary>
        [DispId(0x60030007)]
        public virtual extern bool IsStudy([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out, Optional, DefaultParameterValue(true)] ref bool ReadHeader);
        /// <summary>
        /// Frame, Max and Min are by ref so the COM side can write the loaded frame and its value
        /// range back; View defaults to peViewType.vtFrame.
        /// </summary>
        [DispId(0x60030008)]
        public virtual extern int LoadFrame([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out] ref short FrameNumber, [In, Out] ref Array Frame, [In, Out] ref int Max, [In, Out] ref int Min, [In, Out, Optional, DefaultParameterValue(peViewType.vtFrame)] ref peViewType View);
        [DispId(0x60030009)]
        public virtual extern int LoadPanoramic([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out] ref Array Coordinates, [In, Out] ref Array Frame, [In, Out] ref int Max, [In, Out] ref int Min);
        [DispId(0x6003000a)]
        public virtual extern bool OpenStudy([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName);
        [DispId(0x6003000b)]
        public virtual extern bool CloseStudy();
        [DispId(0x6003000c)]
        public virtual extern bool WriteHeader();
        [DispId(0x6003000d)]
        public virtual extern bool WriteHeaderExt([In, Out, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] ref string FileName);
        /// <summary>
        /// Offset, StartCol and EndCol each default to 0 when the caller leaves them out.
        /// </summary>
        [DispId(0x6003000e)]
        public virtual extern bool WriteFrame([In, Out] ref Array Frame, [In, Out, Optional, DefaultParameterValue(0)] ref int Offset, [In, Out, Optional, DefaultParameterValue(0)] ref int StartCol, [In, Out, Optional, DefaultParameterValue(0)] ref int EndCol);
        [DispId(0x6003000f)]
        public virtual extern bool WriteFrameExt([In, Out] ref Array Frame, [In, Out] ref int Offset, [In, Out] ref int ToSizeX);
        /// <summary>
        /// These properties carry no DispId here; their dispatch identity comes from the interfaces
        /// the class implements.
        /// </summary>
        public virtual extern int SizeX { get; set; }
        public virtual extern int SizeY { get; set; }
        public virtual extern int SliceX { get; set; }
        public virtual extern int SliceY { get; set; }
        public virtual extern int SliceZ { get; set; }
        public virtual extern string FileName { get; set; }
    }

    [ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("197A1DF4-BFEF-4D41-B5C0-096D8DECB1EC")]
    public class IStdImportDriverExtClass : _IStdImportDriverExt, IStdImportDriverExt
    {
        /// <summary>
        /// DataType defaults to peDataType.dtRaw and Compression to peCompressionMethod.cmNone, so
        /// a call with only the first three arguments writes uncompressed raw data.
        /// </summary>
        [DispId(0x60030001)]
        public virtual extern bool WriteSegment([In, Out, MarshalAs(UnmanagedType.BStr)] ref string SegType, [In, Out] ref int ResourceNumber, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object SegmentData, [In, Out, Optional, DefaultParameterValue(peDataType.dtRaw)] ref peDataType DataType, [In, Out, Optional, DefaultParameterValue(peCompressionMethod.cmNone)] ref peCompressionMethod Compression);
        /// <summary>
        /// The optional RetSegmentType and RetResourceNumber are by ref so the COM side can report
        /// which segment it actually loaded.
        /// </summary>
        [DispId(0x60030002)]
        public virtual extern bool LoadSegment([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string SegType, [In, Out] ref int ResourceNumber, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object SegData, [In, Out, Optional, DefaultParameterValue(peDataType.dtRaw)] ref peDataType DataType, [In, Out, Optional, DefaultParameterValue(peCompressionMethod.cmNone)] ref peCompressionMethod Compression, [In, Out, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] ref string RetSegmentType, [In, Out, Optional, DefaultParameterValue(0)] ref int RetResourceNumber);
        [DispId(0x60030003)]
        public virtual extern bool CloseStudyEx();
        [DispId(0x60030004)]
        public virtual extern bool WriteFrameAndHeader([In, Out] ref Array Frame, [In, Out] ref short FrameNumber);
        /// <summary>
        /// Both MethodParams and the result are VARIANTs, so any automation value can be passed to
        /// the named method and returned from it.
        /// </summary>
        [DispId(0x60030005)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ExecuteCustomMethod([In, Out, MarshalAs(UnmanagedType.BStr)] ref string MethodName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object MethodParams);
        [DispId(0x60030006)]
        public virtual extern bool WriteRawFrame([In, Out] ref Array Frame, [In, Out] ref short FrameNumber, [In, Out, Optional, DefaultParameterValue(peCompressionMethod.cmNone)] ref peCompressionMethod Compression);
        [DispId(0x60030007)]
        public virtual extern int LoadRawFrame([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out] ref short FrameNumber, [In, Out] ref Array Frame, [In, Out, Optional, DefaultParameterValue(peCompressionMethod.cmNone)] ref peCompressionMethod Compression);
        [DispId(0x60030008)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetSegments();
        /// <summary>
        /// Index selects a segment, and the other by-ref arguments give the COM side a place to
        /// return that segment's type, resource number, data size and compression code.
        /// </summary>
        [DispId(0x60030009)]
        public virtual extern bool GetSegmentInfo([In, Out] ref int Index, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string SegmentType, [In, Out] ref int ResourceNumber, [In, Out] ref int DataSize, [In, Out] ref int Compression);
        /// <summary>
        /// Takes LoadSegment's arguments plus a leading OutCompression and a trailing LastFrame
        /// flag that defaults to false.
        /// </summary>
        [DispId(0x6003000a)]
        public virtual extern bool LoadSegmentEx([In, Out] ref peCompressionMethod OutCompression, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string SegType, [In, Out] ref int ResourceNumber, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object SegData, [In, Out, Optional, DefaultParameterValue(peDataType.dtRaw)] ref peDataType DataType, [In, Out, Optional, DefaultParameterValue(peCompressionMethod.cmNone)] ref peCompressionMethod Compression, [In, Out, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] ref string RetSegmentType, [In, Out, Optional, DefaultParameterValue(0)] ref int RetResourceNumber, [In, Out, Optional, DefaultParameterValue(false)] ref bool LastFrame);
        /// <summary>
        /// Array form of LoadSegmentEx: apart from FileName and LastFrame, each argument is an
        /// Array rather than a single value.
        /// </summary>
        [DispId(0x6003000b)]
        public virtual extern bool LoadSegments([In, Out] ref Array OutCompression, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName, [In, Out] ref Array SegType, [In, Out] ref Array ResourceNumber, [In, Out] ref Array SegData, [In, Out] ref Array DataType, [In, Out] ref Array Compression, [In, Out] ref Array RetSegmentType, [In, Out] ref Array RetResourceNumber, [In, Out, Optional, DefaultParameterValue(false)] ref bool LastFrame);
    }

    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("0A74CA00-FD4E-42D0-B7C5-A19634B14E8C")]
    public class IStdImportReconstructionClass : _IStdImportReconstruction, IStdImportReconstruction
    {
        [DispId(0x60030003)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Initialize();
        [DispId(0x68030001), SpecialName]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_Parameter([In, Out, MarshalAs(UnmanagedType.Struct)] ref object ParameterName);
        [DispId(0x68030001), SpecialName]
        public virtual extern void set_Parameter([In, Out, MarshalAs(UnmanagedType.Struct)] ref object ParameterName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object p1);
        /// <summary>
        /// Continue and StopReconstruction are by ref, so both caller and COM side can read and
        /// change these flags across the call.
        /// </summary>
        [DispId(0x60030004)]
        public virtual extern bool ReconstructFrame([In, Out] ref Array Frames, [In, Out] ref int FrameNumber, [In, Out] ref bool Continue, [In, Out] ref bool StopReconstruction);
        [DispId(0x60030005)]
        public virtual extern bool ReconstructFile([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FramesFile, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string ImagesFile);
        [DispId(0x60030006)]
        public virtual extern void GetCube([In, Out] ref Array Data);
        [DispId(0x60030007)]
        public virtual extern void GetFrame([In, Out] ref Array Data);
        /// <summary>
        /// n is a 16-bit short, not an int like the other index and count parameters.
        /// </summary>
        [DispId(0x60030008)]
        public virtual extern void GetSlice([In, Out] ref Array Data, [In, Out] ref short n);
        [DispId(0x60030009)]
        public virtual extern void Abort();
        [DispId(0x6003000a)]
        public virtual extern void SetGain([In, Out] ref Array Gain);
        /// <summary>
        /// Unlike the other members, these arguments are [In] by value, so nothing the COM side
        /// does with them reaches the caller.
        /// </summary>
        [DispId(0x6003000b)]
        public virtual extern void SetFilter([In] int FilterIndex, [In] float FilterParam1, [In] float FilterParam2);
    }
}
