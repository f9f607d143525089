namespace ALVORIA.TI.TAPI2CallOut.Controller {
	using System;
	using Microsoft.Win32;

	/// <summary>
	/// Summary description for RegistryController.
	/// </summary>
	public sealed class RegistryController {
		#region Events
		public event OutgoingCallDelegate OutgoingCallRecognized;
		public event ErrorOccuredDelegate OnError;

		public delegate void OutgoingCallDelegate( string itemGuid, string itemType );
		public delegate void ErrorOccuredDelegate( Exception ex );
		#endregion Events

		// singleton instance
		private static readonly RegistryController instance = new RegistryController();


		// registry key for CallInfo4CRM
		public string const_callInfoRegKey    = "Software\\" + RessourceController.GetRessourceString("registryroot") + "\\CallInfo4CRM";

		// registry key for TapiCallOut
		public string const_tapiRegKey        = "Software\\" + RessourceController.GetRessourceString("registryroot") + "\\TAPI CallOut";

		// cached values
		private string mssqlServer       = null;
		private string mssqlDBName       = null;
		private string crmServerName     = null;
		private string language          = null;
		private string installationPath  = null;
		private string areaCode          = null;
		private string countryCode       = null;
		private string outsideAccess     = null;

		/// <summary>
		/// Actually registered keys for OutgoingCall
		/// </summary>
		internal enum eRegKeys {
			MSSQL_Server_Name,
			MSSQL_CRM_DB_Name,
			CRM_Server_Name,
			language,
			IC_open,
			IC_activity,
			IC_open_new_acc,
			IC_gen_act,
			OC_activity,
			OC_gen_act,
			debug,
			window_param,
			path,
			Min_Num_Len,
			CallThreshold,
			BalloonX,
			BalloonY,
			BalloonDelay,
			exchgnStatus,
			exchngID,
			exchngType,
			line_name,
			own_number,
			callOutNumber,
			numOfLines,
			tapiLineID
		}

		/// <summary>
		/// registry states
		/// </summary>
		private enum eRegStates {
			locked,
			free
		}

		/// <summary>
		/// constructor
		/// </summary>
		private RegistryController() {
		}//

		#region Properties
		/// <summary>
		/// singleton item
		/// </summary>
		public static RegistryController Instance {
			get {
				return instance;
			} //get
		} //Instance
		#endregion Properties

		/// <summary>
		/// reads registry key of Info4CRM
		/// </summary>
		/// <param name="keyName">key name being processed</param>
		/// <returns>key's value</returns>
		private string ReadRegistryKey( string keyName ) {
			// Three outcomes: the value as a string; string.Empty when the subkey exists but the
			// value does not; null after raising OnError when the subkey itself is missing.
			// Nothing is thrown here, so callers must handle null.
			RegistryKey keyNode = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( const_callInfoRegKey );

			if (keyNode != null) {
				if( keyNode.GetValue( keyName ) != null) {
					string strValue = keyNode.GetValue( keyName ).ToString();
					keyNode.Close();
					return strValue;
				} else {
					keyNode.Close();
					return string.Empty;
				} //if
			} else {
				RaiseOnError( new ArgumentOutOfRangeException( keyName) );				
				return null;
			} //if
		}//

		/// <summary>
		/// writes registry key of Info4CRM
		/// </summary>
		/// <param name="inValue">keys value</param>
		/// <param name="keyName">keys name being processed</param>
		internal void WriteRegistryKey( string keyName, string inValue ) {
			// CreateSubKey opens or creates the subkey, so a write succeeds on a first run where
			// reads still return null.
			RegistryKey keyNode = Microsoft.Win32.Registry.CurrentUser.CreateSubKey ( const_callInfoRegKey );

			if (keyNode != null) {
				keyNode.SetValue( keyName, inValue);
				keyNode.Close();
			} else {
				RaiseOnError( new ArgumentOutOfRangeException( keyName) );
			} //if
		}//WriteRegistryKey

		/// <summary>
		/// writes registry key of Info4CRM
		/// </summary>
		/// <param name="keyName">keys name being processed</param>
		/// <param name="inValue">keys value</param>
		/// <param name="path">keys path</param>
		internal void WriteRegistryKey( string keyName, string inValue, string path ) {
			RegistryKey keyNode = Microsoft.Win32.Registry.CurrentUser.CreateSubKey ( path );

			if (keyNode != null) {
				keyNode.SetValue( keyName, inValue);
				keyNode.Close();
			} else {
				RaiseOnError( new ArgumentOutOfRangeException( keyName) );
			} //if
		}//WriteRegistryKey

		/// <summary>
		///  Reads registry key of Info4CRM
		/// </summary>
		/// <param name="keyName">key's name being processed</param>
		/// <param name="path">key's path</param>
		/// <returns>registry key's value</returns>
		public string ReadRegistryKey( string keyName, string path ) {
			// Same contract as the private overload, but against any path under HKEY_CURRENT_USER.
			RegistryKey keyNode = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( path );

			if (keyNode != null) {
				if( keyNode.GetValue( keyName ) != null) {
					string strValue = keyNode.GetValue( keyName ).ToString();
					keyNode.Close();
					return strValue;
				} else {
					keyNode.Close();
					return string.Empty;
				} //if
			} else {
				RaiseOnError( new ArgumentOutOfRangeException( keyName) );
				return null;
			} //if
		}//

		/// <summary>
		/// raise OnError event
		/// </summary>
		/// <param name="ex">exception thrown</param>
		private void RaiseOnError( Exception ex ) {
			if( OnError != null ) {
				OnError( ex );
			} //if
		} //RaiseOnError

		#region cache management methods
		/// <summary>
		/// reset registry cache
		/// </summary>
		public void ResetRegistryCache() {
			// Only these four fields are cleared. installationPath, areaCode, countryCode and
			// outsideAccess stay cached for the life of the process.
			mssqlServer   = null;
			mssqlDBName   = null;
			crmServerName = null;
			language      = null;
		} //ResetRegistryCache

		#endregion cache management methods

		#region Getter / Setter OutgoingCall registry keys
		/// <summary>
		/// CallOutNumber
		/// </summary>
		public string CallOutNumber { 
			get {
				try {
					// Read from the TAPI CallOut key, not from CallInfo4CRM like the other
					// getters.
					return ReadRegistryKey( eRegKeys.callOutNumber.ToString(), const_tapiRegKey );
				} catch {						
					return "";
				} //try
			} //get			
		} //CallOutNumber

		/// <summary>
		/// MS SQL Server
		/// </summary>
		public string MsSQLServerName {
			get {
				// The cache counts as filled only once it is non-null. A missing subkey yields
				// null and is read again on every access; an empty string is cached.
				if( mssqlServer == null ) {
					mssqlServer = ReadRegistryKey( eRegKeys.MSSQL_Server_Name.ToString() );
				} //if
				return mssqlServer;
			} //get			
		} //MsSqlServerName

		/// <summary>
		/// MS SQL CRM DB Name
		/// </summary>
		public string MsSQLCrmDbName {
			get {
				if( mssqlDBName == null ) {
					mssqlDBName = ReadRegistryKey( eRegKeys.MSSQL_CRM_DB_Name.ToString() );
				} //if
				return mssqlDBName;
			} //get			
		} //MsSqlCrmDbName

		/// <summary>
		/// CRM Server Name
		/// </summary>
		public string CrmServerName {
			get {
				if( crmServerName == null ) {
					crmServerName = ReadRegistryKey( eRegKeys.CRM_Server_Name.ToString() );
				} //if
				return crmServerName;
			} //get			
		} //CrmServerName

		/// <summary>
		/// Language
		/// </summary>
		public string Language {
			get {
				if( language == null ) {
					language = ReadRegistryKey( eRegKeys.language.ToString() );
				} //if
				return language;
			} //get			
		} //Language

		/// <summary>
		/// Balloon X Coordinate
		/// </summary>
		public int BalloonX {
			get {
				/* read registry key */
				try {
					string posValueStr = ReadRegistryKey( eRegKeys.BalloonX.ToString() );
					// Values below 258, and anything Int32.Parse rejects (null, empty,
					// non-numeric, overflow), give 258. For example "100" gives 258 and "400"
					// gives 400.
					if( Int32.Parse( posValueStr) < 258 ) {
						return 258;
					} else {
						return Int32.Parse( posValueStr );
					} //if
				} catch
				{
					return 258;
				} //try
			} //get			
		} //BalloonX

		/// <summary>
		/// WindowPrameter
		/// </summary>
		public string WindowParameter {
			get {
				/* read registry key */
				try {
					return ReadRegistryKey( eRegKeys.window_param.ToString() );
				} catch
				{
					// Used only when the read throws. A missing value returns string.Empty, not
					// this default.
					return "status=no, toolbar_no, scrollbars=no, resizable=yes, width=800, height=600";
				} //try
			} //get			
		} //WindowParameter
		

		/// <summary>
		/// BalloonDelay
		/// </summary>
		public int BalloonDelay {
			get {
				/* read registry key */
				try {
					string delayValue = ReadRegistryKey( eRegKeys.BalloonDelay.ToString());

					/* catch values that are too high */
					if( Int32.Parse( delayValue) > 100) {
						return 100;
					} else {
						return Int32.Parse( delayValue );
					} //if
				} catch {
					return 10;
				} //try
			} //get			
		} //BalloonDelay

		/// <summary>
		/// Balloon Y Coordinate
		/// </summary>
		public int BalloonY {
			get {
				/* read registry key */
				try {
					string posValueStr = ReadRegistryKey( eRegKeys.BalloonY.ToString() );

					/* catch values that are too small */
					if( Int32.Parse( posValueStr) < 280) {
						return 280;
					} else {
						return Int32.Parse( posValueStr );
					} //if
				} catch {
					return 280;
				} //try
			} //get
		} //BalloonY

		/// <summary>
		/// NumberOfLines
		/// </summary>
		public int NumberOfLines {
			set {
				// Written under CallInfo4CRM through the two-argument overload, where the getter
				// reads it back. Absent or unparseable values read back as 0.
				WriteRegistryKey( eRegKeys.numOfLines.ToString(), value.ToString() );
			} //set

			get {
				try {
					string numLinesValue = ReadRegistryKey( eRegKeys.numOfLines.ToString() );
					return Int32.Parse( numLinesValue );
				} catch {
					return 0;
				} //try				
			} //get
		} //NumberOfLines

		/// <summary>
		/// TapiLineID
		/// </summary>
		public int TapiLineID {
			set {
				WriteRegistryKey( eRegKeys.tapiLineID.ToString(), value.ToString() );
			} //set

			get {
				try {
					string tapiLineIDVal = ReadRegistryKey( eRegKeys.tapiLineID.ToString() );
					return Int32.Parse( tapiLineIDVal );
				} catch {
					return 0;
				} //try				
			} //get
		} //TapiLineID

		/// <summary>
		/// installationPath for CallInfo4CRM
		/// </summary>
		public string InstallationPath {
			get {
				try {
					if( installationPath == null ) {
						installationPath = ReadRegistryKey( eRegKeys.path.ToString() );
					} //if
					return installationPath;
				} catch {						
					return "";
				} //try
			} //get
		} //InstallationPath

		/// <summary>
		/// installationPath for TAPI CallOut
		/// </summary>
		public string TapiInstallationPath {
			get {
				try {
					// The catch runs only if the read throws. An absent value returns string.Empty
					// and does not fall back to InstallationPath.
					return ReadRegistryKey( eRegKeys.path.ToString(), const_tapiRegKey );
				} catch {						
					return InstallationPath;
				} //try
			} //get
		} //TapiInstallationPath
		
		/// <summary>
		/// registered line name value
		/// </summary>
		public string RegisteredLineName {
			get {
				try {
					return  ReadRegistryKey( eRegKeys.line_name.ToString(), const_tapiRegKey );
				} catch {						
					return "";
				} //try
			} //get
		} //RegisteredLineName

		/// <summary>
		/// registered extensions's number
		/// </summary>
		public string RegisteredExtension {
			get {
				try {
					return  ReadRegistryKey( eRegKeys.own_number.ToString(), const_tapiRegKey );
				} catch {						
					return "";
				} //try
			} //get
		} //RegisteredExtension
		#endregion Getter / Setter OutgoingCall registry keys

		#region Getter / Setter IncomingCall registry keys
		/// <summary>
		/// determines whether to bring the Lead account page to the front
		/// </summary>
		public bool IncomingCallOpen {
			get {
				try {
					string lIC_open = ReadRegistryKey( eRegKeys.IC_open.ToString() );
					// Boolean.Parse accepts only "true" or "false" (any case, surrounding
					// whitespace allowed). Anything else, including empty or null, gives the
					// default true.
					return Boolean.Parse( lIC_open );
				} catch {
					return true;
				} //try
			} //get
		} //IncomingCallOpen

		/// <summary>
		/// determines whether the call is to be logged on an existing account
		/// </summary>
		public bool IncomingCallActivity {
			get {
				try {
					string lIC_activity = ReadRegistryKey( eRegKeys.IC_activity.ToString() );
					return Boolean.Parse( lIC_activity );
				} catch {
					return true;
				} //try
			} //get
		} //IncomingCallActivity

		public int CallThreshold { 
			get {
				try {
					string threshold = ReadRegistryKey( eRegKeys.CallThreshold.ToString() );
					return Int32.Parse( threshold );
				} catch {
					return 20;
				} //try
			} //get
		} //CallThreshold

		/// <summary>
		/// determines whether to open new account page
		/// </summary>
		public bool IncomingCallOpenNewAccount {
			get {
				try {
					string lIC_open_new_acc = ReadRegistryKey( eRegKeys.IC_open_new_acc.ToString() );
					return Boolean.Parse( lIC_open_new_acc );
				} catch {
					return false;
				} //try
			} //get
		} //IncomingCallOpenNewAccount

		/// <summary>
		/// determines whether to create new account with this number if account is unknown
		/// </summary>
		public bool IncomingCallGenerateActivity {
			get {
				try {
					string lIC_gen_act = ReadRegistryKey( eRegKeys.IC_gen_act.ToString() );
					return Boolean.Parse( lIC_gen_act );
				} catch {
					return false;
				} //try
			} //get
		} //IncomingCallGenerateActivity

		#endregion Getter / Setter IncomingCall registry keys

		#region Getter / Setter IncomingCall registry keys
		/// <summary>
		/// determines whether the call is to be logged on an existing account
		/// </summary>
		public bool OutgoingCallActivity {
			get {
				try {
					string oC_activity = ReadRegistryKey( eRegKeys.OC_activity.ToString() );
					return Boolean.Parse( oC_activity );
				} catch {
					return true;
				} //try
			} //get
		} //OutgoingCallActivity

		/// <summary>
		/// determines whether to create new account with this number if account is unknown
		/// </summary>
		public bool OutgoingCallGenerateActivity {
			get {
				try {
					string oC_gen_act = ReadRegistryKey( eRegKeys.OC_gen_act.ToString() );
					return Boolean.Parse( oC_gen_act );
				} catch {
					return false;
				} //try
			} //get
		} //OutgoingCallGenerateActivity

		/// <summary>
		/// determines whether debug mode is switched on
		/// </summary>
		public bool DebugMode {
			get {
				try {
					string debugmode = ReadRegistryKey( eRegKeys.debug.ToString() );
					return Boolean.Parse( debugmode );
				} catch {
					return false;
				} //try
			} //get
		} //DebugMode

		/// <summary>
		/// determines CountryCode
		/// </summary>
		public string CountryCode {
			get {
				if( countryCode == null ) {
					RegistryKey regKey = null;
					// CurrentID picks the telephony location subkey "Location" + id under
					// HKEY_LOCAL_MACHINE. "00" is prepended to match numbers where
					// PrepareTelephoneNumber turned "+" into "00": Country "49" gives "0049". Any
					// failure leaves the field null, so the lookup repeats and callers get null.
					regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Locations");
					if (regKey != null) {
						try {
							string curID = "";
							curID = regKey.GetValue("CurrentID").ToString();

							regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Locations\\Location" + curID);
							if (regKey != null) {
								countryCode = "00" + regKey.GetValue("Country").ToString();
							} //if
						} catch (Exception ) {
							// do nothing
						} //try
					} //if
				} //if

				return countryCode;
			} //get
		} //CountryCode

		/// <summary>
		/// determines area code
		/// </summary>
		public string AreaCode {
			get {
				if( areaCode == null ) {
					RegistryKey regKey = null;
					regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Locations");
					if (regKey != null) {
						try {
							string curID = "";
							curID = regKey.GetValue("CurrentID").ToString();
							regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Locations\\Location" + curID);
							if (regKey != null) {
								areaCode = regKey.GetValue("AreaCode").ToString();
								// This forces a leading zero: "30" gives "030". An empty AreaCode
								// makes Substring throw, and the catch leaves "" cached.
								if( areaCode.Substring( 0, 1 ) != "0" ) {
									areaCode = "0" + areaCode;
								} //if
							} //if
						} catch (Exception ) {
							// do nothing
						} //try
					} //if
				} //if

				return areaCode;
			} //get
		} //AreaCode

		/// <summary>
		/// determines outside access
		/// </summary>
		public string OutsideAccess  {
			get {
				if( outsideAccess == null ) {
					RegistryKey regKey = null;
					regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Locations");
					if (regKey != null) {
						try {
							string curID = "";
							curID = regKey.GetValue("CurrentID").ToString();

							regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Locations\\Location" + curID);
							if (regKey != null) {
								// Cached as stored. It may be empty, in which case nothing is
								// prefixed when dialling.
								outsideAccess = regKey.GetValue("OutsideAccess").ToString();
							} //if
						} catch (Exception ) {
							// do nothing
						} //try
					} //if
				} //if

				return outsideAccess;
			} //get
		} //OutsideAccess

		/// <summary>
		/// determines minimum number length to apply country code replacement
		/// </summary>
		public int MinimumNumberLength {
			get {
				try {
					string minNum = ReadRegistryKey( eRegKeys.Min_Num_Len.ToString() );
					return Int32.Parse( minNum );
				} catch {
					return 4;
				} //try
			} //get
		} //MinimumNumberLength
		#endregion Getter / Setter IncomingCall registry keys

		#region lock / free registry methods
		/// <summary>
		/// lock registry
		/// </summary>
		internal bool LockRegistry() {
			// The lock is the exchgnStatus value under the TAPI CallOut key. Any value other than
			// "locked" counts as free, including empty, "free" or null. Returns true only when
			// this call wrote "locked".
			if( ReadRegistryKey( eRegKeys.exchgnStatus.ToString(), const_tapiRegKey ) != eRegStates.locked.ToString() ) {
				WriteRegistryKey( eRegKeys.exchgnStatus.ToString(), eRegStates.locked.ToString(), const_tapiRegKey );
				return true;
			} else {
				return false;			
			} //if
		} //LockRegistry

		/// <summary>
		/// free registry
		/// </summary>
		internal bool FreeRegistry() {
			// Only changes "locked" to "free". Returns false when the value is anything else.
			if( ReadRegistryKey( eRegKeys.exchgnStatus.ToString(), const_tapiRegKey ) == eRegStates.locked.ToString() ) {
				WriteRegistryKey( eRegKeys.exchgnStatus.ToString(), eRegStates.free.ToString(), const_tapiRegKey );
				return true;
			} else {
				return false;			
			} //if
		} //FreeRegistry
		#endregion lock / free registry methods

		/// <summary>
		/// gets caller item and fires event if present
		/// </summary>
		public void GetCallerItem() {
			/* lock registry */
			if( LockRegistry() == true ) {
				// Consumes one exchngID/exchngType pair under the lock, in this order: read both,
				// clear both, free the lock, then raise the event. If either value is empty, the
				// lock is freed and nothing is cleared. Clearing before delivery means a pair is
				// delivered at most once.
				string itemID = ReadRegistryKey( eRegKeys.exchngID.ToString(),const_tapiRegKey );
				if( itemID == string.Empty ) {
					FreeRegistry();
					return;
				} //if
				string itemType = ReadRegistryKey( eRegKeys.exchngType.ToString(), const_tapiRegKey );
				if( itemType == string.Empty ) {
					FreeRegistry();
					return;
				} //if
				
				/* reset registry values */
				WriteRegistryKey( eRegKeys.exchngID.ToString(), string.Empty, const_tapiRegKey );
				WriteRegistryKey( eRegKeys.exchngType.ToString(), string.Empty, const_tapiRegKey );

				/* immediatly free registry */
				if( FreeRegistry() == false ) {
					// Second attempt at freeing. If it also fails, FieldAccessException reaches
					// the caller after the values have already been cleared.
					if( FreeRegistry() == false ) {
						throw new FieldAccessException("Registry could not be set free!");					
					} //if
				} //if

				/* fire OutgoingCallRecognized event if handler is registered */
				if( OutgoingCallRecognized != null ) {
					try {
						// Handlers receive the ID without braces: "{A1B2}" becomes "A1B2".
						itemID = itemID.Replace("{", "" );
						itemID = itemID.Replace("}", "" );

						// Exceptions from handlers are swallowed. The pair is already cleared, so
						// a failed delivery is not repeated.
						OutgoingCallRecognized( itemID, itemType );
					} catch {		
						// could not deliver outgongingCall information
						// do nothing
					} //try
				} //if			
			} //if

		} //GetCallerItem
		
	} //RegistryController
}
