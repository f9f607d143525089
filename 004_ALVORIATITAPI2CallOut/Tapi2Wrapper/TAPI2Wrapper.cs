/*
 * Wraps TAPI's line API. The constructor initialises TAPI for event notification, then negotiates,
 * reads and opens each device, leaving out any that fails after passing its error to RaiseError.
 * It then starts a background thread that polls lineGetMessage. Each message is dispatched on that
 * thread, or, when the constructing thread had a SynchronizationContext, queued in pending and
 * drained by DispatchPending through context.Post. Calls are kept in a table by handle, so
 * DialNumber and every later message share one TAPI2Call. ShutDown stops the polling loop before
 * lineShutdown.
 */
using System;
using System.Collections;
using System.Threading;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using ALVORIA.TI.Tapi2Wrapper.EventArgs;

namespace ALVORIA.TI.Tapi2Wrapper
{
    /// <summary>
    /// Wraps TAPI 2's line API: initialises it, reads and opens every line so that TAPI offers
    /// incoming calls, dials, and raises TAPI's LINE_CALLSTATE and LINE_APPNEWCALL messages as
    /// events, on the thread that created it where that thread has a synchronisation context (a
    /// window's), else on its message thread. A failing TAPI function reaches OnError.
    /// </summary>
    public class TAPI2Wrapper
    {
        public delegate void ErrorEvent(Exception ex);
        public delegate void CallStateEventHandler(object sender, CallStateEventArgs e);
        public delegate void AppNewCallEventHandler(object sender, AppNewCallEventArgs e);

        public event ErrorEvent OnError;
        public event CallStateEventHandler CallStateEvent;
        public event AppNewCallEventHandler AppNewCall;

        private readonly int hLineApp;
        private readonly TAPI2Line[] lines;
        private readonly Hashtable calls = new Hashtable();
        private readonly Thread messageThread;
        private volatile bool shuttingDown;
        /// <summary>
        /// Captured at construction; it is null on a thread without a context, e.g. a console or
        /// thread-pool thread.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly Queue pending = new Queue();
        /// <summary>
        /// Only one thread drains pending at a time, so messages are raised in order even if the
        /// context runs posted work concurrently.
        /// </summary>
        private readonly object dispatching = new object();

        public TAPI2Wrapper(string appName)
        {
            NativeMethods.LINEINITIALIZEEXPARAMS parameters = new NativeMethods.LINEINITIALIZEEXPARAMS();
            parameters.dwTotalSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.LINEINITIALIZEEXPARAMS));
            parameters.dwOptions = NativeMethods.LINEINITIALIZEEXOPTION_USEEVENT;
            int numDevs;
            // Requests the highest version wanted; TAPI writes back the version it will use.
            int apiVersion = NativeMethods.API_HIGH;
            NativeMethods.Check("lineInitializeEx", NativeMethods.lineInitializeEx(out hLineApp, IntPtr.Zero, IntPtr.Zero,
                appName, out numDevs, ref apiVersion, ref parameters));

            ArrayList found = new ArrayList();
            for (int deviceID = 0; deviceID < numDevs; deviceID++)
            {
                try
                {
                    TAPI2Line line = new TAPI2Line(hLineApp, deviceID);
                    line.GetDeviceCaps();
                    line.Open();
                    found.Add(line);
                }
                catch (Exception ex)
                {
                    RaiseError(ex);
                }
            }
            // Holds only devices that passed all three steps, so an index into Lines need not
            // equal DeviceID.
            lines = (TAPI2Line[])found.ToArray(typeof(TAPI2Line));

