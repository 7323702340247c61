/*
 * Declares an annotation record with action, type, begin, end and position ints, a long timestamp,
 * user text and opaque signed-byte state, plus clone returning another IAnnotationData.
 */
using System;

namespace com.amazon.kcp.reader.models
{
	public interface IAnnotationData
	{
		IAnnotationData clone();
		
		int getAction();
		
		int getBegin();
		
		int getEnd();
		
		int getPos();
		
		sbyte[] getState();
		
		long getTime();
		
		int getType();
		
		String getUserText();
	}
}
