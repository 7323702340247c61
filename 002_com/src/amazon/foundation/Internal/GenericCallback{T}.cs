/*
 * Holds one EventProviderCallback so it can be run later; execute hands its value straight to that
 * delegate.
 */
using com.amazon.foundation.Internal.performance;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using System;

namespace com.amazon.foundation.Internal {
	public class GenericCallback<T> {
		private EventProviderCallback<T> callback;

		public GenericCallback(EventProviderCallback<T> callback) {
			this.callback = callback;
		}

		public void execute(T value) {
			callback.Invoke(value);
		}
	}
}
