using System;
using System.Windows.Forms;

namespace csdialup
{
    /// <summary>
    /// Plain data holder for one phone-book entry. Every field is public, and each get/set pair
    /// only reads or writes that field, so values set directly and through setters are
    /// interchangeable. No method checks ranges, nulls or how fields depend on each other, so the
    /// caller must keep them consistent.
    /// </summary>
    public class CSEntryProperties
    {
        /// <summary> Classification of the Device is modem </summary>
        public const string Modem_TYPE = "modem";
        /// <summary> Classification of the Device is isdn </summary>
        public const string Isdn_TYPE = "isdn";
        /// <summary> Classification of the Device is x25 </summary>
        public const string X25_TYPE = "x25";
        /// <summary> Classification of the Device is VPN </summary>
        public const string Vpn_TYPE = "vpn";
        /// <summary> Classification of the Device is Pad </summary>
        public const string Pad_TYPE = "pad";
        /// <summary> Generic Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string Generic_TYPE = "GENERIC";
        /// <summary> A Serial Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string Serial_TYPE = "SERIAL";
        /// <summary> A FrameRelay Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string FrameRelay_TYPE = "FRAMERELAY";
        /// <summary> An Atm Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string Atm_TYPE = "ATM";
        /// <summary> A Sonet Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string Sonet_TYPE = "SONET";
        /// <summary> A SW56 Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string SW56_TYPE = "SW56";
        /// <summary> Irda Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string Irda_TYPE = "IRDA";
        /// <summary> Parallel Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string Parallel_TYPE = "PARALLEL";
        /// <summary> PPPoE Device Type, this happens on NT 5 win 95b and higher.</summary>
        public const string PPPoE_TYPE = "pppoe";

        /// <summary> Value means choose tunnel automatically </summary>
        public const int VS_Default = 0;
        /// <summary> Value means VPN over a Pptp tunnel only </summary>
        public const int VS_PptpOnly = 1;
        /// <summary> Value means try VPN over a Pptp tunnel but if that fails try a L2tp tunnel</summary>
        public const int VS_PptpFirst = 2;
        /// <summary> Value means VPN over a L2tp tunnel only</summary>
        public const int VS_L2tpOnly = 3;
        /// <summary> Value means  try VPN over a L2tp tunnel but if that fails try a Pptp tunnel</summary>
        public const int VS_L2tpFirst = 4;

        /// <summary> No idle timeout value</summary>
        public const uint RASIDS_Disabled = 0xffffffff;
        /// <summary> Default value</summary>
        public const int RASIDS_UseGlobalValue = 0;

        /// <summary> No Data encryption desired </summary>
        public const int ET_None = 0;
        /// <summary> Data encryption required </summary>
        public const int ET_Require = 1;
        /// <summary> Data encryption required, with strongest cipher supported</summary>
        public const int ET_RequireMax = 2;
        /// <summary> Data encryption optional </summary>
        public const int ET_Optional = 3;

