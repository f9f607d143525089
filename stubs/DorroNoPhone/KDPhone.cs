// STAND-IN for the DorroNo phone component, a Windows COM component driving a telephony device
// that is not here. It implements IKDPhone on the connection point stand-in and raises the phone's
// events on the advised IKDPhoneEvents sinks.
// Setting: DORRONO_LINES names its lines, separated by commas ("Line 1,Line 2"); unset, none.
// Dialling on the active line raises OnCallState through DIALING, PROCEEDING, RINGBACK and
// CONNECTED, with OnCalledID and OnConnectedID for the dialled number; Ring(number, name) offers
// an incoming call (an Offering state and OnCallerID), for tests and tries.
using System;
using System.Runtime.InteropServices;
using DorroNo;

namespace DorroNoStandIn
{
    [ComVisible(true)]
    [ProgId("DorroNo.KDPhone")]
    [ClassInterface(ClassInterfaceType.None)]
    public class KDPhone : ConnectionPointContainer, IKDPhone
    {
        private readonly string[] lines;
        private int activeLine = -1;

        /// <summary>The last number the component dialled.</summary>
        public string LastDialled;

        /// <summary>The phone made last, for tests and tries that ring it.</summary>
        public static KDPhone Current;

        public KDPhone()
            : base(typeof(IKDPhoneEvents).GUID)
        {
            string setting = Environment.GetEnvironmentVariable("DORRONO_LINES");
            lines = String.IsNullOrEmpty(setting) ? new string[0] : setting.Split(',');
            Current = this;
        }

        public int NumLines
        {
            get { return lines.Length; }
        }

        public string GetLineName(int index)
        {
            return lines[index];
        }

        public int ActiveLine
        {
            get { return activeLine; }
            set
            {
                if (value < 0 || value >= lines.Length)
                    throw new COMException("No line " + value);
                activeLine = value;
            }
        }

        /// <summary>False with no active line or a number that holds no digit.</summary>
        public bool MakeCall(string number)
        {
            if (activeLine < 0 || number == null || number.Trim().Length == 0 || number.Trim("0123456789*#+ ".ToCharArray()).Length > 0)
                return false;
            LastDialled = number;
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCallState(TxCallState.Dialing, 0, 0, 0); });
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCalledID(0, number, null, 0); });
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCallState(TxCallState.Proceeding, 0, 0, 0); });
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCallState(TxCallState.Ringback, 0, 0, 0); });
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnConnectedID(0, number, null, 0); });
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCallState(TxCallState.Connected, 0, 0, 0); });
            return true;
        }

        /// <summary>Rings the phone with a caller's number and name.</summary>
        public void Ring(string callerNumber, string callerName)
        {
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCallState(TxCallState.Offering, 0, 0, 0); });
            Raise<IKDPhoneEvents>(delegate(IKDPhoneEvents sink) { sink.OnCallerID(0, callerNumber, callerName, 0); });
        }
    }
}
