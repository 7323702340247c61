using System;
using System.Collections.Generic;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.system.drawing;
using com.amazon.system.security;
using Microsoft.Win32;

using com.amazon.kcp.application;
using com.amazon.kcp.library;
using com.amazon.system.util;
using com.amazon.winphone.util;

using com.selvano.common.library.reader;
using com.selvano.common.filesystem;
using com.selvano.common.log;


namespace com.amazon.kcp.library.models.Internal
{
	/// <summary>
	/// CLibraryCachedBookBuilderMobi is a class implementing ILibraryCachedBookBuilder
	/// interface.
	/// It is used to create selvano books and make them be a part of the library model.
	/// </summary>
	public class CLibraryCachedBookBuilderMobi : ILibraryCachedBookBuilder
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public CLibraryCachedBookBuilderMobi(
			IAnnotationUpdateHandler annotations, 
			IFileConnectionFactory fileSystem,
			FontFactory fontFactory,
			ImageFactory imageFactory,
			Security security,
			com.selvano.common.library.reader.ApplicationCommands applicationsCommands,
			Utilities utilities)
		{
			this.fileSystem = fileSystem;
			this.imageFactory = imageFactory;
			this.annotations = annotations;
			this.fileConnectionPdbFactory = new com.amazon.system.io.Internal.FileConnectionPDBFactory(fileSystem);
			this.bookManager = new com.selvano.common.library.reader.BookManager(fileConnectionPdbFactory);
			this.security = security;
			this.applicationCommands = applicationsCommands;
			this.fontFactory = fontFactory;
			this.utilities = utilities;
		}

		/// <summary>
		/// Creates CMobiBook model per file name path and adds it to the list of Library Archived Items List
		/// </summary>
		/// <param name="fileNamePaths">A list a file name paths</param>
		/// <param name="builtBookList">A list of created book items</param>
		/// <returns>The number of selvano files containing a book that have been successfully processed from the list being passed in.</returns>
		public virtual int buildBooks(List<String> fileNamePaths, List<ILocalBookItem> builtBookList)
		{
			// Stays zero when either argument is null or the book manager returns no list, so
			// callers cannot tell an invalid call from an empty batch.
			var iSuccessFileCount = 0;

			if ((fileNamePaths == null) || (builtBookList == null))
			{
				Log.log(Log.LOG_ERROR, "ClibraryCachedBookBuilderMobi buildBooks called with invalid parameter. Function skipped");
				return iSuccessFileCount;
			}

			// The manager builds its book files from the whole path list; the list is read here
			// and only shrunk inside the loop.
			var aBookFileList = bookManager.listFrom(fileNamePaths);
			if (aBookFileList == null) {
				Log.log(Log.LOG_ERROR, "ClibraryCachedBookBuilderMobi buildBooks error, function skipped");
				return iSuccessFileCount;
			}

			// Entries whose type is -1 are skipped: they add no item, keep their path in the input
			// list and do not count as a success.
			for (var i = 0; i < aBookFileList.Length; ++i) {

				// exclude non selvano files
				if (aBookFileList[i].getType() == -1)
					continue;

				var aMobiBook = new CBookItemMobi(aBookFileList[i], annotations, fileSystem, fileConnectionPdbFactory,
				                                  imageFactory, security, applicationCommands, fontFactory, utilities);	
				builtBookList.Add(aMobiBook);

				// The recognised path is removed from the caller's list, so on return that list
				// holds only the paths that were not taken as books.
				Log.logAssert(removePathFromListOfPaths(fileNamePaths, aBookFileList[i].getIdentifier()), "file name path not found and not removed from list of paths: " + aBookFileList[i].getIdentifier());

				// Counts every book added to builtBookList, so the return value equals the number
				// of items appended in this call.
				++iSuccessFileCount;
			}

			return iSuccessFileCount;
		}
	
		public virtual ILocalBookItem buildCachedBook(String fileName) 
		{

			try {
				// An invalid book file yields null instead of an exception; callers must check the
				// result for null.
				return new CBookItemMobi(new com.selvano.common.library.reader.BookItem(fileName, fileConnectionPdbFactory), annotations, fileSystem, fileConnectionPdbFactory, imageFactory, security, applicationCommands, fontFactory, utilities);	
			}
			catch(com.selvano.common.library.reader.InvalidBookException ibe) {
				Log.log(Log.LOG_WARNING, ibe.Message, ibe);
				return null;
			}
		}

		// Private methods

		/// <summary>
		/// Private method that removes a path entry from a list of file name paths.
		/// The list is passed by reference.
		/// </summary>
		/// <param name="fileNamePaths">List of paths</param>
		/// <param name="path">path to remove</param>
		private bool removePathFromListOfPaths(List<String> fileNamePaths, String path) {
			
			// Returns false when the list or the path is null, and the assert in buildBooks then
			// logs the identifier.
			if ((fileNamePaths == null) || (path == null)) {
				Log.log(Log.LOG_ERROR, "ClibraryCachedBookBuilderMobi removePathFromListOfPaths: called with invalid parameters");
				return false;
			}
			// Only the first exact, case-sensitive match is removed, so a duplicate path stays in
			// the list for a later call.
			for (var i = 0; i < fileNamePaths.Count; ++i) {
				if (fileNamePaths[i].Equals(path)) {
					fileNamePaths.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		// Member Variables
		private IAnnotationUpdateHandler annotations;
		private com.selvano.common.library.reader.ApplicationCommands applicationCommands;
		private BookManager bookManager;
		private com.amazon.system.io.Internal.FileConnectionPDBFactory fileConnectionPdbFactory;
		private com.amazon.system.io.IFileConnectionFactory fileSystem;
		private FontFactory fontFactory;
		private ImageFactory imageFactory;
		private com.amazon.system.security.Security security;
		private com.amazon.system.util.Utilities utilities;
	}
}
