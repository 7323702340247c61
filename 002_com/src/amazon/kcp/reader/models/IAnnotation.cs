/*
 * Declares one annotation that can navigate to itself through IGoto and reports its type, user
 * location, book text and user text.
 */
using System;

namespace com.amazon.kcp.reader.models
{
	public interface IAnnotation : IGoto
	{
		String getBookText();
		
		int getType();
		
		int getUserLocation();
		
		String getUserText();
	}
}
