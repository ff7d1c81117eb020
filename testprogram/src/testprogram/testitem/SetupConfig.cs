/*
 * Defines a test item that writes, compares or reads back the configuration parameters held in a
 * device's flash, with the operation chosen by subtype. Each constructor passes its arguments to
 * the TestItem base and then calls SetupDesc, which sets the display texts and, for the program
 * and compare subtypes, a default semicolon-separated parameter string. The two execute methods
 * check the model, raise the start run event, and pick an update routine from the subtype, the low
 * limit and a firmware id check, then turn the result into pass or fail. NewWayToExecute wraps
 * this work in the device's flash pre- and post-settings and calls the _NewFlow routines;
 * OldWayToExecute manages the controller debug interface itself. UpdateConfigTest and
 * UpdateConfigTest_NewFlow read the configuration back from flash and report 100 on success or 999
 * with an error code.
 */
using System;
using System.Windows.Forms;

namespace testprogram.testitem
{
    public partial class SetupConfig : TestItem
    {
        #region VB_CODE
    //===================================
    // Enum
    //===================================

    //===================================
    // Constant
    //===================================

    //===================================
    // Variable
    //===================================
    public string m_XMLFilePath;
    public int m_ReburnXMLFileTimes;
    public int m_ReburnOption;
        #endregion

        /// <summary>
        /// Copy constructor: the subtype comes from the given item, so SetupDesc sets the texts
        /// that match it.
        /// </summary>
        public SetupConfig(testprogram.testitem.TestItem p_TestItem)
            : base(p_TestItem)
        {
            SetupDesc(p_TestItem.SubType);
        }

        /// <summary>
        /// The other constructors differ only in which base constructor they reach; each ends with
        /// SetupDesc, so the SetupConfig texts are written after the base has run.
        /// </summary>
        public SetupConfig(uint p_SubType, testprogram.testitem.TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            SetupDesc(p_SubType);
        }

        public SetupConfig(uint p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            SetupDesc(p_SubType);
        }

        public SetupConfig(uint p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            SetupDesc(p_SubType);
        }

        public SetupConfig(uint p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            SetupDesc(p_SubType);
        }

        public SetupConfig(uint p_SubType)
            : base(p_SubType)
        {
            SetupDesc(p_SubType);
        }

