/*
 * Configuration data lives in native memory from Module1.malloc, and Parameters creates, measures,
 * merges and frees it through raw pointers. create_default_config allocates the file name as an
 * empty zero-terminated string and zeroed list and map, each only while its pointer is still null.
 * attach_cfg_to_new_cfg copies entry structs, so two lists can point to the same name and value
 * buffers. detach_configuration empties a list without freeing those buffers, and
 * destroy_configuration with flag 1 frees them.
 */
using System;
using System.Runtime.InteropServices;

namespace parameters
{
    /// <summary>A counted byte string in native memory, kept zero-terminated.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ConfigString
    {
        public sbyte* Data;
        /// <summary>
        /// Byte count without the terminating zero: the empty string has Length 0 over a one-byte
        /// buffer.
        /// </summary>
        public uint Length;
    }

    /// <summary>One configuration entry: name, value and its attributes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigEntry
    {
        public ConfigString Name;
        public ConfigString Value;
        public int LowThreshold;
        public int HighThreshold;
        public int SaveConfig;
        public int Security;
        public int Flags;
        public int FunctionMask;
        public int Address;
    }

    /// <summary>The 156-byte record copy2binEntry fills: name[64], value[64], seven Int32.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ConfigEntryBin
    {
        public fixed byte Bytes[156];
    }

    /// <summary>What a list and a map share: a growable array of entries in native memory.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ConfigBase
    {
        /// <summary>
        /// Count slots are in use out of Capacity allocated; a zeroed base (null, 0, 0) is the
        /// empty state, which destroy_base also restores.
        /// </summary>
        public ConfigEntry* Entries;
        public int Count;
        public int Capacity;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigList
    {
        public ConfigBase Base;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigMap
    {
        public ConfigBase Base;
    }

    /// <summary>
    /// The native configuration behind Parameters: the file name, the entry list and the map,
    /// created empty by create_default_config.
    /// </summary>
    public unsafe partial class Parameters
    {
        public void create_default_config()
        {
            if (configfile == null)
            {
                configfile = (ConfigString*)Module1.malloc((uint)sizeof(ConfigString));
                // One byte holds only the terminator, so Data is a valid empty C string.
                configfile->Data = (sbyte*)Module1.malloc(1u);
                configfile->Data[0] = 0;
                configfile->Length = 0;
            }
            if (configuration == null)
            {
                configuration = (ConfigList*)Module1.malloc((uint)sizeof(ConfigList));
                *configuration = new ConfigList();
            }
            if (configuration_map == null)
            {
                configuration_map = (ConfigMap*)Module1.malloc((uint)sizeof(ConfigMap));
                *configuration_map = new ConfigMap();
            }
        }

        static uint string_length(ConfigString* s)
        {
            // A null string counts as length 0.
            return s == null ? 0u : s->Length;
        }

        static sbyte* string_data(ConfigString* s)
        {
            return s->Data;
        }

        static void* memcpy(void* dst, void* src, uint n)
        {
            return Module1.memcpy(dst, src, n);
        }

        static int configuration_size(ConfigList* c)
        {
            // A null list has size 0, so test_cfg_empty is also true for null.
            return c == null ? 0 : c->Base.Count;
        }

        static bool test_cfg_empty(ConfigList* c)
        {
            return configuration_size(c) == 0;
        }

        /// <summary>Frees the list; flag 1 frees the entries' strings too.</summary>
        static void destroy_configuration(ConfigList* c, uint flag)
        {
            // destroy_base zeroes the base before the container itself is freed.
            destroy_base(&c->Base, flag);
            Module1.free(c);
        }

        static void destroy_configuration_map(ConfigMap* m, uint flag)
        {
            destroy_base(&m->Base, flag);
            Module1.free(m);
        }

        static void destroy_base(ConfigBase* b, uint flag)
        {
            // With any flag other than 1, the name and value buffers stay allocated for whatever
            // else points to them.
            for (int i = 0; flag == 1u && i < b->Count; i++)
            {
                Module1.free(b->Entries[i].Name.Data);
                Module1.free(b->Entries[i].Value.Data);
            }
            Module1.free(b->Entries);
            *b = new ConfigBase();
        }

        /// <summary>Drops the entries from the list without freeing what they point to.</summary>
        static void detach_configuration(ConfigList* c)
        {
            if (c != null)
            {
                // Only Count is reset, so Entries and Capacity are kept and the next attach reuses
                // the array.
                detach_configuration_map(&c->Base);
            }
        }

        static void detach_configuration_map(ConfigBase* m)
        {
            if (m != null)
            {
                m->Count = 0;
            }
        }

        /// <summary>Appends src's entries to dst; both then point to the same strings.</summary>
        static void attach_cfg_to_new_cfg(ConfigList* dst, ConfigList* src)
        {
            if (dst == null || src == null)
            {
                return;
            }
            ConfigBase* b = &dst->Base;
            // The array grows only when the merged count exceeds Capacity, and then to exactly
            // that count, at least 16. Example: an empty dst plus 3 entries gives capacity 16.
            // Count 10 plus 10 with Capacity 16 gives 20. An empty src into an empty dst allocates
            // nothing.
            if (b->Count + src->Base.Count > b->Capacity)
            {
                int capacity = Math.Max(16, b->Count + src->Base.Count);
                ConfigEntry* entries = (ConfigEntry*)Module1.malloc((uint)(capacity * sizeof(ConfigEntry)));
                for (int i = 0; i < b->Count; i++)
                {
                    // Old entries are moved by struct copy before the old array is freed.
                    entries[i] = b->Entries[i];
                }
                Module1.free(b->Entries);
                b->Entries = entries;
                b->Capacity = capacity;
            }
            for (int i = 0; i < src->Base.Count; i++)
            {
                // A struct copy, so dst now shares src's string pointers.
                b->Entries[b->Count++] = src->Base.Entries[i];
            }
        }
    }
}
