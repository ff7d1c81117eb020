using System;
using System.Collections.Generic;
using System.Linq;
using parameters;

namespace testprogram.testitem
{
    /// <summary>
    /// Programs the XMLS parameters loaded from the parameter file (the device's headed
    /// parameters) into the parameter area of the flash, as headed-parameter records, and
    /// compares the area with them. Compare's StrValue "0;0;0" ignores the config ID, version and
    /// revision when set.
    /// </summary>
    public partial class SetupConfig
    {
        public event EventHandler EventMonitorReset;

        /// <summary>Controllers of type S run the new flow, the others the debug-interface one.</summary>
        public override void Execute()
        {
            if (m_SelsatiaDevice != null && m_SelsatiaDevice.ControllerType == "S")
            {
                NewWayToExecute();
            }
            else
            {
                OldWayToExecute();
            }
        }

        /// <summary>Raw-data parameters (types 26 and 42) are the cal/cfg data that UpdateAll = false leaves out.</summary>
        private static bool IsRawData(HeadedParameter p_Parameter)
        {
            return p_Parameter.ParamType == 26 || p_Parameter.ParamType == 42;
        }

        /// <summary>
        /// Writes the records to the parameter area and, when p_Check is set, reads them back
        /// through UpdateConfigTest_NewFlow.
        /// </summary>
        private int ProgramConfig(bool p_UpdateAll, bool p_Check)
        {
            SortedList<ushort, HeadedParameter> list = m_SelsatiaDevice.m_HeadedParameters.m_Parameters;
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            memory.FlashSize = 0;
            uint size = 0;
            foreach (KeyValuePair<ushort, HeadedParameter> entry in list)
            {
                bool ok = true;
                if (!p_UpdateAll && IsRawData(entry.Value))
                {
                    continue;
                }
                byte[] record = m_SelsatiaDevice.m_HeadedParameters.PacketizeOne(entry.Key, ref ok);
                if (!ok)
                {
                    return Fail(1809, "Parameter " + entry.Value.Name + " Error");
                }
                foreach (byte b in record)
                {
                    memory.FillFlashBuffer(size++, b);
                }
            }
            if (size == 0)
            {
                return Fail(1808, "No Parameters Loaded");
            }
            int written = m_SelsatiaDevice.PFlashOperation(ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashWrite);
            if (written != 0)
            {
                return Fail(1810, "Writing Parameters Error");
            }
            m_Console += list.Count + " parameters, " + size + " bytes written" + Environment.NewLine;
            int result = p_Check ? UpdateConfigTest_NewFlow(p_UpdateAll) : 100;
            EventHandler reset = EventMonitorReset;
            if (result == 100 && reset != null)
            {
                reset(this, EventArgs.Empty);
            }
            return result;
        }

        public int UpdateConfig(bool p_UpdateAll)
        {
            return ProgramConfig(p_UpdateAll, true);
        }

        public int UpdateConfigNew(bool p_UpdateAll, bool p_Check)
        {
            return ProgramConfig(p_UpdateAll, p_Check);
        }

        public int UpdateConfigNew_NewFlow(bool p_UpdateAll, bool p_Check)
        {
            return ProgramConfig(p_UpdateAll, p_Check);
        }

        /// <summary>Is this the config ID, version or revision that StrValue asks to ignore?</summary>
        private bool Ignored(string p_Name)
        {
            string[] fields = m_StrValue.Split(';');
            string name = (p_Name ?? "").Replace(" ", "").Replace("_", "").ToLowerInvariant();
            string[] names = { "configid", "configversion", "configrevision" };
            for (int i = 0; i < names.Length; i++)
            {
                if (name == names[i] && fields.Length > i && fields[i].Trim() == "1")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Reads the parameter area and compares each loaded parameter with the flash's record.</summary>
        public int CompareConfig_NewFlow(bool p_UpdateAll)
        {
            if (UpdateConfigTest_NewFlow(p_UpdateAll) != 100)
            {
                return 999;
            }
            // Each loaded id reads back in its own type, length and form (decimal or hex); the
            // parse marks the ones it found UpToDate.
            HeadedParameters inFlash = new HeadedParameters();
            foreach (KeyValuePair<ushort, HeadedParameter> entry in m_SelsatiaDevice.m_HeadedParameters.m_Parameters)
            {
                inFlash.m_Parameters.Add(entry.Key, new HeadedParameter { ParamType = entry.Value.ParamType, Length = entry.Value.Length, Value = entry.Value.AsHexa ? "0x" : "" });
            }
            inFlash.ParseBuffer(m_SelsatiaDevice.m_Flash.PFlashData);
            int result = 100;
            foreach (KeyValuePair<ushort, HeadedParameter> entry in m_SelsatiaDevice.m_HeadedParameters.m_Parameters)
            {
                if ((!p_UpdateAll && IsRawData(entry.Value)) || Ignored(entry.Value.Name))
                {
                    continue;
                }
                bool ok = true;
                HeadedParameter stored = inFlash.m_Parameters[entry.Key];
                if (!stored.UpToDate || !inFlash.PacketizeOne(entry.Key, ref ok).SequenceEqual(m_SelsatiaDevice.m_HeadedParameters.PacketizeOne(entry.Key, ref ok)))
                {
                    m_Console += entry.Value.Name + " (" + entry.Key + ") = " + (stored.UpToDate ? stored.Value : "missing") + ", expected " + entry.Value.Value + Environment.NewLine;
                    result = Fail(1811, "Parameters Mismatch");
                }
            }
            return result;
        }

        public int CompareConfig(bool p_UpdateAll)
        {
            return CompareConfig_NewFlow(p_UpdateAll);
        }
    }
}