        // From RASENTRY Struct http://msdn.microsoft.com/library/default.asp?url=/library/en-us/rras/rras/rasentry_str.asp
        /// <summary> The area code component of the phone number. </summary>
        public string areaCode;
        /// <summary> The name of the device, for example, the name of the modem card.
        /// </summary>
        public string deviceName;
        /// <summary> The type of device to use for the connection. </summary>
        /// <note>
        /// The deviceType member cannot be null. It is the caller's responsibility to obtain
        /// the correct device type and name pair for the connection. 
        /// </note> 
        public string deviceType;
        /// <summary> A string containing the optional IP address to use for tunnel creation.
        /// This member is only valid for tunneled connections when the tunnel is
        /// a PPTP or L2TP connection. 
        /// Remember that this parameter must be a string, not a type.
        /// </summary>
        public string ipAddress;
        /// <summary> An IP address of the preferred DNS server for the entry. 
        /// For example, "192.0.2.1". 
        /// An empty string, "", indicates this field is NULL. 
        /// </summary>
        public string ipaddrDns;
        /// <summary> An IP address of the alternate DNS server for the entry. 
        /// For example, "192.0.2.1". 
        /// An empty string, "", indicates this field is NULL. 
        /// </summary>
        public string ipaddrDnsAlt;
        /// <summary> The local component of the phone number. It is the caller's responsibility 
        /// to normalize this number into its canonical form. 
        /// </summary>
        public string localPhoneNumber;
        /// <summary> The code for the country or geographical region. 
        /// This member determines the current tapi location's country code 
        /// and is used to assemble the phone number.
        /// </summary>
        public int countryID;
        /// <summary> A value that indicates whether to use the dialing rules for area codes and country codes 
        /// for dialing.
        /// You should set this value to false if the area code and country codes are already
        /// specified in the other members of the structure. 
        /// </summary>
        public bool useCountryAndAreaCodes;
        /// <summary> PPP compression should be used. This bit can only be set if the PPP protocol has 
        /// been negotiated.
        /// </summary>
        public bool swCompression;
        /// <summary> A value indicating whether the ipaddr member is valid.</summary>
        public bool specificIPAddr;
        /// <summary>  A value indicating whether the ipaddrDns and ipaddrDnsAlt members are valid. </summary>
        public bool specificNameServers;
        /// <summary> A value indicating whether to use the remote client's default gateway for 
        /// transmitting data rather than using the local network interface that contains 
        /// the default IP gateway. 
        /// This member value applies only to systems using TCP/IP and IPX transport protocols.
        /// When this member is TRUE (1), if a remote client's default gateway is available from the 
        /// server, RAS will remove the default route for the local network interface and use the
        /// default gateway assigned by the remote server. 
        /// </summary>
        public bool remoteDefaultGateway;
        /// <summary> To display the progress of the connection and redial attempts.
        /// This is stored in the dialextras member of the RASENTRY structure. 
        /// </summary>
        public bool showDialingProgress;
        /// <summary> To show a notification icon 
        /// This is stored in the dialextras member of the RASENTRY structure. 
        /// </summary> 
        public bool showNotification;
        /// <summary> To allow the user's name and password to be viewed 
        /// This is stored in the dialextras member of the RASENTRY structure.
        /// </summary> 
        public bool previewUserPw;
        /// <summary> To allow the phone number to be viewed.
        /// This is stored in the dialextras member of the RASENTRY structure. 
        /// </summary> 
        public bool previewPhoneNumber;
        /// <summary> A value indicating whether to use one of the encryption types 
        /// specified by encryptionType member.
        /// After the connection has been succesfully negotiated the encryptionType
        /// field will contain the agreed upon types.
        /// </summary> 
        public bool customEncryption;
        /// <summary> A value indicating whether to use PAP  http://www.microsoft.com/msdn/sdk/platforms/doc/adsvrguide/implement/chap7.htm
        /// authentication protocol. 
        /// </summary> 
        public bool requirePAP;
        /// <summary> A value indicating whether CHAP authentication protocol is allowed 
        /// </summary>
        public bool requireCHAP;
        /// <summary> A value indicating whether to require MS-CHAP 
        /// </summary> 
        public bool requireMsCHAP2;
        /// <summary>  A value indicating whether to use presharedkey
        /// </summary>
        public bool usePresharedKey;
        /// <summary> One of the following values http://www.microsoft.com/msdn/sdk/platforms/doc/adsvrguide/implement/chap7.htm 
        /// Also refer to http://msdn.microsoft.com/library/default.asp?url=/library/en-us/rras/rras/entry_properties_encryption_type.asp 
        /// </summary>
        public uint encryptionType;
        /// <summary> A value indicating which tunneling protocol to use if the connection is over
        /// a VPN device as specified in the deviceType member.
        /// </summary> 
        public int vpnStrategy;
        /// <summary> The maximum number of minutes the entry can remain idle before it is 
        /// disconnected automatically.
        /// </summary> 
        public uint idleTimeout;
        /// <summary> Two or more authentication device to form a multi-link array
        /// </summary>
        public CSSubEntryProperties[] subEntries;