            messageThread = new Thread(new ThreadStart(ReadMessages));
            // As a background thread, it does not keep the process alive.
            messageThread.IsBackground = true;
            messageThread.Name = "TAPI2 messages";
            messageThread.Start();
        }

        public TAPI2Line[] Lines
        {
            get { return lines; }
        }

        /// <summary>The first line whose name contains filter; "" gives the first line.</summary>
        public TAPI2Line GetLineByFilter(string filter)
        {
            foreach (TAPI2Line line in lines)
            {
                // The match is ordinal and case-sensitive, and null is treated as "". Returns null
                // when no line matches or none were opened.
                if (line.Name.IndexOf(filter == null ? String.Empty : filter, StringComparison.Ordinal) >= 0)
                    return line;
            }
            return null;
        }

        /// <summary>Makes a call on line; false, and OnError, when TAPI refuses it.</summary>
        public bool DialNumber(TAPI2Line line, string number, out IntPtr callHandle)
        {
            callHandle = IntPtr.Zero;
            try
            {
                int hCall;
                // Check catches only an immediate refusal. The positive result is a request ID
                // whose outcome arrives as LINE_REPLY, and a failure there also reaches OnError.
                NativeMethods.Check("lineMakeCall", NativeMethods.lineMakeCall(line.Handle, out hCall, number, 0, IntPtr.Zero));
                callHandle = new IntPtr(hCall);
                // Registers the handle now, so LINE_CALLSTATE messages for it find this same
                // object.
                CallFor(hCall);
                return true;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return false;
            }
        }

        /// <summary>
        /// Delivers the messages TAPI has already posted, then shuts the line API down.
        /// </summary>
        public void ShutDown()
        {
            if (shuttingDown) return;
            shuttingDown = true;
            // Joining from the message thread, e.g. from an event handler run there, would wait on
            // itself. The loop sees shuttingDown only after lineGetMessage returns nonzero, so
            // messages already queued are read first.
            if (Thread.CurrentThread != messageThread)
                messageThread.Join();
            try
            {
                NativeMethods.Check("lineShutdown", NativeMethods.lineShutdown(hLineApp));
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        private TAPI2Call CallFor(int hCall)
        {
            // Locked because the message thread and DialNumber's caller both use the table.
            lock (calls)
            {
                TAPI2Call call = (TAPI2Call)calls[hCall];
                if (call == null)
                {
                    call = new TAPI2Call(hCall);
                    calls[hCall] = call;
                }
                return call;
            }
        }

        private void ReadMessages()
        {
            while (true)
            {
                NativeMethods.LINEMESSAGE message;
                // The 100 ms timeout lets an idle loop check shuttingDown at least that often.
                int result = NativeMethods.lineGetMessage(hLineApp, out message, 100);
                if (result != 0)
                {
                    // Any nonzero result, not only a timeout, lands here.
                    if (shuttingDown) return;
                    continue;
                }
                if (context != null)
                {
                    lock (pending)
                        pending.Enqueue(message);
                    // There is one Post per message, but a single DispatchPending may drain
                    // several, so later posts can find the queue empty.
                    context.Post(delegate { DispatchPending(); }, null);
                }
                else
                    Dispatch(message);
            }
        }

        /// <summary>Raises the queued messages in the order TAPI posted them, whichever thread runs it.</summary>
        private void DispatchPending()
        {
            lock (dispatching)
            {
                while (true)
                {
                    NativeMethods.LINEMESSAGE message;
                    lock (pending)
                    {
                        if (pending.Count == 0)
                            return;
                        message = (NativeMethods.LINEMESSAGE)pending.Dequeue();
                    }
                    Dispatch(message);
                }
            }
        }

        private void Dispatch(NativeMethods.LINEMESSAGE message)
        {
            try
            {
                // Catching here keeps a throwing handler from ending the message thread or the
                // context's loop; the exception goes to OnError.
                DispatchMessage(message);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        private void DispatchMessage(NativeMethods.LINEMESSAGE message)
        {
            switch (message.dwMessageID)
            {
                case NativeMethods.LINE_CALLSTATE:
                    // Copying the delegate first keeps an unsubscribe between the null test and
                    // the call from causing a null call.
                    CallStateEventHandler callState = CallStateEvent;
                    // For this message, hDevice is the call handle and dwParam1 is the new state.
                    TAPI2Call call = CallFor(message.hDevice);
                    if (callState != null)
                        callState(this, new CallStateEventArgs(call, (TAPI2Enums.LineCallState)message.dwParam1.ToInt32()));
                    break;
                case NativeMethods.LINE_APPNEWCALL:
                    AppNewCallEventHandler appNewCall = AppNewCall;
                    // For this message, hDevice is the line and dwParam2 carries the new call's
                    // handle.
                    TAPI2Call newCall = CallFor(message.dwParam2.ToInt32());
                    if (appNewCall != null)
                        appNewCall(this, new AppNewCallEventArgs(newCall));
                    break;
                case NativeMethods.LINE_REPLY:
                    // dwParam1 is the request ID returned by the asynchronous function, and
                    // dwParam2 is its result, 0 on success. Other message IDs are ignored.
                    if (message.dwParam2.ToInt32() != 0)
                        RaiseError(new TAPI2Exception("request " + message.dwParam1.ToInt32(), message.dwParam2.ToInt32()));
                    break;
            }
        }

        private void RaiseError(Exception ex)
        {
            ErrorEvent onError = OnError;
            if (onError != null)
                onError(ex);
        }
    }
}
