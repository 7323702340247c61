/*
 * Creates a new Inflater instance on each NewInflater call.
 */
namespace Com.Amazon.System.Io
{
    public interface InflaterFactory
    {
        Inflater NewInflater();
    }
}
