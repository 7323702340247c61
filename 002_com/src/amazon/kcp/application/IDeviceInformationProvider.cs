/*
 * Read-only device identity: IDs, model, name, type, OS version and a PID, all as strings.
 */
namespace com.amazon.kcp.application
{
    /**
     * Provides information about the device.
     */
    public interface IDeviceInformationProvider
    {
        string getDeviceId();
        string getDeviceModelId();
        string getDeviceName();
        string getDeviceType();
        string getDeviceTypeId();
        string getOsVersion();
        string getPid();
    }
}
