/*
 * Checked exception for Topaz errors. The optional cause is kept in a private field and not passed
 * to base, so InnerException stays null. printStackTrace does nothing.
 */
using System;

namespace com.amazon.topaz.exception {
    public class TopazException : System.Exception {
        private const long serialVersionUID = 1L;
        private System.Exception cause;
        public TopazException(string message) : base(message) {
            cause = null;
        }
        public TopazException(string message, System.Exception cause) : base(message) {
            this.cause = cause;
        }
        public void printStackTrace() {
        }
    }
}
