using System;
using System.Collections.Generic;
using System.IO;
using com.selvano.common.filesystem;
using com.selvano.common.log;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// The PDB files of the program on the platform's file system: a book or settings file is
	/// identified by its full path. The books lie in the application paths, each with its settings
	/// and annotation file of the same name ending in ".mbp"; the library cache lies in the
	/// persistent path.
	/// </summary>
	public class FileConnectionPDBFactory : PDBFactory
	{
		/// <summary>
		/// The endings of the book files that listEBooks returns, MOBI/PRC and Topaz alike; the
		/// library's book builders sort out which of them they can open.
		/// </summary>
		private static readonly string[] BOOK_EXTENSIONS = { ".azw", ".azw1", ".mobi", ".pdb", ".prc", ".tpz" };
		private const string CACHE_FILE_NAME = "bookItemCache.par";
		private const string SETTINGS_EXTENSION = ".mbp";

		private readonly IFileConnectionFactory fileSystem;

		public FileConnectionPDBFactory(IFileConnectionFactory fileSystem)
		{
			this.fileSystem = fileSystem;
		}

		/// <summary>
		/// A cached book entry may go once its book file is gone.
		/// </summary>
		public bool canRemoveFromCache(string identifier)
		{
			return !FileSystemHelper.exists(fileSystem, identifier);
		}

		/// <summary>
		/// The path a new book of that file name gets: in the first application path.
		/// </summary>
		public string createBookIdentifier(string pName)
		{
			return fileSystem.getPathDescriptor().getApplicationPaths()[0] + pName;
		}

		public bool deletePDB(string identifier)
		{
			return FileSystemHelper.deleteFile(fileSystem, identifier);
		}

		/// <summary>
		/// The book's path with its extension replaced by ".mbp", e.g. "books/B1_EBOK.prc" gives
		/// "books/B1_EBOK.mbp".
		/// </summary>
		public string getBookSettings(string bookIdentifier)
		{
			int nameStart = bookIdentifier.LastIndexOf(fileSystem.getFileSeparator()) + 1;
			int dot = bookIdentifier.LastIndexOf('.');
			string stem = dot > nameStart ? bookIdentifier.Substring(0, dot) : bookIdentifier;
			return stem + SETTINGS_EXTENSION;
		}

		public string getCacheIdentifier()
		{
			return fileSystem.getPathDescriptor().getPersistentPath() + CACHE_FILE_NAME;
		}

		/// <summary>
		/// -1 when the file is missing.
		/// </summary>
		public long getLastModifiedDate(string identifier)
		{
			return FileSystemHelper.getLastModifiedDate(fileSystem, identifier);
		}

		/// <summary>
		/// Null when the file is missing or is no readable PDB. The reader keeps the file open
		/// until it is closed.
		/// </summary>
		public ReadPDB getReadPDB(string identifier)
		{
			IFileConnection connection = null;
			FileInputStream input = null;
			try
			{
				connection = fileSystem.openFile(identifier);
				if (connection == null || !connection.exists())
				{
					if (connection != null)
					{
						connection.close();
					}
					return null;
				}
				input = new FileInputStream(connection);
				return new InputStreamReadPDB(input);
			}
			catch (Exception e)
			{
				Log.log(Log.WARNING, "FileConnectionPDBFactory.getReadPDB: cannot read " + identifier, e);
				if (input != null)
				{
					input.Close();
				}
				else if (connection != null)
				{
					connection.close();
				}
				return null;
			}
		}

		/// <summary>
		/// Creates or empties the file and writes header to it; the records added after it follow
		/// in order. Null when the file cannot be opened for writing.
		/// </summary>
		public WritePDB getWritePDB(string identifier, sbyte[] header)
		{
			Stream output = FileSystemHelper.outputStreamFromFile(fileSystem, identifier, true);
			if (output == null)
			{
				return null;
			}
			StreamWritePDB writer = new StreamWritePDB(output);
			if (!writer.addRecord(header))
			{
				writer.close();
				return null;
			}
			return writer;
		}

		/// <summary>
		/// The full paths of the book files directly in the application paths, by extension,
		/// ignoring case.
		/// </summary>
		public List<string> listEBooks()
		{
			List<string> books = new List<string>();
			foreach (string folder in fileSystem.getPathDescriptor().getApplicationPaths())
			{
				IFileConnection connection = fileSystem.openFile(folder);
				try
				{
					if (!connection.exists())
					{
						continue;
					}
					foreach (string name in connection.list())
					{
						string lower = name.ToLowerInvariant();
						foreach (string extension in BOOK_EXTENSIONS)
						{
							if (lower.EndsWith(extension, StringComparison.Ordinal))
							{
								books.Add(folder + name);
								break;
							}
						}
					}
				}
				catch (IOException e)
				{
					Log.log(Log.WARNING, "FileConnectionPDBFactory.listEBooks: cannot list " + folder, e);
				}
				finally
				{
					connection.close();
				}
			}
			return books;
		}

		/// <summary>
		/// Appends each record to the stream as it comes.
		/// </summary>
		private sealed class StreamWritePDB : WritePDB
		{
			private Stream output;

			internal StreamWritePDB(Stream output)
			{
				this.output = output;
			}

			public bool addRecord(sbyte[] record)
			{
				try
				{
					output.Write((byte[])(object)record, 0, record.Length);
					return true;
				}
				catch (IOException e)
				{
					Log.log(Log.ERROR, "FileConnectionPDBFactory: write failed", e);
					return false;
				}
			}

			public void close()
			{
				if (output != null)
				{
					output.Close();
					output = null;
				}
			}
		}
	}
}
