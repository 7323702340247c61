/*
 * Defines a parameterless exception type for concurrent modification errors.
 */
using System;

namespace com.amazon.foundation.util {

	public class ConcurrentModificationException : Exception {
		public ConcurrentModificationException(): base() {
		}
	}
}
