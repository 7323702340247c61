namespace com.amazon.kcp.reader.models.Internal
{
	public class CTPZUserLocation
	{
        /// <summary>
        /// Return the equivalent PELDATRA location for the given position (e.g. TPZ offset)
        /// Amazon locations are based off of "what would the book contents be if the text
        /// weren't compressed, adjusting for indents, markup, and other alignments"
        /// </summary>
		public static int getPeldatraUserLocationFromPosition(int position)
		{
			// Position 0 gives location 1 and 1000 gives (3000 + 100) / 100 = 31.
			return (position*3 + 100)/100;
		}

        /// <summary>
        /// Return the equivalent offset from the top of the Text Payload Zone.
        /// Locations below the first one map to 0, the very beginning of the book.
        /// </summary>
		public static int getPositionFromPeldatraUserLocation(int location)
		{
			int val = location*100;
			int offset = 100;
			int returnValue;

			if (val < offset)
			{
				val = offset;
			}
			// Inverse of the mapping above: location 31 gives (3100 - 100) / 3 = 1000, and
			// locations 1 or below give 0.
			returnValue = (val - offset)/3;

			return returnValue;
		}
	}
}
