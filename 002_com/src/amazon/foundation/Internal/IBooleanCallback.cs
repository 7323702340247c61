/*
 * Callback contract whose execute method receives a single boolean value.
 */
namespace com.amazon.foundation.Internal
{
    public interface IBooleanCallback
    {
        void execute(bool value);
    }
}
