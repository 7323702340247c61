/*
 * Holds a begin and an end int, stored exactly as given with no checks.
 */
using System;
using com.selvano.common.library.reader;

namespace com.selvano.common.library.reader
{
	internal class Range
	{
		internal int begin;
		internal int end;
		
		internal Range(int begin, int end)
		{
			this.begin = begin;
			this.end = end;
		}
	}
}
