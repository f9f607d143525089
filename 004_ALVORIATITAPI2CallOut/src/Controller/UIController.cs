namespace ALVORIA.TI.TAPI2CallOut.Controller {
	using System;
	using System.Data;
	using System.IO;
	using System.Windows.Forms;
	using System.Threading;
	using System.Timers;
	using System.Diagnostics;

	using System.Net.NetworkInformation;

	using Microsoft.Win32;
	using ALVORIA.DorroNoWrapper;
	using System.IO.Ports;

	/// <summary>
	/// Summary description for UIController.
	/// </summary>
	public sealed class UIController
	{
		private static readonly UIController instance = new UIController();
		private System.Windows.Forms.TextBox logBox;
		private bool debugMode;

		/* tapi 2 wrapper instance */
		private ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper tapi2Wrapper = null;

		private bool interruptOutBound=false;

		// TAPI 3.0 Wrapper instance mit DorroNo
		private ALVORIA.DorroNoWrapper.DorroNoCtrl calloutTapi3Ctrl = null;

		public DorroNoCtrl CalloutTapi3Ctrl
		{
			get { return calloutTapi3Ctrl; }
			set { calloutTapi3Ctrl = value; }
		}



		public bool InterruptOutBound {
			get {
				return interruptOutBound;
			}
			set
			{
				interruptOutBound=value;
			}
		}


		private UIController() {}

		public bool CreateDirectory( string directory ) {
			try {
				Directory.CreateDirectory( directory  );
				return true;
			} catch (Exception ex) {
				MessageBox.Show( ex.Message );
				return false;
			} //try
		} //CreateDirectory


		#region initializeTapi methods
		public void InitializeTapi2( string lineName )
		{
			tapi2Wrapper = new ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper("");
			tapi2Wrapper.OnError += new ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper.ErrorEvent( this.tapi2Wrapper_OnError );
		} //InitializeTapi

		public ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper Tapi2Wrapper {
			get {
				if (tapi2Wrapper == null) {
					InitializeTapi2( "" );
				}//if

				return tapi2Wrapper;
			}
		}

		#endregion initializeTapi methods

		static UIController()
		{}

		/// <summary>
		/// singleton item
		/// </summary>
		public static UIController Instance {
			get {
				return instance;
			} //get
		} //Instance

		/// <summary>
		/// logBox's setter
		/// </summary>
		public System.Windows.Forms.TextBox LogBox {
			set {
				logBox = value;
			} //set

			get {
				return logBox;
			} //get
		} //LogBox

		/// <summary>
		/// reads AppSettings
		/// </summary>
		/// <param name="valueID">key to be read from config.xml</param>
		/// <param name="defaultValue">value being returned if key is not found in config.xml</param>
		/// <returns></returns>
		public string ReadAppSetting( string valueID, string defaultValue ) {
			string value = System.Configuration.ConfigurationSettings.AppSettings[valueID];
			if( value == null ) {
				return defaultValue;
			} else {
				return value;
			} //if
		}//

		/// <summary>
		/// checks whether program is in debug mode is registry config setting 
		/// is not set otherwise
		/// </summary>
		public void CheckForDebugMode() {
			// The config "debug" setting wins; the registry DebugMode only supplies the default.
			// Only "true", in any case, turns debug mode on.
			string debugMode = ReadAppSetting( "debug", RegistryController.Instance.DebugMode.ToString() ); 
			debugMode = debugMode.ToLower();

			if( debugMode.ToLower() == "true" ) {
				DebugMode = true;
			} else {
				DebugMode = false;
			} //if
		} //CheckForDebugMode

		/// <summary>
		/// DebugMode's setter
		/// </summary>
		public bool DebugMode { 
			get {
				return debugMode;
			} //get

			set {
				debugMode = value;
			} //set
		} //DebugMode		

		/// <summary>
		/// displays debugMode on logBox if given otherwise appends to logfile.txt
		/// </summary>
		/// <param name="as_text">text to be displayed</param>
		public void DebugMsg( string as_text ) {
			DebugMsg( as_text, false );
		} //DebugMsg

			

		/// <summary>
		/// displays debutMode on logBox if given otherwise appends to logfile.txt
		/// </summary>
		/// <param name="as_text">text to be displayed</param>
		/// <param name="ab_create">force re-create of logfile</param>
		public void DebugMsg( string as_text, bool ab_create ) {
			/* return if DebugMode is off */
			try {
				// Every failure below is swallowed, so logging never throws to the caller.
				if( DebugMode == false ) {
					return;
				} //if
	
				if( LogBox != null )
				{
					// Newest entries go at the top of the log box.
					LogBox.Text = as_text + System.Environment.NewLine + LogBox.Text;
				}


				// Config "debugFileLocation" overrides the installation path. Null or empty
				// disables file logging; otherwise debug.log is written in that directory, and
				// ab_create truncates it.
				string fileLocation = ReadAppSetting( "debugFileLocation", RegistryController.Instance.InstallationPath );
				
				if( fileLocation == null || fileLocation == string.Empty ) {
					return;
				} //if
			
				/* write text to logFileName.txt */
				try {
					/* create logfile if it doesn't exist */
					fileLocation += @"\debug.log";

					FileStream ll_io = null;

					if( ab_create ) {
						ll_io = new FileStream( fileLocation, FileMode.Create );
					} else {
						ll_io = new FileStream( fileLocation, FileMode.Append );
					} //if

					// append date string
					as_text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") +  "   " + as_text;

					/* append line to logfile */
					byte[] byteText = new System.Text.UTF8Encoding(true).GetBytes( "\r\n" + as_text );

					if( ll_io != null ) {
						ll_io.Write( byteText, 0, byteText.Length );
						ll_io.Close();			
					} else {
						throw new ArgumentNullException( "l_io" );
					} //if
				} catch {
					// write error occured
				} //try
			} catch {
				// do nothing - output is not crucial
			} //try
		} //DebugMsg

		/// <summary>
		/// opens url in internet explorer
		/// </summary>
		/// <param name="url">url to be opened</param>
		public void OpenUrlInInternetExplorer( string url )  {
			try {
				Process.Start("IExplore.exe",url);
			} catch (Exception ex) {
				MessageBox.Show( ex.Message, url );
			} //try
		} //OpenUrlInInternetExplorer

		/// <summary>
		/// prepares telephone number by replacing chars
		/// </summary>
		/// <param name="number">number to be prepared</param>
		/// <returns>prepared number</returns>
		public string PrepareNumberForCalling( string number ) {
			// Example with country "0049", area "030" and outside access "0": "+49 30 123456"
			// becomes "004930123456", then "030123456", then "123456", and is returned as
			// "0123456".
			number = PrepareTelephoneNumber( number );

			string areaCode     = RegistryController.Instance.AreaCode;
			string outsideAccess = RegistryController.Instance.OutsideAccess;
			string countryCode  = RegistryController.Instance.CountryCode;

			string prepared = number;

			if( countryCode.Length > 0 && prepared.Length >= countryCode.Length ) {
				if( prepared.Substring( 0, countryCode.Length ) == countryCode ) {
					prepared = prepared.Substring( countryCode.Length );
					prepared = "0" + prepared;
				}
			} //if

			if( areaCode.Length > 0 ) {
				if( areaCode.Substring( 0, 1 ) != "0" ) {
					areaCode = "0" + areaCode;
				} //if

				if( prepared.Length >= areaCode.Length && prepared.Substring( 0, areaCode.Length ) == areaCode ) {
					prepared = prepared.Substring( areaCode.Length );
				} //if
			}

			return outsideAccess + prepared;
		} //PrepareNumberForCalling
		
		/// <summary>
		///  prepare telephone number by replacing chars
		/// </summary>
		/// <param name="inNumber">number to be prepared</param>
		/// <returns>prepared number</returns>
		private string PrepareTelephoneNumber( string inNumber ) {
			string number = "";

			/* replace spaces */
			number = inNumber.Replace( " ", "" ); 

			/* replace dashes */
			number = number.Replace( "-", "" ); 

			/* replace slashes */
			number = number.Replace( "/", "" ); 

			/* replace ( */
			number = number.Replace( "(", "" ); 

			/* replace ) */
			number = number.Replace( ")", "" ); 

			/* replace dots */
			number = number.Replace( ".", "" ); 
			
			/* check for + */
			if( number.Substring( 0, 1 ) == "+") {
				// "+" becomes the "00" international prefix. An empty number makes Substring throw
				// here.
				number = "00" + number.Substring( 1 );
			} //if

			return number;
		} //prepareTelephoneNumber


		/// <summary>
		/// init outbound call
		/// </summary>
		/// <param name="nbr">Telephone number to be called</param>
		/// <param name="processNumber">pocess number for compressed format</param>
		public bool InitiateOutboundCall( string nbr, bool processNumber )
		{
			string strKey ="CALL_NUMBER_KEY_PLACEHOLDER";
			string lnbr;
			try
			{
			// nbr arrives as Base64 ciphertext. Bad Base64 or a wrong key throws, and the catch
			// below returns false.
			lnbr=ALVORIA.TI.TAPI2CallOut.Cryptographie.CryptoService.Decrypt(nbr,strKey);

			if (lnbr.Length>0)
			{
				/* process number */
				if( processNumber ) {
					lnbr = PrepareTelephoneNumber( lnbr );
					// Rewriting only happens when the cleaned number is longer than
					// MinimumNumberLength. With the default 4, "1234" is left unchanged and
					// "12345" is rewritten.
					if( RegistryController.Instance.MinimumNumberLength < lnbr.Length ) 
					{
						lnbr = PrepareNumberForCalling( lnbr );
					} //if
				} //if
				Instance.DebugMsg( "[OUTBOUND] "+ nbr + " >>> " + lnbr  );
				string strReg = RegistryController.Instance.RegisteredLineName;

			ALVORIA.TI.Tapi2Wrapper.TAPI2Line line      = this.Tapi2Wrapper.GetLineByFilter( strReg );
			IntPtr      callHandle = System.IntPtr.Zero;

			if (line != null)			
					this.Tapi2Wrapper.DialNumber(line,lnbr,out callHandle); 

					// The wrapper is shut down and discarded after every attempt, so the next
					// Tapi2Wrapper access builds a new one. Returns true only when a line matched
					// the registered line name.
					tapi2Wrapper.ShutDown(); 
					tapi2Wrapper = null;
				return (line != null);

			}
			} 
			catch (Exception ex)
			{
				DebugMsg("[ERROR] " + ex.Message );
			}
			return false;

		}

	public void ReportUserrelevantError( string msg ) {
		DebugMsg( msg );
		MessageBox.Show( msg, "ERROR" );
	} //ReportUserrelevantError



	public void StartDelegateInThread( ThreadStart threadDelegate ) {
		Thread thr = new Thread( threadDelegate );

		thr.Name = "childThread " + threadDelegate.ToString ();
	
		// A new Thread defaults to foreground, so the process stays alive until the delegate
		// returns.
		thr.Start();
	}//

		private void tapi2Wrapper_OnError( Exception ex ) 
		{
			DebugMsg ( ex.Message );
		}
	}
}
