/*
 * Runs one check of the device's identity, picked by the sub type. Both constructors call
 * SetupDesc, which sets the names, the default StrValue and the limits 0 to 1. Execute opens the
 * device with CheckModel and reads the ids once. It then runs the sub type's check, which starts
 * at a pass (100) and drops to a fail (999) with its own error code. The test state follows from
 * m_Result. The start and stop events bracket the run, except when the device cannot be opened, in
 * which case neither is raised.
 */
using System;
using System.IO;
using pelrevan;

namespace testprogram.testitem
{
    /// <summary>
    /// Reads the device's identity: 15 checks the firmware id against the item's value, 107 puts
    /// hardware id, serial number and firmware id into the log, 16 checks that the external
    /// library named by the item's value is beside the program.
    /// </summary>
    public class DeviceInfo : TestItem
    {
        public DeviceInfo(uint p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            // lbFinish stays false only if SetupDesc throws. The finally block then disposes the
            // base part of the half-built item while the exception goes on to the caller.
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType);
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }
        }

        public DeviceInfo(uint p_SubType)
            : base(p_SubType)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType);
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }
        }

        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("DeviceInfo::SetupDesc()");
            m_XML_TestType = "DeviceInfo";
            // Any sub type other than 15, 107 or 16 leaves the names and StrValue as they were.
            // Execute runs no check for it and m_Result stays 100, so it passes.
            if (p_SubType == 15)
            {
                m_XML_TestName = "Check FWID";
                m_Description = "Check FWID is intended to compare the firmware ID of the device with the expected one";
                m_Type = "DeviceInfo\t: Check FWID";
                m_StrValue = "0x00000000"; // [Hex]FirmwareID
            }
            else if (p_SubType == 107)
            {
                m_XML_TestName = "Get HW/SN/FW";
                m_Description = "Get HW/SN/FW is intended to write hardware ID, serial number and firmware ID in the log";
                m_Type = "DeviceInfo\t: Get HW/SN/FW";
                m_StrValue = "";
            }
            else if (p_SubType == 16)
            {
                m_XML_TestName = "Check External Library";
                m_Description = "Check External Library is intended to check that the external library file is beside the program";
                m_Type = "DeviceInfo\t: Check External Library";
                m_StrValue = "FileDispatcher.exe"; // [String]LibraryFileName
            }

            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            m_HighLimit = 1;
            m_LowLimit = 0;
        }

        public override void Execute()
        {
            Module1.ConsoleShow("DeviceInfo::Execute()");
            ResetProgress(1, 14);

            m_ErrorCode = 0;
            m_ErrorMsg = "";

            SetProgress(1, 100);
            // A positive return means the device did not open. The item ends with error 1001,
            // without the start or stop events and without setting m_Result or m_TestState.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            raise_EventStartRun(this, new EventArgs());
            // The ids are read once here, and every branch below uses the values this call leaves
            // in the device object.
            m_SelsatiaDevice.readDeviceID();
            uint firmwareId = m_SelsatiaDevice.firmwareId;
            m_Result = 100;

            if (m_SubType == 15)
            {
                uint expected = Module1.HexStr0x2Int(m_StrValue);
                // Both ids are printed as eight upper-case hex digits, so a firmware id of 0x1A2B
                // shows as 0x00001A2B.
                m_Console += "FWID = 0x" + firmwareId.ToString("X8") + ", expected 0x" + expected.ToString("X8") + Environment.NewLine;
                if (firmwareId != expected)
                {
                    m_Result = 999;
                    m_ErrorCode = 1010;
                    m_ErrorMsg = "FWID Mismatch";
                }
            }
            else if (m_SubType == 107)
            {
                // An id of all zero bits or all one bits counts as a failed read, so nothing is
                // put in the log for it.
                if (firmwareId == 0 || firmwareId == uint.MaxValue)
                {
                    m_Result = 999;
                    m_ErrorCode = 1011;
                    m_ErrorMsg = "Read Device ID Error";
                }
                else
                {
                    // Only this sub type fills m_LogContent, and the same text is also added to
                    // the console.
                    m_LogContent = "HWID = 0x" + m_SelsatiaDevice.hardwareId.ToString("X8") + Environment.NewLine
                        + "SN = 0x" + m_SelsatiaDevice.serialNo.ToString("X8") + Environment.NewLine
                        + "FWID = " + m_SelsatiaDevice.get_fwIdString() + Environment.NewLine;
                    m_Console += m_LogContent;
                }
            }
            else if (m_SubType == 16)
            {
                // The file name is joined to the program's folder. Because the length check runs
                // first, an empty StrValue fails without File.Exists being called.
                string library = Module1.AppendCurrentPath(m_StrValue);
                m_Console += "External library: " + library + Environment.NewLine;
                if (m_StrValue.Length == 0 || !File.Exists(library))
                {
                    m_Result = 999;
                    m_ErrorCode = 1012;
                    m_ErrorMsg = "External Library Not Found";
                }
            }

            // The item passes only when no branch moved m_Result away from 100.
            m_TestState = (m_Result == 100) ? t_TState.TS_Pass : t_TState.TS_Fail;
            FullProgress();
            raise_EventStopRun(this, new EventArgs());
        }
    }
}
