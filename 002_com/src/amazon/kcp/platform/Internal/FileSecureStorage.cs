/*
 * Holds string values by key in a dictionary loaded once from the file, then mirrors every change
 * to disk. setValue and removeItemWithKey update the dictionary under its lock and then call save,
 * which rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.amazon.kcp.application;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// Keeps the secure values in one file of the data folder, a line "key TAB Base64(value)" each,
	/// rewritten whole on every change. A key that is not stored reads as "".
	/// </summary>
	public class FileSecureStorage : ISecureStorage
	{
		private readonly string fileName;
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public FileSecureStorage(string fileName)
		{
			this.fileName = fileName;
			if (File.Exists(fileName))
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					int tab = line.IndexOf('\t');
					// A line without a tab, or one that starts with a tab, has no key and is
					// skipped.
					if (tab > 0)
					{
						values[line.Substring(0, tab)] = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(tab + 1)));
					}
				}
			}
		}

		public string getValue(string key)
		{
			lock (values)
			{
				string value;
				return values.TryGetValue(key, out value) ? value : "";
			}
		}

		public bool removeItemWithKey(string key)
		{
			lock (values)
			{
				// Removing a key that is not stored returns false, and because of && the file is
				// not rewritten.
				return values.Remove(key) && save();
			}
		}

		public bool setValue(string key, string value)
		{
			lock (values)
			{
				// Null is stored as "", which is also what an unknown key reads as.
				values[key] = value ?? "";
				return save();
			}
		}

		private bool save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> entry in values)
			{
				text.Append(entry.Key).Append('\t').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(entry.Value))).Append('\n');
			}
			try
			{
				// The full text is written to a ".new" file first, and the old file is deleted
				// only after that succeeds. On an IOException the method returns false, but the
				// dictionary keeps the change.
				File.WriteAllText(fileName + ".new", text.ToString());
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
				File.Move(fileName + ".new", fileName);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}
	}
}