        /// <summary>
        /// Getters return the stored field as it is. Strings and the subEntries array may be null
        /// if they were never set.
        /// </summary>
        public string getAreaCode()
        {
            return areaCode;
        }

        public string getDeviceName()
        {
            return deviceName;
        }

        /// <summary>
        /// May return null if setDeviceType was never called, even though the field's own note says
        /// deviceType must not be null.
        /// </summary>
        public string getDeviceType()
        {
            return deviceType;
        }

        public string getIpAddress()
        {
            return ipAddress;
        }

        /// <summary>
        /// Meaningful only when specificNameServers is true. An empty string stands for no server,
        /// not for a missing field.
        /// </summary>
        public string getIpAddressDns()
        {
            return ipaddrDns;
        }

        public string getIpAddressDnsAlt()
        {
            return ipaddrDnsAlt;
        }

        public string getLocalPhoneNumber()
        {
            return localPhoneNumber;
        }
        /// <summary>
        /// Held as a plain int, with no mapping to any country code list in this class.
        /// </summary>
        public int getCountryID()
        {
            return countryID;
        }

        public bool getUseCountryAndAreaCodes()
        {
            return useCountryAndAreaCodes;
        }

        public bool getSwCompression()
        {
            return swCompression;
        }

        /// <summary>
        /// This flag and ipAddress are stored separately. Setting one never changes the other.
        /// </summary>
        public bool getSpecificIPAddr()
        {
            return specificIPAddr;
        }

        public bool getSpecificNameServers()
        {
            return specificNameServers;
        }

        public bool getRemoteDefaultGateway()
        {
            return remoteDefaultGateway;
        }

        public bool getShowDialingProgress()
        {
            return showDialingProgress;
        }

        public bool getShowNotification()
        {
            return showNotification;
        }

        public bool getPreviewUserPw()
        {
            return previewUserPw;
        }
        public bool getPreviewPhoneNumber()
        {
            return previewPhoneNumber;
        }
        public bool getCustomEncryption()
        {
            return customEncryption;
        }

        public bool getRequirePAP()
        {
            return requirePAP;
        }

        public bool getRequireCHAP()
        {
            return requireCHAP;
        }

        public bool getRequireMsCHAP2()
        {
            return requireMsCHAP2;
        }

        public bool getUsePresharedKey()
        {
            return usePresharedKey;
        }

        /// <summary>
        /// Returns the raw uint. The ET_ constants are declared as int, so comparing them with this
        /// value relies on implicit widening.
        /// </summary>
        public uint getEncryptionType()
        {
            return encryptionType;
        }

        /// <summary>
        /// Expected to hold one of the VS_ constants (0 to 4), but any int is returned as stored.
        /// </summary>
        public int getVpnStrategy()
        {
            return vpnStrategy;
        }

        /// <summary>
        /// RASIDS_Disabled (0xffffffff) means no timeout, and 0 means use the global value. Any
        /// other value is a count of minutes.
        /// </summary>
        public uint getIdleTimeout()
        {
            return idleTimeout;
        }

        /// <summary>
        /// Returns the same array the caller stored, not a copy, so changes to its elements show up
        /// through this entry.
        /// </summary>
        public CSSubEntryProperties[] getSubEntries()
        {
            return subEntries;
        }

        public void setAreaCode(string areaCode)
        {
            this.areaCode = areaCode;
        }

        public void setDeviceName(string deviceName)
        {
            this.deviceName = deviceName;
        }

        /// <summary>
        /// Stores whatever string is passed, including null or a value that is not one of the _TYPE
        /// constants. Matching is case-sensitive, and the constants mix lower case ("modem", "vpn",
        /// "pppoe") with upper case ("GENERIC", "ATM").
        /// </summary>
        public void setDeviceType(string deviceType)
        {
            this.deviceType = deviceType;
        }

