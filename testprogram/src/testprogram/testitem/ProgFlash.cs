/*
 * Defines a test item that programs, compares or updates flash on a device, or checks for a
 * recovery firmware image, with the operation chosen by its subtype. Every constructor passes its
 * arguments to the TestItem base and then calls SetupDesc, which sets the display names, the
 * description and a default semicolon-separated parameter string for that subtype. Either execute
 * method checks the model, wraps the chosen operation in device setup and teardown plus start and
 * stop run events, and turns the operation's result into a pass or fail state. NewWayToExecute
 * uses the device's flash pre- and post-settings and the _NewFlow routines for update and compare.
 * OldWayToExecute instead starts the controller debug interface, stops it only in some cases, and
 * calls the older routines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace testprogram.testitem
{
    public partial class ProgFlash : TestItem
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
    public int m_ReburnBINFileTimes;
    public string m_BINFilePath;
    public int m_ReburnOption;
    #endregion

    /// <summary>
    /// Copy constructor: the subtype comes from the given item, so SetupDesc sets the texts and
    /// defaults that match it.
    /// </summary>
    public ProgFlash(testprogram.testitem.TestItem p_TestItem)
        : base(p_TestItem)
    {
        SetupDesc(p_TestItem.SubType);
    }

    /// <summary>
    /// The remaining constructors differ only in which base constructor they reach; each runs
    /// SetupDesc after the base constructor, so the ProgFlash texts and defaults are written last.
    /// </summary>
    public ProgFlash(uint p_SubType, testprogram.testitem.TestItem p_TestItem)
        : base(p_SubType, p_TestItem)
    {
        SetupDesc(p_SubType);
    }

    public ProgFlash(uint p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice)
        : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
    {
        SetupDesc(p_SubType);
    }

    public ProgFlash(uint p_SubType, int p_Position, string p_TestName)
        : base(p_SubType, p_Position, p_TestName)
    {
        SetupDesc(p_SubType);
    }

    public ProgFlash(uint p_SubType, int p_Position)
        : base(p_SubType, p_Position)
    {
        SetupDesc(p_SubType);
    }

    public ProgFlash(uint p_SubType)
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
                    // cleanup above throws; the non-disposing path below goes straight to the
                    // base.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #region VB_CODE
    //===================================
    // Function
    //===================================
    public void SetupDesc(uint p_SubType)
    {
        // Sets the XML test name, the tab-separated type label and the description for the four
        // known subtypes; an unknown subtype keeps whatever texts were there but still gets the
        // common settings below.
        Module1.ConsoleShow("ProgFlash::SetupDesc()");
        m_XML_TestType = "ProgFlash";
        if (p_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareUpdate) //Firmware Update
        {
            m_XML_TestName = "Program Firmware";
            m_Type = "ProgFlash\t: Program Firmware";
            m_Description = "Program firmware is intended to program firmware in flash";
        }
        else if (p_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareCompare) //Firmware Compare
        {
            m_XML_TestName = "Compare Firmware";
            m_Type = "ProgFlash\t: Compare Firmware";
            m_Description = "Compare firmware is intended to compare firmware in flash";
        }
        else if (p_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_Wif_Update) //Wif Update
        {
            m_XML_TestName = "Update Wif";
            m_Type = "ProgFlash\t: Update Wif";
            m_Description = "Update wif is intended to update firmware and xmls in flash";
        }
        else if (p_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_CheckRecoveryFirmware) //Check Recovery Image
        {
            m_XML_TestName = "Check Recovery Firmware Exist";
            m_Type = "ProgFlash\t: Check Recovery Firmware Exist";
            m_Description = "Check if recovery firmware exist in flash or not.";
        }

        // Console output and logging are switched on and both limits are zeroed for every subtype.
        // m_StrValue then gets a default with one 0 per parameter, separated by semicolons, in the
        // order given in each comment; for example Wif Update gets three fields.
        m_SubType = p_SubType;
        m_enConsole = true;
        m_enLog = true;
        m_LowLimit = 0;
        m_HighLimit = 0;
        if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareUpdate)
        {
            // Program Firmware
            m_StrValue = "0"; // [Bool]BypassAddrCheck
        }
        else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareCompare)
        {
            // Compare Firmware
            m_StrValue = "0;0"; // [Bool]CompareSignature;[Bool]BypassAddrCheck
        }
        else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_Wif_Update)
        {
            // Update Wif
            m_StrValue = "0;0;0"; // [Bool]ReadOptionJumper;[Bool]BypassAddrCheck;[UInt8]TempInstallation
        }
        else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_CheckRecoveryFirmware)
        {
            // Check Recovery Firmware
            m_StrValue = "0"; // [Bool]CompareSignature
        }
    }
    #endregion

    /// <summary>
    /// Newer execute flow: progress is reset to 18 steps and the first step is filled before the
    /// model check, then the device's flash pre-settings and post-settings surround the subtype's
    /// routine.
    /// </summary>
    public void NewWayToExecute()
    {
        Module1.ConsoleShow("ProgFlash::Execute()");

        // Setup Times Setting
        ResetProgress(1, 18);

        // Run Test ...
        m_ErrorCode = 0;
        m_ErrorMsg = "";

        // Check Touch IC Name ... Close when temp release
        SetProgress(1, 100);
        // A positive CheckModel result ends the run with error 1001 before any device setting is
        // changed, so this path needs no post-setting and raises no start or stop run events.
        if (CheckModel() > 0)
        {
            // Open Device Or Input Parameter Error
            m_ErrorCode = 1001;
            m_ErrorMsg = "Open Device Error";
            FullProgress();
            return;
        }

        // Paired with OperateFlashPostSetting below, which is reached on every path past this
        // point because nothing after here returns early.
        m_SelsatiaDevice.OperateFlashPreSetting();

        // Do Device Debug Interface Start ... Add
        raise_EventStartRun(this, new EventArgs());
        // Waits 200 ms after the start event before the flash operation begins.
        Module1.Sleep(200);

        // Run Test ...
        if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareUpdate)
        {
            // Program Firmware
            SetRichText("Firmware Update to Flash ...", true);
            m_Result = UpdateFirmware_NewFlow();
        }
        else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareCompare)
        {
            // Compare Firmware
            SetRichText("Firmware Compare from Flash ...", true);
            m_Result = CompareFirmware_NewFlow();
        }
        else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_Wif_Update)
        {
            // Wif File
            SetRichText("Wif Update to Flash ...", true);
            // Wif update calls the same UpdateWif routine in both execute methods; only update and
            // compare have separate _NewFlow versions.
            m_Result = UpdateWif();
        }
        else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_CheckRecoveryFirmware)
        {
            // Check Recovery Firmware
            SetRichText("Check Recovery Firmware ...", true);
            m_Result = CheckRecoveryFirmwareExist();
        }

        // If UART Write Before Done Return Falut
        if (m_Result == 100.0d)
            m_TestState = t_TState.TS_Pass;
        else
            m_TestState = t_TState.TS_Fail;
        // Only a result of exactly 100 passes and any other value fails. The result is then
        // cleared, so afterwards the verdict is held only in m_TestState.
        m_Result = 0.0d;

        m_SelsatiaDevice.OperateFlashPostSetting();

        // Do Show Final Progress
        FullProgress();

        // Do Device Debug Interface Exit ... Add
        raise_EventStopRun(this, new EventArgs());
    }

    /// <summary>
    /// Older flow: instead of the flash pre-settings and post-settings, it marks the debug
    /// interface closed, starts the controller debug interface itself, and calls UpdateFirmware and
    /// CompareFirmware rather than their _NewFlow versions.
    /// </summary>
    public void OldWayToExecute()
        {
            Module1.ConsoleShow("ProgFlash::Execute()");

            // Setup Times Setting
            ResetProgress(1, 18);

            // Run Test ...
            m_ErrorCode = 0;
            m_ErrorMsg = "";

            // Check Touch IC Name ... Close when temp release
            SetProgress(1, 100);
            if (CheckModel() > 0)
            {
                // Open Device Or Input Parameter Error
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            // IsOpened keeps the flag from before it is cleared, and the stop call at the end
            // depends on that captured value.
            var IsOpened = m_SelsatiaDevice.DebugInterfaceOpen;
            m_SelsatiaDevice.DebugInterfaceOpen = false;
            m_SelsatiaDevice.ControllerStartDebugInterface();

            // Do Device Debug Interface Start ... Add
            raise_EventStartRun(this, new EventArgs());
            Module1.Sleep(200);

            // Run Test ...
            if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareUpdate)
            {
                // Program Firmware
                SetRichText("Firmware Update to Flash ...", true);
                m_Result = UpdateFirmware();
            }
            else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_FirmwareCompare)
            {
                // Compare Firmware
                SetRichText("Firmware Compare from Flash ...", true);
                m_Result = CompareFirmware();
            }
            else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_Wif_Update)
            {
                // Wif File
                SetRichText("Wif Update to Flash ...", true);
                m_Result = UpdateWif();
            }
            else if (m_SubType == (uint) TestSubTypeConst.ENUM_ProgFlash_CheckRecoveryFirmware)
            {
                // Check Recovery Firmware
                SetRichText("Check Recovery Firmware ...", true);
                m_Result = CheckRecoveryFirmwareExist();
            }

            // If UART Write Before Done Return Falut
            if (m_Result == 100.0d)
                m_TestState = t_TState.TS_Pass;
            else
                m_TestState = t_TState.TS_Fail;
            m_Result = 0.0d;

            if (!IsOpened)
            {
                // The interface is stopped only when it was closed on entry, so an interface that
                // was already open stays open after the test.
                m_SelsatiaDevice.ControllerStopDebugInterface();
            }

            // Do Show Final Progress
            FullProgress();

            // Do Device Debug Interface Exit ... Add
            raise_EventStopRun(this, new EventArgs());
        }
    }
}
