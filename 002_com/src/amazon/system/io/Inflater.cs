/*
 * Decompressor: SetInput takes a source byte range, Inflate fills an output range.
 */
namespace Com.Amazon.System.Io
{
    public interface Inflater
    {
        void SetInput(sbyte[] b,int off,int len);
        int  Inflate(sbyte[] b,int off,int len);
    }
}
