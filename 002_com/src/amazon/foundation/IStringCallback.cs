using System;
    
namespace com.amazon.foundation
{
	/**
	 * This "interface" should be used by callback objects that need an
	 * string argument. It will the base type for all callbacks, with
	 * child interfaces specifying arguments to the callback.
	 * 
	 * 
	 * @noimplements com.amazon.foundation.event.IStringCallback
	 */
	public interface IStringCallback
	{
    	/**
	     * @see com.amazon.foundation.event.IStringCallback#execute(String)
         * @hide
	     */
	    void execute(String value);
	}
}
