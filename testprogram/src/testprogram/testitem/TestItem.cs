using System;
using System.Windows.Forms;
using pelrevan;

namespace testprogram
{
    /// <summary>State of the whole test program.</summary>
    public enum tPState
    {
        PS_StateInit,
        PS_StateRun,
        PS_StatePause,
        PS_StatePass,
        PS_StateFail
    }
}

namespace testprogram.testitem
{
    /// <summary>State of one item: init, pass or fail.</summary>
    public enum t_TState
    {
        TS_Init,
        TS_Pass,
        TS_Fail
    }

    /// <summary>Sub types of ProgFlash (0-3) and SetupConfig (0-3), as PTool_ItemList numbers them.</summary>
    public enum TestSubTypeConst
    {
        ENUM_ProgFlash_FirmwareUpdate = 0,
        ENUM_ProgFlash_FirmwareCompare = 1,
        ENUM_ProgFlash_Wif_Update = 2,
        ENUM_ProgFlash_CheckRecoveryFirmware = 3,
        ENUM_SetupConfig_ProgFlash = 0,
        ENUM_SetupConfig_CompareFlash = 1,
        ENUM_SetupConfig_ProgFlashNew = 2,
        ENUM_SetupConfig_ProgRAM = 3
    }

    /// <summary>
    /// One step of a test program. The constructors store the sub type, position, name and device
    /// before a derived constructor runs its SetupDesc. Execute sets the state, result (100 =
    /// pass), error code and message, the console text and what goes into the log.
    /// </summary>
    public class TestItem : IDisposable
    {
        private const byte CommandStartScan = 0;
        private const byte CommandStopScan = 1;
        private const byte CommandSoftReset = 7;
        private const byte CommandImageSource = 16;

        public SelsatiaDevice m_SelsatiaDevice;
        public uint m_SubType;
        public int m_Position;
        public string m_TestName = "";
        public string m_Type = "";
        public string m_Description = "";
        public string m_XML_TestName = "";
        public string m_XML_TestType = "";
        public string m_StrValue = "";
        public double m_LowLimit;
        public double m_HighLimit;
        public double m_Result;
        public uint m_ErrorCode;
        public string m_ErrorMsg = "";
        public t_TState m_TestState;
        public string m_Console = "";
        public string m_LogContent = "";
        public bool m_enConsole;
        public bool m_enLog;
        private ProgressBar m_ProgressBar;
        private RichTextBox m_RichTextBox;

        public event EventHandler EventStartRun;
        public event EventHandler EventStopRun;

        public TestItem(uint p_SubType)
        {
            m_SubType = p_SubType;
        }

        public TestItem(uint p_SubType, int p_Position) : this(p_SubType)
        {
            m_Position = p_Position;
        }

        public TestItem(uint p_SubType, int p_Position, string p_TestName) : this(p_SubType, p_Position)
        {
            m_TestName = p_TestName;
        }

        public TestItem(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) : this(p_SubType, p_Position, p_TestName)
        {
            m_SelsatiaDevice = p_SelsatiaDevice;
        }

        public TestItem(TestItem p_TestItem) : this(p_TestItem.SubType, p_TestItem)
        {
        }

        /// <summary>A copy of p_TestItem with another sub type.</summary>
        public TestItem(uint p_SubType, TestItem p_TestItem) : this(p_SubType, p_TestItem.Position, p_TestItem.getTestName(), p_TestItem.m_SelsatiaDevice)
        {
            m_LowLimit = p_TestItem.m_LowLimit;
            m_HighLimit = p_TestItem.m_HighLimit;
            m_StrValue = p_TestItem.m_StrValue;
            m_enConsole = p_TestItem.m_enConsole;
            m_enLog = p_TestItem.m_enLog;
        }

        #region Properties
        public uint SubType { get { return m_SubType; } }
        public int Position { get { return m_Position; } set { m_Position = value; } }
        public string Type { get { return m_Type; } }
        public string Description { get { return m_Description; } }
        public double LowLimit { get { return m_LowLimit; } set { m_LowLimit = value; } }
        public double HighLimit { get { return m_HighLimit; } set { m_HighLimit = value; } }
        public string StrValue { get { return m_StrValue; } set { m_StrValue = value; } }
        public bool enConsole { get { return m_enConsole; } set { m_enConsole = value; } }
        public bool enLog { get { return m_enLog; } set { m_enLog = value; } }
        public uint Errorcode { get { return m_ErrorCode; } }
        public string ErrorMsg { get { return m_ErrorMsg; } }
        public string XML_TestName { get { return m_XML_TestName; } }
        public string XML_TestType { get { return m_XML_TestType; } }

