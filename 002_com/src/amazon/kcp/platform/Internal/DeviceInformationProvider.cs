using System;
using com.amazon.kcp.application;
using com.amazon.system.security;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// Describes this machine to the services: its serial number and PID come from the security
	/// services, its name and system from the runtime.
	/// </summary>
	public class DeviceInformationProvider : IDeviceInformationProvider
	{
		public const string DEVICE_MODEL_ID = "MonoConsole";
		public const string DEVICE_TYPE = "ConsoleReader";
		public const string DEVICE_TYPE_ID = "CONSOLEREADER1";

		private readonly Security security;

		public DeviceInformationProvider(Security security)
		{
			this.security = security;
		}

		public string getDeviceId()
		{
			return security.getDeviceSerialNumber();
		}

		public string getDeviceModelId()
		{
			return DEVICE_MODEL_ID;
		}

		public string getDeviceName()
		{
			return Environment.MachineName;
		}

		public string getDeviceType()
		{
			return DEVICE_TYPE;
		}

		public string getDeviceTypeId()
		{
			return DEVICE_TYPE_ID;
		}

		public string getOsVersion()
		{
			return Environment.OSVersion.VersionString;
		}

		public string getPid()
		{
			return security.getPID();
		}
	}
}
