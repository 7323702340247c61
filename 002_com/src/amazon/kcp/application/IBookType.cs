/*
 * Two distinct shared instances, MOBI and TOPAZ; nothing but their identity tells them apart.
 */
using com.amazon.kcp.library.models.Internal;

namespace com.amazon.kcp.application
{
	public class IBookType
	{
        public static readonly IBookType MOBI = new IBookType();
        public static readonly IBookType TOPAZ = new IBookType();
	}
}
