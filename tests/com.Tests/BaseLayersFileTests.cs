/*
 * Exercises the PDB layer over a throwaway folder on disk. Records are added, changed and deleted
 * through ReadWritePDB, saved, and read back through the ReadPDB the factory opens on the same
 * identifier, with record IDs checked against positions. Other tests list the folder's book files
 * with their settings files, and round-trip the application settings through the same disk file
 * system. The constructor gives each test its own folder, and Dispose removes it with everything
 * written inside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.selvano.common.filesystem;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The files of the library folder through FileConnectionPDBFactory: PDB records edited with
	/// ReadWritePDB and read back by InputStreamReadPDB, the list of book files with their
	/// settings files, and the application settings file.
	/// </summary>
	public class BaseLayersFileTests : IDisposable
	{
		private readonly DiskFileSystem fileSystem;
		private readonly FileConnectionPDBFactory factory;
		private readonly string folder;

		public BaseLayersFileTests()
		{
			// xUnit builds a new instance for each test, so the GUID gives every test an empty
			// folder of its own and no file carries over between tests.
			folder = Path.Combine(Path.GetTempPath(), "baselayers-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			fileSystem = new DiskFileSystem(folder);
			factory = new FileConnectionPDBFactory(fileSystem);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private static sbyte[] bytes(string text)
		{
			// The CLR accepts byte[] and sbyte[] as the same array layout, so going through object
			// reinterprets the ASCII bytes as the sbyte records the PDB API takes; a direct C#
			// cast between them is not allowed.
			return (sbyte[])(object)Encoding.ASCII.GetBytes(text);
		}

		private static string text(sbyte[] record)
		{
			return Encoding.ASCII.GetString((byte[])(object)record);
		}

		[Fact]
		public void recordsWrittenByReadWritePdbAreReadBackByInputStreamReadPdb()
		{
			string id = factory.createBookIdentifier("notes.pdb");
			ReadWritePDB pdb = new ReadWritePDB(factory, id, "Notes", "BPAR", null);
			Assert.Equal(0, pdb.getRecordCount());
			// IDs follow the order of adding, starting at 0, as the next line checks.
			int first = pdb.addRecord(bytes("first"));
			int second = pdb.addRecord(bytes("second record"));
			Assert.Equal(new[] { 0, 1 }, new[] { first, second });
			Assert.True(pdb.save());

			ReadPDB read = factory.getReadPDB(id);
			Assert.Equal(2, read.getRecordCount());
			Assert.Equal("first", text(read.getRecord(0)));
			Assert.Equal("second record", text(read.getRecord(1)));
			sbyte[] header = read.getHeader();
			// The name given at creation leads the header, NUL terminated, and the type passed in
			// appears at offset 60 followed by MOBI.
			Assert.Equal("Notes\0", text(header).Substring(0, 6));
			Assert.Equal("BPARMOBI", text(header).Substring(60, 8));
			// The date is only bounded: at least 1000000000 and within int, so a zero or unset
			// date fails.
			Assert.InRange(read.getLastModificationDate(), 1000000000, int.MaxValue);
			read.close();

			// Reopening an existing file keeps its stored name: the Notes check further down shows
			// that the name and type given here are not applied.
			pdb = new ReadWritePDB(factory, id, "other", "BOOK", null);
			Assert.Equal(2, pdb.getRecordCount());
			pdb.modifyRecordOfID(bytes("changed"), first);
			pdb.deleteRecordOfID(second);
			int third = pdb.addRecord(bytes("third"));
			// An empty record is kept as an entry of its own and reads back as an empty array at
			// position 2.
			pdb.addRecord(new sbyte[0]);
			Assert.True(pdb.save());

			read = factory.getReadPDB(id);
			Assert.Equal(3, read.getRecordCount());
			Assert.Equal("changed", text(read.getRecord(0)));
			Assert.Equal("third", text(read.getRecord(1)));
			Assert.Empty(read.getRecord(2));
			Assert.Equal("Notes\0", text(read.getHeader()).Substring(0, 6));
			read.close();

			pdb = new ReadWritePDB(factory, id, "other", "BOOK", null);
			// After the delete, position 0 keeps ID first and the record added later sits at
			// position 1 with ID third; an ID never handed out, such as 99, gives null.
			Assert.Equal(first, pdb.getIDOfRecord(0));
			Assert.Equal(third, pdb.getIDOfRecord(1));
			Assert.Equal("third", text(pdb.getRecordOfId(third)));
			Assert.Null(pdb.getRecordOfId(99));
		}

		/// <summary>
		/// Orders records by their first byte alone, so b1 and b2 compare equal and keep the order
		/// in which they were added.
		/// </summary>
		private class ByFirstByte : RecordComparator
		{
			public int compare(sbyte[] record1, sbyte[] record2)
			{
				return record1[0] - record2[0];
			}
		}

		[Fact]
		public void comparatorPlacesNewRecordsWhileIdsStayWithTheirRecords()
		{
			// No such file exists, so the PDB starts empty, and the comparator decides the
			// position of each record added.
			ReadWritePDB pdb = new ReadWritePDB(factory, factory.createBookIdentifier("missing.mbp"), "m", "BPAR", new ByFirstByte());
			int c = pdb.addRecord(bytes("c"));
			int a = pdb.addRecord(bytes("a"));
			int b1 = pdb.addRecord(bytes("b1"));
			int b2 = pdb.addRecord(bytes("b2"));
			Assert.Equal(new[] { "a", "b1", "b2", "c" }, new[] { text(pdb.getRecord(0)), text(pdb.getRecord(1)), text(pdb.getRecord(2)), text(pdb.getRecord(3)) });
			Assert.Equal(new[] { a, b1, b2, c }, new[] { pdb.getIDOfRecord(0), pdb.getIDOfRecord(1), pdb.getIDOfRecord(2), pdb.getIDOfRecord(3) });
			// ID 0 still names c, the first record added, although it now sits last: IDs stay with
			// records, not with positions.
			Assert.Equal("c", text(pdb.getRecordOfId(0)));

			pdb.deleteAll();
			// deleteAll also restarts the IDs, so the next record gets ID 0 again.
			Assert.Equal(0, pdb.addRecord(bytes("z")));
		}

		[Fact]
		public void libraryFolderListsBookFilesAndTheirSettingsFiles()
		{
			// Only the .prc, .AZW and .tpz files count as books; the .mbp settings file, the _temp
			// copy and the text file must be left out.
			foreach (string name in new[] { "B1_EBOK.prc", "Title.AZW", "Title.mbp", "B2_EBOK.prc_temp", "notes.txt", "topaz.tpz" })
				File.WriteAllText(Path.Combine(folder, name), "x");
			string root = fileSystem.getApplicationPaths()[0];

			List<string> books = factory.listEBooks();
			books.Sort(StringComparer.Ordinal);
			Assert.Equal(new[] { root + "B1_EBOK.prc", root + "Title.AZW", root + "topaz.tpz" }, books);
			Assert.Equal(root + "Title.mbp", factory.getBookSettings(root + "Title.AZW"));
			Assert.Equal(fileSystem.getPersistentPath() + "bookItemCache.par", factory.getCacheIdentifier());

			Assert.True(factory.getLastModifiedDate(root + "Title.mbp") > 0);
			Assert.Null(factory.getReadPDB(root + "notes.txt"));
			// canRemoveFromCache is false while the book file exists and true once deletePDB has
			// removed it, after which its date reads -1.
			Assert.False(factory.canRemoveFromCache(root + "Title.AZW"));
			Assert.True(factory.deletePDB(root + "Title.AZW"));
			Assert.True(factory.canRemoveFromCache(root + "Title.AZW"));
			Assert.Equal(-1, factory.getLastModifiedDate(root + "Title.AZW"));
		}

		[Fact]
		public void applicationSettingsSurviveSaveAndLoad()
		{
			PersistentSettingsHelper settings = new PersistentSettingsHelper();
			// load returns false while no settings file has been written yet.
			Assert.False(settings.load(fileSystem));
			settings.set("user", "zoë");
			settings.set("fontSize", 7);
			settings.set("night", true);
			// Binary values go through settings.binary and come back as the same sbyte array,
			// negative values included.
			settings.binary.set("token", new sbyte[] { 1, -2, 3 });
			settings.save();

			PersistentSettingsHelper reloaded = new PersistentSettingsHelper();
			Assert.True(reloaded.load(fileSystem));
			Assert.Equal("zoë", reloaded.get("user", "none"));
			Assert.Equal(7, reloaded.get("fontSize", 0));
			Assert.True(reloaded.get("night", false));
			Assert.Equal("none", reloaded.get("missing", "none"));
			Assert.Equal(new sbyte[] { 1, -2, 3 }, reloaded.binary.get("token", null));
		}
	}
}
