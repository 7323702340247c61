    
namespace com.amazon.foundation
{
    /**
     *  This "interface" should be used by callback objects that need an
     * integer argument. It will the base type for all callbacks, with
     * child interfaces specifying arguments to the callback.
     * 
     *  
     * @noimplements com.amazon.foundation.event.IIntCallback
     */
    public interface IIntCallback
    {
        /**
         * @see com.amazon.foundation.event.IIntCallback#execute(int)
         * @hide
         */
        void execute(int value);
    }
}
