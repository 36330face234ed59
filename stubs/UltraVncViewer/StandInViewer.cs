// Stand-in for the VNC viewer ActiveX control, which is Windows-only and cannot run here: a plain
// managed object with the control's IUltraVncAxObj and a connection point for _IUltraVncAxObjEvents.
// It opens no connection; Connect and Disconnect only raise the events on every advised sink.
namespace UltraVncViewer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using Interop.ULTRAVNCAXLib;

    public sealed class StandInViewer : IUltraVncAxObj, IConnectionPointContainer, IConnectionPoint
    {
        // CONNECT_E_NOCONNECTION and CONNECT_E_CANNOTCONNECT of the connection point contract.
        private const int NoConnection = unchecked((int)0x80040200), CannotConnect = unchecked((int)0x80040202);

        private readonly Dictionary<int, _IUltraVncAxObjEvents> sinks = new Dictionary<int, _IUltraVncAxObjEvents>();
        private int lastCookie;
        private string commandLine;

        public int Initialize(string cmdText)
        {
            this.commandLine = cmdText;
            return 0;
        }

        public void Connect()
        {
            foreach (var sink in this.Sinks())
            {
                sink.OnConnected();
            }
        }

        public void Disconnect()
        {
            foreach (var sink in this.Sinks())
            {
                sink.OnDisconnected("disconnected from " + this.commandLine);
            }
        }

        public string ExecuteCommand(string cmdText)
        {
            return cmdText;
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = riid == typeof(_IUltraVncAxObjEvents).GUID ? this : throw new COMException(null, NoConnection);
        }

        /// <summary>
        /// Unlike the connection point container contract, which hands back an enumerator over its
        /// connection points, this stub throws NotImplementedException, which a COM caller receives
        /// as E_NOTIMPL; callers must look up the event interface through FindConnectionPoint.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(_IUltraVncAxObjEvents).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (this.sinks)
            {
                this.sinks.Add(pdwCookie = ++this.lastCookie, pUnkSink as _IUltraVncAxObjEvents ?? throw new COMException(null, CannotConnect));
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (this.sinks)
            {
                if (!this.sinks.Remove(dwCookie))
                {
                    throw new COMException(null, NoConnection);
                }
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }

        private _IUltraVncAxObjEvents[] Sinks()
        {
            lock (this.sinks)
            {
                return this.sinks.Values.ToArray();
            }
        }
    }
}
