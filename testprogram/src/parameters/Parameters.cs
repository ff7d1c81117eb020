/*
 * Wraps a configuration held as raw pointers to a configuration string, a list and a map, together
 * with a USB vendor id, a USB product id and a one-shot modified flag. The public methods pass
 * these pointers to helper functions. Dispose frees the list and map through ReleaseConfiguration.
 */
using System;
using System.Runtime.InteropServices;


namespace parameters
{
    public unsafe partial class Parameters : IDisposable
    {
        #region Positionable Internal Variables

        ConfigString* configfile;
        ConfigList* configuration;
        ConfigMap* configuration_map;

        UInt32 myUsbVid;
        UInt32 myUsbPid;

        #endregion

        /// <summary>
        /// Set by setConfiguration and cleared by the first read of Modified.
        /// </summary>
        bool m_Modified = false;
        #region Release native configuration
        /// <summary>
        /// The native list and map are destroyed only when their pointers are non-null, and the
        /// pointers are cleared, so a Parameters can be disposed twice or before it was built.
        /// </summary>
        unsafe void ReleaseConfiguration()
        {
            if (configuration != null)
            {
                destroy_configuration(configuration, 1u);
                configuration = null;
            }

            if (configuration_map != null)
            {
                destroy_configuration_map(configuration_map, 1u);
                configuration_map = null;
            }
        }
        #endregion

        #region Reinit to Default
        public unsafe void clear()
        {
            // Placed here to simplify access from outside
            detach_configuration(configuration);
            detach_configuration_map((ConfigBase*)configuration_map);
        }
        #endregion

        #region Test if file is okay
        /// <summary>
        /// True only when the configuration string has a positive length.
        /// </summary>
        public unsafe bool fileOkay()
        {
            if (string_length(configfile) <= 0)
                return false;

            return true;
        }
        #endregion

        #region Test if configuration is empty
        public unsafe bool isEmpty()
        {
            return test_cfg_empty(configuration);
        }
        #endregion

        #region Transfer configuration from another type

        public unsafe void setConfiguration(ConfigList* cfg)
        {
            // The current list is detached before cfg is attached, and Modified then reports true
            // once.
            detach_configuration(configuration);
            attach_cfg_to_new_cfg(configuration, cfg);
            m_Modified = true;
        }
        #endregion

        #region "Accessors"
        public UInt32 getMyUsbPid() { return myUsbPid; }
        public UInt32 getMyUsbVid() { return myUsbVid; }

        public void setMyUsbPid(UInt32 usbPid) { myUsbPid = usbPid; }
        public void setMyUsbVid(UInt32 usbVid) { myUsbVid = usbVid; }

        /// <summary>
        /// Reading this property resets it: after a setConfiguration, the first read gives true and
        /// every later read gives false.
        /// </summary>
        public Boolean Modified
        {
            get
            {
                if (m_Modified == true)
                {
                    m_Modified = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public UInt16 Size
        {
            get
            {
                // The cast truncates the size to 16 bits, so a size of 65536 reads as 0.
                return (UInt16)configuration_size(configuration);
            }
        }

        #endregion

        #region Utilities for HeadedParameters interface access

        /// <summary>
        /// Fills a fixed 156-byte record: the name goes in bytes 0–63, the value in bytes 64–127,
        /// then seven Int32 fields at offsets 128 to 152. Each string copies its length plus one
        /// byte, capped at 64, so a string of 64 or more characters fills its slot with no room for
        /// a terminator. Slot bytes past the copy keep whatever dst already held.
        /// </summary>
        unsafe void copy2binEntry(ConfigEntry* src, ConfigEntryBin* dst)
        {
            UInt32 NameLen;
            UInt32 ValueLen;

            NameLen = Math.Min(64u, string_length(&src->Name) + 1);
            memcpy(dst, string_data(&src->Name), NameLen);
            ValueLen = Math.Min(64u, string_length(&src->Value) + 1);
            memcpy((byte*)dst + 64, string_data(&src->Value), ValueLen);
            *((Int32*)((byte*)dst + 128)) = src->LowThreshold;
            *((Int32*)((byte*)dst + 132)) = src->HighThreshold;
            *((Int32*)((byte*)dst + 136)) = src->SaveConfig;
            *((Int32*)((byte*)dst + 140)) = src->Security;
            *((Int32*)((byte*)dst + 144)) = src->Flags;
            *((Int32*)((byte*)dst + 148)) = src->FunctionMask;
            *((Int32*)((byte*)dst + 152)) = src->Address;

        }

        #region IDisposable Members
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Only an explicit Dispose releases the list and map; the finalizer path leaves
                // them alone.
                ReleaseConfiguration();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
