using System;
using System.IO;
using com.amazon.winphone.util;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// One file or directory of the local file system, by absolute path. Streams it opens are
	/// independent of the connection and stay usable after close. Times are Unix milliseconds.
	/// </summary>
	public class FileConnection : IFileConnection
	{
		private string path;

		public FileConnection(string path)
		{
			this.path = path;
		}

		public void close()
		{
		}

		/// <summary>
		/// Creates an empty file; throws IOException if it already exists.
		/// </summary>
		public void create()
		{
			new FileStream(path, FileMode.CreateNew, FileAccess.Write).Close();
		}

		/// <summary>
		/// Deletes a file or an empty directory; false when it is missing or cannot be deleted.
		/// </summary>
		public bool delete()
		{
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
					return true;
				}
				if (Directory.Exists(path))
				{
					Directory.Delete(path, false);
					return true;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		public bool exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public long fileSize()
		{
			return new FileInfo(path).Length;
		}

		/// <summary>
		/// 0 when the file is missing.
		/// </summary>
		public long lastModified()
		{
			if (!exists())
			{
				return 0;
			}
			return DateTimeUtilities.ConvertToUnixMilliseconds(File.GetLastWriteTimeUtc(path));
		}

		/// <summary>
		/// Names of the entries of this directory, sorted; directory names end with the separator.
		/// </summary>
		public string[] list()
		{
			string[] dirs = Directory.GetDirectories(path);
			string[] files = Directory.GetFiles(path);
			string[] names = new string[dirs.Length + files.Length];
			for (int i = 0; i < dirs.Length; i++)
			{
				names[i] = Path.GetFileName(dirs[i]) + Path.DirectorySeparatorChar;
			}
			for (int i = 0; i < files.Length; i++)
			{
				names[dirs.Length + i] = Path.GetFileName(files[i]);
			}
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}

		public void mkdir()
		{
			Directory.CreateDirectory(path);
		}

		public Stream openInputStream()
		{
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
		}

		public Stream openOutputStream(long byteOffset, bool truncate)
		{
			FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read | FileShare.Delete);
			if (truncate)
			{
				stream.SetLength(byteOffset);
			}
			stream.Seek(byteOffset, SeekOrigin.Begin);
			return stream;
		}

		/// <summary>
		/// newname is a full path, or a bare name kept in the same directory. The connection follows
		/// the file to its new name.
		/// </summary>
		public bool rename(string newname)
		{
			string target = newname.IndexOf(Path.DirectorySeparatorChar) < 0 ? Path.Combine(Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar)), newname) : Path.GetFullPath(newname);
			try
			{
				if (File.Exists(path))
				{
					File.Move(path, target);
				}
				else
				{
					Directory.Move(path, target);
				}
				path = target;
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		public bool setLastModifiedDateAsNow()
		{
			try
			{
				File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}
	}
}
