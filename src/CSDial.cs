/*
 * Wraps a native dial-up library behind a managed class. The static constructor picks one of two
 * DLL bindings by operating-system version and stores each entry point in a static delegate, and
 * the public methods call native code through those delegates. List results come back from native
 * code as one string in a caller-supplied StringBuilder, which mySplit cuts at DELIM into arrays.
 * Entry properties travel the other way as dozens of scalar arguments plus a DELIM-joined subentry
 * string. dialAsync starts a connection, registers its handle, then polls every SLEEP_TIME ms and
 * passes each queued state to the Notify callback until the entry connects, fails or times out.
 * dialAsyncProcess runs that loop on a new thread through DialProc, and the instance itself is the
 * lock around notifications and connection-list queries.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;
using System.Threading;

namespace csdialup
{
	public class CSDial
	{
		/// <summary>
		/// Capacity of the list, message, address and subentry buffers handed to native code; the
		/// same number is passed beside each buffer as its size argument, so the two must stay
		/// equal.
		/// </summary>
		private const int BUF_SIZE=10000;
		/// <summary>
		/// Separator between tokens in every list string exchanged with the native library, both in
		/// results and in the subentry string createEntry builds. A name containing this exact
		/// sequence would be cut into several tokens by mySplit.
		/// </summary>
		private const String DELIM="!+@%*&#(*&$%_+";
		/// <summary>
		/// Marker written in place of a null or empty subentry field, so that every subentry still
		/// contributes exactly three tokens. getEntryProperties turns it back into null.
		/// </summary>
		private const String NULL_STRING="$$$NULL$$$";
		private const String TRIAL_MES="This is a trial version. Refer to www.dialup-vendor.example\r\nJust restart the application.";
		/// <summary>
		/// Return code that the wrappers which check it answer by showing TRIAL_MES in a message
		/// box; the dial methods also return false on it.
		/// </summary>
		private const int TRIAL_ERR=-100;

        /// <summary>
        /// Value popConnStateNative reports when it has no state to hand back for the handle; the
        /// dial loop then skips notification and only sleeps.
        /// </summary>
        private const uint NULL_STATE = 0xFFFF;
        /// <summary>
        /// Raw state that ends the dial loop with success. It is compared with the value from
        /// popConnStateNative before any translation by getDialingStateNative.
        /// </summary>
        private const uint RASCS_Connected = 0x2000;
        /// <summary>
        /// Poll interval of the dial loop in milliseconds, which is also the amount added to its
        /// tick counter on each pass.
        /// </summary>
        private const int SLEEP_TIME = 100;	

		/// <summary>
		/// Managed dialing-state codes named by getStateString; the value delivered to Notify
		/// during dialing comes from getDialingStateNative, apart from ERROR_STATE and
		/// DIAL_TIME_OUT.
		/// </summary>
		public const int Ras_OpenPort = 0;
		public const int Ras_PortOpened = 1;
		public const int Ras_ConnectDevice = 2;
		public const int Ras_DeviceConnected = 3;
		public const int Ras_AllDevicesConnected = 4;
		public const int Ras_Authenticate = 5;
		public const int Ras_AuthNotify = 6;
		public const int Ras_AuthRetry = 7;
		public const int Ras_AuthCallback = 8;
		public const int Ras_AuthChangePassword = 9;
		public const int Ras_AuthProject = 10;
		public const int Ras_AuthLinkSpeed = 11;
		public const int Ras_AuthAck = 12;
		public const int Ras_ReAuthenticate = 13;
		public const int Ras_Authenticated = 14;
		public const int Ras_PrepareForCallback = 15;
		public const int Ras_WaitForModemReset = 16;
		public const int Ras_WaitForCallback = 17;
		public const int Ras_Projected = 18;
		public const int Ras_StartAuthentication = 19;
		public const int Ras_CallbackComplete = 20;
		public const int Ras_LogonNetwork = 21;
		public const int Ras_SubEntryConnected = 22;
		public const int Ras_SubEntryDisconnected = 23;
		public const int Ras_RetryAuthentication = 25;
		public const int Ras_CallbackSetByCaller = 26;
		public const int Ras_PasswordExpired = 27;
		public const int Ras_Connected = 28;
		public const int Ras_Disconnected = 29;
		/// <summary>
		/// Reported through Notify when the dial loop's tick counter passes dialTimeOut, just
		/// before the hang-up.
		/// </summary>
		public const int DIAL_TIME_OUT = 98;
		/// <summary>
		/// Reported through Notify when the dial call itself returns a nonzero code other than
		/// TRIAL_ERR; the error argument then carries that code.
		/// </summary>
		public const int ERROR_STATE = 99;
		
		
		/// <summary>
		/// Read once in the static constructor to choose the binding, and again by getEntries to
		/// choose the version argument.
		/// </summary>
		private static OperatingSystem osInfo;
		/// <summary>
		/// Each delegate below is assigned once by the static constructor, to the matching method
		/// of ElderWindows or NewerWindows, and is never reassigned, so all instances share one
		/// binding.
		/// </summary>
		private static GetEntriesNative getEntriesNative=null;
		private static GetModemDeviceNamesNative getModemDeviceNamesNative=null;
		private static GetDeviceNamesNative getDeviceNamesNative=null;
		private static GetActiveConnsNative getActiveConnsNative=null;
		private static GetDialingConnsNative getDialingConnsNative=null;
		private static HangUpNative hangUpNative=null;
		private static GetErrorMessageNative getErrorMessageNative=null;
		private static GetDefaultEntryNative getDefaultEntryNative=null;
		private static CreateModemEntryNative createModemEntryNative=null;
		private static CreateEntryNative createEntryNative=null;
		private static GetEntryPropertiesNative getEntryPropertiesNative=null;
		private static CreateEntryDialogNative createEntryDialogNative=null;
		private static ShowEditEntryDialogNative showEditEntryDialogNative=null;
		private static RenameEntryNative renameEntryNative=null;
		private static DeleteEntryNative deleteEntryNative=null;
		private static RasDialNative rasDialNative=null;
		private static RasDialUPNative rasDialUPNative=null;
		private static PushConnNative pushConnNative=null;
		private static PopConnStateNative popConnStateNative=null;
		private static EraseConnectionNative eraseConnectionNative=null;
		private static GetDialingStateNative getDialingStateNative=null;
		private static GetServerPppIpNative getServerPppIpNative=null;
		private static GetClientPppIpNative getClientPppIpNative=null;
		private static GetConnectionDurationNative getConnectionDurationNative=null;
		private static GetConnectionBytesTransmittedNative getConnectionBytesTransmittedNative=null;
		private static GetConnectionBytesReceivedNative getConnectionBytesReceivedNative=null;
		private static GetConnectionSpeedNative getConnectionSpeedNative=null;
		private static IsInternetConnectedNative isInternetConnectedNative=null;


		/// <summary>
		/// Runs once before the type is first used. Both branches assign the same set of delegates.
		/// Because DllImport loads its library lazily, a missing DLL shows up as
		/// DllNotFoundException on the first native call, not here.
		/// </summary>
		static CSDial()
		{
			osInfo=Environment.OSVersion;			

			// && binds tighter than ||, so this reads as (Win32Windows with minor 0, 10 or 90) OR
			// (Win32NT with major 4, i.e. NT 4.0). Any other platform or version, including every later NT,
			// loads cndialup2.dll.
			if( osInfo.Platform==PlatformID.Win32Windows &&
 				(osInfo.Version.Minor==0 || osInfo.Version.Minor==10 || osInfo.Version.Minor==90) ||
				osInfo.Platform==PlatformID.Win32NT && osInfo.Version.Major==4)
			{
				// elder windows

				getEntriesNative=new GetEntriesNative(CSDial.ElderWindows.getEntriesNative);
				getModemDeviceNamesNative=new GetModemDeviceNamesNative(CSDial.ElderWindows.getModemDeviceNamesNative);
				getDeviceNamesNative=new GetDeviceNamesNative(CSDial.ElderWindows.getDeviceNamesNative);
				getActiveConnsNative=new GetActiveConnsNative(CSDial.ElderWindows.getActiveConnsNative);
				getDialingConnsNative=new GetDialingConnsNative(CSDial.ElderWindows.getDialingConnsNative);
				hangUpNative=new HangUpNative(CSDial.ElderWindows.hangUpNative);
				getErrorMessageNative=new GetErrorMessageNative(CSDial.ElderWindows.getErrorMessageNative);
				getDefaultEntryNative=new GetDefaultEntryNative(CSDial.ElderWindows.getDefaultEntryNative);
				createModemEntryNative=new CreateModemEntryNative(CSDial.ElderWindows.createModemEntryNative);
				createEntryNative=new CreateEntryNative(CSDial.ElderWindows.createEntryNative);
				getEntryPropertiesNative=new GetEntryPropertiesNative(CSDial.ElderWindows.getEntryPropertiesNative);
				createEntryDialogNative=new CreateEntryDialogNative(CSDial.ElderWindows.createEntryDialogNative);
				showEditEntryDialogNative=new ShowEditEntryDialogNative(CSDial.ElderWindows.showEditEntryDialogNative);
				renameEntryNative=new RenameEntryNative(CSDial.ElderWindows.renameEntryNative);
				deleteEntryNative=new DeleteEntryNative(CSDial.ElderWindows.deleteEntryNative);
				rasDialNative=new RasDialNative(CSDial.ElderWindows.rasDialNative);
				rasDialUPNative=new RasDialUPNative(CSDial.ElderWindows.rasDialUPNative);
				pushConnNative=new PushConnNative(CSDial.ElderWindows.pushConnNative);
				popConnStateNative=new PopConnStateNative(CSDial.ElderWindows.popConnStateNative);
				eraseConnectionNative=new EraseConnectionNative(CSDial.ElderWindows.eraseConnectionNative);
				getDialingStateNative=new GetDialingStateNative(CSDial.ElderWindows.getDialingStateNative);
				getServerPppIpNative=new GetServerPppIpNative(CSDial.ElderWindows.getServerPppIpNative);
				getClientPppIpNative=new GetClientPppIpNative(CSDial.ElderWindows.getClientPppIpNative);
				getConnectionDurationNative=new GetConnectionDurationNative(CSDial.ElderWindows.getConnectionDurationNative);
				getConnectionBytesTransmittedNative=new GetConnectionBytesTransmittedNative(CSDial.ElderWindows.getConnectionBytesTransmittedNative);
				getConnectionBytesReceivedNative=new GetConnectionBytesReceivedNative(CSDial.ElderWindows.getConnectionBytesReceivedNative);
				getConnectionSpeedNative=new GetConnectionSpeedNative(CSDial.ElderWindows.getConnectionSpeedNative);
                isInternetConnectedNative = new IsInternetConnectedNative(CSDial.ElderWindows.isInternetConnectedNative);
				// Only this branch writes to the console; the newer branch binds without output.
				System.Console.WriteLine("elder windows END\r\n");
			}
			else
			{
				// newer windows

				getEntriesNative=new GetEntriesNative(CSDial.NewerWindows.getEntriesNative);
				getModemDeviceNamesNative=new GetModemDeviceNamesNative(CSDial.NewerWindows.getModemDeviceNamesNative);
				getDeviceNamesNative=new GetDeviceNamesNative(CSDial.NewerWindows.getDeviceNamesNative);
				getActiveConnsNative=new GetActiveConnsNative(CSDial.NewerWindows.getActiveConnsNative);
				getDialingConnsNative=new GetDialingConnsNative(CSDial.NewerWindows.getDialingConnsNative);
				hangUpNative=new HangUpNative(CSDial.NewerWindows.hangUpNative);
				getErrorMessageNative=new GetErrorMessageNative(CSDial.NewerWindows.getErrorMessageNative);
				getDefaultEntryNative=new GetDefaultEntryNative(CSDial.NewerWindows.getDefaultEntryNative);
				createModemEntryNative=new CreateModemEntryNative(CSDial.NewerWindows.createModemEntryNative);
				createEntryNative=new CreateEntryNative(CSDial.NewerWindows.createEntryNative);
				getEntryPropertiesNative=new GetEntryPropertiesNative(CSDial.NewerWindows.getEntryPropertiesNative);
				createEntryDialogNative=new CreateEntryDialogNative(CSDial.NewerWindows.createEntryDialogNative);
				showEditEntryDialogNative=new ShowEditEntryDialogNative(CSDial.NewerWindows.showEditEntryDialogNative);
				renameEntryNative=new RenameEntryNative(CSDial.NewerWindows.renameEntryNative);
				deleteEntryNative=new DeleteEntryNative(CSDial.NewerWindows.deleteEntryNative);
				rasDialNative=new RasDialNative(CSDial.NewerWindows.rasDialNative);
				rasDialUPNative=new RasDialUPNative(CSDial.NewerWindows.rasDialUPNative);
				pushConnNative=new PushConnNative(CSDial.NewerWindows.pushConnNative);
				popConnStateNative=new PopConnStateNative(CSDial.NewerWindows.popConnStateNative);
				eraseConnectionNative=new EraseConnectionNative(CSDial.NewerWindows.eraseConnectionNative);
				getDialingStateNative=new GetDialingStateNative(CSDial.NewerWindows.getDialingStateNative);
				getServerPppIpNative=new GetServerPppIpNative(CSDial.NewerWindows.getServerPppIpNative);
				getClientPppIpNative=new GetClientPppIpNative(CSDial.NewerWindows.getClientPppIpNative);
				getConnectionDurationNative=new GetConnectionDurationNative(CSDial.NewerWindows.getConnectionDurationNative);
				getConnectionBytesTransmittedNative=new GetConnectionBytesTransmittedNative(CSDial.NewerWindows.getConnectionBytesTransmittedNative);
				getConnectionBytesReceivedNative=new GetConnectionBytesReceivedNative(CSDial.NewerWindows.getConnectionBytesReceivedNative);
				getConnectionSpeedNative=new GetConnectionSpeedNative(CSDial.NewerWindows.getConnectionSpeedNative);
                isInternetConnectedNative = new IsInternetConnectedNative(CSDial.NewerWindows.isInternetConnectedNative);

			}
		}

        /// <summary>
        /// Bindings resolved from cndialup.dll. The signatures are the same as in NewerWindows, so
        /// the static constructor can point the shared delegates at either class.
        /// </summary>
        private class ElderWindows
        {
            /// <summary>
            /// getEntries treats a zero return as failure and returns null. The third argument is
            /// the NT major version, or -1 on other platforms.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "getEntriesNative")]
            public static extern int getEntriesNative(StringBuilder buf, int bufSize, int ntMajorVersion);
            [DllImport("cndialup.dll", EntryPoint = "getModemDeviceNamesNative")]
            public static extern void getModemDeviceNamesNative(StringBuilder buf, int bufSize);
            [DllImport("cndialup.dll", EntryPoint = "getDeviceNamesNative")]
            public static extern void getDeviceNamesNative(StringBuilder buf, int bufSize, String filterType);
            [DllImport("cndialup.dll", EntryPoint = "getActiveConnsNative")]
            public static extern int getActiveConnsNative(StringBuilder buf, int bufSize);
            [DllImport("cndialup.dll", EntryPoint = "getDialingConnsNative")]
            public static extern void getDialingConnsNative(StringBuilder buf, int bufSize);
            /// <summary>
            /// hangUp counts only a return of exactly 1 as success; timeOut receives hangUpTimeOut.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "hangUpNative")]
            public static extern int hangUpNative(String entry, int timeOut);
            [DllImport("cndialup.dll", EntryPoint = "getErrorMessageNative")]
            public static extern void getErrorMessageNative(int error, StringBuilder str, int strSize);
            [DllImport("cndialup.dll", EntryPoint = "getDefaultEntryNative")]
            public static extern void getDefaultEntryNative(StringBuilder str, int strSize);
            [DllImport("cndialup.dll", EntryPoint = "createModemEntryNative")]
            public static extern int createModemEntryNative(String entry, String modem, String user, String password, String phone);
            /// <summary>
            /// Flags arrive as 0 or 1 from Convert.ToInt32 of booleans, each address as four
            /// separate bytes, and the subentries as one DELIM-joined string followed by its
            /// length.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "createEntryNative")]
            public static extern int createEntryNative(String entry, String areaCode, String deviceName, String deviceType, String localPhoneNumber, byte ipa, byte ipb, byte ipc, byte ipd, byte dna, byte dnb, byte dnc, byte dnd, byte dnAlta, byte dnAltb, byte dnAltc, byte dnAltd, uint countryID, int useCountryAndAreaCodes, int swCompression, int specificIPAddr, int specificNameServers, int remoteDefaultGateWay, int previewUserPw, int previewPhoneNumber, int showDialingProgress, int showNotification, int customEncryption, int requirePAP, int requireCHAP, int requireMsCHAP2, int usePresharedKey, uint encryptionType, string presharedKey, uint vpnStrategy, uint idleTimeout, string user, string password, String subEntries, int subEntriesSize);

            /// <summary>
            /// Text outputs land in the StringBuilders and scalars in the ref arguments;
            /// getEntryProperties treats any nonzero return as failure.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "getEntryPropertiesNative")]
            public static extern int getEntryPropertiesNative(StringBuilder entry, StringBuilder areaCode, StringBuilder deviceName, StringBuilder deviceType,
                StringBuilder localPhoneNumber, ref byte ipa, ref byte ipb, ref byte ipc, ref byte ipd, ref byte dna, ref byte dnb, ref byte dnc, ref byte dnd,
                ref byte dnAlta, ref byte dnAltb, ref byte dnAltc, ref byte dnAltd, ref uint countryID, ref int useCountryAndAreaCodes, ref int swCompression,
                ref int specificIPAddr, ref int specificNameServers, ref int remoteDefaultGateWay, ref int previewUserPw, ref int previewPhoneNumber,
                ref int showDialingProgress, ref int showNotification, ref int customEncryption, ref int requirePAP, ref int requireCHAP, ref int requireMsCHAP2,
                ref int usePresharedKey, ref uint encryptionType, ref uint vpnStrategy, ref uint idleTimeout, StringBuilder subEntries, int subEntriesSize);

            [DllImport("cndialup.dll", EntryPoint = "createEntryDialogNative")]
            public static extern int createEntryDialogNative();
            [DllImport("cndialup.dll", EntryPoint = "showEditEntryDialogNative")]
            public static extern int showEditEntryDialogNative(String entry);
            [DllImport("cndialup.dll", EntryPoint = "renameEntryNative")]
            public static extern int renameEntryNative(String oldEntry, String newEntry);
            [DllImport("cndialup.dll", EntryPoint = "deleteEntryNative")]
            public static extern int deleteEntryNative(String entry);
            /// <summary>
            /// Writes the connection handle into hRasConn and a value into rasDialParams that
            /// dialAsync later passes to pushConnNative; dialAsync treats a nonzero return as a
            /// dial error.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "rasDialNative")]
            public static extern int rasDialNative(String entry, ref uint hRasConn, ref ulong rasDialParams);
            [DllImport("cndialup.dll", EntryPoint = "rasDialUPNative")]
            public static extern int rasDialUPNative(String entry, ref uint hRasConn, ref ulong rasDialParams, String user, String password);
            /// <summary>
            /// dialAsync calls this once after a successful dial and before it starts polling with
            /// popConnStateNative.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "pushConnNative")]
            public static extern void pushConnNative(uint hRasConn, ref ulong rasDialParams);
            /// <summary>
            /// Outputs a raw state, or NULL_STATE when there is none to report, plus an error code
            /// that dialAsync treats as fatal when nonzero.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "popConnStateNative")]
            public static extern void popConnStateNative(uint hRasConn, ref uint rascs, ref uint dwError);
            /// <summary>
            /// dialAsync calls this once on each exit from its poll loop.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "eraseConnectionNative")]
            public static extern void eraseConnectionNative(uint hRasConn);
            /// <summary>
            /// Turns a raw state into the value dialAsync passes to Notify.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "getDialingStateNative")]
            public static extern int getDialingStateNative(int state);
            [DllImport("cndialup.dll", EntryPoint = "getServerPppIpNative")]
            public static extern void getServerPppIpNative(StringBuilder str, int strSize, StringBuilder entry);
            [DllImport("cndialup.dll", EntryPoint = "getClientPppIpNative")]
            public static extern void getClientPppIpNative(StringBuilder str, int strSize, StringBuilder entry);
            /// <summary>
            /// The four statistics calls share one convention: the managed wrappers turn a return
            /// of 0xffffffff into -1.
            /// </summary>
            [DllImport("cndialup.dll", EntryPoint = "getConnectionDurationNative")]
            public static extern uint getConnectionDurationNative(StringBuilder entry);
            [DllImport("cndialup.dll", EntryPoint = "getConnectionBytesTransmittedNative")]
            public static extern uint getConnectionBytesTransmittedNative(StringBuilder entry);
            [DllImport("cndialup.dll", EntryPoint = "getConnectionBytesReceivedNative")]
            public static extern uint getConnectionBytesReceivedNative(StringBuilder entry);
            [DllImport("cndialup.dll", EntryPoint = "getConnectionSpeedNative")]
            public static extern uint getConnectionSpeedNative(StringBuilder entry);
            [DllImport("cndialup.dll", EntryPoint = "isInternetConnectedNative")]
            public static extern int isInternetConnectedNative();
        }
        /// <summary>
        /// The same bindings resolved from cndialup2.dll, used on every platform that the static
        /// constructor's test does not pick for cndialup.dll.
        /// </summary>
        private class NewerWindows
        {
            [DllImport("cndialup2.dll", EntryPoint = "getEntriesNative")]
            public static extern int getEntriesNative(StringBuilder buf, int bufSize, int ntMajorVersion);
            [DllImport("cndialup2.dll", EntryPoint = "getModemDeviceNamesNative")]
            public static extern void getModemDeviceNamesNative(StringBuilder buf, int bufSize);
            [DllImport("cndialup2.dll", EntryPoint = "getDeviceNamesNative")]
            public static extern void getDeviceNamesNative(StringBuilder buf, int bufSize, String filterType);
            [DllImport("cndialup2.dll", EntryPoint = "getActiveConnsNative")]
            public static extern int getActiveConnsNative(StringBuilder buf, int bufSize);
            [DllImport("cndialup2.dll", EntryPoint = "getDialingConnsNative")]
            public static extern void getDialingConnsNative(StringBuilder buf, int bufSize);
            [DllImport("cndialup2.dll", EntryPoint = "hangUpNative")]
            public static extern int hangUpNative(String entry, int timeOut);
            [DllImport("cndialup2.dll", EntryPoint = "getErrorMessageNative")]
            public static extern void getErrorMessageNative(int error, StringBuilder str, int strSize);
            [DllImport("cndialup2.dll", EntryPoint = "getDefaultEntryNative")]
            public static extern void getDefaultEntryNative(StringBuilder str, int strSize);
            [DllImport("cndialup2.dll", EntryPoint = "createModemEntryNative")]
            public static extern int createModemEntryNative(String entry, String modem, String user, String password, String phone);
            [DllImport("cndialup2.dll", EntryPoint = "createEntryNative")]
            public static extern int createEntryNative(String entry, String areaCode, String deviceName, String deviceType, String localPhoneNumber, byte ipa, byte ipb, byte ipc, byte ipd, byte dna, byte dnb, byte dnc, byte dnd, byte dnAlta, byte dnAltb, byte dnAltc, byte dnAltd, uint countryID, int useCountryAndAreaCodes, int swCompression, int specificIPAddr, int specificNameServers, int remoteDefaultGateWay, int previewUserPw, int previewPhoneNumber, int showDialingProgress, int showNotification, int customEncryption, int requirePAP, int requireCHAP, int requireMsCHAP2, int usePresharedKey, uint encryptionType, string presharedKey, uint vpnStrategy, uint idleTimeout, string user, string password, String subEntries, int subEntriesSize);
            [DllImport("cndialup2.dll", EntryPoint = "getEntryPropertiesNative")]
            public static extern int getEntryPropertiesNative(StringBuilder entry, StringBuilder areaCode, StringBuilder deviceName, StringBuilder deviceType,
                StringBuilder localPhoneNumber, ref byte ipa, ref byte ipb, ref byte ipc, ref byte ipd, ref byte dna, ref byte dnb, ref byte dnc, ref byte dnd,
                ref byte dnAlta, ref byte dnAltb, ref byte dnAltc, ref byte dnAltd, ref uint countryID, ref int useCountryAndAreaCodes, ref int swCompression,
                ref int specificIPAddr, ref int specificNameServers, ref int remoteDefaultGateWay, ref int previewUserPw, ref int previewPhoneNumber,
                ref int showDialingProgress, ref int showNotification, ref int customEncryption, ref int requirePAP, ref int requireCHAP, ref int requireMsCHAP2,
                ref int usePresharedKey, ref uint encryptionType, ref uint vpnStrategy, ref uint idleTimeout, StringBuilder subEntries, int subEntriesSize);
            [DllImport("cndialup2.dll", EntryPoint = "createEntryDialogNative")]
            public static extern int createEntryDialogNative();
            [DllImport("cndialup2.dll", EntryPoint = "showEditEntryDialogNative")]
            public static extern int showEditEntryDialogNative(String entry);
            [DllImport("cndialup2.dll", EntryPoint = "renameEntryNative")]
            public static extern int renameEntryNative(String oldEntry, String newEntry);
            [DllImport("cndialup2.dll", EntryPoint = "deleteEntryNative")]
            public static extern int deleteEntryNative(String entry);
            [DllImport("cndialup2.dll", EntryPoint = "rasDialNative")]
            public static extern int rasDialNative(String entry, ref uint hRasConn, ref ulong rasDialParams);
            [DllImport("cndialup2.dll", EntryPoint = "rasDialUPNative")]
            public static extern int rasDialUPNative(String entry, ref uint hRasConn, ref ulong rasDialParams, String user, String password);
            [DllImport("cndialup2.dll", EntryPoint = "pushConnNative")]
            public static extern void pushConnNative(uint hRasConn, ref ulong rasDialParams);
            [DllImport("cndialup2.dll", EntryPoint = "popConnStateNative")]
            public static extern void popConnStateNative(uint hRasConn, ref uint rascs, ref uint dwError);
            [DllImport("cndialup2.dll", EntryPoint = "eraseConnectionNative")]
            public static extern void eraseConnectionNative(uint hRasConn);
            [DllImport("cndialup2.dll", EntryPoint = "getDialingStateNative")]
            public static extern int getDialingStateNative(int state);
            [DllImport("cndialup2.dll", EntryPoint = "getServerPppIpNative")]
            public static extern void getServerPppIpNative(StringBuilder str, int strSize, StringBuilder entry);
            [DllImport("cndialup2.dll", EntryPoint = "getClientPppIpNative")]
            public static extern void getClientPppIpNative(StringBuilder str, int strSize, StringBuilder entry);
            [DllImport("cndialup2.dll", EntryPoint = "getConnectionDurationNative")]
            public static extern uint getConnectionDurationNative(StringBuilder entry);
            [DllImport("cndialup2.dll", EntryPoint = "getConnectionBytesTransmittedNative")]
            public static extern uint getConnectionBytesTransmittedNative(StringBuilder entry);
            [DllImport("cndialup2.dll", EntryPoint = "getConnectionBytesReceivedNative")]
            public static extern uint getConnectionBytesReceivedNative(StringBuilder entry);
            [DllImport("cndialup2.dll", EntryPoint = "getConnectionSpeedNative")]
            public static extern uint getConnectionSpeedNative(StringBuilder entry);
            [DllImport("cndialup2.dll", EntryPoint = "isInternetConnectedNative")]
            public static extern int isInternetConnectedNative();
        }
		
		/// <summary>
		/// Upper bound on the dial loop's tick counter, in milliseconds of accumulated sleep. With
		/// SLEEP_TIME 100 the default lets ticks 0 through 120000 poll, which is 1201 polls, and
		/// the timeout fires on the next pass at 120100. Time spent inside the native calls is not
		/// counted, so real elapsed time can be longer.
		/// </summary>
		private long dialTimeOut=120000;
		/// <summary>
		/// Passed unchanged to hangUpNative by hangUp, including the hang-ups dialAsync makes after
		/// a failed dial or a timeout.
		/// </summary>
		private int hangUpTimeOut=10000;

        /// <summary>
        /// Callback for dialing events. It may be null, in which case noti drops every event.
        /// </summary>
        private Notify notify = null;


        /// <summary>
        /// dialAsyncProcess callers learn the outcome of a dial only through this notifier, because
        /// the worker thread discards dialAsync's return value.
        /// </summary>
        public CSDial(Notify notifier)
        {
            notify = notifier;
        }

        /// <summary>
        /// Static, so it can be used without an instance. It maps each Ras_* code and ERROR_STATE
        /// to display text; any other value, including 24, which has no constant, falls to the
        /// default text.
        /// </summary>
        public static String getStateString(int state)
        {
            switch (state)
            {
                case Ras_OpenPort: return "Opening port";
                case Ras_PortOpened: return "Port opened";
                case Ras_ConnectDevice: return "Connecting device";
                case Ras_DeviceConnected: return "Device connected";
                case Ras_AllDevicesConnected: return "All devices connected";
                case Ras_Authenticate: return "Start authenticating";
                case Ras_AuthNotify: return "Authentication: notify";
                case Ras_AuthRetry: return "Authentication: retry";
                case Ras_AuthCallback: return "Authentication: callback";
                case Ras_AuthChangePassword: return "Authentication: change password";
                case Ras_AuthProject: return "Authentication: projecting";
                case Ras_AuthLinkSpeed: return "Authentication: link speed";
                case Ras_AuthAck: return "Authentication: acknowledge";
                case Ras_ReAuthenticate: return "Authentication: reauthenticate";
                case Ras_Authenticated: return "Authenticated";
                case Ras_PrepareForCallback: return "Preparing for callback";
                case Ras_WaitForModemReset: return "Waiting for modem reset";
                case Ras_WaitForCallback: return "Waiting for callback";
                case Ras_Projected: return "Projected";
                case Ras_StartAuthentication: return "Start authentication";
                case Ras_CallbackComplete: return "Callback complete";
                case Ras_LogonNetwork: return "Logging on network";
                case Ras_SubEntryConnected: return "Subentry connected";
                case Ras_SubEntryDisconnected: return "Subentry disconnected";
                case Ras_RetryAuthentication: return "Retry Authentication";
                case Ras_CallbackSetByCaller: return "Callback set by caller";
                case Ras_PasswordExpired: return "Password expired";
                case Ras_Connected: return "Connected";
                case Ras_Disconnected: return "Disconnected";
                case ERROR_STATE: return "Error";
				default: return "Unknown state";
            }
        }


        /// <summary>
        /// Returns at once and dials on a new thread. That thread is a foreground thread by
        /// default, so it keeps the process alive until the poll loop ends. Notify is invoked on
        /// that thread, not on the caller's, so UI handlers must marshal back themselves.
        /// </summary>
        public void dialAsyncProcess(String entry)
        {
            DialProc dialProc = new DialProc(this, entry);

            Thread thread = new Thread(new ThreadStart(dialProc.dialAsyncProc));
            thread.Start();
        }

        /// <summary>
        /// Same as the single-argument form, but dials with the given credentials through
        /// dialAsync's three-argument overload.
        /// </summary>
        public void dialAsyncProcess(String entry, String user, String password)
        {
            DialProc dialProc = new DialProc(this, entry, user, password);

            Thread thread = new Thread(new ThreadStart(dialProc.dialAsyncProc2));
            thread.Start();
        }

        /// <summary>
        /// Splits str at every occurrence of the whole delim sequence. Null or empty input gives
        /// null, and an empty delim gives a one-element array. Adjacent delimiters yield an empty
        /// token between them, while a delimiter at the very end adds no trailing empty token,
        /// because the loop stops once the remainder is empty. Example with delim "#": "a##b#"
        /// gives "a", "", "b".
        /// </summary>
        private String[] mySplit(String str, String delim)
        {
            if (str == null || str.Length == 0)
                return null;

            if (delim == null || delim.Length == 0)
            {
                String[] theAr = new String[1];
                theAr[0] = str;
                return theAr;
            }

            ArrayList arl = new ArrayList();
            int endOfToken;
            int endOfDelim;
            while (true)
            {
                endOfToken = str.IndexOf(delim);
                // The condition searches again instead of testing endOfToken, but both searches
                // run on the same string, so the substring calls below use a valid index.
                if (str != null && str.Length > 0 && str.IndexOf(delim) >= 0)
                {
                    arl.Add(str.Substring(0, endOfToken));
                    endOfDelim = endOfToken + delim.Length;
                    // Keeps only the text after the delimiter; the next pass searches this
                    // remainder from its start.
                    str = str.Substring(endOfDelim, str.Length - endOfDelim);
                }
                else if (str != null && str.Length > 0)
                {
                    arl.Add(str);
                    break;
                }
                else
                {
                    break;
                }
            }


            if (arl.Count <= 0)
            {
                return null;
            }

            // Copies the ArrayList into a typed array, keeping insertion order.
            String[] tokens = new String[arl.Count];

            int iTmp = 0;
            IEnumerator myEnumerator = arl.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                tokens[iTmp++] = (String)myEnumerator.Current;

            }

            return tokens;
        }

        /// <summary>
        /// Three outcomes: null when the native call returns zero, an empty array when it succeeds
        /// with an empty string, and otherwise the DELIM-separated entry names. entryExists,
        /// setEntryProperties, getEntryProperties and both dial methods depend on this list.
        /// </summary>
        public String[] getEntries()
        {
            try
            {
                StringBuilder strBuf = new StringBuilder(BUF_SIZE);
                int ret;
                // On NT the real major version is passed; any other platform gets -1.
                if (osInfo.Platform == PlatformID.Win32NT)
                    ret = getEntriesNative(strBuf, BUF_SIZE, osInfo.Version.Major);
                else
                    ret = getEntriesNative(strBuf, BUF_SIZE, -1);
                
                if (ret == 0)
                {
                    return null;
                }

                String str = strBuf.ToString();

				if (str==null || str.Length==0)
				{
					return new String[0];
				}

                String[] entries = mySplit(str, DELIM);

                return entries;
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when the native call writes nothing, because mySplit
        /// maps an empty string to null.
        /// </summary>
        public String[] getModemDeviceNames()
        {
            try
            {
                StringBuilder strBuf = new StringBuilder(BUF_SIZE);
                getModemDeviceNamesNative(strBuf, BUF_SIZE);
                String[] names = mySplit(strBuf.ToString(), DELIM);

                return names;
            }
            catch
            {

                throw;
            }
        }
		
		/// <summary>
		/// filterType passes straight to native code. As with getModemDeviceNames, an empty result
		/// comes back as null.
		/// </summary>
		public String[] getDeviceNames(String filterType)
		{
			try
			{
				StringBuilder strBuf=new StringBuilder(BUF_SIZE);
				getDeviceNamesNative(strBuf, BUF_SIZE, filterType);
				String[] names=mySplit(strBuf.ToString(), DELIM);
				return names;
			}
			catch
			{
				throw;
			}
		}

		
		/// <summary>
		/// Takes the instance lock, which dialAsync also holds while it calls Notify, so this query
		/// waits for a running notification handler on the same instance. A zero native return
		/// gives null; success with no names gives an empty array.
		/// </summary>
		public String[] getActiveConns()
		{
			lock(this)
			{
				try
				{
					StringBuilder strBuf=new StringBuilder(BUF_SIZE);
					int ret=getActiveConnsNative(strBuf, BUF_SIZE);
					
					if (ret==0)
						return null;
					
					String[] names=mySplit(strBuf.ToString(), DELIM);
					if (names==null || names.Length==0)
					{
						return new String[0];
					}
					else
					{
						return names;
					}
				}
				catch
				{

					throw;
				}
			}
		}

        /// <summary>
        /// Takes the same instance lock. There is no failure code here, so the result is never
        /// null: an empty list comes back as an empty array.
        /// </summary>
        public String[] getDialingConns()
        {
            lock (this)
            {

                try
                {
                    StringBuilder strBuf = new StringBuilder(BUF_SIZE);
                    getDialingConnsNative(strBuf, BUF_SIZE);
                    String[] names = mySplit(strBuf.ToString(), DELIM);

                    if (names == null || names.Length == 0)
                    {
                        return new String[0];
                    }

                    return names;
                }
                catch
                {

                    throw;
                }
            }
        }

        /// <summary>
        /// True only when the native call returns exactly 1. Any other value, TRIAL_ERR included
        /// after its message box, gives false.
        /// </summary>
        public bool hangUp(String entry)
        {
			try
			{
                int ret = hangUpNative(entry, hangUpTimeOut);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret==1;
			}
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Static, so it needs no instance. Code 0 returns an empty string without calling native
        /// code; other codes, such as the error argument of an ERROR_STATE notification, are turned
        /// into text by the library.
        /// </summary>
        public static String getErrorMessage(int error_code)
        {
            try
            {
                if (error_code == 0) return "";

                StringBuilder strBuf = new StringBuilder(BUF_SIZE);
                getErrorMessageNative(error_code, strBuf, BUF_SIZE);

                return strBuf.ToString();
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Three outcomes from the text the native call writes: the exact no-default marker becomes
        /// an empty string, any other text starting with a backslash and a hash becomes null, and
        /// anything else is returned as the entry name.
        /// </summary>
        public String getDefaultEntry()
        {
            try
            {
                StringBuilder strBuf = new StringBuilder(BUF_SIZE);
                getDefaultEntryNative(strBuf, BUF_SIZE);

                if (strBuf.ToString().Equals("\\#no default entries#\\"))
                {
                    return "";
                }
                else if (strBuf.ToString().StartsWith("\\#"))
                {
                    return null;
                }

                return strBuf.ToString();
            }
            catch
            {
                throw;
            }
        }
	
		/// <summary>
		/// A name that fails isAllowed gives -1 before any native call. Otherwise the native result
		/// is returned unchanged, TRIAL_ERR included after its message box.
		/// </summary>
		public int createModemEntry(String entry, String modem, String user, String password, String phone)
		{
			if(!isAllowed(entry))
				return -1;

			try
			{
				int ret=createModemEntryNative(entry, modem, user, password, phone);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Credentials are passed as null, so only the preshared key reaches native code.
		/// </summary>
		public int createEntry(String entry, CSEntryProperties properties, String presharedKey)
		{
			return createEntry(entry, properties, null, null, presharedKey);
		}


		/// <summary>
		/// The preshared key is passed as null. The five-argument setEntryProperties is the public
		/// path that sends credentials and key together.
		/// </summary>
		public int createEntry(String entry, CSEntryProperties properties, String user, String password)
		{
			return createEntry(entry, properties, user, password, null);
		}

		/// <summary>
		/// Shared by both public createEntry overloads and both setEntryProperties forms. It
		/// flattens properties into createEntryNative's argument list, returns -1 for a name
		/// isAllowed rejects, and otherwise returns the native result.
		/// </summary>
		private int createEntry(String entry, CSEntryProperties properties, String user, String password, String presharedKey)
		{
			if(!isAllowed(entry))
				return -1;

			try
			{
				byte ipa, ipb, ipc, ipd;
				String ip=properties.getIpAddress();
				if(ip!=null && ip.Length!=0)
				{
					String[] ipTokens=ip.Split('.');
					ipa=Convert.ToByte(ipTokens[0]);
					ipb=Convert.ToByte(ipTokens[1]);
					ipc=Convert.ToByte(ipTokens[2]);
					ipd=Convert.ToByte(ipTokens[3]);
				}
				else
				{
					ipa=ipb=ipc=ipd=0;
				}

				byte dna, dnb, dnc, dnd;
				// Same parsing, exceptions and zero default as the IP address, applied to the
				// primary name server.
				String dnsAddr=properties.getIpAddressDns();
				if(dnsAddr!=null && dnsAddr.Length!=0)
				{
					String[] dnsTokens=dnsAddr.Split('.');
					dna=Convert.ToByte(dnsTokens[0]);
					dnb=Convert.ToByte(dnsTokens[1]);
					dnc=Convert.ToByte(dnsTokens[2]);
					dnd=Convert.ToByte(dnsTokens[3]);
				}
				else
				{
					dna=dnb=dnc=dnd=0;
				}

				byte dnaAlt, dnbAlt, dncAlt, dndAlt;
				// Same again for the alternate name server.
				String dnsAddrAlt=properties.getIpAddressDnsAlt();
				if(dnsAddrAlt!=null && dnsAddrAlt.Length!=0)
				{
					String[] dnsTokensAlt=dnsAddrAlt.Split('.');
					dnaAlt=Convert.ToByte(dnsTokensAlt[0]);
					dnbAlt=Convert.ToByte(dnsTokensAlt[1]);
					dncAlt=Convert.ToByte(dnsTokensAlt[2]);
					dndAlt=Convert.ToByte(dnsTokensAlt[3]);
				}
				else
				{
					dnaAlt=dnbAlt=dncAlt=dndAlt=0;
				}

				// Each subentry becomes three fields in the order device name, device type, phone
				// number. The fields are joined by DELIM, with DELIM between subentries and none
				// at the end, so n subentries give 3n tokens for getEntryProperties to regroup.
				// Example: two subentries where the second has no phone number give name1, type1,
				// phone1, name2, type2, NULL_STRING.
				String subEntriesTmp="";
				if(properties.subEntries!=null && properties.subEntries.Length>0)
				{
					for(int iTmp=0;iTmp<properties.subEntries.Length;iTmp++)
					{
						// A null array slot still emits three NULL_STRING fields, which keeps the
						// token count a multiple of three.
						if(properties.subEntries[iTmp]==null)
						{
							subEntriesTmp+=NULL_STRING+DELIM+NULL_STRING+DELIM+NULL_STRING;
						}
						else
						{
							String str1=(properties.subEntries[iTmp].deviceName==null || properties.subEntries[iTmp].deviceName.Length==0)?NULL_STRING:properties.subEntries[iTmp].deviceName;
							String str2=(properties.subEntries[iTmp].deviceType==null || properties.subEntries[iTmp].deviceType.Length==0)?NULL_STRING:properties.subEntries[iTmp].deviceType;
							String str3=(properties.subEntries[iTmp].localPhoneNumber==null || properties.subEntries[iTmp].localPhoneNumber.Length==0)?NULL_STRING:properties.subEntries[iTmp].localPhoneNumber;

							subEntriesTmp+=str1+DELIM+str2+DELIM+str3;
						}

						if(iTmp<properties.subEntries.Length-1)
						{
							subEntriesTmp+=DELIM;
						}
					}
				}

				// An empty key is sent as null, the same as no key at all.
				if(presharedKey!=null && presharedKey.Length==0)
				{
					presharedKey=null;
				}


				// Booleans go over as 0 or 1 through Convert.ToInt32. Country ID and VPN strategy
				// are cast from int to uint without a check, so a negative value wraps to a large
				// unsigned number.
				int ret = createEntryNative(entry, properties.getAreaCode(), properties.getDeviceName(), properties.getDeviceType(),
					properties.getLocalPhoneNumber(), ipa, ipb, ipc, ipd, dna, dnb, dnc, dnd, dnaAlt, dnbAlt, dncAlt, dndAlt,
					(uint)properties.getCountryID(), Convert.ToInt32(properties.getUseCountryAndAreaCodes()), Convert.ToInt32(properties.getSwCompression()),
					Convert.ToInt32(properties.getSpecificIPAddr()), Convert.ToInt32(properties.getSpecificNameServers()), Convert.ToInt32(properties.getRemoteDefaultGateway()),
					Convert.ToInt32(properties.getPreviewUserPw()), Convert.ToInt32(properties.getPreviewPhoneNumber()), Convert.ToInt32(properties.getShowDialingProgress()),
					Convert.ToInt32(properties.getShowNotification()), Convert.ToInt32(properties.getCustomEncryption()), Convert.ToInt32(properties.getRequirePAP()),
					Convert.ToInt32(properties.getRequireCHAP()), Convert.ToInt32(properties.getRequireMsCHAP2()), Convert.ToInt32(properties.getUsePresharedKey()),
					properties.getEncryptionType(), presharedKey, (uint)properties.getVpnStrategy(), properties.getIdleTimeout(), user, password, 
					subEntriesTmp, subEntriesTmp.Length);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret;
			}
			catch
			{
				throw;
			}

		}


		/// <summary>
		/// Overwrites an existing entry by sending its properties through the private createEntry
		/// with no credentials or key. It returns -1 for a disallowed name and -3 when getEntries
		/// does not list the entry; both checks run before any native call.
		/// </summary>
		public int setEntryProperties(String entry, CSEntryProperties properties)
		{
			if(!isAllowed(entry))
				return -1;

			if(!entryExists(entry))
				return -3;
				
			try
			{
				int ret=createEntry(entry, properties, null, null, null);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Same checks and return codes as the two-argument form, but the credentials and preshared
		/// key are passed on together.
		/// </summary>
		public int setEntryProperties(String entry, CSEntryProperties properties, String user, String password, String presharedKey)
		{
			if(!isAllowed(entry))
				return -1;

			if(!entryExists(entry))
				return -3;

			try
			{
				int ret=createEntry(entry, properties, user, password, presharedKey);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Returns null when the entry is not listed or when the native call returns nonzero;
		/// TRIAL_ERR shows its message box and then also yields null. Every scalar starts at zero,
		/// so an output the native call leaves untouched reads as zero or false.
		/// </summary>
		public CSEntryProperties getEntryProperties(String entry)
		{
			if(!entryExists(entry))
			{
				return null;
			}

			CSEntryProperties csep=new CSEntryProperties();
			byte ipa=0, ipb=0, ipc=0, ipd=0, dna=0, dnb=0, dnc=0, dnd=0, dnAlta=0, dnAltb=0, dnAltc=0, dnAltd=0;
			int useCountryAndAreaCodes=0, swCompression=0, specificIPAddr=0, specificNameServers=0, remoteDefaultGateWay=0, 
				previewUserPw=0, previewPhoneNumber=0, showDialingProgress=0, showNotification=0, customEncryption = 0, 
				requirePAP=0, requireCHAP=0, requireMsCHAP2=0, usePresharedKey=0;
			uint countryID=0, vpnStrategy=0, idleTimeout=0, encryptionType=0;
			// The entry name travels in a StringBuilder because the native signature takes one.
			// The four text outputs get 200 characters of room and the subentries get BUF_SIZE.
			StringBuilder strbufEntry=new StringBuilder(entry);
			StringBuilder strbufAreaCode=new StringBuilder(200);
			StringBuilder strbufDeviceName=new StringBuilder(200);
			StringBuilder strbufDeviceType=new StringBuilder(200);
			StringBuilder strbufLocalPhoneNumber=new StringBuilder(200);
			StringBuilder strbufSubEntries=new StringBuilder(BUF_SIZE);

			try
			{	
				int ret=getEntryPropertiesNative(strbufEntry, strbufAreaCode, strbufDeviceName, strbufDeviceType,
					strbufLocalPhoneNumber, ref ipa, ref ipb, ref ipc, ref ipd, ref dna, ref dnb, ref dnc, ref dnd,
					ref dnAlta, ref dnAltb, ref dnAltc, ref dnAltd, ref countryID, ref useCountryAndAreaCodes, 
					ref swCompression, ref specificIPAddr, ref specificNameServers, ref remoteDefaultGateWay, 
					ref previewUserPw, ref previewPhoneNumber, ref showDialingProgress, ref showNotification, ref customEncryption,
					ref requirePAP, ref requireCHAP, ref requireMsCHAP2, ref usePresharedKey, ref encryptionType,
					ref vpnStrategy, ref idleTimeout, strbufSubEntries, BUF_SIZE);

				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);

				if(ret!=0)
				{
					return null;
				}

				csep.areaCode=strbufAreaCode.ToString();
				csep.deviceName=strbufDeviceName.ToString();
				csep.deviceType=strbufDeviceType.ToString();
				csep.localPhoneNumber=strbufLocalPhoneNumber.ToString();		
				csep.ipAddress=""+ipa+"."+ipb+"."+ipc+"."+ipd;
				csep.ipaddrDns=""+dna+"."+dnb+"."+dnc+"."+dnd;
				csep.ipaddrDnsAlt=""+dnAlta+"."+dnAltb+"."+dnAltc+"."+dnAltd;
				
				// Cast back from uint, so a value above int.MaxValue becomes negative.
				csep.countryID=(int)countryID;
				// Any nonzero flag from native code becomes true.
				csep.useCountryAndAreaCodes=Convert.ToBoolean(useCountryAndAreaCodes);
				csep.swCompression=Convert.ToBoolean(swCompression);
				csep.specificIPAddr=Convert.ToBoolean(specificIPAddr);
				csep.specificNameServers=Convert.ToBoolean(specificNameServers);
				csep.remoteDefaultGateway=Convert.ToBoolean(remoteDefaultGateWay);
				csep.previewUserPw=Convert.ToBoolean(previewUserPw);
				csep.previewPhoneNumber=Convert.ToBoolean(previewPhoneNumber);
				csep.showNotification=Convert.ToBoolean(showNotification);
				csep.showDialingProgress=Convert.ToBoolean(showDialingProgress);
				csep.customEncryption=Convert.ToBoolean(customEncryption);
				csep.requirePAP=Convert.ToBoolean(requirePAP);
				csep.requireCHAP=Convert.ToBoolean(requireCHAP);							
				csep.requireMsCHAP2=Convert.ToBoolean(requireMsCHAP2);							
				csep.usePresharedKey=Convert.ToBoolean(usePresharedKey);							
				csep.encryptionType=encryptionType;
				csep.vpnStrategy=(int)vpnStrategy;
				csep.idleTimeout=idleTimeout;

				String[] subEntriesTmp=mySplit(strbufSubEntries.ToString(), DELIM);
				// Subentries are rebuilt only when the field count is a positive multiple of
				// three. Otherwise csep.subEntries keeps its default. NULL_STRING maps back to
				// null in every field.
				if(subEntriesTmp!=null && subEntriesTmp.Length/3>0 && subEntriesTmp.Length%3==0)
				{
					int len=subEntriesTmp.Length/3;
					csep.subEntries=new CSSubEntryProperties[len];
					for(int iTmp=0;iTmp<len;iTmp++)
					{
						csep.subEntries[iTmp]=new CSSubEntryProperties();
						// Tokens are read in groups of three: index 3i is the device name, 3i+1
						// the type and 3i+2 the phone number. With six tokens, the second subentry
						// uses indexes 3, 4 and 5.
						csep.subEntries[iTmp].deviceName=subEntriesTmp[iTmp*3].CompareTo(NULL_STRING)==0?null:subEntriesTmp[iTmp*3];
						csep.subEntries[iTmp].deviceType=subEntriesTmp[iTmp*3+1].CompareTo(NULL_STRING)==0?null:subEntriesTmp[iTmp*3+1];
						csep.subEntries[iTmp].localPhoneNumber=subEntriesTmp[iTmp*3+2].CompareTo(NULL_STRING)==0?null:subEntriesTmp[iTmp*3+2];
					}
				}


				return csep;
			}
			catch
			{
				throw;
			}

		}



		/// <summary>
		/// True only when the native dialog call returns exactly 1.
		/// </summary>
		public bool showCreateEntryDialog()
		{
			try
			{
				int ret=createEntryDialogNative();
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret==1;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The native result is discarded apart from the TRIAL_ERR message box.
		/// </summary>
		public void showEditEntryDialog(String entry)
		{
			try
			{
				int ret=showEditEntryDialogNative(entry);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Name check used by createModemEntry, createEntry, setEntryProperties and renameEntry.
		/// Null or empty fails, and so does any name containing one of the nine listed characters,
		/// each tested as a substring; for example "dial/up" fails on the slash.
		/// </summary>
		private static bool isAllowed(String entry)
		{
			if(entry==null || entry.Length==0)
				return false;

			String[] unallowed={"\\", "/", ":", "*", "?", "\"", "<", ">", "|"};

			for(int iTmp=0;iTmp<unallowed.Length;iTmp++)
			{
				if(entry.IndexOf(unallowed[iTmp])>=0)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Only the new name is validated, and the old one goes to native code as given. True only
		/// when the native call returns exactly 1.
		/// </summary>
		public bool renameEntry(String oldEntry, String newEntry)
		{
			if(!isAllowed(newEntry))
				return false;

			try
			{
				int ret=renameEntryNative(oldEntry, newEntry);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret==1;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// No name validation or existence check is made here. True only when the native call
		/// returns exactly 1.
		/// </summary>
		public bool deleteEntry(String entry)
		{
			try
			{
				int ret=deleteEntryNative(entry);
				if(ret==TRIAL_ERR)
					System.Windows.Forms.MessageBox.Show(TRIAL_MES);
				return ret==1;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Exact, case-sensitive match against a fresh native listing on each call. A failed
		/// listing, which arrives as null, or a null entry gives false.
		/// </summary>
		public bool entryExists(String entry)
		{
			try
			{
				String[] entries=getEntries();
				
				if(entries!=null)
				{
					foreach(String str in entries)
					{
						if(str.Equals(entry))
							return true;
					}
				}

				return false;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Same exact match against getActiveConns, which takes the instance lock.
		/// </summary>
		public bool entryIsActive(String entry)
		{
			try
			{
				String[] entries=getActiveConns();
				
				if(entries!=null)
				{
					foreach(String str in entries)
					{
						if(str.Equals(entry))
							return true;
					}
				}

				return false;
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Same exact match against getDialingConns, which takes the instance lock.
		/// </summary>
		public bool entryIsDialing(String entry)
		{
			try
			{
				String[] entries=getDialingConns();
				
				if(entries!=null)
				{
					foreach(String str in entries)
					{
						if(str.Equals(entry))
							return true;
					}
				}

				return false;
			}
			catch
			{
				throw;
			}
		}

        /// <summary>
        /// All dial events pass through here. dialAsync calls it inside lock(this), so
        /// notifications from one instance never run at the same time as each other or as the
        /// connection-list queries.
        /// </summary>
        private void noti(String entry, int state, uint error)
        {
            if (notify != null)
            {
                notify(entry, state, error);
            }
        }


		/// <summary>
		/// Blocks the calling thread until the entry connects, fails or times out. It returns false
		/// at once for an unlisted entry or one already dialing, and true at once, without dialing,
		/// if the entry is already active. After a successful dial it polls every SLEEP_TIME ms and
		/// hands each state to Notify. A nonzero error or the timeout hangs up and returns false,
		/// and RASCS_Connected returns true.
		/// </summary>
		public bool dialAsync(String entry)
		{
            try
            {
                if (!entryExists(entry) || entryIsDialing(entry))
                {
                    return false;
                }

                if (entryIsActive(entry))
                {
                    return true;
                }


                // Both outputs of the dial call start at zero. The dial fills rdp, and rdp is then
                // handed by reference to pushConnNative.
                uint hRasConn = 0;
                UInt64 rdp = 0;

                int ret = rasDialNative(entry, ref hRasConn, ref rdp);
                // TRIAL_ERR returns false with no notification and no hang-up.
                if (ret == TRIAL_ERR)
                {
                    System.Windows.Forms.MessageBox.Show(TRIAL_MES);
                    return false;
                }

                // Any other nonzero code is reported as ERROR_STATE with the code as the error,
                // then hangUp is called. eraseConnectionNative is not called on this path because
                // pushConnNative has not run yet.
                if (ret != 0)
                {
                    lock (this)
                    {
                        // Notify runs under the instance lock, so a slow handler delays
                        // getActiveConns and getDialingConns callers on this instance until it
                        // returns.
                        noti(entry, ERROR_STATE, (uint)ret);
                    }
                    hangUp(entry);
                    return false;
                }

                // Must run before the loop: popConnStateNative is then polled with this handle,
                // and each exit from the loop calls eraseConnectionNative on it.
                pushConnNative(hRasConn, ref rdp);

                // tickCounter grows by SLEEP_TIME per pass, so it counts sleep time only.
                for (long tickCounter = 0; true; tickCounter += SLEEP_TIME)
                {

                    // Checked before polling. With dialTimeOut 0 the first pass still polls,
                    // because 0 is not greater than 0, and the second pass times out; a negative
                    // value times out on the first pass. The error argument here is ret, which is
                    // always zero on this path.
                    if (tickCounter > dialTimeOut)
                    {
                        lock (this)
                        {
                            noti(entry, DIAL_TIME_OUT, (uint)ret);
                        }
                        hangUp(entry);
                        eraseConnectionNative(hRasConn);
                        return false;
                    }

                    UInt32 rascs = 0;
                    UInt32 dwError = 0;
                    // Both outputs are reset to zero on each pass before the native call writes
                    // the current state and error into them.
                    popConnStateNative(hRasConn, ref rascs, ref dwError);
                    if (rascs != NULL_STATE)
                    {
                        // Notify receives the translated state, but the success test below uses
                        // the raw value.
                        int state = getDialingStateNative((int)rascs);
                        lock (this)
                        {
                            noti(entry, state, dwError);
                        }
                        // The error check comes first, so a nonzero error ends the dial with false
                        // even when the same state is RASCS_Connected.
                        if (dwError != 0)
                        {
                            hangUp(entry);
                            eraseConnectionNative(hRasConn);
							return false;
                        }
                        // Only eraseConnectionNative runs here; hangUp is not called on success.
                        if (rascs == RASCS_Connected)
                        {
                            eraseConnectionNative(hRasConn);
                            return true;
                        }
                    }

                    // Reached only when this pass neither ended the dial nor timed out.
                    Thread.Sleep(SLEEP_TIME);
                }
            }
            catch
            {
                throw;
            }
		}


		/// <summary>
		/// Same flow and return rules as the one-argument overload, but it dials with explicit
		/// credentials through rasDialUPNative and writes progress lines to the console.
		/// </summary>
		public bool dialAsync(String entry, String user, String password)
		{
            try
            {
                if (!entryExists(entry) || entryIsDialing(entry))
                {
                    return false;
                }

                if (entryIsActive(entry))
                {
                    return true;
                }

                uint hRasConn = 0;
                UInt64 rdp = 0;

                // The entry checks above go by name only; the credentials reach native code only
                // through this call.
                int ret = rasDialUPNative(entry, ref hRasConn, ref rdp, user, password);
                if (ret == TRIAL_ERR)
                {
                    System.Windows.Forms.MessageBox.Show(TRIAL_MES);
                    return false;
                }

                if (ret != 0)
                {
                    lock (this)
                    {
                        noti(entry, ERROR_STATE, (uint)ret);
                    }
                    Console.WriteLine("hangUp(entry); ret=" + ret);
                    hangUp(entry);
                    return false;
                }

                pushConnNative(hRasConn, ref rdp);

                for (long tickCounter = 0; true; tickCounter += SLEEP_TIME)
                {
                    // Writes one console line per pass, about ten a second while dialing.
                    Console.WriteLine("tickCounter=" + tickCounter + "; dialTimeOut=" + dialTimeOut);
                    // Same timeout rule as the other overload: ticks up to dialTimeOut poll, and
                    // the first larger tick times out.
                    if (tickCounter > dialTimeOut)
                    {
                        lock (this)
                        {
                            noti(entry, DIAL_TIME_OUT, (uint)ret);
                        }
                        Console.WriteLine("timeout hangUp(entry)");
                        hangUp(entry);
                        eraseConnectionNative(hRasConn);
                        return false;
                    }

                    UInt32 rascs = 0;
                    UInt32 dwError = 0;
                    popConnStateNative(hRasConn, ref rascs, ref dwError);
                    if (rascs != NULL_STATE)
                    {
                        int state = getDialingStateNative((int)rascs);
                        Console.WriteLine("state=" + state);
                        lock (this)
                        {
                            noti(entry, state, dwError);
                        }
                        // As in the other overload, the error check runs before the success test.
                        if (dwError != 0)
                        {
                            Console.WriteLine("hangUp(entry)");
                            hangUp(entry);
                            eraseConnectionNative(hRasConn);
							return false;
                        }
                        if (rascs == RASCS_Connected)
                        {
                            eraseConnectionNative(hRasConn);
                            return true;
                        }
                    }

                    Thread.Sleep(SLEEP_TIME);
                }
            }
            catch
            {
                throw;
            }
		}

		/// <summary>
		/// dialTimeOut is per instance and is read on every pass of the dial loop.
		/// </summary>
		public long getDialTimeOut()
		{
			return dialTimeOut;
		}

		/// <summary>
		/// There is no validation: zero or a negative value makes the next dial time out on its
		/// second or first pass, as traced in dialAsync.
		/// </summary>
		public void setDialTimeOut(long dto)
		{
			dialTimeOut=dto;
		}

		public int getHangUpTimeOut()
		{
			return hangUpTimeOut;
		}

		/// <summary>
		/// Passed unchanged to hangUpNative on every hangUp call, with no validation.
		/// </summary>
		public void setHangUpTimeOut(int hto)
		{
			hangUpTimeOut=hto;
		}

        /// <summary>
        /// The entry goes in a StringBuilder to match the native signature. The address text comes
        /// back in a BUF_SIZE buffer and is returned as written, possibly empty.
        /// </summary>
        public String getServerPppIp(String entry)
		{
			try
			{
				StringBuilder strbufEntry=new StringBuilder(entry);			
				StringBuilder strbufIp=new StringBuilder(BUF_SIZE);
				getServerPppIpNative(strbufIp, BUF_SIZE, strbufEntry);	
				return strbufIp.ToString();
			}
			catch
			{
				throw;
			}
		}
		
        /// <summary>
        /// Same as getServerPppIp, using the client-side native call.
        /// </summary>
        public String getClientPppIp(String entry)
		{
			try
			{
				StringBuilder strbufEntry=new StringBuilder(entry);			
				StringBuilder strbufIp=new StringBuilder(BUF_SIZE);
				getClientPppIpNative(strbufIp, BUF_SIZE, strbufEntry);	
				return strbufIp.ToString();
			}
			catch
			{
				throw;
			}
		}

        /// <summary>
        /// Widens the native uint to long so that 0xffffffff can become -1; any other value, 0
        /// through 4294967294, is returned unchanged.
        /// </summary>
        public long getConnectionDuration(String entry)
		{
			try
			{
				StringBuilder strbufEntry=new StringBuilder(entry);			
				uint value=getConnectionDurationNative(strbufEntry);	
				if(value.Equals(0xffffffff))
					return -1;
				return value;
			}
			catch
			{
				throw;
			}
		}

        /// <summary>
        /// Same widening and -1 mapping as getConnectionDuration.
        /// </summary>
        public long getConnectionBytesTransmitted(String entry)
		{
			try
			{
				StringBuilder strbufEntry=new StringBuilder(entry);			
				uint value=getConnectionBytesTransmittedNative(strbufEntry);	
				if(value.Equals(0xffffffff))
					return -1;
				return value;
			}
			catch
			{
				throw;
			}
		}

        /// <summary>
        /// Same widening and -1 mapping as getConnectionDuration.
        /// </summary>
        public long getConnectionBytesReceived(String entry)
		{
			try
			{
				StringBuilder strbufEntry=new StringBuilder(entry);			
				uint value=getConnectionBytesReceivedNative(strbufEntry);	
				if(value.Equals(0xffffffff))
					return -1;
				return value;
			}
			catch
			{
				throw;
			}
		}

        /// <summary>
        /// Same widening and -1 mapping as getConnectionDuration.
        /// </summary>
        public long getConnectionSpeed(String entry)
		{
			try
			{
				StringBuilder strbufEntry=new StringBuilder(entry);			
				uint value=getConnectionSpeedNative(strbufEntry);	
				if(value.Equals(0xffffffff))
					return -1;
				return value;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Any nonzero native result is true.
		/// </summary>
		public bool isInternetConnected()
		{
			try
			{
				return Convert.ToBoolean(isInternetConnectedNative());
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Carries the dial arguments into the thread started by dialAsyncProcess, because
		/// ThreadStart takes no parameters; each instance serves one thread.
		/// </summary>
		private class DialProc
		{
			private String entry=null;
			private CSDial csdial=null;
			private String user=null;
			private String password=null;

			public DialProc(CSDial csd, String entr)
			{
				csdial=csd;
				entry=entr;
			}

			public DialProc(CSDial csd, String entr, String user, String password)
			{
				csdial=csd;
				entry=entr;
				this.user=user;
				this.password=password;
			}
			
			public void dialAsyncProc()
			{
				csdial.dialAsync(entry);
			}

			/// <summary>
			/// Uses the credential overload; the stored user and password stay null when the
			/// two-argument constructor was used.
			/// </summary>
			public void dialAsyncProc2()
			{
				csdial.dialAsync(entry, user, password);
			}
		}


		/// <summary>
		/// Private delegate types whose signatures match the extern methods in ElderWindows and
		/// NewerWindows exactly, so that the methods of either class convert to them in the static
		/// constructor.
		/// </summary>
		private delegate int CreateEntryDialogNative();
        private delegate int CreateEntryNative(String entry, String areaCode, String deviceName, String deviceType, String localPhoneNumber, byte ipa, byte ipb, byte ipc, byte ipd, byte dna, byte dnb, byte dnc, byte dnd, byte dnAlta, byte dnAltb, byte dnAltc, byte dnAltd, uint countryID, int useCountryAndAreaCodes, int swCompression, int specificIPAddr, int specificNameServers, int remoteDefaultGateWay, int previewUserPw, int previewPhoneNumber, int showDialingProgress, int showNotification, int customEncryption, int requirePAP, int requireCHAP, int requireMsCHAP2, int usePresharedKey, uint encryptionType, String presharedKey, uint vpnStrategy, uint idleTimeout, String user, String password, String subEntries, int subEntriesSize);
		private delegate int CreateModemEntryNative(String entry, String modem, String user, String password, String phone);
		private delegate int DeleteEntryNative(String entry);
		private delegate void EraseConnectionNative(uint hRasConn);
        private delegate int GetActiveConnsNative(StringBuilder buf, int bufSize);
        private delegate void GetClientPppIpNative(StringBuilder str, int strSize, StringBuilder entry);
        private delegate uint GetConnectionBytesReceivedNative(StringBuilder entry);
        private delegate uint GetConnectionBytesTransmittedNative(StringBuilder entry);
        private delegate uint GetConnectionDurationNative(StringBuilder entry);
        private delegate uint GetConnectionSpeedNative(StringBuilder entry);
        private delegate void GetDefaultEntryNative(StringBuilder str, int strSize);
        private delegate void GetDeviceNamesNative(StringBuilder buf, int bufSize, String filterType);
        private delegate void GetDialingConnsNative(StringBuilder buf, int bufSize);
        private delegate int GetDialingStateNative(int state);
        private delegate int GetEntriesNative(StringBuilder buf, int bufSize, int ntMajorVersion);

        private delegate int GetEntryPropertiesNative(StringBuilder entry, StringBuilder areaCode, StringBuilder deviceName, StringBuilder deviceType,
            StringBuilder localPhoneNumber, ref byte ipa, ref byte ipb, ref byte ipc, ref byte ipd, ref byte dna, ref byte dnb, ref byte dnc, ref byte dnd,
            ref byte dnAlta, ref byte dnAltb, ref byte dnAltc, ref byte dnAltd, ref uint countryID, ref int useCountryAndAreaCodes, ref int swCompression,
            ref int specificIPAddr, ref int specificNameServers, ref int remoteDefaultGateWay, ref int previewUserPw, ref int previewPhoneNumber,
            ref int showDialingProgress, ref int showNotification, ref int customEncryption, ref int requirePAP, ref int requireCHAP, ref int requireMsCHAP2,
            ref int usePresharedKey, ref uint encryptionType, ref uint vpnStrategy, ref uint idleTimeout, StringBuilder subEntries, int subEntriesSize);

        private delegate void GetErrorMessageNative(int error, StringBuilder str, int strSize);
        private delegate void GetModemDeviceNamesNative(StringBuilder buf, int bufSize);
        private delegate void GetServerPppIpNative(StringBuilder str, int strSize, StringBuilder entry);
        private delegate int HangUpNative(String entry, int timeOut);
        private delegate int IsInternetConnectedNative();
        /// <summary>
        /// Public callback type. It receives the entry name, a state code such as Ras_Connected,
        /// ERROR_STATE or DIAL_TIME_OUT, and an error code that is zero when no error is reported.
        /// </summary>
        public delegate void Notify(String entry, int state, uint error);
        private delegate void PopConnStateNative(uint hRasConn, ref uint rascs, ref uint dwError);
        private delegate void PushConnNative(uint hRasConn, ref ulong rasDialParams);
        private delegate int RasDialNative(String entry, ref uint hRasConn, ref ulong rasDialParams);
        private delegate int RasDialUPNative(String entry, ref uint hRasConn, ref ulong rasDialParams, String user, String password);
        private delegate int RenameEntryNative(String oldEntry, String newEntry);
        private delegate int ShowEditEntryDialogNative(String entry);
	
	}
}