        public string getConsole() { return m_Console; }
        public string getLogContent() { return m_LogContent; }
        public string getTestName() { return m_TestName; }
        public string getXmlTestType() { return m_XML_TestType; }
        public t_TState getState() { return m_TestState; }
        public string getStrValue() { return m_StrValue; }
        public double getLowLimit() { return m_LowLimit; }
        public double getHighLimit() { return m_HighLimit; }
        public void setEnConsole(bool p_Value) { m_enConsole = p_Value; }
        public void setEnLog(bool p_Value) { m_enLog = p_Value; }
        public void setLowLimit(double p_Value) { m_LowLimit = p_Value; }
        public void setHighLimit(double p_Value) { m_HighLimit = p_Value; }
        public void setStrValue(string p_Value) { m_StrValue = p_Value; }
        #endregion

        public virtual void Execute()
        {
        }

        public virtual void PrepareEnv(Panel BarTouches, Form myForm, BriteFen.FullScreen p_FullScreen, int p_ScreenW, int p_ScreenH)
        {
        }

        /// <summary>Back to the state before a run: no state, result, error, console or log text.</summary>
        public void Reset()
        {
            m_TestState = t_TState.TS_Init;
            m_Result = 0;
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            m_Console = "";
            m_LogContent = "";
        }

        /// <summary>0 = the device is open and of a known type, 1 = not open, 2 = not supported.</summary>
        public int CheckModel()
        {
            if (m_SelsatiaDevice == null || !m_SelsatiaDevice.m_HidTouch.isDeviceAttached())
            {
                return 1;
            }
            string type = m_SelsatiaDevice.ControllerType;
            return (type == "S" || type == "T" || type == "R" || type == "U") ? 0 : 2;
        }

        #region Device helpers
        /// <summary>Puts the controller in flash mode; 0 when it answered.</summary>
        public int MOD_EnableFlash()
        {
            return m_SelsatiaDevice.m_Flash.SF_Inst_Flash_Enable(m_SelsatiaDevice.m_HidTouch) ? 0 : 1;
        }

        public void MOD_DisableFlash()
        {
            m_SelsatiaDevice.m_Flash.SF_Inst_Flash_Disable(m_SelsatiaDevice.m_HidTouch);
        }

        public void MOD_EnableTouch()
        {
            m_SelsatiaDevice.ControllerSendCommand(CommandStartScan, 255);
        }

        public void MOD_DisableTouch()
        {
            m_SelsatiaDevice.ControllerSendCommand(CommandStopScan, 255);
        }

        /// <summary>Reboots the controller; it leaves the bus and comes back.</summary>
        public void MOD_SoftReset()
        {
            m_SelsatiaDevice.ControllerSendCommand(CommandSoftReset, 0);
        }

        /// <summary>Stops and starts scanning again.</summary>
        public void MOD_RestartDevice()
        {
            MOD_DisableTouch();
            Module1.Sleep(20);
            MOD_EnableTouch();
        }

        public void MOD_SetImageSrc(ushort p_Source, bool p_Wait)
        {
            m_SelsatiaDevice.currentImgSrc = p_Source;
            m_SelsatiaDevice.ControllerSendCommand(CommandImageSource, p_Source);
            if (p_Wait)
            {
                Module1.Sleep(100);
            }
        }
        #endregion

        #region Progress and console, on the UI thread
        public void DefProgress(ProgressBar p_progressBar, RichTextBox p_richTextBox)
        {
            m_ProgressBar = p_progressBar;
            m_RichTextBox = p_richTextBox;
        }

        private static void OnUi(Control p_Control, MethodInvoker p_Action)
        {
            if (p_Control == null || p_Control.IsDisposed)
            {
                return;
            }
            if (p_Control.InvokeRequired)
            {
                p_Control.Invoke(p_Action);
            }
            else
            {
                p_Action();
            }
        }

        /// <summary>Empties the bar, which then fills in steps of p_Step up to p_Max.</summary>
        public void ResetProgress(int p_Step, int p_Max)
        {
            OnUi(m_ProgressBar, delegate
            {
                m_ProgressBar.Minimum = 0;
                m_ProgressBar.Maximum = p_Max;
                m_ProgressBar.Step = p_Step;
                m_ProgressBar.Value = 0;
            });
        }

