/*
 * Resolution codes: 1 low, 2 normal, 3 high; 0 is not defined.
 */
namespace com.amazon.system.drawing
{
	public static class ImageFactoryConstants
	{
		public const int TYPE_HIGH_RESOLUTION = 3;
		
		public const int TYPE_LOW_RESOLUTION = 1;
		
		public const int TYPE_NORMAL_RESOLUTION = 2;
	}
}
