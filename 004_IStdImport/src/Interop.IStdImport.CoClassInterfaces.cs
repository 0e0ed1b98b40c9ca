/*
 * The coclass interfaces and event types of the import driver's type library, which the
 * coclasses in Interop.IStdImport.cs and the event provider implement. IStdImportDriver also
 * carries the size and file-name properties that 007's Galdarel manager reads and sets.
 */
namespace IStdImport
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With CoClass, C# code can write new IStdImportDriver(), and the compiler turns that into
    /// creating IStdImportDriverClass. The Guid must match the interface id in the type library, or
    /// the casts the runtime makes through QueryInterface fail.
    /// </summary>
    [ComImport, Guid("2CB4F756-C4CB-4A63-BDDA-1AD888A32220"), CoClass(typeof(IStdImportDriverClass))]
    public interface IStdImportDriver : _IStdImportDriver
    {
        /// <summary>
        /// Keep these properties in this order. For an interface that is not dispatch-only, the
        /// runtime calls members by their vtable slot, and the slots follow declaration order after
        /// the base interface.
        /// </summary>
        int SizeX { get; set; }
        int SizeY { get; set; }
        int SliceX { get; set; }
        int SliceY { get; set; }
        int SliceZ { get; set; }
        string FileName { get; set; }
    }

    [ComImport, Guid("233F643C-ED42-4CB0-8A59-3EAF53AEE7AB"), CoClass(typeof(IStdImportDriverExtClass))]
    public interface IStdImportDriverExt : _IStdImportDriverExt
    {
    }

    [ComImport, Guid("8EE86DB4-9B1F-4D70-90AE-1E531437E1E3"), CoClass(typeof(IStdImportReconstructionClass))]
    public interface IStdImportReconstruction : _IStdImportReconstruction
    {
    }

    /// <summary>
    /// This interface has the same Guid as IStdImportEvents below. They are one COM interface: this
    /// declaration carries the methods, and that one adds the .NET event.
    /// </summary>
    [ComImport, Guid("09F289C0-15D3-4130-A811-AB85E97F4EB2"), TypeLibType((short)4304)]
    public interface _IStdImportEvents
    {
        /// <summary>
        /// The DispIds must match the type library. Every parameter is passed by ref, so the
        /// callee's changes come back to the caller.
        /// </summary>
        [DispId(0x60030000)]
        void RaiseCustomEvent([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Parent, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string EventName, [In, Out] ref object[] EventParameters);
        [DispId(0x60030001)]
        void RaiseCustomEventCollection([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Parent, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string EventName, [In, Out, MarshalAs(UnmanagedType.Interface)] ref VBA.Collection PropertiesCollection);
    }

    [ComImport, Guid("09F289C0-15D3-4130-A811-AB85E97F4EB2"), CoClass(typeof(IStdImportEventsClass))]
    public interface IStdImportEvents : _IStdImportEvents, __IStdImportEvents_Event
    {
    }

    /// <summary>The source (event) interface of the events coclass.</summary>
    [ComImport, Guid("441BED2E-F9E4-49F9-9024-C9CCDAAD6862"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface __IStdImportEvents
    {
        /// <summary>
        /// The event source calls this member, DispId 1, on each connected sink. Its three ref
        /// parameters match the delegate below.
        /// </summary>
        [DispId(1)]
        void CustomEvent([In, Out, MarshalAs(UnmanagedType.Struct)] ref object a, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string b, [In, Out, MarshalAs(UnmanagedType.Interface)] ref VBA.Collection c);
    }

    public delegate void __IStdImportEvents_CustomEventEventHandler(ref object a, ref string b, ref VBA.Collection c);

    /// <summary>
    /// ComEventInterface names the source interface and the provider class. The runtime sends
    /// subscribing and unsubscribing on CustomEvent to that provider, which connects and
    /// disconnects the sinks.
    /// </summary>
    [ComEventInterface(typeof(__IStdImportEvents), typeof(__IStdImportEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface __IStdImportEvents_Event
    {
        event __IStdImportEvents_CustomEventEventHandler CustomEvent;
    }
}
