/*
 * Declares managed COM interop types for an ActiveX object that offers Connect, Disconnect,
 * ExecuteCommand and Initialize through a dual dispatch interface and raises OnConnected and
 * OnDisconnected events. Method calls on UltraVncAxObjClass have no managed bodies; the runtime
 * forwards them to the COM object. Event subscriptions go through _IUltraVncAxObjEvents_Event to
 * an event provider. The provider finds the object's connection point for _IUltraVncAxObjEvents
 * and advises one sink helper per subscribed delegate. When the object fires an event, each sink
 * helper forwards it to the delegate it holds. Removing the last handler, or disposing the
 * provider, unadvises the sinks and releases the connection point.
 */
#pragma warning disable 1591

namespace Interop.ULTRAVNCAXLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;
    
    
    /// <summary>
    /// Late-bound callers dispatch by the DispId numbers, so each value must match the id the COM
    /// object gives that member.
    /// </summary>
    [Guid("02ec92a0-6f22-4af0-8c60-d30b8d8c1109")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport()]
    public interface IUltraVncAxObj
    {
        
        [DispId(1)]
        void Connect();
        
        [DispId(2)]
        void Disconnect();
        
        /// <summary>
        /// cmdText is passed as a BSTR, and the BSTR result comes back as a managed string.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ExecuteCommand([In()] [MarshalAs(UnmanagedType.BStr)] string cmdText);
        
        /// <summary>
        /// Returns whatever int the COM object produces; the meaning of that value is set by the
        /// object, not here.
        /// </summary>
        [DispId(11)]
        int Initialize([In()] [MarshalAs(UnmanagedType.BStr)] string cmdText);
    }
    
    /// <summary>
    /// Because of CoClass, C# code can write new UltraVncAxObj() to create an UltraVncAxObjClass,
    /// and the result exposes both the methods and the events.
    /// </summary>
    [Guid("02ec92a0-6f22-4af0-8c60-d30b8d8c1109")]
    [CoClass(typeof(UltraVncAxObjClass))]
    [ComImport()]
    public interface UltraVncAxObj : IUltraVncAxObj, _IUltraVncAxObjEvents_Event
    {
    }
    
    /// <summary>
    /// This Guid is the class id used to create the COM object. ClassInterfaceType.None keeps the
    /// runtime from generating a class interface, and ComSourceInterfaces names the event interface
    /// the object raises.
    /// </summary>
    [Guid("3b6d183b-f70d-43eb-a88d-21642d6f75a7")]
    [ComSourceInterfaces("Interop.ULTRAVNCAXLib._IUltraVncAxObjEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    public class UltraVncAxObjClass : IUltraVncAxObj, UltraVncAxObj, _IUltraVncAxObjEvents_Event
    {
        /// <summary>
        /// InternalCall with extern tells the runtime to route this call to the matching member of
        /// the wrapped COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Connect();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void Disconnect();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ExecuteCommand([In()] [MarshalAs(UnmanagedType.BStr)] string cmdText);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern int Initialize([In()] [MarshalAs(UnmanagedType.BStr)] string cmdText);
        
        /// <summary>
        /// Adding or removing a handler on these extern events is routed by the runtime to the
        /// event provider declared on _IUltraVncAxObjEvents_Event.
        /// </summary>
        public virtual extern event _IUltraVncAxObjEvents_OnConnectedEventHandler OnConnected;
        
        public virtual extern event _IUltraVncAxObjEvents_OnDisconnectedEventHandler OnDisconnected;
    }
    
    /// <summary>
    /// A dispatch-only interface that the COM object calls on each advised sink; DispId 1 and 2 say
    /// which event is being raised.
    /// </summary>
    [Guid("5a54bc6c-6386-41d1-a7d0-694e10d84dd8")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    public interface _IUltraVncAxObjEvents
    {
        
        [DispId(1)]
        void OnConnected();
        
        [DispId(2)]
        void OnDisconnected([MarshalAs(UnmanagedType.BStr)] string reason);
    }
    
    [ComVisible(false)]
    public delegate void _IUltraVncAxObjEvents_OnConnectedEventHandler();
    
    [ComVisible(false)]
    public delegate void _IUltraVncAxObjEvents_OnDisconnectedEventHandler([MarshalAs(UnmanagedType.BStr)] string reason);
    
    /// <summary>
    /// ComEventInterface pairs the source interface with the provider type that carries out add and
    /// remove for these events.
    /// </summary>
    [ComEventInterface(typeof(_IUltraVncAxObjEvents), typeof(_IUltraVncAxObjEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IUltraVncAxObjEvents_Event
    {
        
        event _IUltraVncAxObjEvents_OnConnectedEventHandler OnConnected;
        
        event _IUltraVncAxObjEvents_OnDisconnectedEventHandler OnDisconnected;
    }
    
    /// <summary>
    /// One instance is created for each subscription and passed to Advise. It receives every call
    /// on the event interface and forwards only to the delegate field that is set.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IUltraVncAxObjEvents_SinkHelper : _IUltraVncAxObjEvents
    {
        
        /// <summary>
        /// The cookie returned by Advise; Unadvise needs it to detach this exact sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// A helper gets exactly one of its two delegate fields set, depending on which add method
        /// created it.
        /// </summary>
        public _IUltraVncAxObjEvents_OnConnectedEventHandler m_OnConnectedDelegate;
        
        public _IUltraVncAxObjEvents_OnDisconnectedEventHandler m_OnDisconnectedDelegate;

        public void OnConnected()
        {
            // Every advised sink receives both events, so a helper created for OnDisconnected
            // arrives here with a null delegate and does nothing.
            if (this.m_OnConnectedDelegate != null)
            {
                this.m_OnConnectedDelegate();
            }
        }

        public void OnDisconnected(string reason)
        {
            if (this.m_OnDisconnectedDelegate != null)
            {
                this.m_OnDisconnectedDelegate(reason);
            }
        }

        internal _IUltraVncAxObjEvents_SinkHelper()
        {
        }
    }

    internal sealed partial class _IUltraVncAxObjEvents_EventProvider : _IUltraVncAxObjEvents_Event, IDisposable
    {
        /// <summary>
        /// Held weakly so the provider does not keep the COM object alive. Init reads Target, so it
        /// depends on the object still existing when the first handler is added.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;

        /// <summary>
        /// Holds one sink helper per add call. It is null before Init and is set back to null when
        /// the last helper is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// A null value means the provider is not connected, and the next add calls Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmpConnectionPoint;
            // The GUID of _IUltraVncAxObjEvents, so FindConnectionPoint looks up the connection
            // point for that event interface.
            System.Guid tmpIID = typeof(_IUltraVncAxObjEvents).GUID;
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            this.m_ConnectionPoint = tmpConnectionPoint;
            // A fresh list is safe here: Init runs only while m_ConnectionPoint is null, and the
            // remove path clears both fields together.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call advises its own sink, even for a delegate that is already subscribed. For
        /// example, adding handler h twice leaves two helpers in the list, and h then runs twice
        /// per event.
        /// </summary>
        public void add_OnConnected(_IUltraVncAxObjEvents_OnConnectedEventHandler TempDelegate)
        {
            bool lockTaken = false;
            try
            {
                // Passing lockTaken ensures Monitor.Exit in finally runs only if the lock was
                // actually acquired.
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IUltraVncAxObjEvents_SinkHelper tmpSinkHelper = new _IUltraVncAxObjEvents_SinkHelper();
                // If Advise throws, the helper is never added, so the list stays in step with the
                // advised sinks.
                this.m_ConnectionPoint.Advise(tmpSinkHelper, out int tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                tmpSinkHelper.m_OnConnectedDelegate = TempDelegate;
                this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Searches in order and detaches only the first helper whose OnConnected delegate equals
        /// TempDelegate. Delegate equality compares target and method. Helpers made for
        /// OnDisconnected have a null field here and never match.
        /// </summary>
        public void remove_OnConnected(_IUltraVncAxObjEvents_OnConnectedEventHandler TempDelegate)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (this.m_aEventSinkHelpers != null)
                {
                    int tmpCount = this.m_aEventSinkHelpers.Count;
                    for (int tmpIndex = 0; tmpIndex < tmpCount; tmpIndex++)
                    {
                        _IUltraVncAxObjEvents_SinkHelper tmpSinkHelper = (_IUltraVncAxObjEvents_SinkHelper)this.m_aEventSinkHelpers[tmpIndex];
                        if (tmpSinkHelper.m_OnConnectedDelegate != null
                                    && tmpSinkHelper.m_OnConnectedDelegate.Equals(TempDelegate))
                        {
                            // The helper is taken out of the list before Unadvise, so if Unadvise
                            // throws, the list no longer holds a helper for that cookie.
                            this.m_aEventSinkHelpers.RemoveAt(tmpIndex);
                            this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                            // tmpCount is the count before removal. For example, with 3 helpers, 2
                            // remain and the connection point stays open; with 1 helper, none
                            // remain.
                            if (tmpCount > 1)
                            {
                                break;
                            }
                            // The last sink is gone, so the connection point is released and both
                            // fields are nulled; the next add then runs Init again.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same scheme as add_OnConnected, except the new helper stores the handler in its
        /// OnDisconnected field.
        /// </summary>
        public void add_OnDisconnected(_IUltraVncAxObjEvents_OnDisconnectedEventHandler TempDelegate)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IUltraVncAxObjEvents_SinkHelper tmpSinkHelper = new _IUltraVncAxObjEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(tmpSinkHelper, out int tmpCookie);
                tmpSinkHelper.m_dwCookie = tmpCookie;
                tmpSinkHelper.m_OnDisconnectedDelegate = TempDelegate;
                this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Mirrors remove_OnConnected but matches only m_OnDisconnectedDelegate, so a handler added
        /// for OnConnected is never removed here.
        /// </summary>
        public void remove_OnDisconnected(_IUltraVncAxObjEvents_OnDisconnectedEventHandler TempDelegate)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                if (this.m_aEventSinkHelpers != null)
                {
                    int tmpCount = this.m_aEventSinkHelpers.Count;
                    for (int tmpIndex = 0; tmpIndex < tmpCount; tmpIndex++)
                    {
                        _IUltraVncAxObjEvents_SinkHelper tmpSinkHelper = (_IUltraVncAxObjEvents_SinkHelper)this.m_aEventSinkHelpers[tmpIndex];
                        if (tmpSinkHelper.m_OnDisconnectedDelegate != null
                                    && tmpSinkHelper.m_OnDisconnectedDelegate.Equals(TempDelegate))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(tmpIndex);
                            this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                            if (tmpCount > 1)
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// The cast throws if the object does not implement IConnectionPointContainer. The
        /// reference is stored weakly, with resurrection tracking off.
        /// </summary>
        public _IUltraVncAxObjEvents_EventProvider(object connectionPointContainer)
        {
            this.m_wkConnectionPointContainer = new System.WeakReference((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)connectionPointContainer, false);
        }

        /// <summary>
        /// Runs the cleanup directly, then tells the garbage collector not to run a finalizer for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Explicit interface events that simply forward to the add and remove methods, which do
        /// the locking and advising.
        /// </summary>
        event _IUltraVncAxObjEvents_OnConnectedEventHandler _IUltraVncAxObjEvents_Event.OnConnected
        {
            add { this.add_OnConnected(value); }
            remove { this.remove_OnConnected(value); }
        }

        event _IUltraVncAxObjEvents_OnDisconnectedEventHandler _IUltraVncAxObjEvents_Event.OnDisconnected
        {
            add { this.add_OnDisconnected(value); }
            remove { this.remove_OnDisconnected(value); }
        }

        /// <summary>
        /// Unadvises every sink still attached and releases the connection point. Any failure is
        /// swallowed, as Dispose runs on teardown; the garbage collector does not call this method.
        /// </summary>
        public void Finalize()
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref lockTaken);
                // Whenever m_ConnectionPoint is non-null, m_aEventSinkHelpers is non-null too,
                // because Init sets both and the remove path clears both together.
                if (this.m_ConnectionPoint != null)
                {
                    int tmpCount = this.m_aEventSinkHelpers.Count;
                    for (int tmpIndex = 0; tmpIndex < tmpCount; tmpIndex++)
                    {
                        _IUltraVncAxObjEvents_SinkHelper tmpSinkHelper = (_IUltraVncAxObjEvents_SinkHelper)this.m_aEventSinkHelpers[tmpIndex];
                        this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                    }
                    // Released only after every cookie has been unadvised, so no sink is left
                    // attached to the released connection point.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
    }
}
#pragma warning restore 1591
