/*
 * Collects every written char array into the public response string; initialize and close always
 * succeed and abort does nothing.
 */
namespace com.amazon.foundation.Internal {
	public class CStringOutputStream : ICharOutputStream {
		
		public string response = string.Empty;
		
		public void abort() {
		}
		
		public bool close() {
			return true;
		}
		
		public bool initialize() {
			return true;
		}

		public int write(char[] buf) {
			response += new string(buf);
			return buf.Length;
		}
	}
}
