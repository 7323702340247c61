/*
 * Internal exception type deriving from Exception, created with or without a message.
 */
using System;
namespace edu.pelsaro.mathcs.backport.java.util.concurrent.locks
{
    class NullPointerException : Exception
    {
        public NullPointerException()
        {
            
        }

        public NullPointerException(String s) :
            base(s)
        {

        }
    }
}
