/*
 * Exception type with only a parameterless constructor and no state.
 */
using System;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	class ThreadInterruptedException : Exception
	{
		public ThreadInterruptedException() : base()
		{
			
		}
		
	}

}
