/*
 * Holds a book's settings in two in-memory maps: strings by name here, and byte arrays by name in
 * the nested BinarySettings. Each map is serialized as a flat stream of key/value records by its
 * read and write methods. load and save hand the work to the PersistentSetting singleton, passing
 * the saveBookViewSettings flag (and, for load, this instance). read replaces every current entry,
 * while set overwrites a single one.
 */
using System;
using System.Collections.Generic;
using System.IO;

using com.amazon.winphone.util;
using com.selvano.common.filesystem;

/**
 * Wrapper around PersistentSetting to be used to load/save settings for a complete book.
 * @see PersistentSetting
 */

namespace com.selvano.common.library
{
	public class PersistentSettingTool
	{
		/// <summary>
		/// Backed by Hashtable, so looking up a missing name yields null and set overwrites rather
		/// than throwing.
		/// </summary>
		private Hashtable<String, String> _StringSettings = new Hashtable<String, String>();

		public BinarySettings binary = new BinarySettings();


		private readonly bool saveBookViewSettings;

		public PersistentSettingTool() : this(true)
        {
		}

		public PersistentSettingTool(bool saveBookViewSettings)
		{
			this.saveBookViewSettings = saveBookViewSettings;
		}

		/**
	     * for backward compatibility
	     *
	     * @param name
	     * @param defaultValue
	     * @return
	     */
		public String get(String name, String defaultValue)
		{
			// A stored null cannot be told apart from a missing name, so either case returns
			// defaultValue.
			String oldValue = _StringSettings[name];
			if (oldValue != null)
			{
				return oldValue;
			}
			else
			{
				return defaultValue;
			}
		}



		/**
	     * Load the settings from the underlying persistent storage.
	     */
		public bool load(PDBFactory pdbFactory, String settingsIdentifier)
		{
			return PersistentSetting.theOne().load(pdbFactory, settingsIdentifier, saveBookViewSettings, this);
			
		}

		public void read(DataInputStream inputStream)
		{
			// Clearing first stops entries that are absent from the stream from surviving a
			// reload.
			_StringSettings.Clear();
			try
			{
				// Each record is two readUTF strings, name then value. The empty
				// EndOfStreamException catch ends reading quietly if the stream stops mid-record,
				// keeping the pairs already added.
				while (!inputStream.EndOfStream)
				{
					String keyName = inputStream.readUTF();
					String keyValue = inputStream.readUTF();
					_StringSettings.Add(keyName, keyValue);
				}
			}
			catch (EndOfStreamException ex)
			{ }
		}


		/**
	     * for backward compatibility
	     *
	     * @param name
	     * @return
	     */
		public String remove(String name)
		{
			// Returns the removed value, or null when the name was not present.
			String s = _StringSettings[name];
			if (s != null)
			{
				_StringSettings.Remove(name);
			}

			return s;
		}

		/**
	     * Save the settings into the underlying persistent storage.
	     */
		public void save()
		{
			PersistentSetting.theOne().save(saveBookViewSettings);
		}

		/**
	     * for backward compatibility
	     *
	     * @param name
	     * @param value
	     */
		public void set(String name, String value)
		{
			_StringSettings.Add(name, value);
		}

		public void write(DataOutputStream outputStream)
		{
			// Pairs are written in dictionary enumeration order, and read does not depend on any
			// order.
			foreach (String keyName in _StringSettings.Keys)
			{
				String keyValue = _StringSettings[keyName];
				outputStream.writeUTF(keyName);
				outputStream.writeUTF(keyValue);
			}
			outputStream.flush();
		}

		/**
	     * Encapsulate settings methods for binary data.
	     */
		public class BinarySettings
		{
			
			/// <summary>
			/// Stream format per entry: name via writeUTF, then an int byte count, then that many
			/// bytes.
			/// </summary>
			private Hashtable<String, sbyte[]> _BinarySettings = new Hashtable<String, sbyte[]> ();

			public sbyte[] get(String name, sbyte[] defaultValue)
			{
				sbyte[] b = _BinarySettings[name];
				if (b != null)
				{
					return b;
				}
				else
				{
					return defaultValue;
				}
			}

			public void read(DataInputStream inputStream)
			{
				_BinarySettings.Clear();

				try
				{
					while (!inputStream.EndOfStream)
					{
						String keyName = inputStream.readUTF();
						// The int read before the bytes sizes the array, so each value comes back
						// at its written length.
						sbyte[] keyValue = new sbyte[inputStream.readInt()];
						inputStream.read(keyValue);
						_BinarySettings.Add(keyName, keyValue);
					}
				}
				catch (EndOfStreamException ex)
				{ }
			}

			public sbyte[] remove(String name)
			{
				sbyte[] b = _BinarySettings[name];
				if (b != null)
				{
					_BinarySettings.Remove(name);
				}
				return b;
			}

			public void set(String name, sbyte[] value)
			{
				_BinarySettings.Add(name, value);
			}

			public void write(DataOutputStream outputStream)
			{
				foreach (String keyName in _BinarySettings.Keys)
				{
					sbyte[] keyValue = _BinarySettings[keyName];
					outputStream.writeUTF(keyName);
					// Writing the length before the bytes lets read allocate the array before
					// copying the data back.
					outputStream.writeInt(keyValue.Length);
					outputStream.write(keyValue, 0, keyValue.Length);
				}
				outputStream.flush();
			}
		}
	}
}
