/*
 * Runs both tool tests from opening the wrapper and line to a dialled call. Checks number
 * preparation against the telephony location that the static constructor writes before any test
 * runs. Also checks RegistryController's defaults, bounds, error event and exchange handshake, and
 * covers DebugMsg and the CryptoService overloads. ResetCallInfoKey restores the per-user keys
 * after tests that change them. Dialled calls are seen by subscribing to CONNECTED states on
 * UIController's wrapper, and results that arrive later are awaited with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using ALVORIA.TI.TAPI2CallOut;
using ALVORIA.TI.TAPI2CallOut.Controller;
using ALVORIA.TI.TAPI2CallOut.Cryptographie;
using ALVORIA.TI.Tapi2Wrapper;
using DorroNoStandIn;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The 004 program's jobs through Test.cs and its controllers, on the tapi32 and phone stand-ins,
/// in the tests' own registry. The controllers cache the telephony location and the install path
/// once, so the class sets them before anything reads them.
/// </summary>
public class CallOutTests
{
    /// <summary>
    /// Password for the numbers handed to InitiateOutboundCall. The tests expect those numbers
    /// dialled in plain form, so it must match the password UIController decrypts with.
    /// </summary>
    private const string NumberKey = "CALL_NUMBER_KEY_PLACEHOLDER";
    /// <summary>
    /// A fresh folder for each test run, stored as the install path, so debug.log and the crypto
    /// files never meet another run's files.
    /// </summary>
    private static readonly string installPath = Path.Combine(Path.GetTempPath(), "callout-tests-" + Guid.NewGuid().ToString("N"));

    static CallOutTests()
    {
        Directory.CreateDirectory(installPath);
        // CurrentID 1 selects Location1. The number-preparation expectations below are built on
        // its country 49, area code 30 and outside access 0.
        using (RegistryKey locations = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations"))
            locations.SetValue("CurrentID", "1");
        using (RegistryKey location = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location1"))
        {
            location.SetValue("Country", "49");
            location.SetValue("AreaCode", "30");
            location.SetValue("OutsideAccess", "0");
        }
        ResetCallInfoKey();
        Environment.SetEnvironmentVariable("TAPI32_LINES", "ISDN Line 1,Analog Line 2");
        Environment.SetEnvironmentVariable("DORRONO_LINES", "Line A,Line B");
    }

    private static void ResetCallInfoKey()
    {
        // Passing false skips the throw when the key is absent. The key is then recreated with
        // path set to installPath, and line_name Analog is registered as the line UIController's
        // calls use.
        Registry.CurrentUser.DeleteSubKeyTree(RegistryController.Instance.const_callInfoRegKey, false);
        using (RegistryKey callInfo = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.const_callInfoRegKey))
            callInfo.SetValue("path", installPath);
        using (RegistryKey tapi = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.const_tapiRegKey))
            tapi.SetValue("line_name", "Analog");
    }

    /// <summary>Records the number and line of each call that UIController's wrapper dials.</summary>
    private static List<string> WatchDialledCalls()
    {
        List<string> dialled = new List<string>();
        // The handler is never removed, so handlers from earlier calls keep filling their own
        // lists. Each call returns a new list, so a test sees only calls connected after it
        // subscribed.
        UIController.Instance.Tapi2Wrapper.CallStateEvent += delegate(object sender, ALVORIA.TI.Tapi2Wrapper.EventArgs.CallStateEventArgs e)
        {
            // Only CONNECTED counts, so a call is recorded once rather than at each state such as
            // DIALING.
            if (e.CallState != ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineCallState.CONNECTED) return;
            e.Call.GetCallInfo();
            // The list is locked while it is added to; WaitFor polls its Count from the test.
            lock (dialled) dialled.Add(e.Call.CalledID + " on line " + e.Call.LineDeviceID);
        };
        return dialled;
    }

    [Fact]
    public void Tapi2ToolTestDialsTheDecryptedNumberOnTheRegisteredLineAndShowsAnOfferedCaller()
    {
        TextBox log = new TextBox(), report = new TextBox();
        TAPI2Test test = new TAPI2Test(log);
        test.LineName = "ISDN";
        test.CallNumber = "0891234";
        test.IncomingReport = report;
        // Subscribed before any line exists, so the call that RunCallOut places later is caught.
        List<string> dialled = WatchDialledCalls();

        Assert.True(test.CreateTapi2Wrapper());
        Assert.True(test.CheckTAPI2LinesFound());
        test.LineName = "Fax";
        Assert.False(test.CreateTapi2Line());
        test.LineName = "ISDN";
        Assert.True(test.CreateTapi2Line());
        Assert.Contains("ISDN Line 1", log.Text);
        Assert.True(test.CheckTelephonieSettings());
        // Offers an incoming call on device 0, the ISDN line just opened. The report box fills
        // later, hence the WaitFor before the check.
        Assert.NotEqual(0, Tapi2WrapperTests.tapi32OfferCall(0, "0301111", "Caller"));
        Tapi2WrapperTests.WaitFor(() => report.Text == "0301111");
        Assert.Equal("0301111", report.Text);
        Assert.True(test.RunCallOut());

        Tapi2WrapperTests.WaitFor(() => dialled.Count > 0);
        Assert.Equal(new[] { "0891234 on line 1" }, dialled.ToArray());
        Tapi2WrapperTests.WaitFor(() => log.Text.Contains("[CALLSTATE] CONNECTED"));
        Assert.Contains("[CALLSTATE] DIALING", log.Text);
    }

    [Fact]
    public void DorroNoToolTestDialsWithOutsideAccessAndShowsARingingCaller()
    {
        TextBox log = new TextBox(), report = new TextBox();
        DorroNoToolTest test = new DorroNoToolTest(log);
        test.LineName = "Line B";
        test.CallNumber = "030555666";
        test.IncomingReport = report;
        // Set only for this tool's run and reset in finally, so later tests start with it false.
        UIController.Instance.InterruptOutBound = true;
        try
        {
            Assert.True(test.CreateTapi2Wrapper());
            Assert.True(test.CheckTAPI2LinesFound());
            Assert.True(test.CreateTapi2Line());
            Assert.True(test.CheckTelephonieSettings());
            // Ring is expected to fill the report at once, so it is checked without waiting.
            KDPhone.Current.Ring("0891234", "Caller");
            Assert.Equal("0891234", report.Text);
            Assert.True(test.RunCallOut());
        }
        finally
        {
            UIController.Instance.InterruptOutBound = false;
        }
        // 030555666 loses Location1's area code 030 and gains the outside access 0: 555666 becomes
        // 0555666.
        Assert.Equal("0555666", KDPhone.Current.LastDialled);
        Assert.Contains("[CALLSTATE] CONNECTED", log.Text);
        Assert.Contains("[TAPI] Event CalledID 0555666", log.Text);
    }

    [Fact]
    public void PrepareNumberForCalling()
    {
        UIController ui = UIController.Instance;
        // With country 49 and area code 30, the first two numbers reduce to the local 1234567 with
        // outside access 0 in front. 089 is another area, so it keeps its leading 0 after the
        // outside access, giving 0089123456. +33 becomes 0033 after the outside access, giving
        // 000331234567.
        Assert.Equal("01234567", ui.PrepareNumberForCalling("+49 (30) 123-4567"));
        Assert.Equal("01234567", ui.PrepareNumberForCalling("030/123.45.67"));
        Assert.Equal("0089123456", ui.PrepareNumberForCalling("089 123456"));
        Assert.Equal("000331234567", ui.PrepareNumberForCalling("+33 1234567"));
    }

    [Fact]
    public void InitiateOutboundCallPreparesLongNumbersAndLeavesShortOnesAlone()
    {
        List<string> dialled = WatchDialledCalls();
        // The number is decrypted with NumberKey and prepared, so +49 (30) 123-4567 is expected
        // dialled as 01234567 on device 1.
        Assert.True(UIController.Instance.InitiateOutboundCall(CryptoService.Encrypt("+49 (30) 123-4567", NumberKey), true));
        Tapi2WrapperTests.WaitFor(() => dialled.Count > 0);
        Assert.Equal(new[] { "01234567 on line 1" }, dialled.ToArray());

        // A new list is needed because the first handler stays subscribed. 1-2 has two digits,
        // under the MinimumNumberLength default of 4, so it is expected dialled as 12 with no
        // outside access added.
        dialled = WatchDialledCalls();
        Assert.True(UIController.Instance.InitiateOutboundCall(CryptoService.Encrypt("1-2", NumberKey), true));
        Tapi2WrapperTests.WaitFor(() => dialled.Count > 0);
        Assert.Equal(new[] { "12 on line 1" }, dialled.ToArray());

        // Text that is not a CryptoService result is expected to be refused with false rather than
        // an exception.
        Assert.False(UIController.Instance.InitiateOutboundCall("not an encrypted number", true));
    }

    [Fact]
    public void RegistryGettersKeepTheirDefaultsAndBounds()
    {
        RegistryController settings = RegistryController.Instance;
        // The key holds only path, as ResetCallInfoKey left it, so each getter gives its default.
        Assert.Equal(258, settings.BalloonX);
        Assert.Equal(280, settings.BalloonY);
        Assert.Equal(10, settings.BalloonDelay);
        Assert.Equal(4, settings.MinimumNumberLength);
        Assert.Equal(20, settings.CallThreshold);
        try
        {
            // BalloonX 100 is expected to leave the default 258. BalloonY 500, the length and the
            // threshold are taken as written, and BalloonDelay 250 is expected to read as 100.
            using (RegistryKey callInfo = Registry.CurrentUser.CreateSubKey(settings.const_callInfoRegKey))
            {
                callInfo.SetValue("BalloonX", "100");
                callInfo.SetValue("BalloonY", "500");
                callInfo.SetValue("BalloonDelay", "250");
                callInfo.SetValue("Min_Num_Len", "7");
                callInfo.SetValue("CallThreshold", "5");
            }
            settings.WriteRegistryKey("callOutNumber", "0891234", settings.const_tapiRegKey);
            Assert.Equal("0891234", settings.CallOutNumber);
            Assert.Equal(258, settings.BalloonX);
            Assert.Equal(500, settings.BalloonY);
            Assert.Equal(100, settings.BalloonDelay);
            Assert.Equal(7, settings.MinimumNumberLength);
            Assert.Equal(5, settings.CallThreshold);
        }
        finally
        {
            // Restores the key so the other tests still see the defaults.
            ResetCallInfoKey();
        }
    }

    [Fact]
    public void MissingKeyRaisesOnError()
    {
        RegistryController settings = RegistryController.Instance;
        List<Exception> errors = new List<Exception>();
        RegistryController.ErrorOccuredDelegate onError = delegate(Exception ex) { errors.Add(ex); };
        settings.OnError += onError;
        // This overload throws if the key is absent; the static constructor or ResetCallInfoKey
        // has created it by now.
        Registry.CurrentUser.DeleteSubKeyTree(settings.const_callInfoRegKey);
        try
        {
            // A missing key is expected to give the default and report exactly one
            // ArgumentOutOfRangeException through OnError instead of throwing.
            Assert.Equal(258, settings.BalloonX);
        }
        finally
        {
            // Unsubscribed before the key is restored, because RegistryController.Instance is
            // shared by all tests.
            settings.OnError -= onError;
            ResetCallInfoKey();
        }
        Assert.IsType<ArgumentOutOfRangeException>(Assert.Single(errors));
    }

    [Fact]
    public void GetCallerItemReadsAndClearsTheExchangeUnlessLocked()
    {
        RegistryController settings = RegistryController.Instance;
        List<string> items = new List<string>();
        RegistryController.OutgoingCallDelegate recognized = delegate(string itemGuid, string itemType) { items.Add(itemGuid + " " + itemType); };
        settings.OutgoingCallRecognized += recognized;
        try
        {
            using (RegistryKey tapi = Registry.CurrentUser.CreateSubKey(settings.const_tapiRegKey))
            {
                // While the status is locked, GetCallerItem is expected to raise nothing and leave
                // the exchange values untouched.
                tapi.SetValue("exchgnStatus", "locked");
                tapi.SetValue("exchngID", "{1234-ABCD}");
                tapi.SetValue("exchngType", "contact");
            }
            settings.GetCallerItem();
            Assert.Empty(items);
            Assert.Equal("{1234-ABCD}", settings.ReadRegistryKey("exchngID", settings.const_tapiRegKey));

            using (RegistryKey tapi = Registry.CurrentUser.CreateSubKey(settings.const_tapiRegKey))
                tapi.SetValue("exchgnStatus", "free");
            settings.GetCallerItem();
            Assert.Equal(new[] { "1234-ABCD contact" }, items.ToArray());
            Assert.Equal("", settings.ReadRegistryKey("exchngID", settings.const_tapiRegKey));
            Assert.Equal("", settings.ReadRegistryKey("exchngType", settings.const_tapiRegKey));
            Assert.Equal("free", settings.ReadRegistryKey("exchgnStatus", settings.const_tapiRegKey));
        }
        finally
        {
            settings.OutgoingCallRecognized -= recognized;
        }
    }

    [Fact]
    public void GetCallerItemFreesAnExchangeWithoutIdOrType()
    {
        RegistryController settings = RegistryController.Instance;
        List<string> items = new List<string>();
        RegistryController.OutgoingCallDelegate recognized = delegate(string itemGuid, string itemType) { items.Add(itemGuid + " " + itemType); };
        settings.OutgoingCallRecognized += recognized;
        try
        {
            // Each pass gives only one half of the pair; neither pass raises the event, and the
            // status stays free.
            foreach (string[] exchange in new[] { new[] { "", "contact" }, new[] { "{1234-ABCD}", "" } })
            {
                using (RegistryKey tapi = Registry.CurrentUser.CreateSubKey(settings.const_tapiRegKey))
                {
                    tapi.SetValue("exchgnStatus", "free");
                    tapi.SetValue("exchngID", exchange[0]);
                    tapi.SetValue("exchngType", exchange[1]);
                }
                settings.GetCallerItem();
                Assert.Equal("free", settings.ReadRegistryKey("exchgnStatus", settings.const_tapiRegKey));
            }
            // The ID from the second pass is still stored, so writing a type completes the pair
            // and raises 1234-ABCD lead.
            settings.WriteRegistryKey("exchngType", "lead", settings.const_tapiRegKey);
            settings.GetCallerItem();
            Assert.Equal(new[] { "1234-ABCD lead" }, items.ToArray());
        }
        finally
        {
            settings.OutgoingCallRecognized -= recognized;
        }
    }

    [Fact]
    public void DebugMsgWritesNewestFirstAndAppendsDebugLogOnlyInDebugMode()
    {
        UIController ui = UIController.Instance;
        TextBox log = new TextBox();
        ui.LogBox = log;
        string debugLog = Path.Combine(installPath, "debug.log");
        // debug.log lives under installPath, the path ResetCallInfoKey stores. It is deleted first
        // so that its absence below means something.
        File.Delete(debugLog);

        ui.DebugMode = false;
        ui.DebugMsg("hidden");
        // With DebugMode off, nothing reaches the box or the file.
        Assert.Equal("", log.Text);
        Assert.False(File.Exists(debugLog));

        ui.DebugMode = true;
        ui.DebugMsg("first");
        ui.DebugMsg("second");
        // The box puts each message above the earlier ones, while the file appends them in call
        // order.
        Assert.StartsWith("second" + Environment.NewLine + "first", log.Text);
        string written = File.ReadAllText(debugLog);
        Assert.True(written.IndexOf("first") < written.IndexOf("second"));
    }

    [Fact]
    public void CryptoServiceRoundTripsAndRefusesAWrongPassword()
    {
        // The string, byte-array and file overloads must each round-trip with the same password.
        Assert.Equal("0891234", CryptoService.Decrypt(CryptoService.Encrypt("0891234", "secret"), "secret"));
        byte[] data = { 1, 2, 3, 250 };
        Assert.Equal(data, CryptoService.Decrypt(CryptoService.Encrypt(data, "secret"), "secret"));

        string plain = Path.Combine(installPath, "plain.txt"), cipher = plain + ".enc", back = plain + ".back";
        File.WriteAllText(plain, "file content");
        CryptoService.Encrypt(plain, cipher, "secret");
        CryptoService.Decrypt(cipher, back, "secret");
        Assert.Equal("file content", File.ReadAllText(back));

        // A wrong password is expected to fail with CryptographicException rather than return
        // garbled text.
        Assert.Throws<CryptographicException>(() => CryptoService.Decrypt(CryptoService.Encrypt("0891234", "secret"), "wrong"));
    }

    [Fact]
    public void CryptoServiceFilesHoldJustTheResultOverALongerFile()
    {
        string plain = Path.Combine(installPath, "short.txt"), cipher = plain + ".enc", back = plain + ".back";
        File.WriteAllText(plain, "short");
        // Both targets start out longer than the results, so reading back short shows that each
        // output file holds only what was written.
        File.WriteAllText(cipher, new string('x', 100));
        File.WriteAllText(back, "file was much longer before");
        CryptoService.Encrypt(plain, cipher, "secret");
        CryptoService.Decrypt(cipher, back, "secret");
        Assert.Equal("short", File.ReadAllText(back));
    }
}
