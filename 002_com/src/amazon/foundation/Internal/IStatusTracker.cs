/*
 * Progress sink: a maximum, a current progress value, and state/substate text.
 */
namespace com.amazon.foundation.Internal
{
    public interface IStatusTracker
    {
        void reportCurrentProgress(long progress);
        void reportState(string state, string substate);
        void setMaxProgress(long max);
    }
}
