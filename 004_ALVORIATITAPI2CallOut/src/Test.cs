/*
 * Test harnesses that place an outbound call and watch its events through two telephony back ends,
 * each a TestBase subclass holding a line name, a number to call and a text box for the incoming
 * caller ID. Both constructors put the shared UIController singleton into debug mode and point its
 * log at the given TextBox, so every handler's DebugMsg output shows up there. The steps are meant
 * to run in order: CreateTapi2Wrapper sets the wrapper field and subscribes the handlers, then
 * CheckTAPI2LinesFound, CreateTapi2Line, CheckTelephonieSettings and RunCallOut. Later steps
 * dereference the wrapper field that the first step sets. Back-end events write the caller ID into
 * IncomingReport and log the rest.
 */
using System;
using System.Windows.Forms;
using ALVORIA.TI.TAPI2CallOut.Controller;
using ALVORIA.TI.TAPI2CallOut.Cryptographie;

using ALVORIA.DorroNoWrapper;

using ALVORIA.TI.Tapi2Wrapper;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using ALVORIA.TI.Tapi2Wrapper.EventArgs;

namespace ALVORIA.TI.TAPI2CallOut
{
	/// <summary>
	/// The base members return empty strings or null and ignore assignments, so a subclass that
	/// does not override a property keeps no value set on it.
	/// </summary>
	public class TestBase
	{
        public virtual String CallNumber
        {
            get { return String.Empty; }
            set { }
        }

        public virtual String LineName
        {
            get { return String.Empty; }
            set { }
        }
        public virtual TextBox IncomingReport
		{
            get {return null;}
            set { }
		}

		/// <summary>
		/// A no-op here and in DorroNoToolTest; only TAPI2Test gives it a body.
		/// </summary>
		public virtual void UpdateCallInfo()
		{
			
		}



		public TestBase()
		{
		}
	}

	/// <summary>
	/// Drives calls through a DorroNoCtrl that is shared via UIController.
	/// </summary>
	public class DorroNoToolTest : TestBase
	{
		/// <summary>
		/// Set by CreateTapi2Wrapper; CreateTapi2Line and RunCallOut call through it, so they need
		/// that step first.
		/// </summary>
		private ALVORIA.DorroNoWrapper.DorroNoCtrl dorroNoWrapper = null;
        private String lineName = String.Empty;
        private String callNumber = String.Empty;
        

		private TextBox incomingReport = null;

        /// <summary>
        /// Filled by CheckTAPI2LinesFound from the shared controller's Lines.
        /// </summary>
        private String[] lineNames = null;


		public DorroNoToolTest(TextBox tbLog)
		{
			UIController.Instance.DebugMode = true;
			UIController.Instance.LogBox = tbLog;
		}

        public override string LineName
        {
            get { return lineName; }
            set { lineName = value; }
        }

        public override TextBox IncomingReport
		{
			get { return incomingReport; }
			set { incomingReport = value; }
		}


        public override String CallNumber
        {
            get { return callNumber; }
            set { callNumber = value; }
        }

        public bool CreateTapi2Wrapper()
        {
            // The new control is stored on the shared UIController before it is copied here, so
            // other code reading CalloutTapi3Ctrl gets the same object this test subscribes to.
            // The area code from the registry is passed in at construction.
            UIController.Instance.CalloutTapi3Ctrl = new DorroNoCtrl(null, RegistryController.Instance.AreaCode);
            this.dorroNoWrapper = UIController.Instance.CalloutTapi3Ctrl;

            if (this.dorroNoWrapper != null)
            {
                // Five handlers are attached. Only the call-state-info handler touches the report
                // box; the others only write to the log.
                this.dorroNoWrapper.AppNewCall += new ALVORIA.DorroNoWrapper.DorroNoCtrl.AppNewCallEventHandler(this.dorroNoWrapper_AppNewCall);
                this.dorroNoWrapper.OnCallStateEvent += new ALVORIA.DorroNoWrapper.DorroNoCtrl.CallStateEventHandler(this.dorroNoWrapper_OnCallStateEvent);
                this.dorroNoWrapper.OnCallStateInfoEvent += new ALVORIA.DorroNoWrapper.DorroNoCtrl.CallStateInfoEventHandler(this.dorroNoWrapper_OnCallStateInfoEvent);
                this.dorroNoWrapper.OnLog += new DorroNoCtrl.DorroNoLogEventHandler(this.dorroNoWrapper_OnLog);
                this.dorroNoWrapper.OnError += new DorroNoCtrl.DorroNoErrorEventHandler(this.dorroNoWrapper_OnError);
            }
            return (this.dorroNoWrapper != null); 
        }

        public bool CheckTAPI2LinesFound()
        {
            // Reads through the controller, not the field. It is true only for a non-null array
            // with at least one entry.
            lineNames = UIController.Instance.CalloutTapi3Ctrl.Lines;
            return (lineNames != null && lineNames.Length > 0);
        }

