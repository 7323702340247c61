/*
 * Declares a page class with no members of its own, a static registry for one device information
 * provider, a callback class that hands its event provider callback to a generic base, and an
 * exception with an optional message. Callers must call initialize on the factory before
 * getProvider.
 */
using com.amazon.foundation.Internal.performance;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using System;
using com.amazon.kcp.application;

namespace com.amazon.kcp.info.pages.Internal {
	public class InfoPage : com.amazon.kcp.application.Internal.CBasePage, IInfoPage, com.amazon.kcp.application.IBasePage {

		public InfoPage() {
		}

	}
}
namespace com.amazon.kcp.application {
	public class DeviceInformationProviderFactory {

		/// <summary>
		/// Shared by all callers and set only through initialize.
		/// </summary>
		private static IDeviceInformationProvider provider;

		/// <summary>
		/// Throws IllegalStateException until a non-null provider has been stored.
		/// </summary>
		public static IDeviceInformationProvider getProvider() {
			if (provider == null) {
				throw new IllegalStateException("DeviceInformationProviderFactory has not been initialized!");
			}
			return provider;
		}

		/// <summary>
		/// Replaces any earlier provider; passing null makes getProvider throw again.
		/// </summary>
		public static void initialize(IDeviceInformationProvider provider) {
			DeviceInformationProviderFactory.provider = provider;
		}
		public DeviceInformationProviderFactory() {
		}
	}
}

namespace com.amazon.foundation.Internal {
	public class DownloadBookItemCallback : GenericCallback<com.amazon.kcp.library.models.IDownloadBookItem>, IDownloadBookItemCallback {
		public DownloadBookItemCallback(EventProviderCallback<com.amazon.kcp.library.models.IDownloadBookItem> callback)
			: base(callback) {
		}
	}
}
namespace edu.pelsaro.mathcs.backport.java.util.concurrent {
	class IllegalArgumentException : System.Exception {
		public IllegalArgumentException() {
		}
		public IllegalArgumentException(String s)
			: base(s) {
		}
	}}