        /// <summary>
        /// Takes the address as text. Pair it with setSpecificIPAddr(true) for it to count as
        /// valid.
        /// </summary>
        public void setIpAddress(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        /// <summary>
        /// Pass "" rather than null when there is no preferred server, following the field's
        /// convention. Pair it with setSpecificNameServers(true).
        /// </summary>
        public void setIpAddressDns(string ipAddrDns)
        {
            this.ipaddrDns = ipAddrDns;
        }

        public void setIpAddressDnsAlt(string ipAddrDnsAlt)
        {
            this.ipaddrDnsAlt = ipAddrDnsAlt;
        }

        public void setLocalPhoneNumber(string localPhoneNumber)
        {
            this.localPhoneNumber = localPhoneNumber;
        }

        /// <summary>
        /// Used together with areaCode only when useCountryAndAreaCodes is true.
        /// </summary>
        public void setCountryID(int countryID)
        {
            this.countryID = countryID;
        }

        public void setUseCountryAndAreaCodes(bool useCountryAndAreaCodes)
        {
            this.useCountryAndAreaCodes = useCountryAndAreaCodes;
        }

        public void setSwCompression(bool swCompression)
        {
            this.swCompression = swCompression;
        }

        public void setSpecificIPAddr(bool specificIPAddr)
        {
            this.specificIPAddr = specificIPAddr;
        }

        public void setSpecificNameServers(bool specificNameServers)
        {
            this.specificNameServers = specificNameServers;
        }

        public void setRemoteDefaultGateway(bool remoteDefaultGateway)
        {
            this.remoteDefaultGateway = remoteDefaultGateway;
        }

        public void setShowDialingProgress(bool showDialingProgress)
        {
            this.showDialingProgress = showDialingProgress;
        }

        public void setShowNotification(bool showNotification)
        {
            this.showNotification = showNotification;
        }

        public void setPreviewUserPw(bool previewUserPw)
        {
            this.previewUserPw = previewUserPw;
        }
        public void setPreviewPhoneNumber(bool previewPhoneNumber)
        {
            this.previewPhoneNumber = previewPhoneNumber;
        }
        public void setCustomEncryption(bool customEncryption)
        {
            this.customEncryption = customEncryption;
        }

        public void setRequirePAP(bool requirePAP)
        {
            this.requirePAP = requirePAP;
        }

        public void setRequireCHAP(bool requireCHAP)
        {
            this.requireCHAP = requireCHAP;
        }

        public void setRequireMsCHAP2(bool requireMsCHAP2)
        {
            this.requireMsCHAP2 = requireMsCHAP2;
        }

        public void setUsePresharedKey(bool usePresharedKey)
        {
            this.usePresharedKey = usePresharedKey;
        }

        /// <summary>
        /// Accepts any uint, including values outside ET_None..ET_Optional (0 to 3). It only
        /// matters when customEncryption is set.
        /// </summary>
        public void setEncryptionType(uint encryptionType)
        {
            this.encryptionType = encryptionType;
        }

        /// <summary>
        /// No range check, so values outside VS_Default..VS_L2tpFirst are kept as given.
        /// </summary>
        public void setVpnStrategy(int vpnStrategy)
        {
            this.vpnStrategy = vpnStrategy;
        }

        /// <summary>
        /// Pass RASIDS_Disabled to turn the idle timeout off. A value of 0 falls back to the global
        /// setting rather than meaning zero minutes.
        /// </summary>
        public void setIdleTimeout(uint idleTimeout)
        {
            this.idleTimeout = idleTimeout;
        }

        /// <summary>
        /// Keeps a reference to the caller's array, not a copy. Passing null or an empty array
        /// leaves the entry with no linked devices.
        /// </summary>
        public void setSubEntries(CSSubEntryProperties[] subEntries)
        {
            this.subEntries = subEntries;
        }
    }
}