        /// <summary>Moves the bar on by p_Step, to no more than p_Max.</summary>
        public void SetProgress(int p_Step, int p_Max)
        {
            OnUi(m_ProgressBar, delegate
            {
                m_ProgressBar.Value = Math.Min(m_ProgressBar.Value + p_Step, Math.Min(p_Max, m_ProgressBar.Maximum));
            });
        }

        public void FullProgress()
        {
            OnUi(m_ProgressBar, delegate { m_ProgressBar.Value = m_ProgressBar.Maximum; });
        }

        public void SetRichText(string p_Text, bool p_NewLine)
        {
            OnUi(m_RichTextBox, delegate
            {
                m_RichTextBox.AppendText(p_Text + (p_NewLine ? Environment.NewLine : ""));
            });
        }
        #endregion

        /// <summary>Sets the error code and message, adds the message to the console, and gives the fail result 999.</summary>
        protected int Fail(uint p_ErrorCode, string p_ErrorMsg)
        {
            m_ErrorCode = p_ErrorCode;
            m_ErrorMsg = p_ErrorMsg;
            m_Console += p_ErrorMsg + Environment.NewLine;
            return 999;
        }

        #region Raw frames
        /// <summary>
        /// Reads p_Frames raw frames from the debug stream (index y * FrameWidth + x, y the CD
        /// line, x the CS line); null when the device stops sending.
        /// </summary>
        protected ushort[][] ReadRawFrames(int p_Frames)
        {
            bool wasOpen = m_SelsatiaDevice.DebugInterfaceOpen;
            m_SelsatiaDevice.ControllerStartDebugInterface();
            ushort[][] frames = new ushort[Math.Max(p_Frames, 1)][];
            for (int i = 0; i < frames.Length && frames != null; i++)
            {
                if (!m_SelsatiaDevice.updateImageData())
                {
                    frames = null;
                    break;
                }
                frames[i] = new ushort[m_SelsatiaDevice.FrameWidth * m_SelsatiaDevice.FrameHeight];
                m_SelsatiaDevice.ControllerGetImg(frames[i], false);
            }
            if (!wasOpen)
            {
                m_SelsatiaDevice.ControllerStopDebugInterface();
            }
            if (frames == null)
            {
                m_Result = 999;
                m_ErrorCode = 1002;
                m_ErrorMsg = "Read Raw Data Error";
            }
            return frames;
        }

        /// <summary>The cell by cell average of the frames.</summary>
        protected static double[] AverageFrames(ushort[][] p_Frames)
        {
            double[] average = new double[p_Frames[0].Length];
            foreach (ushort[] frame in p_Frames)
            {
                for (int i = 0; i < average.Length; i++)
                {
                    average[i] += frame[i] / (double)p_Frames.Length;
                }
            }
            return average;
        }

        /// <summary>
        /// Reads the ';'-separated numbers of StrValue into p_Fields, in order; a missing field
        /// keeps its value. A field that is not a number fails the item with error 1004.
        /// </summary>
        protected bool ParseStrValue(int[] p_Fields)
        {
            string[] parts = m_StrValue.Split(';');
            for (int i = 0; i < parts.Length && i < p_Fields.Length; i++)
            {
                if (!int.TryParse(parts[i], out p_Fields[i]))
                {
                    m_Result = 999;
                    m_ErrorCode = 1004;
                    m_ErrorMsg = "Parameter Error";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a frame as CSV (one row per CD line) beside the log, where FileDispatcher
        /// collects the *.csv files after the run.
        /// </summary>
        protected void SaveRawCsv(string p_Kind, double[] p_Values, int p_Width)
        {
            string name = p_Kind + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".csv";
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(name))
            {
                for (int row = 0; row * p_Width < p_Values.Length; row++)
                {
                    string[] cells = new string[p_Width];
                    for (int x = 0; x < p_Width; x++)
                    {
                        cells[x] = p_Values[row * p_Width + x].ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    writer.WriteLine(string.Join(",", cells));
                }
            }
        }
        #endregion

        protected void raise_EventStartRun(object sender, EventArgs e)
        {
            EventHandler handler = EventStartRun;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_EventStopRun(object sender, EventArgs e)
        {
            EventHandler handler = EventStopRun;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
