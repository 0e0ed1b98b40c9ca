/*
 * Declares managed bindings for three COM interfaces and the three enumerations their parameters
 * use, so .NET code can call an unmanaged component. No logic lives here. Every method is
 * InternalCall, and the runtime marshals each call to the COM object: strings become BSTRs, object
 * parameters become VARIANTs and System.Array parameters become SAFEARRAYs. Almost every parameter
 * is passed by reference in both directions, so the COM side may overwrite the caller's variables.
 * The enums supply the defaults for optional compression, data type and view arguments.
 */
namespace IStdImport
{
    /// <summary>
    /// _IStdImportDriver
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("2cb4f756-c4cb-4a63-bdda-1ad888a32220")]
    [System.Runtime.InteropServices.TypeLibType((short)4304)]
    public interface _IStdImportDriver
    {
        /// <summary>
        /// Returns a VARIANT unwrapped into a managed object, so callers must check its runtime
        /// type before casting. Member order matters. A ComImport interface without an
        /// InterfaceType attribute is treated as dual, and each method maps in declaration order to
        /// a vtable slot after the seven IUnknown and IDispatch slots. Inserting, removing or
        /// reordering members here therefore sends calls to the wrong native function. No method in
        /// this file sets PreserveSig, so a failing HRESULT from any call is thrown as an exception
        /// rather than returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809349)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Initialize();
        
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper typed as
        /// IStdImportDriver. A null pointer from the component comes back as null, so check before
        /// use.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809350)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IStdImportDriver CreateNew();
        
        /// <summary>
        /// get_Parameter and set_Parameter share one DispId and carry SpecialName, which pairs them
        /// as the getter and setter of one COM property keyed by ParameterName. C# sees them only
        /// as two methods, since no property is declared. The key travels as a VARIANT by
        /// reference, so the callee may change the caller's key variable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(1745027075)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object get_Parameter([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ParameterName);
        
        /// <summary>
        /// p1 is the value being assigned. Both arguments go in and out as VARIANTs, so local
        /// variables passed here may hold different values after the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(1745027075)]
        void set_Parameter([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ParameterName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object p1);
        
        /// <summary>
        /// The bool result and ReadHeader are marshaled as VARIANT_BOOL, the default for bool in
        /// COM interface signatures. ReadHeader is optional: C# lets callers of a ComImport
        /// interface omit optional ref arguments, and true is passed in that case.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809351)]
        bool IsStudy(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(true)] ref bool ReadHeader);
        
        /// <summary>
        /// Returns an int while filling Frame, Max and Min through ref. Because Frame is a ref
        /// SAFEARRAY the callee can replace it, so read the variable after the call rather than
        /// keeping the instance passed in. FrameNumber is a 16-bit short, so frame numbers above
        /// 32767 cannot be expressed here. View falls back to vtFrame, value 0, when omitted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809352)]
        int LoadFrame(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short FrameNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Max, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Min, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peViewType.vtFrame)] ref IStdImport.peViewType View);
        
        /// <summary>
        /// Follows the same out-parameter pattern as LoadFrame, adding a Coordinates array and
        /// dropping the frame number and view. None of the five arguments is marked Optional, so
        /// all must be supplied.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809353)]
        int LoadPanoramic(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Coordinates, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Max, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Min);
        
        /// <summary>
        /// FileName crosses as a BSTR in both directions, and a null string is sent as a null BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809354)]
        bool OpenStudy([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName);
        
        /// <summary>
        /// Takes no arguments, so whatever it closes is tracked inside the COM object; nothing in
        /// these declarations holds that state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809355)]
        bool CloseStudy();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809356)]
        bool WriteHeader();
        
        /// <summary>
        /// Differs from WriteHeader only by an optional FileName. When the caller omits it, the
        /// empty string is passed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809357)]
        bool WriteHeaderExt([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(""), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName);
        
        /// <summary>
        /// Offset, StartCol and EndCol are optional, and each is passed as 0 when omitted. All
        /// three are ref ints, so values the callee writes back reach only callers that passed
        /// their own variables.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809358)]
        bool WriteFrame(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(0)] ref int Offset, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(0)] ref int StartCol, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(0)] ref int EndCol);
        
        /// <summary>
        /// Unlike WriteFrame, Offset and ToSizeX are both required, and there are no column bounds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809359)]
        bool WriteFrameExt(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Offset, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int ToSizeX);
    }
    
    /// <summary>
    /// _IStdImportDriverExt
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("233f643c-ed42-4cb0-8a59-3eaf53aee7ab")]
    [System.Runtime.InteropServices.TypeLibType((short)4304)]
    public interface _IStdImportDriverExt
    {
        /// <summary>
        /// The DispIds in this interface reuse numbers from _IStdImportDriver, which is allowed
        /// because each interface has its own dispatch identifiers. SegmentData is a VARIANT, so it
        /// can carry an array or a scalar. When omitted, DataType is passed as dtRaw and
        /// Compression as cmNone, both value 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809345)]
        bool WriteSegment(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string SegType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int ResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object SegmentData, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peDataType.dtRaw)] ref IStdImport.peDataType DataType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peCompressionMethod.cmNone)] ref IStdImport.peCompressionMethod Compression);
        
        /// <summary>
        /// SegData receives the loaded data as a VARIANT. RetSegmentType and RetResourceNumber are
        /// optional and default to the empty string and 0. If a caller omits them, the compiler
        /// passes temporaries and any value written back is lost, so pass variables to read them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809346)]
        bool LoadSegment(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string SegType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int ResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object SegData, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peDataType.dtRaw)] ref IStdImport.peDataType DataType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peCompressionMethod.cmNone)] ref IStdImport.peCompressionMethod Compression, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(""), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string RetSegmentType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(0)] ref int RetResourceNumber);
        
        /// <summary>
        /// Takes no arguments and reports its outcome only through the VARIANT_BOOL result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809347)]
        bool CloseStudyEx();
        
        /// <summary>
        /// FrameNumber is a 16-bit short here as in LoadFrame, capping it at 32767. Both arguments
        /// are ref and may be written back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809348)]
        bool WriteFrameAndHeader(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short FrameNumber);
        
        /// <summary>
        /// A generic entry point: a method name as a BSTR and its arguments packed into one
        /// VARIANT, returning a VARIANT. Which names are accepted is decided by the COM
        /// implementation. Nothing at compile time checks the name or the shape of MethodParams.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809349)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object ExecuteCustomMethod(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string MethodName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object MethodParams);
        
        /// <summary>
        /// Compression defaults to cmNone when omitted. FrameNumber is again a short.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809350)]
        bool WriteRawFrame(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short FrameNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peCompressionMethod.cmNone)] ref IStdImport.peCompressionMethod Compression);
        
        /// <summary>
        /// Returns an int and fills the ref Frame array. Compression is passed both ways and falls
        /// back to cmNone when omitted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809351)]
        int LoadRawFrame(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short FrameNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frame, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peCompressionMethod.cmNone)] ref IStdImport.peCompressionMethod Compression);
        
        /// <summary>
        /// Returns a VARIANT whose element layout this declaration does not fix. Inspect its
        /// runtime type, for example whether it is an array, before casting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809352)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetSegments();
        
        /// <summary>
        /// All five arguments are ref and may be written back. Compression is typed as plain int
        /// here rather than peCompressionMethod, so a caller casting it gets no enum checking, and
        /// an unlisted value passes through as a nameless enum value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809353)]
        bool GetSegmentInfo(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Index, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string SegmentType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int ResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int DataSize, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int Compression);
        
        /// <summary>
        /// Carries LoadSegment's parameters plus a leading OutCompression and a trailing optional
        /// LastFrame that defaults to false. OutCompression and Compression are separate ref enum
        /// arguments, and both may be written back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809354)]
        bool LoadSegmentEx(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref IStdImport.peCompressionMethod OutCompression, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string SegType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int ResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object SegData, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peDataType.dtRaw)] ref IStdImport.peDataType DataType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(IStdImport.peCompressionMethod.cmNone)] ref IStdImport.peCompressionMethod Compression, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(""), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string RetSegmentType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(0)] ref int RetResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(false)] ref bool LastFrame);
        
        /// <summary>
        /// Each field that LoadSegmentEx takes singly is a SAFEARRAY here, and only LastFrame is
        /// optional. The declaration fixes none of the arrays' element types, so callers must check
        /// them at run time before reading.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809355)]
        bool LoadSegments(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array OutCompression, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array SegType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array ResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array SegData, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array DataType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Compression, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array RetSegmentType, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array RetResourceNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(false)] ref bool LastFrame);
    }
    
    /// <summary>
    /// _IStdImportReconstruction
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("8ee86db4-9b1f-4d70-90ae-1e531437e1e3")]
    [System.Runtime.InteropServices.TypeLibType((short)4304)]
    public interface _IStdImportReconstruction
    {
        /// <summary>
        /// A third interface, independent of the driver interfaces. It has its own Initialize and
        /// Parameter property pair under its own DispIds, so settings made through one interface's
        /// Parameter are separate calls from the other's.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809347)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Initialize();
        
        /// <summary>
        /// Pairs with set_Parameter below through the shared DispId and SpecialName, the same way
        /// as the driver interface's Parameter pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(1745027073)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object get_Parameter([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ParameterName);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(1745027073)]
        void set_Parameter([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ParameterName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object p1);
        
        /// <summary>
        /// FrameNumber is a 32-bit int here, unlike the short used by the driver interfaces.
        /// Continue and StopReconstruction are VARIANT_BOOLs passed in both directions, so the
        /// callee can change the caller's flags.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809348)]
        bool ReconstructFrame(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Frames, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int FrameNumber, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool Continue, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool StopReconstruction);
        
        /// <summary>
        /// Takes two BSTR paths by reference, and both may be rewritten by the callee.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809349)]
        bool ReconstructFile(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FramesFile, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string ImagesFile);
        
        /// <summary>
        /// Returns nothing directly. The result arrives only through the ref Data SAFEARRAY, which
        /// the callee may replace.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809350)]
        void GetCube([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Data);
        
        /// <summary>
        /// Like GetCube, the only output is the ref Data array.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809351)]
        void GetFrame([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Data);
        
        /// <summary>
        /// n is a 16-bit short passed in both directions alongside the Data array that receives the
        /// result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809352)]
        void GetSlice(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Data, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short n);
        
        /// <summary>
        /// Takes no arguments and returns nothing, so failure shows only as an exception from the
        /// HRESULT conversion.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809353)]
        void Abort();
        
        /// <summary>
        /// Gain is a ref SAFEARRAY, and its element type is not constrained by this declaration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809354)]
        void SetGain([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Array Gain);
        
        /// <summary>
        /// The only method in this file whose arguments are by value and marked In only, so nothing
        /// is written back. FilterIndex is a 32-bit int and both filter parameters are 32-bit
        /// floats.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1610809355)]
        void SetFilter(
            [System.Runtime.InteropServices.In] int FilterIndex, 
            [System.Runtime.InteropServices.In] float FilterParam1, 
            [System.Runtime.InteropServices.In] float FilterParam2);
    }
    
    /// <summary>
    /// peCompressionMethod
    /// </summary>
    [System.Runtime.InteropServices.Guid("9c210309-4c93-453f-85ee-2f9959c4dcce")]
    public enum peCompressionMethod
    {
        /// <summary>
        /// These integers are what crosses the COM boundary, so renumbering a member changes what
        /// the component receives. cmNone, value 0, is the default wherever compression is
        /// optional.
        /// </summary>
        cmNone = 0,
        cmZLIB = 1,
        cmBZIP2 = 2,
        cmRLE = 3,
        /// <summary>
        /// Values jump from 3 to 1000, and each named member here has a ...Max partner 100 higher.
        /// An int between a pair, such as 1050, casts to a peCompressionMethod with no name, and
        /// this enum gives no meaning to it.
        /// </summary>
        cmbJPEG13Bit = 1000,
        cmbJPEG13BitMax = 1100,
        /// <summary>
        /// Follows the same pairing as the entries above, with cmbJPEG2000Max exactly 100 above
        /// cmbJPEG2000.
        /// </summary>
        cmbJPEG2000 = 2000,
        cmbJPEG2000Max = 2100,
    }
    
    /// <summary>
    /// peDataType
    /// </summary>
    [System.Runtime.InteropServices.Guid("2b41eb61-f3b2-4804-a588-864493f7efdd")]
    public enum peDataType
    {
        /// <summary>
        /// dtRaw, value 0, is the default for the optional DataType arguments of WriteSegment,
        /// LoadSegment and LoadSegmentEx.
        /// </summary>
        dtRaw = 0,
        dtData = 1,
        dtMatrix = 2,
    }
    
    /// <summary>
    /// peViewType
    /// </summary>
    [System.Runtime.InteropServices.Guid("f2cfaebe-70fb-4623-8186-499f7479eeea")]
    public enum peViewType
    {
        /// <summary>
        /// vtFrame, value 0, is what LoadFrame passes for View when the caller omits it.
        /// </summary>
        vtFrame = 0,
        vtSlice = 1,
        vtCoronal = 2,
        vtSagittal = 3,
    }
}
