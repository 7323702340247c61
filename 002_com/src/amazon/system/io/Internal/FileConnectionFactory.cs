using System;
using System.IO;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// Files of the program under one data folder: the books lie in the folder itself (the one
	/// application path) and the program keeps its own files in its "system" subfolder (the
	/// persistent path). Both paths are absolute and end with the separator, because callers append
	/// file names to them directly.
	/// </summary>
	public class FileConnectionFactory : IFileConnectionFactory
	{
		public const string SYSTEM_FOLDER = "system";

		private readonly PathDescriptor pathDescriptor;

		public FileConnectionFactory(string dataFolder)
		{
			string root = Path.GetFullPath(dataFolder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			string persistent = root + SYSTEM_FOLDER + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(persistent);
			pathDescriptor = new PathDescriptor(new string[] { root }, persistent);
		}

		/// <summary>
		/// Free bytes on the mounted drive that holds the path: the drive with the longest root that
		/// the path starts with.
		/// </summary>
		public long avaliableSizeForPath(string path)
		{
			string full = Path.GetFullPath(path);
			DriveInfo best = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName;
				if (full.StartsWith(root, StringComparison.Ordinal) && (best == null || root.Length > best.RootDirectory.FullName.Length) && drive.IsReady)
				{
					best = drive;
				}
			}
			return best == null ? 0 : best.AvailableFreeSpace;
		}

		public char getFileSeparator()
		{
			return Path.DirectorySeparatorChar;
		}

		public IPathDescriptor getPathDescriptor()
		{
			return pathDescriptor;
		}

		public IFileConnection openFile(string filename)
		{
			return new FileConnection(Path.GetFullPath(filename));
		}
	}
}
