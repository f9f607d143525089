/*
 * Runs xUnit tests of TAPI2Wrapper against a tapi32.dll whose lines are named in the TAPI32_LINES
 * environment variable. Each test builds a wrapper through Start, which sets two lines and gathers
 * OnError exceptions into a list. Call events arrive later, so tests poll with WaitFor before
 * asserting. Between them, the tests cover lookup of lines by name filter, the state order of a
 * dialled call, an incoming call injected through the DLL, and a failed dial reported through
 * OnError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ALVORIA.TI.Tapi2Wrapper;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using Xunit;

/// <summary>TAPI2Wrapper on the tapi32 stand-in, whose lines come from TAPI32_LINES.</summary>
public class Tapi2WrapperTests
{
    /// <summary>
    /// Injects an incoming call on the given device ID; the offered-call test expects a nonzero
    /// return.
    /// </summary>
    [DllImport("tapi32.dll")]
    internal static extern int tapi32OfferCall(int deviceID, string number, string name);

    internal static TAPI2Wrapper Start(List<Exception> errors)
    {
        Environment.SetEnvironmentVariable("TAPI32_LINES", "ISDN Line 1,Analog Line 2");
        TAPI2Wrapper wrapper = new TAPI2Wrapper("");
        // The handler may run while the test thread is inside WaitFor, so additions to the shared
        // list are locked.
        wrapper.OnError += delegate(Exception ex) { lock (errors) errors.Add(ex); };
        return wrapper;
    }

    /// <summary>Waits up to two seconds, pumping a window's messages where the thread has a window.</summary>
    internal static void WaitFor(Func<bool> condition)
    {
        // At most 200 rounds of 10 ms, about two seconds; a timeout is not an error here, and the
        // asserts that follow catch it.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void LinesAreFoundAndPickedByName()
    {
        TAPI2Wrapper wrapper = Start(new List<Exception>());
        try
        {
            Assert.Equal(2, wrapper.Lines.Length);
            Assert.Equal("Analog Line 2", wrapper.GetLineByFilter("Analog").Name);
            // An empty filter yields the first line, and "Fax" matches no name, giving null.
            Assert.Equal("ISDN Line 1", wrapper.GetLineByFilter("").Name);
            Assert.Null(wrapper.GetLineByFilter("Fax"));
            Assert.Contains("Analog Line 2", wrapper.Lines[1].GetLineInfoString());
        }
        finally
        {
            wrapper.ShutDown();
        }
    }

    [Fact]
    public void DiallingRaisesTheCallStatesInOrderAndTheCallInfoHoldsTheNumber()
    {
        TAPI2Wrapper wrapper = Start(new List<Exception>());
        List<TAPI2Enums.LineCallState> states = new List<TAPI2Enums.LineCallState>();
        TAPI2Call dialled = null;
        wrapper.CallStateEvent += delegate(object sender, ALVORIA.TI.Tapi2Wrapper.EventArgs.CallStateEventArgs e)
        {
            states.Add(e.CallState);
            dialled = e.Call;
        };
        IntPtr handle;
        Assert.True(wrapper.DialNumber(wrapper.GetLineByFilter("Analog"), "0301234567", out handle));
        wrapper.ShutDown();
        // Five is the length of the expected state sequence below.
        WaitFor(() => states.Count == 5);

        Assert.Equal(new[] { TAPI2Enums.LineCallState.DIALTONE, TAPI2Enums.LineCallState.DIALING, TAPI2Enums.LineCallState.PROCEEDING,
            TAPI2Enums.LineCallState.RINGBACK, TAPI2Enums.LineCallState.CONNECTED }, states.ToArray());
        Assert.Equal(handle, dialled.Handle);
        dialled.GetCallInfo();
        Assert.Equal("0301234567", dialled.CalledID);
        Assert.Equal(1, dialled.LineDeviceID);
    }

    [Fact]
    public void OfferedCallRaisesAppNewCallWithTheCallersID()
    {
        TAPI2Wrapper wrapper = Start(new List<Exception>());
        TAPI2Call offered = null;
        wrapper.AppNewCall += delegate(object sender, ALVORIA.TI.Tapi2Wrapper.EventArgs.AppNewCallEventArgs e) { offered = e.call; };
        Assert.NotEqual(0, tapi32OfferCall(0, "0891234", "Caller Name"));
        WaitFor(() => offered != null);
        wrapper.ShutDown();

        offered.GetCallInfo();
        Assert.Equal("0891234", offered.CallerID);
        Assert.Contains("Caller Name", offered.GetCallInfoString());
    }

    [Fact]
    public void FailingTapiCallReachesOnError()
    {
        List<Exception> errors = new List<Exception>();
        TAPI2Wrapper wrapper = Start(errors);
        IntPtr handle;
        Assert.False(wrapper.DialNumber(wrapper.Lines[0], "not a number", out handle));
        wrapper.ShutDown();
        WaitFor(() => errors.Count > 0);

        TAPI2Exception error = Assert.IsType<TAPI2Exception>(Assert.Single(errors));
        Assert.Contains("lineMakeCall", error.Message);
        // unchecked is needed because 0x80000007 exceeds int.MaxValue; the cast yields a negative
        // int.
        Assert.Equal(unchecked((int)0x80000007), error.ErrorCode);
    }
}
