/*
 * Lets managed handlers subscribe to a COM object's CustomEvent through its connection point. The
 * constructor only stores the container, and the first add finds the connection point. Each
 * handler gets its own sink, which is advised with a cookie and kept in a list. Removing the last
 * handler releases the connection point and clears the list, so the next add calls Init again.
 */
namespace IStdImport
{
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Threading;
    /// <summary>Handling  Events</summary>
    internal sealed partial class __IStdImportEvents_EventProvider :__IStdImportEvents_Event, IDisposable 
    {
        /// <summary>Refers to the parent (client) IConnectionPointContainer interface on the connectable object.</summary>
        private IConnectionPointContainer          m_ConnectionPointContainer;
        private ArrayList                          m_aEventSinkHelpers;        // stores interface pointers
        private IConnectionPoint                   m_ConnectionPoint;
        /// <summary>Initializes the event provider, creates a connection to the source connection point object, and maintains an IConnectionPoint object for this connection.</summary>
        private void Init()
        {
            IConnectionPoint  tmpConnectionPoint = null;
            Guid              connectionPoint = new Guid(new byte[] {
                0x2E, 0xED, 0x1B, 0x44, 0xE4, 0xF9, 0xF9, 0x49, 0x90, 0x24, 
                0xC9, 0xCC, 0xDA, 0xAD, 0x68, 0x62
            });
    
            // Looks up the connection point for the events interface identified by the GUID above;
            // later Advise and Unadvise calls all go through the result.
            m_ConnectionPointContainer.FindConnectionPoint(ref connectionPoint, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint) tmpConnectionPoint;
            
            m_aEventSinkHelpers = new ArrayList();
    
        }
        /// <summary>Adds a handler to the CustomEvent event</summary>
        public  void add_CustomEvent(__IStdImportEvents_CustomEventEventHandler handler)
        {
            // Locking on this keeps the lazy Init and the list updates consistent when handlers
            // are added or removed from several threads.
            Monitor.Enter(this);
            try 
            {
                if (m_ConnectionPoint == null)
                    Init();

                __IStdImportEvents_SinkHelper eventSink = new __IStdImportEvents_SinkHelper();            
                int cookie;

                // Advise registers the sink and returns a cookie, stored on the sink because
                // Unadvise needs it to disconnect that exact sink.
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                eventSink.m_CustomEventDelegate = handler;
                m_aEventSinkHelpers.Add(eventSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>Removes a handler from the CustomEvent event</summary>
        public  void remove_CustomEvent(__IStdImportEvents_CustomEventEventHandler handler)
        {
            Monitor.Enter(this);
            try 
            {
                if (m_aEventSinkHelpers != null)
                {
                    int size = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < size; i++)
                    {
                        __IStdImportEvents_SinkHelper helper = (__IStdImportEvents_SinkHelper) m_aEventSinkHelpers[i];
                        // Only the first sink whose delegate equals the handler is removed, so a
                        // handler added twice needs two removes.
                        if (helper.m_CustomEventDelegate != null && helper.m_CustomEventDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // size is the count before RemoveAt, so 1 means the list is now empty;
                            // nulling the fields makes the next add call Init again.
                            if (size == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>Constructor</summary>
        public __IStdImportEvents_EventProvider(Object objectWithConnectionPoints)
        {
            // The cast throws InvalidCastException if the object does not implement
            // IConnectionPointContainer.
            m_ConnectionPointContainer = (IConnectionPointContainer) objectWithConnectionPoints;
        }
        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }
    };
}
