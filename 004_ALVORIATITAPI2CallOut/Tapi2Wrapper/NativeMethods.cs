/*
 * Declares the TAPI line functions and provides helpers for TAPI's conventions. Variable-size
 * structures start with dwTotalSize and dwNeededSize and store strings as size/offset DWORD pairs,
 * and negative results are error codes. ReadVarStruct allocates and regrows such a buffer,
 * ReadString pulls a string from it, and Check turns error codes into TAPI2Exception. TAPI2Line,
 * TAPI2Call and TAPI2Wrapper build on these.
 */
using System;
using System.Runtime.InteropServices;

namespace ALVORIA.TI.Tapi2Wrapper
{
    /// <summary>
    /// TAPI 2's line functions in tapi32.dll, with its structures and messages. Line, call and
    /// application handles are 32-bit values.
    /// </summary>
    internal static class NativeMethods
    {
        internal const int LINE_CALLSTATE = 2;
        internal const int LINE_REPLY = 12;
        internal const int LINE_APPNEWCALL = 23;
        /// <summary>
        /// With this option, TAPI queues messages for lineGetMessage instead of calling a callback
        /// function.
        /// </summary>
        internal const int LINEINITIALIZEEXOPTION_USEEVENT = 2;
        internal const int LINECALLPRIVILEGE_MONITOR = 0x2;
        internal const int LINECALLPRIVILEGE_OWNER = 0x4;
        internal const int LINEMEDIAMODE_INTERACTIVEVOICE = 0x4;
        internal const int API_LOW = 0x00010004;
        /// <summary>
        /// TAPI puts the major version in the high word and the minor in the low word, so the range
        /// negotiated per line is 1.4 to 2.2.
        /// </summary>
        internal const int API_HIGH = 0x00020002;

        [StructLayout(LayoutKind.Sequential)]
        internal struct LINEINITIALIZEEXPARAMS
        {
            /// <summary>
            /// dwTotalSize must be set to this structure's size before lineInitializeEx.
            /// </summary>
            public int dwTotalSize, dwNeededSize, dwUsedSize, dwOptions;
            public IntPtr hEvent;
            public int dwCompletionKey;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LINEMESSAGE
        {
            public int hDevice, dwMessageID;
            /// <summary>
            /// These are pointer-sized in TAPI, so IntPtr keeps the layout correct in both 32- and
            /// 64-bit processes.
            /// </summary>
            public IntPtr dwCallbackInstance, dwParam1, dwParam2, dwParam3;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LINEEXTENSIONID
        {
            public int dwExtensionID0, dwExtensionID1, dwExtensionID2, dwExtensionID3;
        }

        /// <summary>
        /// The ANSI entry point lets the string parameters marshal as single-byte text.
        /// </summary>
        [DllImport("tapi32.dll", EntryPoint = "lineInitializeExA", CharSet = CharSet.Ansi)]
        internal static extern int lineInitializeEx(out int hLineApp, IntPtr hInstance, IntPtr callback, string appName,
            out int numDevs, ref int apiVersion, ref LINEINITIALIZEEXPARAMS parameters);

        [DllImport("tapi32.dll")]
        internal static extern int lineNegotiateAPIVersion(int hLineApp, int deviceID, int apiLow, int apiHigh,
            out int apiVersion, out LINEEXTENSIONID extensionID);

        [DllImport("tapi32.dll", EntryPoint = "lineGetDevCapsA")]
        internal static extern int lineGetDevCaps(int hLineApp, int deviceID, int apiVersion, int extVersion, IntPtr lineDevCaps);

        [DllImport("tapi32.dll", EntryPoint = "lineOpenA")]
        internal static extern int lineOpen(int hLineApp, int deviceID, out int hLine, int apiVersion, int extVersion,
            IntPtr callbackInstance, int privileges, int mediaModes, IntPtr callParams);

        [DllImport("tapi32.dll", EntryPoint = "lineMakeCallA", CharSet = CharSet.Ansi)]
        internal static extern int lineMakeCall(int hLine, out int hCall, string destAddress, int countryCode, IntPtr callParams);

        [DllImport("tapi32.dll", EntryPoint = "lineGetCallInfoA")]
        internal static extern int lineGetCallInfo(int hCall, IntPtr callInfo);

        /// <summary>
        /// Returns 0 when a message was read, and nonzero when none arrived within timeout
        /// milliseconds.
        /// </summary>
        [DllImport("tapi32.dll")]
        internal static extern int lineGetMessage(int hLineApp, out LINEMESSAGE message, int timeout);

        [DllImport("tapi32.dll")]
        internal static extern int lineShutdown(int hLineApp);

        /// <summary>
        /// Calls a TAPI function that fills a variable-size structure (dwTotalSize first), growing
        /// the buffer while TAPI needs more, and hands the filled buffer to read.
        /// </summary>
        internal static void ReadVarStruct(string function, Func<IntPtr, int> call, Action<IntPtr> read)
        {
            // Starts at 1024 bytes. If TAPI reports a dwNeededSize of 1500, the buffer is freed
            // and the call repeats with 1500 bytes.
            int size = 1024;
            while (true)
            {
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    // Zero-filling makes any field TAPI leaves untouched read as 0, so string
                    // sizes of 0 give empty strings.
                    for (int i = 0; i < size; i += 4) Marshal.WriteInt32(buffer, i, 0);
                    // dwTotalSize tells TAPI how many bytes it may write.
                    Marshal.WriteInt32(buffer, 0, size);
                    Check(function, call(buffer));
                    // dwNeededSize is the second DWORD.
                    int needed = Marshal.ReadInt32(buffer, 4);
                    if (needed <= size)
                    {
                        read(buffer);
                        return;
                    }
                    size = needed;
                }
                finally
                {
                    // The buffer is freed on every path, including right after read returns, so
                    // read must copy anything it keeps.
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>The ASCII string at the size and offset DWORDs at sizeIndex and sizeIndex + 1.</summary>
        internal static string ReadString(IntPtr structure, int sizeIndex)
        {
            // For sizeIndex 3, the size is read at byte 12 and the offset at byte 16; the offset
            // counts from the start of the structure.
            int size = Marshal.ReadInt32(structure, sizeIndex * 4);
            int offset = Marshal.ReadInt32(structure, sizeIndex * 4 + 4);
            if (size <= 0) return String.Empty;
            // The size counts the terminating NUL, which TrimEnd removes. The text is decoded with
            // the system ANSI code page.
            return Marshal.PtrToStringAnsi(new IntPtr(structure.ToInt64() + offset), size).TrimEnd('\0');
        }

        /// <summary>A negative result is a LINEERR_ code: it becomes an exception naming the function.</summary>
        internal static int Check(string function, int result)
        {
            // A positive result from an asynchronous function is a request ID that later comes
            // back in LINE_REPLY.
            if (result < 0)
                throw new TAPI2Exception(function, result);
            return result;
        }
    }

    public class TAPI2Exception : Exception
    {
        public readonly int ErrorCode;

        public TAPI2Exception(string function, int errorCode)
            : base(function + " failed: LINEERR 0x" + errorCode.ToString("X8"))
        {
            ErrorCode = errorCode;
        }
    }
}
