/*
 * Opens file connections by name and reports the path separator, a path descriptor and the space
 * available for a path.
 */
using System;

namespace com.amazon.system.io
{
	public interface IFileConnectionFactory
	{
		long avaliableSizeForPath(String path);
		
		char getFileSeparator();
		
		IPathDescriptor getPathDescriptor();
		
		IFileConnection openFile(String filename);

	}
}
