/*
 * Tests DorroNoCtrl over the test KDPhone, whose line names come from the DORRONO_LINES
 * environment variable. The tests cover choosing a line by name, how the dialled number is built
 * from the area prefix given to the constructor and an optional outside-line prefix, the order of
 * call states raised while dialling, and the events raised for a failed call and for an incoming
 * ring.
 */
using System;
using System.Collections.Generic;
using ALVORIA.DorroNoWrapper;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using DorroNoStandIn;
using Xunit;

/// <summary>DorroNoCtrl on the phone stand-in, whose lines come from DORRONO_LINES.</summary>
public class DorroNoCtrlTests
{
    private static KDPhone NewPhone()
    {
        // Set before the phone is constructed. The variable is process-wide, so every test sees
        // the same two lines.
        Environment.SetEnvironmentVariable("DORRONO_LINES", "Line A,Line B");
        return new KDPhone();
    }

    [Fact]
    public void LinesAndActivateLine()
    {
        KDPhone phone = NewPhone();
        DorroNoCtrl ctrl = new DorroNoCtrl(phone, "030");
        Assert.Equal(new[] { "Line A", "Line B" }, ctrl.Lines);
        ctrl.ActivateLine("Line B");
        Assert.Equal(1, phone.ActiveLine);
        // An unknown name throws and leaves the active line at index 1.
        Assert.Throws<ArgumentException>(() => ctrl.ActivateLine("Line C"));
        Assert.Equal(1, phone.ActiveLine);
    }

    [Fact]
    public void MakeCallDialsTheRightNumberAndRaisesMappedStatesAndCalledID()
    {
        KDPhone phone = NewPhone();
        DorroNoCtrl ctrl = new DorroNoCtrl(phone, "030");
        // FailedCallReachesOnError skips this step and expects OnError instead of call states.
        ctrl.ActivateLine("Line A");
        List<TAPI2Enums.LineCallState> states = new List<TAPI2Enums.LineCallState>();
        List<string> calledIDs = new List<string>();
        ctrl.OnCallStateEvent += delegate(TAPI2Enums.LineCallState state) { states.Add(state); };
        ctrl.OnCallStateInfoEvent += delegate(string callerID, string callerIDName, string calledID, string calledIDName, string connectedID)
        {
            // Only info events that carry a calledID are recorded, and a single one is expected
            // for the call.
            if (calledID != null) calledIDs.Add(calledID);
        };

        ctrl.MakeCall("0891234");
        Assert.Equal("0891234", phone.LastDialled);
        Assert.Equal(new[] { TAPI2Enums.LineCallState.DIALING, TAPI2Enums.LineCallState.PROCEEDING,
            TAPI2Enums.LineCallState.RINGBACK, TAPI2Enums.LineCallState.CONNECTED }, states.ToArray());
        Assert.Equal(new[] { "0891234" }, calledIDs);

        // The second argument is put in front: "0" + "0891234" gives "00891234".
        ctrl.MakeCall("0891234", "0");
        Assert.Equal("00891234", phone.LastDialled);

        // "030555666" starts with the ctrl's "030", which is dropped to leave "555666". Adding the
        // "0" prefix gives "0555666".
        ctrl.MakeCall("030555666", "0");
        Assert.Equal("0555666", phone.LastDialled);
    }

    [Fact]
    public void FailedCallReachesOnError()
    {
        DorroNoCtrl ctrl = new DorroNoCtrl(NewPhone(), "030");
        string error = null;
        ctrl.OnError += delegate(string msg) { error = msg; };
        // No line is activated on this ctrl, so the call is expected to be reported through
        // OnError, with the number in the text.
        ctrl.MakeCall("0891234");
        Assert.Contains("0891234", error);
    }

    [Fact]
    public void RingRaisesAppNewCallAndTheCallersID()
    {
        KDPhone phone = NewPhone();
        DorroNoCtrl ctrl = new DorroNoCtrl(phone, "030");
        List<string> seen = new List<string>();
        ctrl.AppNewCall += delegate { seen.Add("new call"); };
        ctrl.OnCallStateEvent += delegate(TAPI2Enums.LineCallState state) { seen.Add(state.ToString()); };
        ctrl.OnCallStateInfoEvent += delegate(string callerID, string callerIDName, string calledID, string calledIDName, string connectedID)
        {
            seen.Add(callerID + "/" + callerIDName + "/" + (calledID ?? "null") + "/" + (connectedID ?? "null"));
        };
        // An incoming ring raises AppNewCall first, then OFFERING, then the caller's ID and name,
        // with calledID and connectedID null.
        phone.Ring("0891234", "Caller Name");
        Assert.Equal(new[] { "new call", "OFFERING", "0891234/Caller Name/null/null" }, seen);
    }
}
