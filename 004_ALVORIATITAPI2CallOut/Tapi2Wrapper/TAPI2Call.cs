/*
 * Holds one call's TAPI handle and its identifying strings. TAPI2Wrapper creates the instances and
 * reuses one per handle. GetCallInfo fills the fields from LINECALLINFO through
 * NativeMethods.ReadVarStruct, and they keep their empty defaults until it succeeds.
 */
using System;

namespace ALVORIA.TI.Tapi2Wrapper
{
    /// <summary>One call; GetCallInfo reads its LINECALLINFO into the ID fields.</summary>
    public class TAPI2Call
    {
        public readonly IntPtr Handle;
        public int LineDeviceID;
        public string CallerID = String.Empty;
        public string CallerIDName = String.Empty;
        public string CalledID = String.Empty;
        public string ConnectedID = String.Empty;

        internal TAPI2Call(int hCall)
        {
            // Converted back with ToInt32 whenever a TAPI function needs it.
            Handle = new IntPtr(hCall);
        }

        public void GetCallInfo()
        {
            NativeMethods.ReadVarStruct("lineGetCallInfo",
                delegate(IntPtr info) { return NativeMethods.lineGetCallInfo(Handle.ToInt32(), info); },
                delegate(IntPtr info)
                {
                    // dwLineDeviceID is DWORD index 4, i.e. byte 16.
                    LineDeviceID = System.Runtime.InteropServices.Marshal.ReadInt32(info, 4 * 4);
                    // Each index names a size DWORD, and the offset DWORD follows it.
                    CallerID = NativeMethods.ReadString(info, 28);
                    CallerIDName = NativeMethods.ReadString(info, 30);
                    CalledID = NativeMethods.ReadString(info, 33);
                    ConnectedID = NativeMethods.ReadString(info, 38);
                });
        }

        public string GetCallInfoString()
        {
            return "Line " + LineDeviceID + ", CallerID: " + CallerID + ", CallerIDName: " + CallerIDName + ", CalledID: " + CalledID
                + ", ConnectedID: " + ConnectedID;
        }
    }
}
