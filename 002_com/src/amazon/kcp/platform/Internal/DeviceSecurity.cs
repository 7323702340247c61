using System;
using System.IO;
using com.amazon.kcp.application;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.security;
using com.amazon.system.security.Internal;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The security services of this machine. The device serial number is made once, at random, and
	/// kept in a file of the data folder; the device PID is derived from it by the base class's own
	/// helpers. The account secrets are those that registration stored in secure storage.
	/// </summary>
	public class DeviceSecurity : Security
	{
		// The secure-storage key under which the application controller keeps the account secrets.
		private const string ACCOUNT_SECRETS_KEY = "kindle.account.tokens";
		private const int PID_LENGTH = 8;

		private readonly string dataFolder;
		private readonly ISecureStorage secureStorage;
		private readonly string serialNumber;

		public DeviceSecurity(string dataFolder, string serialFile, ISecureStorage secureStorage)
		{
			this.dataFolder = Path.GetFullPath(dataFolder);
			this.secureStorage = secureStorage;
			if (!File.Exists(serialFile))
			{
				File.WriteAllText(serialFile, Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant());
			}
			serialNumber = File.ReadAllText(serialFile).Trim();
		}

		public override string[] getAccountSecrets()
		{
			return new AccountSecretProvider(secureStorage, ACCOUNT_SECRETS_KEY).getAccountSecrets().ToArray();
		}

		public override IBase64 getBase64()
		{
			return new Base64Encoder();
		}

		public override string getDeviceSerialNumber()
		{
			return serialNumber;
		}

		/// <summary>
		/// The console program asks no password; null means none was given.
		/// </summary>
		public override string getPassword(int nbAttemptLeft, int nbAttempt)
		{
			return null;
		}

		public override string getPID()
		{
			return getChecksumedPID(generatePID(serialNumber, PID_LENGTH));
		}

		public override IMessageDigest getSHA1MessageDigest()
		{
			return new Sha1MessageDigest();
		}

		/// <summary>
		/// The data folder's storage has the device's serial number; other storage has none known.
		/// </summary>
		public override string getStorageSerialNumber(string identifier)
		{
			return Path.GetFullPath(identifier).StartsWith(dataFolder, StringComparison.Ordinal) ? serialNumber : null;
		}

		/// <summary>
		/// The kind of the mounted drive that holds the path.
		/// </summary>
		public override int getStorageType(string identifier)
		{
			string full = Path.GetFullPath(identifier);
			DriveInfo best = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName;
				if (full.StartsWith(root, StringComparison.Ordinal) && (best == null || root.Length > best.RootDirectory.FullName.Length))
				{
					best = drive;
				}
			}
			switch (best == null ? DriveType.Unknown : best.DriveType)
			{
				case DriveType.CDRom:
					return STORAGE_TYPE_CDROM;
				case DriveType.Fixed:
					return STORAGE_TYPE_FIXED;
				case DriveType.Ram:
					return STORAGE_TYPE_RAMDISK;
				case DriveType.Network:
					return STORAGE_TYPE_REMOTE;
				case DriveType.Removable:
					return STORAGE_TYPE_REMOVABLE;
				default:
					return STORAGE_TYPE_UNKNOW;
			}
		}
	}
}
