using System;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent.locks 
{

	/// <summary>	IllegalMonitorStateException
	/// 
	/// </summary>
	class IllegalMonitorStateException : System.Exception 
    {
		
		/// <summary> Constructs an IllegalMonitorStateException with no specified
		/// detail message.
		/// 
		/// </summary>
		public IllegalMonitorStateException():base() 
        {
		}

		/// <summary> Constructs an IllegalMonitorStateException with the specified
		/// detail message.
		/// 
		/// </summary>
		/// <param name="s">the detail message
		/// 
		/// </param>
        public IllegalMonitorStateException(System.String s)
            : base(s) 
        {
		}
	} //class IllegalMonitorStateException
}