        public bool CreateTapi2Line()
        {
            try
            {
                // Any exception from ActivateLine is caught, logged as a failed register, and
                // turned into false.
                this.dorroNoWrapper.ActivateLine(LineName);
                UIController.Instance.DebugMsg("[LINEINFO] LineRegister Succeeded", false);
                return true;
            }
            catch
            {
                UIController.Instance.DebugMsg("[LINEINFO] LineRegister Failed!", false);
            }
            return false;
        }

        /// <summary>
        /// Returns false as soon as AreaCode or CountryCode is null; an empty string still passes.
        /// OutsideAccess is read but does not decide the result.
        /// </summary>
        public bool CheckTelephonieSettings()
        {
            String registryValue = null;
            registryValue = RegistryController.Instance.OutsideAccess;

            registryValue = RegistryController.Instance.AreaCode;
            if (registryValue == null) return false;

            registryValue = RegistryController.Instance.CountryCode;
            if (registryValue == null) return false;

            return true;
        }
        
        public bool RunCallOut()
        {
            try
            {
				// With InterruptOutBound set, the registry's OutsideAccess is passed to MakeCall
				// along with the number; otherwise only the number goes. Any exception yields
				// false.
				if (UIController.Instance.InterruptOutBound)
				{
					this.dorroNoWrapper.MakeCall(this.callNumber, RegistryController.Instance.OutsideAccess);
				}
				else
				{
					this.dorroNoWrapper.MakeCall(this.callNumber);
				}


                return true;
            }
            catch
            {
            }
            return false;
        }

        public override void UpdateCallInfo()
        {
        }
        public bool DummyTest()
        {
            return true;
        }

        private void dorroNoWrapper_AppNewCall()
        {
            UIController.Instance.DebugMsg("[TAPI] New Call request");
            UIController.Instance.DebugMsg("[TAPI] New Call info retrieve");
        }

        private void dorroNoWrapper_OnCallStateEvent(TAPI2Enums.LineCallState CallState)
        {
            UIController.Instance.DebugMsg("[CALLSTATE] " + CallState, false);
        }

        /// <summary>
        /// Each argument is handled on its own when non-null. The caller ID goes into the report
        /// box, and only when a box is set; the called, connected and caller-name values go to the
        /// log.
        /// </summary>
        private void dorroNoWrapper_OnCallStateInfoEvent(string inCallerID, string inCallerIDName, string inCalledID, string inCalledIDName, string inConnectedID)
        {
            if (inCallerID != null && (this.incomingReport != null))
            {
                this.incomingReport.Text = inCallerID;
            }

            if (inCallerIDName != null)
            {
                UIController.Instance.DebugMsg("[TAPI] Event CallerIDName " + inCallerIDName);
            }
            if (inCalledID != null)
            {
                UIController.Instance.DebugMsg("[TAPI] Event CalledID " + inCalledID);

            }
            if (inConnectedID != null)
            {
                 UIController.Instance.DebugMsg("[TAPI] Event Connected " + inConnectedID);
            }
        }

        private void dorroNoWrapper_OnLog(string msg)
        {
            UIController.Instance.DebugMsg("[LOG] " + msg);
        }

        private void dorroNoWrapper_OnError(string msg)
        {
            UIController.Instance.DebugMsg("[ERROR] " + msg);
        }
    }

	/// <summary>
	/// Unlike DorroNoToolTest, this class reuses the wrapper that UIController already holds
	/// instead of creating one, and it remembers the latest call that the wrapper announces.
	/// </summary>
	public class TAPI2Test : TestBase
	{
		private ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper tapi2wrapper = null;
		private ALVORIA.TI.Tapi2Wrapper.TAPI2Line tapi2Line = null;

        /// <summary>
        /// Set only in tapi2wrapper_AppNewCall. Until a call arrives, UpdateCallInfo and the
        /// call-state handler only log the state and skip the call-info refresh.
        /// </summary>
        private ALVORIA.TI.Tapi2Wrapper.TAPI2Call tapi2Call = null;


        private String lineName = String.Empty;
		private String callNumber = String.Empty;
		private TextBox incomingReport = null;

		public TAPI2Test(TextBox tbLog)
		{
			UIController.Instance.DebugMode = true;
			UIController.Instance.LogBox = tbLog;
		}

        public override string LineName
        {
            get { return lineName; }
            set { lineName = value; }
        }

		public override TextBox IncomingReport
		{
			get { return incomingReport; }
			set { incomingReport = value; }
		}


        public override String CallNumber
        {
            get { return callNumber; }
            set { callNumber = value; }
        }

