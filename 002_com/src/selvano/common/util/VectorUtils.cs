/*
 * Appends every element of src to the end of dst, in order. If either list is null, nothing
 * happens.
 */
using System.Collections.Generic;

namespace com.selvano.common.util
{
    public static class VectorUtils
    {
        public static void addAll<T>( List<T> dst, List<T> src)
        {
            if( src != null && dst != null )
            {
                for ( int i = 0; i < src.Count; i++ )
                {
                    T o = (T)src[i];
                    dst.Add( o );
                }
            }
        }
    }
}