        #region VB_CODE
        //===================================
        // Class / Form Events
        //===================================
        #endregion
        protected override void Dispose(bool disposing)
        {
            // Clean up own resources
            if (disposing)
            {
                try
                {
                    // dispose managed resources
                }
                finally
                {
                    // Because it sits in finally, the base cleanup still runs if the managed
                    // cleanup above throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        public void SetupDesc(uint p_SubType)
        {
            // Sets the XML test name, the tab-separated type label and the description for four
            // subtypes; an unknown subtype keeps whatever texts were there.
            Module1.ConsoleShow("SetupConfig::SetupDesc()");
            m_XML_TestType = "SetupConfig";
            if (p_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_ProgFlash) //Program Flash
            {
                m_XML_TestName = "Program Flash (XMLS)";
                m_Type = "SetupConfig\t: Program Flash (XMLS)";
                m_Description = "Program Flash (All parameters in Flash) is intended to program all parameters in flash";
            }
            else if (p_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_CompareFlash) //Compare Flash
            {
                m_XML_TestName = "Compare Flash (XMLS)";
                m_Type = "SetupConfig\t: Compare Flash (XMLS)";
                m_Description = "Compare Flash (All parameters in Flash) is intended to compare all parameters in flash";
            }
            else if (p_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_ProgFlashNew) //Program Flash
            {
                m_XML_TestName = "Program Flash New (XMLS)";
                m_Type = "SetupConfig\t: Program Flash New (XMLS)";
                m_Description = "Program Flash is intended to program all parameters in the new way";
            }
            else if (p_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_ProgRAM) //Program RAM
            {
                m_XML_TestName = "Program RAM (XMLS)";
                m_Type = "SetupConfig\t: Program RAM (XMLS)";
                m_Description = "Program RAM (All parameters in RAM) is intended to program all parameters in RAM";
            }

            // Unlike ProgFlash, this method leaves the limits alone, so m_LowLimit keeps the value
            // it already has, and the execute methods read it. m_StrValue gets a default only for
            // Program Flash and Compare Flash; Program Flash New and Program RAM keep their
            // existing value.
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            if (m_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_ProgFlash)
            {
                // Program Flash
                m_StrValue = "0"; // [Bool]BypassFlashCRCCheck
            }
            else if (m_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_CompareFlash)
            {
                // Compare Flash
                m_StrValue = "0;0;0"; // [Bool]IgnoreConfigID;[Bool]IgnoreConfigVersion;[Bool]IgnoreConfigRevision
            }
        }

        #region VB_CODE
    //===================================
    // Function
    //===================================
    #endregion

    public int UpdateConfigTest(bool UpdateAll)
    {
        // Reads the configuration from flash to confirm it is present and readable, preparing the
        // device by hand first: debug interface started, touch disabled, flash enabled. m_Result
        // starts at 100 and is set to 999 on an error, and the same value is returned as an int,
        // so callers see 100 or 999.
        Module1.ConsoleShow("SetupConfig::UpdateConfigTest()");

        // Error 1009, 1806, 1807

    int Err = 0;
    m_Result = 100.0d;
    // Captures the debug interface flag just before clearing it, in the same way as
    // OldWayToExecute.
    var IsOpened = m_SelsatiaDevice.DebugInterfaceOpen;
    m_SelsatiaDevice.DebugInterfaceOpen = false;
    m_SelsatiaDevice.ControllerStartDebugInterface();
    MOD_DisableTouch();

    // Read Information ...
    Module1.ConsoleShow("Reading Configuration ...");
    // A non-zero MOD_EnableFlash result skips the read entirely and reports error 1009.
    Err = MOD_EnableFlash();
    if (Err == 0)
    {
        SetRichText("Reading Config ...", true);
        // Zero means the read succeeded. A positive code is sorted below: the config-null code,
        // compared through its byte value, gives 1806, and any other code gives 1807.
        Err = m_SelsatiaDevice.PFlashOperation(ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashRead);

        Module1.Sleep(20);
        SetProgress(1, 100);
        // Check Err Code
        if (Err > 0)
        {
            if (Err == (byte) ctlibrary2.flash.SetupConfigErrCode.SetupConfigErrCodeConfigNull)
            {
                // Messages are appended to m_Console, so text written earlier for the same item is
                // kept.
                m_Console = m_Console + "There is no parameters in Flash. Please write them before." + Environment.NewLine;
                m_Result = 999.0d;
                m_ErrorCode = 1806;
                m_ErrorMsg = "Parameters Is Null";
            }
            else
            {
                m_Console = m_Console + "Error in reading the parameters from Flash." + Environment.NewLine + "Error code = " + Err + Environment.NewLine;
                m_Result = 999.0d;
                m_ErrorCode = 1807;
                m_ErrorMsg = "Reading Parameters Error";
            }
        }
    }
    else
    {
        m_Console = m_Console + "Enable Flash Error." + Environment.NewLine;
        m_Result = 999.0d;
        m_ErrorCode = 1009;
        m_ErrorMsg = "Enable Flash Error";
    }
    // Flash is disabled even when enabling it failed, and touch is re-enabled after that, so this
    // cleanup runs on every path through the method.
    MOD_DisableFlash();

    // Clean Up
    MOD_EnableTouch();
    if (!IsOpened)
    {
        // Stopped only if the interface was closed on entry, which is what the value captured at
        // the start records.
        m_SelsatiaDevice.ControllerStopDebugInterface();
    }

    return (int)m_Result;

    }

    /// <summary>
    /// Newer execute flow: progress is reset to 14 steps, then the model check, the flash
    /// pre-settings, a firmware id test and the subtype's routine run in that order, followed by
    /// the post-settings.
    /// </summary>
    public void NewWayToExecute()
        {
            int WxReburn = 0;
            Module1.ConsoleShow("SetupConfig::Execute()");

            // Setup Progress
            ResetProgress(1, 14);

            // Run Test ...
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);

            // Error100x(Script Error)|101x(Board Error)|102x(Firmware Error)|103x(NonFixable Error)|120x(Unknown Error)

            // Check Touch IC ...
            if (CheckModel() > 0)
            {
                // Open Device Or Input Parameter Error
                m_ErrorCode = 1001;
                // On a failed model check the method returns with 1001 before
                // OperateFlashPreSetting, so this path needs no post-setting and raises no run
                // events.
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            m_SelsatiaDevice.OperateFlashPreSetting();

            // Do Device Debug Interface Start ... Add
            raise_EventStartRun(this, new EventArgs());

            // firmwareId & 61440 keeps bits 12 to 15 (0xF000) and & 4095 keeps the low 12 bits
            // (0xFFF). WxReburn becomes 1 when the high part is 0x8000 with a low part up to 374,
            // or 0x2000 with a low part up to 375. For example 0x8170 gives 0x8000 and 368, so
            // WxReburn is set, while 0x8180 gives 384 and it stays 0.
            if (((int)m_SelsatiaDevice.firmwareId & 61440) == 32768 && ((int)m_SelsatiaDevice.firmwareId & 4095) <= 374)
                WxReburn = 1;
            if (((int)m_SelsatiaDevice.firmwareId & 61440) == 8192 && ((int)m_SelsatiaDevice.firmwareId & 4095) <= 375)
                WxReburn = 1;

            // Run Test ...
            if (m_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_ProgFlash)
            {
                // Program Flash
                SetRichText("XMLS Update to Flash ...", true);
                // With Double.Epsilon as the tolerance this is in effect an exact match on 2.0. A
                // low limit of exactly 2 passes false as the first argument; any other low limit
                // passes true.
                if (Math.Abs(m_LowLimit - 2.0d) < Double.Epsilon)    // 不更新 Cal Cfg Data.raw
                {
                    // When WxReburn is set, Program Flash goes through UpdateConfigNew_NewFlow
                    // with a second argument of true instead of UpdateConfig.
                    if (WxReburn == 1)
                        m_Result = UpdateConfigNew_NewFlow(false, true);
                    else
                        m_Result = UpdateConfig(false);
                }
                else
                {
                    if (WxReburn == 1)
                        m_Result = UpdateConfigNew_NewFlow(true, true);
                    else
                        m_Result = UpdateConfig(true);
                }
            }
            else if (m_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_CompareFlash)
            {
                // Compare Flash
                SetRichText("XMLS Compare from Flash ...", true);
                // Compare always passes true, whatever the low limit or the firmware id.
                m_Result = CompareConfig_NewFlow(true);
            }
            else if (m_SubType == (uint) TestSubTypeConst.ENUM_SetupConfig_ProgFlashNew)
            {
                // Program Flash
                SetRichText("XMLS Update to Flash in the new way...", true);
                // Program Flash New uses UpdateConfigNew_NewFlow whatever WxReburn is; only the
                // low limit changes its first argument.
                if (Math.Abs(m_LowLimit - 2.0d) < Double.Epsilon)    // 不更新 Cal Cfg Data.raw
                    m_Result = UpdateConfigNew_NewFlow(false, true);
                else
                    m_Result = UpdateConfigNew_NewFlow(true, true);
            }

            // If UART Write Before Done Return Falut
            if (m_Result == 100.0d)
                m_TestState = t_TState.TS_Pass;
            else
                m_TestState = t_TState.TS_Fail;
            // m_Result must be exactly 100 for a pass; any other value, including 999, fails. It
            // is then reset, so only m_TestState keeps the verdict.
            m_Result = 0.0d;

            m_SelsatiaDevice.OperateFlashPostSetting();

            // Do Show Final Progress
            FullProgress();

            // Do Device Debug Interface Exit ... Add
            raise_EventStopRun(this, new EventArgs());
        }

    /// <summary>
    /// Older flow: it routes by subtype, low limit and firmware id just as NewWayToExecute does,
    /// but it drives the controller debug interface itself in place of the flash pre-settings and
    /// post-settings, and it calls the routines without the _NewFlow suffix.
    /// </summary>
    public void OldWayToExecute()
    {
        int WxReburn = 0;
        
        Module1.ConsoleShow("SetupConfig::Execute()");

        // Setup Progress
        ResetProgress(1, 14);

        // Run Test ...
        m_ErrorCode = 0;
        m_ErrorMsg = "";
        SetProgress(1, 100);

        // Error100x(Script Error)|101x(Board Error)|102x(Firmware Error)|103x(NonFixable Error)|120x(Unknown Error)

        // Check Touch IC ...
        if (CheckModel() > 0)
        {
            // Open Device Or Input Parameter Error
            m_ErrorCode = 1001;
            m_ErrorMsg = "Open Device Error";
            FullProgress();
            return;
        }

        // IsOpened is captured just before the flag is cleared, and it alone decides whether the
        // interface is stopped at the end.
        var IsOpened = m_SelsatiaDevice.DebugInterfaceOpen;
        m_SelsatiaDevice.DebugInterfaceOpen = false;
        m_SelsatiaDevice.ControllerStartDebugInterface();

        // Do Device Debug Interface Start ... Add
        raise_EventStartRun(this, new EventArgs());

        // Same firmware id rule as in NewWayToExecute; the two copies of the thresholds have to be
        // changed together.
        if (((int)m_SelsatiaDevice.firmwareId & 61440) == 32768 && ((int)m_SelsatiaDevice.firmwareId & 4095) <= 374)
            WxReburn = 1;
        if (((int)m_SelsatiaDevice.firmwareId & 61440) == 8192 && ((int)m_SelsatiaDevice.firmwareId & 4095) <= 375)
            WxReburn = 1;
        
        // Run Test ...
        if (m_SubType == (uint)TestSubTypeConst.ENUM_SetupConfig_ProgFlash)
        {
            // Program Flash
            SetRichText("XMLS Update to Flash ...", true);
            if (Math.Abs(m_LowLimit - 2.0d) < Double.Epsilon) // 不更新 Cal Cfg Data.raw
            {
                if (WxReburn == 1)
                    m_Result = UpdateConfigNew(false, true);
                else
                    m_Result = UpdateConfig(false);
            }
            else
            {
                if (WxReburn == 1)
                    m_Result = UpdateConfigNew(true, true);
                else
                    m_Result = UpdateConfig(true);
            }
        }
        else if (m_SubType == (uint)TestSubTypeConst.ENUM_SetupConfig_CompareFlash)
        {
            // Compare Flash
            SetRichText("XMLS Compare from Flash ...", true);
            m_Result = CompareConfig(true);
        }
        else if (m_SubType == (uint)TestSubTypeConst.ENUM_SetupConfig_ProgFlashNew)
        {
            // Program Flash
            SetRichText("XMLS Update to Flash in the new way...", true);
            if (Math.Abs(m_LowLimit - 2.0d) < Double.Epsilon) // 不更新 Cal Cfg Data.raw
                m_Result = UpdateConfigNew(false, true);
            else
                m_Result = UpdateConfigNew(true, true);
        }

        // If UART Write Before Done Return Falut
        if (m_Result == 100.0d)
            m_TestState = t_TState.TS_Pass;
        else
            m_TestState = t_TState.TS_Fail;
        m_Result = 0.0d;

        if (!IsOpened)
        {
            // Stopped only when the interface was closed before this method started it.
            m_SelsatiaDevice.ControllerStopDebugInterface();
        }

        // Do Show Final Progress
        FullProgress();

        // Do Device Debug Interface Exit ... Add
        raise_EventStopRun(this, new EventArgs());
    }

    /// <summary>
    /// Reads the configuration back like UpdateConfigTest but does not touch the debug interface or
    /// enable and disable flash. Err is set to 0 just before the check, so the read is attempted
    /// directly.
    /// </summary>
    public int UpdateConfigTest_NewFlow(bool UpdateAll)
    {
        Module1.ConsoleShow("SetupConfig::UpdateConfigTest()");
        int Err = 0;

        m_Result = 100.0d;
        MOD_DisableTouch();

        // Read Information ...
        Module1.ConsoleShow("Reading Configuration ...");
        Err = 0;
        if (Err == 0)
        {
            SetRichText("Reading Config ...", true);
            // The error handling below matches UpdateConfigTest: the config-null code gives 1806
            // and any other positive code gives 1807, each with m_Result set to 999.
            Err = m_SelsatiaDevice.PFlashOperation(ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashRead);

            Module1.Sleep(20);
            SetProgress(1, 100);
            // Check Err Code
            if (Err > 0)
            {
                if (Err == (byte)ctlibrary2.flash.SetupConfigErrCode.SetupConfigErrCodeConfigNull)
                {
                    m_Console = m_Console + "There is no parameters in Flash. Please write them before." + Environment.NewLine;
                    m_Result = 999.0d;
                    m_ErrorCode = 1806;
                    m_ErrorMsg = "Parameters Is Null";
                }
                else
                {
                    m_Console = m_Console + "Error in reading the parameters from Flash." + Environment.NewLine + "Error code = " + Err + Environment.NewLine;
                    m_Result = 999.0d;
                    m_ErrorCode = 1807;
                    m_ErrorMsg = "Reading Parameters Error";
                }
            }
        }
        else
        {
            m_Console = m_Console + "Enable Flash Error." + Environment.NewLine;
            m_Result = 999.0d;
            m_ErrorCode = 1009;
            m_ErrorMsg = "Enable Flash Error";
        }

        // Clean Up
        MOD_EnableTouch();

        // Touch is re-enabled on every path before the method returns 100 or 999 as an int.
        return (int)m_Result;
    }
    }
}
