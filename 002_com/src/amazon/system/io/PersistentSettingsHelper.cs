/*
 * Typed front end over a single PersistentSettingTool that keeps every value as a string. Booleans
 * are stored as "1" or "0", and ints as decimal text that is parsed again on read. Binary values
 * go through the nested BinarySettings wrapper, which forwards to the tool's own binary store.
 * load reads a fixed file name under the platform's persistent path, while save, read and write
 * pass straight through to the tool.
 */
using System;
using com.amazon.winphone.util;
using com.selvano.common.library;
using com.selvano.common.log;
using com.amazon.system.io.Internal;

namespace com.amazon.system.io
{
    public class PersistentSettingsHelper
    {
        public BinarySettings binary;

        /// <summary>
        /// Built with false and shared by every member here and by the BinarySettings wrapper
        /// created in the constructor.
        /// </summary>
        private PersistentSettingTool persistentSettingTools = new PersistentSettingTool(false);

        public PersistentSettingsHelper()
        {
            binary = new BinarySettings(persistentSettingTools.binary);
        }
        
        public bool get(String name, bool defaultValue)
        {
            // The default travels as "1" or "0", and the stored text is parsed as an int, so any
            // nonzero number reads as true; text that is not a number makes int.Parse throw
            // FormatException.
            return (int.Parse(get(name, defaultValue ? "1" : "0")) != 0);
        }

        public int get(String name, int defaultValue)
        {
            // Stored text that is not a number, or that falls outside the int range, makes
            // int.Parse throw.
            return int.Parse(get(name, defaultValue.ToString()));
        }

        public string get(String name, string defaultValue)
        {
            return persistentSettingTools.get(name, defaultValue );
        }

        public bool load(IFileConnectionFactory fileConnectionFactory)
        {
            // No separator is inserted, so the file name is appended directly to whatever
            // getPersistentPath returns.
            return persistentSettingTools.load(new FileConnectionPDBFactory(fileConnectionFactory), fileConnectionFactory.getPathDescriptor().getPersistentPath() + "persistentSettingsHelper.par");
        }

        public void read(DataInputStream ins0)
        {
            persistentSettingTools.read(ins0);
        }

        public string remove(String name)
        {
        return persistentSettingTools.remove(name);
        }

        public void save()
        {
        persistentSettingTools.save();
        }

        public void set(String name, bool value)
        {
            persistentSettingTools.set(name, (value ? "1" : "0"));
        }

        public void set(String name, int value)
        {
            persistentSettingTools.set(name, value.ToString());
        }

        public void set(String name, String value)
        {
            persistentSettingTools.set(name, value);
        }

        public void write(DataOutputStream xout)
        {
            persistentSettingTools.write(xout);
        }

        /// <summary>
        /// Thin pass-through to the tool's binary section, so byte-array values share the same load
        /// and save as the string values.
        /// </summary>
        public class BinarySettings
        {
            private PersistentSettingTool.BinarySettings binary;

            public BinarySettings(PersistentSettingTool.BinarySettings binary)
            {
                this.binary = binary;
            }

            public sbyte[] get(String name, sbyte[] defaultValue)
            {
                return binary.get(name, defaultValue);
            }

            public void read(DataInputStream ins)
            {
                binary.read(ins);
            }

            public sbyte[] remove(String name)
            {
                return binary.remove(name);
            }

            public void set(String name, sbyte[] value)
            {
                binary.set(name, value);
            }

            public void write(DataOutputStream xout)
            {
                binary.write(xout);
            }
        }
    }
}
