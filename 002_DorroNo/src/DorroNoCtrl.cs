/*
 * Wraps the phone component so callers can list and pick its lines and place calls, and its
 * connection-point events come back as plain .NET events. The constructor creates the component or
 * takes one passed in, then subscribes four handlers on an IKDPhoneEvents_EventProvider built over
 * it. Those handlers translate call states to the TAPI2 enumeration and spread caller, called and
 * connected IDs over OnCallStateInfoEvent calls. Every raise first copies the event field to a
 * local, so a handler removed in the meantime cannot leave a null to call.
 */
using System;
using DorroNo;
using ALVORIA.TI.Tapi2Wrapper.Enums;

namespace ALVORIA.DorroNoWrapper
{
    /// <summary>
    /// Drives the DorroNo phone component: its lines, the active line and outgoing calls, and hands
    /// on the phone's call state and ID events, which it receives through IKDPhoneEvents_EventProvider
    /// on the component as its connection point container.
    /// </summary>
    public class DorroNoCtrl
    {
        public const string PhoneProgID = "DorroNo.KDPhone";

        public delegate void AppNewCallEventHandler();
        public delegate void CallStateEventHandler(TAPI2Enums.LineCallState CallState);
        public delegate void CallStateInfoEventHandler(string callerID, string callerIDName, string calledID, string calledIDName, string connectedID);
        public delegate void DorroNoLogEventHandler(string msg);
        public delegate void DorroNoErrorEventHandler(string msg);

        public event AppNewCallEventHandler AppNewCall;
        public event CallStateEventHandler OnCallStateEvent;
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        public event DorroNoLogEventHandler OnLog;
        public event DorroNoErrorEventHandler OnError;

        private readonly IKDPhone phone;
        private readonly string areaCode;
        private readonly IKDPhoneEvents_EventProvider phoneEvents;

        /// <param name="phone">The phone component; null creates it from its ProgID.</param>
        /// <param name="areaCode">The own area code, which a dialled number drops.</param>
        public DorroNoCtrl(object phone, string areaCode)
        {
            // An empty server name makes CreateObject start the component on the local machine. A
            // passed object must support IKDPhone, or the cast below throws InvalidCastException.
            if (phone == null)
                phone = Microsoft.VisualBasic.Interaction.CreateObject(PhoneProgID, "");
            this.phone = (IKDPhone)phone;
            this.areaCode = areaCode;
            // The provider takes the component as its connection point container. Each
            // subscription below advises its own sink, and the first one looks up the connection
            // point.
            phoneEvents = new IKDPhoneEvents_EventProvider(phone);
            phoneEvents.OnCallState += new IKDPhoneEvents_OnCallStateEventHandler(phone_OnCallState);
            phoneEvents.OnCallerID += new IKDPhoneEvents_OnCallerIDEventHandler(phone_OnCallerID);
            phoneEvents.OnCalledID += new IKDPhoneEvents_OnCalledIDEventHandler(phone_OnCalledID);
            phoneEvents.OnConnectedID += new IKDPhoneEvents_OnConnectedIDEventHandler(phone_OnConnectedID);
        }

        /// <summary>The component's line names, by index.</summary>
        public string[] Lines
        {
            get
            {
                // Read from the component anew on each access, so an index into this array is the
                // index ActiveLine expects.
                string[] names = new string[phone.NumLines];
                for (int i = 0; i < names.Length; i++)
                    names[i] = phone.GetLineName(i);
                return names;
            }
        }

        public void ActivateLine(string lineName)
        {
            // IndexOf compares with Equals, so the match is exact and case-sensitive, and of two
            // lines with the same name the first wins.
            int index = Array.IndexOf(Lines, lineName);
            if (index < 0)
                throw new ArgumentException("No DorroNo line named '" + lineName + "'", "lineName");
            phone.ActiveLine = index;
            Log("Line activated: " + lineName);
        }

        public void MakeCall(string number)
        {
            MakeCall(number, String.Empty);
        }

        /// <summary>Dials outsideAccess followed by number, without the own area code.</summary>
        public void MakeCall(string number, string outsideAccess)
        {
            string dial = number;
            // Example: areaCode "030", number "0301234" and outsideAccess "0" dial "01234". A
            // number that does not start with the area code is kept whole, and with an area code
            // set a null number throws here.
            if (!String.IsNullOrEmpty(areaCode) && dial.StartsWith(areaCode, StringComparison.Ordinal))
                dial = dial.Substring(areaCode.Length);
            dial = outsideAccess + dial;
            Log("MakeCall " + dial);
            // A false return is reported through OnError, not thrown; with no OnError handler,
            // only the MakeCall log line remains.
            if (!phone.MakeCall(dial))
            {
                DorroNoErrorEventHandler onError = OnError;
                if (onError != null)
                    onError("MakeCall " + dial + " failed");
            }
        }

        private static TAPI2Enums.LineCallState Map(TxCallState state)
        {
            switch (state)
            {
                case TxCallState.Idle: return TAPI2Enums.LineCallState.IDLE;
                case TxCallState.Offering: return TAPI2Enums.LineCallState.OFFERING;
                case TxCallState.Dialing: return TAPI2Enums.LineCallState.DIALING;
                case TxCallState.Proceeding: return TAPI2Enums.LineCallState.PROCEEDING;
                case TxCallState.Ringback: return TAPI2Enums.LineCallState.RINGBACK;
                case TxCallState.Busy: return TAPI2Enums.LineCallState.BUSY;
                case TxCallState.Connected: return TAPI2Enums.LineCallState.CONNECTED;
                case TxCallState.Disconnected: return TAPI2Enums.LineCallState.DISCONNECTED;
                // Any enum value besides the eight named states maps to UNKNOWN.
                default: return TAPI2Enums.LineCallState.UNKNOWN;
            }
        }

        private void Log(string msg)
        {
            DorroNoLogEventHandler onLog = OnLog;
            if (onLog != null)
                onLog(msg);
        }

        private void phone_OnCallState(TxCallState NewState, int dwParam1, int dwParam2, int dwParam3)
        {
            // AppNewCall fires before OnCallStateEvent, so its handlers run before anyone sees
            // OFFERING.
            if (NewState == TxCallState.Offering)
            {
                AppNewCallEventHandler appNewCall = AppNewCall;
                if (appNewCall != null)
                    appNewCall();
            }
            CallStateEventHandler onCallState = OnCallStateEvent;
            if (onCallState != null)
                onCallState(Map(NewState));
        }

        private void RaiseCallStateInfo(string callerID, string callerIDName, string calledID, string calledIDName, string connectedID)
        {
            CallStateInfoEventHandler onInfo = OnCallStateInfoEvent;
            if (onInfo != null)
                onInfo(callerID, callerIDName, calledID, calledIDName, connectedID);
        }

        private void phone_OnCallerID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason)
        {
            // Each ID event fills only its own slots and passes null for the rest, so a subscriber
            // that wants all IDs of a call must merge successive calls.
            RaiseCallStateInfo(bstrDisplayableAddress, bstrDisplayableName, null, null, null);
        }

        private void phone_OnCalledID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason)
        {
            RaiseCallStateInfo(null, null, bstrDisplayableAddress, bstrDisplayableName, null);
        }

        private void phone_OnConnectedID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason)
        {
            // Only the connected address goes on; the handler signature has no slot for its
            // display name.
            RaiseCallStateInfo(null, null, null, null, bstrDisplayableAddress);
        }
    }
}
