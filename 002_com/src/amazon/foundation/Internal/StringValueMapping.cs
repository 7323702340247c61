/*
 * Adapts a string callback to IStringValueMapping: each value passed to setValue goes straight to
 * the delegate given at construction.
 */
using System;
using com.amazon.foundation;

namespace com.amazon.foundation.Internal
{
	public class StringValueMapping : IStringValueMapping 
	{
		private EventProviderCallback<String> callback;

		public StringValueMapping(EventProviderCallback<String> callback) {
			this.callback = callback;
		}

		public void setValue(String value) {
			this.callback(value);
		}
	}
}
