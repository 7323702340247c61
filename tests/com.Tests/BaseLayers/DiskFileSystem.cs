/*
 * Backs the platform's file interfaces with System.IO for the tests: one application path (the
 * root), a persistent system subfolder, unlimited free space and no change events, with each name
 * opened as a DiskFile on exactly that path.
 */
using System;
using System.IO;
using com.amazon.foundation;
using com.amazon.system.io;

namespace com.Tests
{
	/// <summary>
	/// The platform file interfaces over System.IO for the tests: books in the folder itself,
	/// program files in its "system" subfolder.
	/// </summary>
	internal class DiskFileSystem : IFileConnectionFactory, IPathDescriptor
	{
		private readonly string root;

		internal DiskFileSystem(string folder)
		{
			// The root always ends with a separator, so the persistent path is built by appending
			// to it; the constructor creates that folder straight away.
			root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(getPersistentPath());
		}

		public long avaliableSizeForPath(string path)
		{
			return long.MaxValue;
		}

		public char getFileSeparator()
		{
			return Path.DirectorySeparatorChar;
		}

		public IPathDescriptor getPathDescriptor()
		{
			return this;
		}

		public IFileConnection openFile(string filename)
		{
			return new DiskFile(filename);
		}

		public string[] getApplicationPaths()
		{
			return new string[] { root };
		}

		public IEventProvider getChangedEvent()
		{
			return null;
		}

		public string getPersistentPath()
		{
			return root + "system" + Path.DirectorySeparatorChar;
		}

		private class DiskFile : IFileConnection
		{
			private readonly string path;

			internal DiskFile(string path)
			{
				this.path = path;
			}

			public void close()
			{
			}

			public void create()
			{
				File.Create(path).Close();
			}

			public bool delete()
			{
				// Only files are deleted: a missing path or a directory gives false.
				if (!File.Exists(path))
					return false;
				File.Delete(path);
				return true;
			}

			public bool exists()
			{
				return File.Exists(path) || Directory.Exists(path);
			}

			public long fileSize()
			{
				return new FileInfo(path).Length;
			}

			public long lastModified()
			{
				return (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1)).TotalMilliseconds;
			}

			public string[] list()
			{
				string[] files = Directory.GetFiles(path);
				for (int i = 0; i < files.Length; i++)
					files[i] = Path.GetFileName(files[i]);
				// Returns bare file names in ordinal order, which is the same on every platform.
				Array.Sort(files, StringComparer.Ordinal);
				return files;
			}

			public void mkdir()
			{
				Directory.CreateDirectory(path);
			}

			public Stream openInputStream()
			{
				// ReadWrite sharing lets the file be read while an output stream holds it open.
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}

			public Stream openOutputStream(long byteOffset, bool truncate)
			{
				FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
				// Truncate first cuts the file to the offset, so a 100-byte file at offset 10
				// keeps 10 bytes; without it, the bytes after the written range stay.
				if (truncate)
					stream.SetLength(byteOffset);
				stream.Seek(byteOffset, SeekOrigin.Begin);
				return stream;
			}

			public bool rename(string newname)
			{
				// The new name stays in the same folder, and File.Move throws if that name is
				// taken, so false is never returned.
				File.Move(path, Path.Combine(Path.GetDirectoryName(path), newname));
				return true;
			}

			public bool setLastModifiedDateAsNow()
			{
				File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
				return true;
			}
		}
	}
}
