using System;
using System.IO;

namespace testprogram.testitem
{
    /// <summary>
    /// Programs and compares the firmware in the controller's flash. The firmware file is the
    /// StrValue field that is not a number (utility mode puts the file name there), else
    /// m_BINFilePath; a relative name is looked up beside the program.
    /// </summary>
    public partial class ProgFlash
    {
        public event EventHandler EventMonitorReset;
        public event EventHandler EventTriggerConDisconButton;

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

        private string FirmwareFile()
        {
            foreach (string field in m_StrValue.Split(';'))
            {
                double number;
                if (field.Trim().Length > 0 && !double.TryParse(field, out number))
                {
                    return Module1.AppendCurrentPath(field.Trim());
                }
            }
            return (m_BINFilePath == null || m_BINFilePath.Length == 0) ? "" : Module1.AppendCurrentPath(m_BINFilePath);
        }

        /// <summary>Loads the firmware file into the flash buffer and parses its trailer; 0 when usable.</summary>
        private int LoadFirmware()
        {
            string path = FirmwareFile();
            if (path.Length == 0 || !File.Exists(path))
            {
                return Fail(1020, "Firmware File Not Found");
            }
            byte[] file = File.ReadAllBytes(path);
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            memory.FlashSize = 0;
            for (uint i = 0; i < file.Length; i++)
            {
                if (memory.FillFlashBuffer(i, file[i]) != 0)
                {
                    break;
                }
            }
            int parsed = memory.ParseFlashBuffer();
            if (parsed != 0)
            {
                return Fail(1021, "Firmware File Error (" + parsed + ")");
            }
            m_Console += "Firmware " + Path.GetFileName(path) + ": " + memory.GetFirmwareSize() + " bytes" + Environment.NewLine;
            return 0;
        }

        /// <summary>Erases, programs and verifies the firmware; the device is then reset.</summary>
        public int UpdateFirmware_NewFlow()
        {
            if (LoadFirmware() != 0)
            {
                return 999;
            }
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            SetProgress(1, 100);
            if (memory.EraseFlash(m_SelsatiaDevice.m_HidCustom, m_SelsatiaDevice.m_HidTouch, m_SelsatiaDevice.ControllerType) != 0)
            {
                return Fail(1022, "Erase Flash Error");
            }
            SetProgress(1, 100);
            int written = memory.WriteFlash(m_SelsatiaDevice.m_HidCustom, m_SelsatiaDevice.m_HidTouch, m_SelsatiaDevice.ControllerType, false);
            if (written != 0)
            {
                return Fail(written == 9 ? 1024u : 1023u, written == 9 ? "Firmware Checksum Error" : "Program Flash Error");
            }
            EventHandler reset = EventMonitorReset;
            if (reset != null)
            {
                reset(this, EventArgs.Empty);
            }
            return 100;
        }

        public int UpdateFirmware()
        {
            return UpdateFirmware_NewFlow();
        }

        /// <summary>The firmware in flash must have the file's checksum.</summary>
        public unsafe int CompareFirmware_NewFlow()
        {
            if (LoadFirmware() != 0)
            {
                return 999;
            }
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            uint checksum = 0;
            int compared = memory.ChecksumFlashRequest(memory.GetFirmwareSize(), &checksum, m_SelsatiaDevice.m_HidCustom, m_SelsatiaDevice.m_HidTouch, m_SelsatiaDevice.currentImgSrc, m_SelsatiaDevice.ControllerType);
            m_Console += "Checksum flash 0x" + checksum.ToString("X4") + ", file 0x" + memory.GetExpectedChecksum().ToString("X4") + Environment.NewLine;
            if (compared == 9)
            {
                return Fail(1025, "Compare Firmware Error");
            }
            return compared == 0 ? 100 : Fail(1026, "Read Flash Error");
        }

        public int CompareFirmware()
        {
            return CompareFirmware_NewFlow();
        }

        /// <summary>
        /// Programs the wif image like a firmware; the device is then disconnected and connected
        /// again through the window's connect button.
        /// </summary>
        public int UpdateWif()
        {
            int result = UpdateFirmware_NewFlow();
            EventHandler button = EventTriggerConDisconButton;
            if (result == 100 && button != null)
            {
                button(this, EventArgs.Empty);
                button(this, EventArgs.Empty);
            }
            return result;
        }

        /// <summary>
        /// The recovery image at 0x25000 (length in 28-byte units at +4, checksum at +8, data from
        /// +0x20) must be there and match its checksum.
        /// </summary>
        public unsafe int CheckRecoveryFirmwareExist()
        {
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            uint checksum = 0;
            uint fromHeader = 0;
            bool read = memory.UnlockFlash(m_SelsatiaDevice.m_HidCustom) == 0
                && memory.SF_RecoveryFirmware_Checksum(m_SelsatiaDevice.m_HidCustom, 0, &checksum, &fromHeader);
            memory.LockFlash(m_SelsatiaDevice.m_HidCustom);
            m_Console += "Recovery checksum 0x" + checksum.ToString("X8") + ", header 0x" + fromHeader.ToString("X8") + Environment.NewLine;
            if (!read || checksum != fromHeader)
            {
                return Fail(1027, "Recovery Firmware Not Exist");
            }
            return 100;
        }
    }
}
