/*
 * Holds the device name, device type and local phone number of one sub-entry, as stored in the
 * subEntries array of CSEntryProperties.
 */
namespace csdialup
{
    public class CSSubEntryProperties
    {
        /// <summary>
        /// These fields are public, so the accessors below are optional and the setters accept any
        /// value, null included, without checks.
        /// </summary>
        public string deviceName;
        public string deviceType;
        public string localPhoneNumber;

        public string getDeviceName()
        {
            return deviceName;
        }

        public string getDeviceType()
        {
            return deviceType;
        }

        public string getLocalPhoneNumber()
        {
            return localPhoneNumber;
        }

        public void setDeviceName(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public void setDeviceType(string deviceType)
        {
            this.deviceType = deviceType;
        }

        public void setLocalPhoneNumber(string localPhoneNumber)
        {
            this.localPhoneNumber = localPhoneNumber;
        }
    }
}
