/*
 * A mutable holder for seven request values: device name, serial and type, email, password, pid
 * and an internal version number. They are read and written only through get/set pairs, with no
 * logic in between.
 */
namespace com.amazon.kcp.application.models.Internal
{
    public class RegisterRequestModel
    {
        private string deviceName;
        private string deviceSerial;
        private string deviceType;
        private string email;
        /// <summary>
        /// A long that reads 0 until it is set; the six string fields read null until set.
        /// </summary>
        private long internalVersionNumber;
        private string password;
        private string pid;

        public string getDeviceName()
        {
            return deviceName;
        }

        public string getDeviceSerial()
        {
            return deviceSerial;
        }

        public string getDeviceType()
        {
            return deviceType;
        }

        public string getEmail()
        {
            return email;
        }

        public long getInternalVersionNumber()
        {
            return internalVersionNumber;
        }

        public string getPassword()
        {
            return password;
        }

        public string getPid()
        {
            return pid;
        }

        /// <summary>
        /// Setters store the value as given with no checks, so null or empty strings pass straight
        /// through to the getters.
        /// </summary>
        public void setDeviceName(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public void setDeviceSerial(string deviceSerial)
        {
            this.deviceSerial = deviceSerial;
        }

        public void setDeviceType(string deviceType)
        {
            this.deviceType = deviceType;
        }

        public void setEmail(string email)
        {
            this.email = email;
        }

        public void setInternalVersionNumber(long internalVersionNumber)
        {
            this.internalVersionNumber = internalVersionNumber;
        }

        public void setPassword(string password)
        {
            this.password = password;
        }

        public void setPid(string pid)
        {
            this.pid = pid;
        }
    }
}
