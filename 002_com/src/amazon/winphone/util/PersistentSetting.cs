using System;
using System.IO;
using com.selvano.common.filesystem;
using com.selvano.common.library;
using com.selvano.common.library.reader;
using com.selvano.common.log;

namespace com.amazon.winphone.util
{
    /// <summary>
    /// The program's settings file, a PDB read and written through a PDBFactory: record 0 holds
    /// the string settings and record 1 the binary settings of a PersistentSettingTool, record 2
    /// the book view settings when they are kept; each record is what the matching write method
    /// produces. save writes back the settings of the tool that load was last given.
    /// </summary>
    public sealed class PersistentSetting
    {
        private const string PDB_NAME = "settings";
        private const string PDB_TYPE = "SETT";

        private static readonly PersistentSetting instance = new PersistentSetting();

        private BookViewSettings bookViewSettings;
        private PDBFactory pdbFactory;
        private string settingsIdentifier;
        private PersistentSettingTool tool;

        private PersistentSetting()
        {
        }

        public static PersistentSetting theOne()
        {
            return instance;
        }

        /// <summary>
        /// Null until settings that keep them have been loaded.
        /// </summary>
        public BookViewSettings getBookViewSettings()
        {
            return bookViewSettings;
        }

        /// <summary>
        /// Fills tool from the file, and the book view settings too when withBookViewSettings is
        /// set. Returns false when the file is missing or damaged; the tool then stays empty, and
        /// the next save creates the file.
        /// </summary>
        public bool load(PDBFactory factory, string identifier, bool withBookViewSettings, PersistentSettingTool settingTool)
        {
            lock (this)
            {
                pdbFactory = factory;
                settingsIdentifier = identifier;
                tool = settingTool;
                if (withBookViewSettings && bookViewSettings == null)
                {
                    bookViewSettings = new BookViewSettings();
                }
                ReadWritePDB pdb = new ReadWritePDB(factory, identifier, PDB_NAME, PDB_TYPE, null);
                if (pdb.getRecordCount() < 2)
                {
                    return false;
                }
                try
                {
                    settingTool.read(reader(pdb.getRecord(0)));
                    settingTool.binary.read(reader(pdb.getRecord(1)));
                    if (withBookViewSettings && pdb.getRecordCount() > 2)
                    {
                        bookViewSettings.read(reader(pdb.getRecord(2)));
                    }
                    return true;
                }
                catch (IOException e)
                {
                    Log.log(Log.ERROR, "PersistentSetting.load: damaged settings " + identifier, e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Without withBookViewSettings, book view settings already in the file are kept as they
        /// are.
        /// </summary>
        public void save(bool withBookViewSettings)
        {
            lock (this)
            {
                if (tool == null)
                {
                    Log.log(Log.ERROR, "PersistentSetting.save called before load");
                    return;
                }
                ReadWritePDB pdb = new ReadWritePDB(pdbFactory, settingsIdentifier, PDB_NAME, PDB_TYPE, null);
                sbyte[] keptBookView = pdb.getRecordCount() > 2 ? pdb.getRecord(2) : null;
                pdb.deleteAll();
                MemoryStream buffer = new MemoryStream();
                using (DataOutputStream output = new DataOutputStream(buffer))
                {
                    tool.write(output);
                }
                pdb.addRecord((sbyte[])(object)buffer.ToArray());
                buffer = new MemoryStream();
                using (DataOutputStream output = new DataOutputStream(buffer))
                {
                    tool.binary.write(output);
                }
                pdb.addRecord((sbyte[])(object)buffer.ToArray());
                if (withBookViewSettings && bookViewSettings != null)
                {
                    buffer = new MemoryStream();
                    using (DataOutputStream output = new DataOutputStream(buffer))
                    {
                        bookViewSettings.write(output);
                    }
                    pdb.addRecord((sbyte[])(object)buffer.ToArray());
                }
                else if (keptBookView != null)
                {
                    pdb.addRecord(keptBookView);
                }
                if (!pdb.save())
                {
                    Log.log(Log.ERROR, "PersistentSetting.save: cannot write " + settingsIdentifier);
                }
            }
        }

        private static DataInputStream reader(sbyte[] record)
        {
            return new DataInputStream(new MemoryStream((byte[])(object)record));
        }
    }
}
