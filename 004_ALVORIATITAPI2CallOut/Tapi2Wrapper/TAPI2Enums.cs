/*
 * Defines the call-state values and the event argument classes that TAPI2Wrapper raises. Because
 * each state is a single bit, dwParam1 of a LINE_CALLSTATE message casts straight to
 * LineCallState.
 */
namespace ALVORIA.TI.Tapi2Wrapper.Enums
{
    public class TAPI2Enums
    {
        /// <summary>TAPI's LINECALLSTATE_ values.</summary>
        public enum LineCallState
        {
            /// <summary>
            /// The enum has no Flags attribute, so a cast value not listed here prints as its
            /// number.
            /// </summary>
            IDLE = 0x00000001,
            OFFERING = 0x00000002,
            ACCEPTED = 0x00000004,
            DIALTONE = 0x00000008,
            DIALING = 0x00000010,
            RINGBACK = 0x00000020,
            BUSY = 0x00000040,
            SPECIALINFO = 0x00000080,
            CONNECTED = 0x00000100,
            PROCEEDING = 0x00000200,
            ONHOLD = 0x00000400,
            CONFERENCED = 0x00000800,
            ONHOLDPENDCONF = 0x00001000,
            ONHOLDPENDTRANSFER = 0x00002000,
            DISCONNECTED = 0x00004000,
            UNKNOWN = 0x00008000
        }
    }
}

namespace ALVORIA.TI.Tapi2Wrapper.EventArgs
{
    using ALVORIA.TI.Tapi2Wrapper.Enums;

    public class CallStateEventArgs : System.EventArgs
    {
        /// <summary>
        /// This is the object TAPI2Wrapper holds for the handle, so every event for one call
        /// carries the same instance.
        /// </summary>
        public readonly TAPI2Call Call;
        public readonly TAPI2Enums.LineCallState CallState;

        public CallStateEventArgs(TAPI2Call call, TAPI2Enums.LineCallState callState)
        {
            Call = call;
            CallState = callState;
        }
    }

    public class AppNewCallEventArgs : System.EventArgs
    {
        /// <summary>
        /// Its name is lowercase, unlike Call in CallStateEventArgs.
        /// </summary>
        public readonly TAPI2Call call;

        public AppNewCallEventArgs(TAPI2Call call)
        {
            this.call = call;
        }
    }
}
