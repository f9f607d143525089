// STAND-IN for the DorroNo components' COM connection points, which exist only on Windows with the
// components installed. A container that hands out one connection point per IID it was made
// with, keeps the advised sinks by cookie, and lets the stand-in component raise an event on
// every advised sink. Members that no event provider calls throw NotSupportedException.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DorroNoStandIn
{
    public class ConnectionPointContainer : UCOMIConnectionPointContainer
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private readonly Hashtable points = new Hashtable();

        public ConnectionPointContainer(params Guid[] eventInterfaces)
        {
            foreach (Guid iid in eventInterfaces)
                points[iid] = new ConnectionPoint(this, iid);
        }

        public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
        {
            ppCP = (ConnectionPoint)points[riid];
            if (ppCP == null)
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
        }

        public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }

        /// <summary>The number of sinks now advised on the connection point of T.</summary>
        public int AdvisedCount<T>()
        {
            return ((ConnectionPoint)points[typeof(T).GUID]).Sinks.Length;
        }

        /// <summary>Calls raise on every sink advised on the connection point of T, in cookie order.</summary>
        public void Raise<T>(Action<T> raise)
        {
            foreach (object sink in ((ConnectionPoint)points[typeof(T).GUID]).Sinks)
                raise((T)sink);
        }

        private class ConnectionPoint : UCOMIConnectionPoint
        {
            private const int CONNECT_E_CANNOTCONNECT = unchecked((int)0x80040202);
            private readonly ConnectionPointContainer container;
            private readonly Guid iid;
            private readonly SortedList sinks = new SortedList();
            private int nextCookie = 1;

            public ConnectionPoint(ConnectionPointContainer container, Guid iid)
            {
                this.container = container;
                this.iid = iid;
            }

            public object[] Sinks
            {
                get { lock (sinks) { object[] all = new object[sinks.Count]; sinks.Values.CopyTo(all, 0); return all; } }
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                bool implements = false;
                foreach (Type type in pUnkSink.GetType().GetInterfaces())
                    implements |= type.GUID == iid;
                if (!implements)
                    throw new COMException("The sink does not implement " + iid, CONNECT_E_CANNOTCONNECT);
                lock (sinks)
                {
                    pdwCookie = nextCookie++;
                    sinks.Add(pdwCookie, pUnkSink);
                }
            }

            public void Unadvise(int dwCookie)
            {
                lock (sinks)
                {
                    if (!sinks.ContainsKey(dwCookie))
                        throw new COMException("No connection with cookie " + dwCookie, CONNECT_E_NOCONNECTION);
                    sinks.Remove(dwCookie);
                }
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = iid;
            }

            public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
            {
                ppCPC = container;
            }

            public void EnumConnections(out UCOMIEnumConnections ppEnum)
            {
                throw new NotSupportedException();
            }
        }
    }
}
