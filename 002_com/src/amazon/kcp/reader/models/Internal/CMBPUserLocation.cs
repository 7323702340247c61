/*
 * Static converters between raw positions and the hundredth-scale user locations; the division
 * truncates, so a position converted to a location and back need not match.
 */
using com.selvano.common.library.reader;
namespace com.amazon.kcp.reader.models.Internal
{
	public class CMBPUserLocation
	{
		public static int getPeldatraUserLocationFromPosition(int position)
		{
			return BookViewManager.getUserLocationFromPosition(position) / 100;
		}

		public static int getPositionFromPeldatraUserLocation(int location)
		{
			return BookViewManager.getPositionFromUserLocation(location * 100);
		}
	}
}