		public bool CreateTapi2Wrapper()
		{
            // Returns false when the controller holds no wrapper. Only the call-state and new-call
            // events are subscribed.
            this.tapi2wrapper = UIController.Instance.Tapi2Wrapper;
			if (this.tapi2wrapper != null)
			{
                this.tapi2wrapper.CallStateEvent += new ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper.CallStateEventHandler(this.tapi2wrapper_CallStateEvent);
                this.tapi2wrapper.AppNewCall += new ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper.AppNewCallEventHandler(this.tapi2wrapper_AppNewCall);
			}
			return (this.tapi2wrapper != null);
		}

		public bool CheckTAPI2LinesFound()
		{
			ALVORIA.TI.Tapi2Wrapper.TAPI2Line[] lineNames = UIController.Instance.Tapi2Wrapper.Lines;
			return (lineNames != null && lineNames.Length > 0);
		}

		public bool CreateTapi2Line()
		{
            // If no line matches LineName, it returns false before any device caps are queried;
            // past that check, the final return is always true.
            this.tapi2Line = this.tapi2wrapper.GetLineByFilter(LineName);
            if (this.tapi2Line == null) return false;
                        
            this.tapi2Line.GetDeviceCaps();

            UIController.Instance.DebugMsg("[LINEINFO] " + this.tapi2Line.GetLineInfoString(), false);

			return (this.tapi2Line != null);
		}

        /// <summary>
        /// Here all three registry values must be non-null. For example, a null OutsideAccess fails
        /// this check but passes DorroNoToolTest's version.
        /// </summary>
        public bool CheckTelephonieSettings()
        {
            String registryValue = null;
            registryValue = RegistryController.Instance.OutsideAccess;
            if (registryValue == null) return false;

            registryValue = RegistryController.Instance.AreaCode;
            if (registryValue == null) return false;

            registryValue = RegistryController.Instance.CountryCode;
            if (registryValue == null) return false;

            return true;
        }
        
        public bool RunCallOut()
		{
			try
			{

                // The number is encrypted with this fixed key before it goes to
                // InitiateOutboundCall, whose result is returned as is; an exception from either
                // call yields false.
                String strKey = "CALL_NUMBER_KEY_PLACEHOLDER";
                String data = CryptoService.Encrypt(this.callNumber,strKey);

                return UIController.Instance.InitiateOutboundCall(data, false);
			}
			catch
			{
			}
			return false;
		}

        /// <summary>
        /// Re-reads call info on demand. Exceptions are swallowed, so a failed refresh leaves the
        /// report box as it was.
        /// </summary>
        public override void UpdateCallInfo()
        {
            if (this.tapi2Call != null)
            {
                try
                {
                    UIController.Instance.DebugMsg("[TAPI2] UpdateCallInfo info retrieve");
                    this.tapi2Call.GetCallInfo();
                    if (this.incomingReport != null)
                        this.incomingReport.Text = this.tapi2Call.CallerID;

                    UIController.Instance.DebugMsg("[TAPI2] UpdateCallInfo Read Data " + this.tapi2Call.GetCallInfoString(),false);
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Every state change is logged first. The current call's info is then re-read so the
        /// report box follows the latest caller ID.
        /// </summary>
        private void tapi2wrapper_CallStateEvent(object sender, CallStateEventArgs e)
        {
            UIController.Instance.DebugMsg("[CALLSTATE] " + e.CallState, false);

            if (this.tapi2Call != null)
            {
                try
                {
                    UIController.Instance.DebugMsg("[TAPI2] Active Call info retrieve");
                    this.tapi2Call.GetCallInfo();
                    if (this.incomingReport != null)
                        this.incomingReport.Text = this.tapi2Call.CallerID;

                    UIController.Instance.DebugMsg("[TAPI2] Read Data " + this.tapi2Call.GetCallInfoString(),false);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Replaces any earlier call. Unlike the other handlers, exceptions from GetCallInfo here
        /// are not caught, so they reach whatever raised the event.
        /// </summary>
        private void tapi2wrapper_AppNewCall(object sender, AppNewCallEventArgs e)
        {
			UIController.Instance.DebugMsg("[TAPI2] New Call request");
            this.tapi2Call = e.call;
            UIController.Instance.DebugMsg("[TAPI2] New Call info retrieve");
            this.tapi2Call.GetCallInfo();
            UIController.Instance.DebugMsg("[TAPI2] call Data " + this.tapi2Call.GetCallInfoString(), false);

            if (this.incomingReport != null)
                this.incomingReport.Text = this.tapi2Call.CallerID;

        }

        private void tapi2wrapper_TapiEvent(String eventName)
		{
			UIController.Instance.DebugMsg("[TAPI2] " + eventName, false);
		}

        /// <summary>
        /// Returns true without touching any state.
        /// </summary>
        public bool DummyTest()
        {
            return true;
        }
    }
}
