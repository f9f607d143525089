/*
 * Wraps one line device. The constructor negotiates the API version and throws TAPI2Exception when
 * the device supports none in range. GetDeviceCaps fills the descriptive fields, and Open obtains
 * the line handle that DialNumber reads through Handle. TAPI2Wrapper calls them in that order, and
 * Handle is 0 until Open succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace ALVORIA.TI.Tapi2Wrapper
{
    /// <summary>One TAPI line device: its capabilities from LINEDEVCAPS and its open handle.</summary>
    public class TAPI2Line
    {
        private readonly int hLineApp;
        private int hLine;
        private int apiVersion;

        public readonly int DeviceID;
        public string Name = String.Empty;
        public string ProviderInfo = String.Empty;
        public string SwitchInfo = String.Empty;
        public int PermanentLineID;
        public int NumAddresses;
        public int MediaModes;

        internal TAPI2Line(int hLineApp, int deviceID)
        {
            this.hLineApp = hLineApp;
            DeviceID = deviceID;
            NativeMethods.LINEEXTENSIONID extensionID;
            // The negotiated version goes into apiVersion for lineGetDevCaps and lineOpen; the
            // extension ID is not used.
            NativeMethods.Check("lineNegotiateAPIVersion", NativeMethods.lineNegotiateAPIVersion(hLineApp, deviceID,
                NativeMethods.API_LOW, NativeMethods.API_HIGH, out apiVersion, out extensionID));
        }

        internal int Handle
        {
            get { return hLine; }
        }

        /// <summary>Reads the line's LINEDEVCAPS: name, provider and switch info, addresses, media modes.</summary>
        public void GetDeviceCaps()
        {
            NativeMethods.ReadVarStruct("lineGetDevCaps",
                delegate(IntPtr caps) { return NativeMethods.lineGetDevCaps(hLineApp, DeviceID, apiVersion, 0, caps); },
                delegate(IntPtr caps)
                {
                    // Indices 3, 5 and 8 are size DWORDs of LINEDEVCAPS strings, while 7, 12 and
                    // 15 are plain DWORDs read at byte index * 4.
                    ProviderInfo = NativeMethods.ReadString(caps, 3);
                    SwitchInfo = NativeMethods.ReadString(caps, 5);
                    PermanentLineID = Marshal.ReadInt32(caps, 7 * 4);
                    Name = NativeMethods.ReadString(caps, 8);
                    NumAddresses = Marshal.ReadInt32(caps, 12 * 4);
                    MediaModes = Marshal.ReadInt32(caps, 15 * 4);
                });
        }

        /// <summary>Opens the line as owner and monitor, so that TAPI offers its incoming calls.</summary>
        internal void Open()
        {
            // The device ID is passed as callback instance, so TAPI returns it as
            // dwCallbackInstance in this line's messages. Owner privilege for interactive voice
            // lets TAPI hand this program offered calls, and monitor privilege reports calls
            // others own.
            NativeMethods.Check("lineOpen", NativeMethods.lineOpen(hLineApp, DeviceID, out hLine, apiVersion, 0,
                new IntPtr(DeviceID), NativeMethods.LINECALLPRIVILEGE_OWNER | NativeMethods.LINECALLPRIVILEGE_MONITOR,
                NativeMethods.LINEMEDIAMODE_INTERACTIVEVOICE, IntPtr.Zero));
        }

        public string GetLineInfoString()
        {
            // Prints the version in hex, e.g. 0x00020002.
            return "Line " + DeviceID + ": " + Name + " (provider: " + ProviderInfo + ", switch: " + SwitchInfo
                + ", permanent ID: " + PermanentLineID + ", addresses: " + NumAddresses
                + ", API 0x" + apiVersion.ToString("X8") + ")";
        }
    }
}
