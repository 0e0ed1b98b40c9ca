/*
 * The other half of the event provider: the C# event that the add_/remove_ methods back, and the
 * Finalize that Dispose calls, which unadvises every sink still connected.
 */
namespace IStdImport
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class __IStdImportEvents_EventProvider
    {
        event __IStdImportEvents_CustomEventEventHandler __IStdImportEvents_Event.CustomEvent
        {
            add { add_CustomEvent(value); }
            remove { remove_CustomEvent(value); }
        }

        public void Finalize()
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (__IStdImportEvents_SinkHelper helper in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
