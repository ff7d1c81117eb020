/*
 * Runs touch-panel test steps chosen by subtype: calibration, live touch data display, noise
 * statistics checked against limits, raw data save, a local-minimum check, mask removal or
 * setting, and a global reference image. SetupDesc gives each subtype its names and reuses
 * m_LowLimit, m_HighLimit and m_StrValue as that subtype's parameters. PrepareEnv takes the host
 * panel and form and creates drawing graphics, a hidden full-screen form on m_SelsatiaDevice and,
 * for some subtypes, a ShowTouchData or DxDyEntry window. Execute checks the model, opens the
 * debug interface, dispatches on m_SubType, turns a result of 100 into a pass and closes the
 * interface again. trackedTouchesGfx is shared: it begins as the panel's graphics, open_window
 * swaps in the full-screen form's graphics, and CleanUp leaves the form's graphics undisposed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using testprogram;
using pelrevan;

namespace testprogram.testitem
{
    public partial class TouchPanel : TestItem
    {
        /// <summary>
        /// Drawing surface for calibration messages. It holds the host panel's graphics after
        /// PrepareEnv and the full-screen form's graphics after open_window.
        /// </summary>
        public Graphics trackedTouchesGfx;
        /// <summary>
        /// Set only by open_window. Calibration calls open_window before its drawing loop uses
        /// these brushes.
        /// </summary>
        public System.Drawing.Brush myColorYellow;
        public System.Drawing.Brush myColorRed;

        /// <summary>
        /// Created by PrepareEnv for subtypes 1, 3 and 5, or by ShowTouchInfo and ShowGaussian when
        /// still null.
        /// </summary>
        public BriteFen.ShowTouchData ShowTouchData_wnd;
        /// <summary>
        /// Created by PrepareEnv only for subtype 4.
        /// </summary>
        public BriteFen.DxDyEntry DxDyEntry_wnd;

        public IntPtr m_WindowHandle;
        public TouchesContainer m_Touches;
        /// <summary>
        /// Screen size from PrepareEnv. open_window reuses it to rebuild the full-screen form after
        /// that form has been closed.
        /// </summary>
        public int ScreenWidth;
        public int ScreenHeight;
        /// <summary>
        /// Size of the current drawing surface. Text is placed at one third of each dimension.
        /// </summary>
        public int touchWindowWidth;
        public int touchWindowHeight;
        /// <summary>
        /// Toggles on each pass of the calibration loop, so the red warning line is drawn only on
        /// every other pass and blinks.
        /// </summary>
        public Boolean showmessage;
        public int m_Threshold;
        public Boolean m_UseLocalMinThresholdFromINI; // 如果 Local Min Threshold值不從XML檔取得，則使用INI檔的值
        /// <summary>
        /// Stored by SetDefaultLocalMinThreshold, which sets the INI flag at the same time.
        /// </summary>
        public int m_threshold_percent;

        public String m_SaveRawDataFileName;
        public int m_SaveDataOption;
        
        /// <summary>
        /// Takes the subtype from p_TestItem. If SetupDesc throws, lbFinish stays false and the
        /// finally disposes the base before the exception propagates. The other constructors repeat
        /// this guard.
        /// </summary>
        public TouchPanel(TestItem p_TestItem) : base(p_TestItem)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_TestItem.SubType); // XML SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }
            return;
        }

        public TouchPanel(uint p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        /// <summary>
        /// Only overload that stores a window handle. It does so after SetupDesc, so if SetupDesc
        /// throws the handle stays unset.
        /// </summary>
        public TouchPanel(uint p_SubType, int p_Position, String p_TestName, SelsatiaDevice p_SelsatiaDevice, IntPtr p_WindowHandle)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                this.m_WindowHandle = p_WindowHandle;
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        /// <summary>
        /// Clears m_UseLocalMinThresholdFromINI explicitly. The other overloads leave the field at
        /// its default.
        /// </summary>
        public TouchPanel(uint p_SubType, int p_Position, String p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                this.m_UseLocalMinThresholdFromINI = false;
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        public TouchPanel(uint p_SubType, int p_Position, String p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        public TouchPanel(uint p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        public TouchPanel(uint p_SubType)
            : base(p_SubType)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        /// <summary>
        /// Disposes trackedTouchesGfx only while it is not the full-screen form's graphics, that
        /// is, while it still holds what PrepareEnv created from the panel. It reads
        /// m_SelsatiaDevice.m_FullScreen whenever the graphics are non-null.
        /// </summary>
        private void CleanUp()
        {
            if (trackedTouchesGfx != null && trackedTouchesGfx != m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx) trackedTouchesGfx.Dispose();
        }

        /// <summary>
        /// Maps the subtype to its names, then seeds the limit fields, which later act as
        /// parameters rather than pass bounds. A subtype without a branch keeps whatever names the
        /// base gave it.
        /// </summary>
        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("TouchPanel::SetupDesc()");

            m_XML_TestType = "TouchPanel";
            if (p_SubType == 0)
            {
                m_XML_TestName = "Calibration";

                m_Type = "TouchPanel\t: Calibration";
                m_Description = "Calibration is intended to calibration touch panel";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestName = "Show Touch Data";

                m_Type = "TouchPanel\t: Show Touch Data";
                m_Description = "Show Touch Data is intended to show touch finger information";
            }
            else if (p_SubType == 3)
            {
                m_XML_TestName = "Show Gaussian";

                m_Type = "TouchPanel\t: Show Gaussian";
                m_Description = "Show Gaussian is intended to show touch frame information";
            }
            else if (p_SubType == 6)
            {
                m_XML_TestName = "Save Raw Data";

                m_Type = "TouchPanel\t: Save Raw Data";
                m_Description = "Save Raw Data is intended to save Raw Data of N frames to the CSV file";
            }
            else if (p_SubType == 7)
            {
                m_XML_TestName = "Local Min Check";
                
                m_Type = "TouchPanel\t: Local Min Check";
                m_Description = "Local Min Check is intended to check if the local minimal is ok";

                // Default value string for this subtype: two fields separated by a semicolon.
                m_StrValue = "8;100";
            }
            else if (p_SubType == 8)
            {
                m_XML_TestName = "Remove Mask";

                m_Type = "TouchPanel\t: Remove Mask";
                m_Description = "Remove Mask Data in flash";
            }
            else if (p_SubType == 9)
            {
                m_XML_TestName = "Set Mask";

                m_Type = "TouchPanel\t: Set Mask";
                m_Description = "Set Mask Data in flash";
            }
            else if (p_SubType == 11)
            {
                m_XML_TestName = "Use Global Reference Image";

                m_Type = "TouchPanel\t: Use Global Reference Image";
                m_Description = "To speedup. Provide a reference image to be used in some test items.";
            }

            m_SubType = p_SubType;
            // Setup console, log defined
            m_enConsole = true;
            m_enLog = true;
            // Set first so that every subtype not handled below runs with m_LowLimit 0.
            // m_HighLimit is changed only for subtypes 1, 3 and 6.
            m_LowLimit = 0;
            if(p_SubType == 0)
            {
                m_LowLimit = 0;
            } // end-if(p_SubType == 0)

            if (p_SubType == 1)
            {
                // ShowTouchInfo uses these as the jet color setting (1), the show type (0) and the
                // show range parsed from "0".
                m_LowLimit = 1;
                m_HighLimit = 0;
                m_StrValue = "0";
            } // end-if(p_SubType == 1)

            if (p_SubType == 3)
            {
                // ShowGaussian reads m_HighLimit as the comparison mode and m_LowLimit as the
                // output bitmask. 15 is 0x1|0x2|0x4|0x8, so all four statistics are logged. Mode 1
                // fails when a measured value falls below an enabled limit.
                m_HighLimit = 1;
                m_LowLimit = 15;
            } // end-if(p_SubType == 3)

            if(p_SubType == 6)
            {
                // Defaults for SaveRawData. The "0;0" string holds two semicolon-separated values.
                m_LowLimit = 8;
                m_HighLimit = 0;
                m_StrValue = "0;0";
            } // end-if(p_SubType == 6)

            return;
        }

        /// <summary>
        /// When Module1.btq is set, progress updates and the Local Min Check status text are
        /// skipped. The rest of the flow is unchanged.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("TouchPanel::Execute()");
            if (!Module1.btq) ResetProgress(1, 5);

            m_ErrorCode = 0x0;
            m_ErrorMsg = "";

            if (!Module1.btq) SetProgress(1, 100);

            switch (CheckModel() > 0 ? 1 : 0)
            {
                case 1:
                    m_ErrorCode = 1001;
                    m_ErrorMsg = "Open Device Error";
                    if (!Module1.btq) FullProgress();
                    break;
                default:
                    Boolean lbDebugInterfaceOpen;
                    // Task_Interface_Start_Cmd_100
                    m_SelsatiaDevice.DebugInterfaceOpen = false; // Debug Interface turn off
                    // Read back after writing false. The interface is closed at the end only when
                    // this read returns false.
                    lbDebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
                    // Controllers reporting type "S" use the _WD start and stop calls. The
                    // matching stop call below is chosen by the same test.
                    if (m_SelsatiaDevice.ControllerType == "S")
                    {
                        m_SelsatiaDevice.ControllerStartDebugInterface_WD();
                    }
                    else
                    {
                        m_SelsatiaDevice.ControllerStartDebugInterface();
                    }

                    raise_EventStartRun(this, new EventArgs());

                    // Each handler returns 100 for a pass. A subtype with no branch here leaves
                    // m_Result as it was.
                    if (m_SubType == 0)
                    {
                        SetRichText("Calibration ...", true);
                        m_Result = Calibration(); // Need 6 sec
                    }
                    else if (m_SubType == 1)
                    {
                        SetRichText("Show Touch Data ...", true);
                        m_Result = ShowTouchInfo();
                    }
                    else if (m_SubType == 3)
                    {
                        SetRichText("Show Gaussian ...", true);
                        m_Result = ShowGaussian();
                    }
                    else if (m_SubType == 6)
                    {
                        SetRichText("Save Raw Data ...", true);
                        m_Result = SaveRawData();
                    }
                    else if (m_SubType == 7)
                    {
                        if (!Module1.btq) SetRichText("Local Min Check ...", true);
                        m_Result = LocalMinCheck();
                    }
                    else if (m_SubType == 8)
                    {
                        SetRichText("Remove Mask ...", true);
                        m_Result = RemoveMask();
                    }
                    else if (m_SubType == 9)
                    {
                        SetRichText("Set Mask ...", true);
                        m_Result = SetMask();
                    }
                    else if (m_SubType == 11)
                    {
                        SetRichText("Use Global Reference Image ...", true);
                        m_Result = UseGlobalReferenceImage();
                    }

                    if (m_Result == 100)
                    {
                        m_TestState = t_TState.TS_Pass;
                    }
                    else
                    {
                        m_TestState = t_TState.TS_Fail;
                    }
                    // Cleared after the state is set, so the next run starts from 0 rather than
                    // from this run's value.
                    m_Result = 0;

                    // Task_Interface_Stop_Cmd_233
                    if (m_SelsatiaDevice.ControllerType == "S")
                    {
                        if (lbDebugInterfaceOpen == false)
                        {
                            m_SelsatiaDevice.ControllerStopDebugInterface_WD();
                        }
                    }
                    else
                    {
                        if (lbDebugInterfaceOpen == false)
                        {
                            m_SelsatiaDevice.ControllerStopDebugInterface();
                        }
                    }

                    if (!Module1.btq) FullProgress();

                    raise_EventStopRun(this, new EventArgs());

                    break;
            } // end-switch(CheckModel())

            return;
        }

        /// <summary>
        /// Copies the screen and panel sizes and takes antialiased graphics from the panel. It then
        /// replaces m_SelsatiaDevice.m_FullScreen with a new hidden form that myForm owns and that
        /// is sized to the screen.
        /// </summary>
        public override void PrepareEnv(System.Windows.Forms.Panel BarTouches, 
            System.Windows.Forms.Form myForm, BriteFen.FullScreen p_FullScreen,
            int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("TouchPanel::PrepareEnv()");
            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;

            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;
            // open_window disposes and replaces this object when calibration starts. Until then,
            // CleanUp disposes it.
            trackedTouchesGfx = BarTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, true, 3);
            m_SelsatiaDevice.m_FullScreen.Owner = myForm;
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;

            m_SelsatiaDevice.m_FullScreen.Hide();

            // Subtypes 1, 3 and 5 use the touch data window. It is created hidden so that
            // ShowTouchInfo or ShowGaussian can show it modally later.
            if ((m_SubType == 1) || (m_SubType == 3) || (m_SubType == 5))
            {
                this.ShowTouchData_wnd = new BriteFen.ShowTouchData(this.m_SelsatiaDevice);
                ShowTouchData_wnd.Owner = myForm;
                ShowTouchData_wnd.Hide();
            }

            if (m_SubType == 4)
            {
                this.DxDyEntry_wnd = new BriteFen.DxDyEntry(this.m_SelsatiaDevice);
                DxDyEntry_wnd.Owner = myForm;
                DxDyEntry_wnd.Hide();
            }

            return;
        }

        /// <summary>
        /// Three paths depend on the limits. m_HighLimit above 0 only calls Ctrl_AutoCal(2) and
        /// shows no window. Otherwise the full-screen form is shown: m_LowLimit above 0 adds
        /// Ctrl_AutoCal(1) before a 6 s wait and Ctrl_AutoCal(0) after it, while m_LowLimit 0 just
        /// waits. Returns 100 on a pass, 999 on a user cancel, or the Ctrl_AutoCal result.
        /// </summary>
        public int Calibration()
        {
            System.Drawing.Font lfFont = null;

            Module1.ConsoleShow("TouchPanel::Calibration()");
            if (m_HighLimit > 0)
            { // Reselect ref image
                m_Result = Ctrl_AutoCal(2);
                return (int)m_Result;
            }

            // Start send test image
            open_window();

            Module1.Sleep(50);

            if (m_LowLimit > 0)
            {            
                // Clear flash
                m_Result = Ctrl_AutoCal(1);
                // The window is closed before this early return. Both early returns come before
                // lfFont is created, so there is no font to dispose on these paths.
                if (m_Result != 100)
                {
                    close_window();
                    Module1.Sleep(50);

                    return (int)m_Result;
                }
            }
            else
            {
                // Without the flash step, the run counts as a pass unless the user cancels.
                m_Result = 100;
            }

            Boolean lbDebugInterfaceOpen;
            m_SelsatiaDevice.DebugInterfaceOpen = false; // Debug Interface turn off
            lbDebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
            // MOD_RestartDevice runs with the interface open. The interface is closed after
            // MOD_EnableTouch only if the read-back was false.
            m_SelsatiaDevice.ControllerStartDebugInterface();
            MOD_RestartDevice();

            UInt32 lwEnd;
            UInt32 lwTimeout = 6;
            lwEnd = Module1.GetTickCount();
            showmessage = false;
            lfFont = new System.Drawing.Font("Arial", 50);
            // Both operands are UInt32, so the subtraction wraps and the elapsed time stays
            // correct across a tick-count rollover. With 6 s in total and 400 ms sleeps, the loop
            // makes about 15 passes.
            while ((Module1.GetTickCount() - lwEnd) < lwTimeout * 1000)
            {
                Module1.Sleep(400);
                float ctX, ctY;

                // Closing the full-screen form (Esc sets m_PressEsc before its graphics are
                // disposed) is taken as the user cancelling.
                if ((m_SelsatiaDevice.m_FullScreen.IsDisposed) || m_SelsatiaDevice.m_FullScreen.m_PressEsc || (trackedTouchesGfx == null))
                {
                    this.m_Console += ("User cancel action, calibration is fail." + Environment.NewLine);
                    m_Result = 999;
                    m_ErrorCode = 2712;
                    m_ErrorMsg = "User Cancel Action";
                    break;
                }

                ctX = touchWindowWidth / 3.0f;
                ctY = touchWindowHeight / 3.0f;
                trackedTouchesGfx.Clear(Color.Empty);
                trackedTouchesGfx.DrawString("Calibrating ...", lfFont, myColorYellow, ctX, ctY);
                if (showmessage == false)
                {
                    trackedTouchesGfx.DrawString("Don't Touch", lfFont, myColorRed, ctX, ctY + 200);
                    showmessage = true;
                }
                else
                {
                    showmessage = false;
                }
            }

            // Without the flash step, the window closes right after the wait. With it, the window
            // stays up for the save step and closes at the end.
            if (m_LowLimit <= 0)
            {
                close_window();
                Module1.Sleep(50);
            }

            MOD_EnableTouch();

            if (lbDebugInterfaceOpen == false)
            {
                m_SelsatiaDevice.ControllerStopDebugInterface();
            }

            if (m_LowLimit > 0)
            { // Use current ref image (end of VerifyCalibration) 
                if (m_Result == 100)
                {
                    // Repeated because the user can cancel after the loop's last check and before
                    // the loop exits on time.
                    if ((m_SelsatiaDevice.m_FullScreen.IsDisposed) || m_SelsatiaDevice.m_FullScreen.m_PressEsc || (trackedTouchesGfx == null))
                    {
                        this.m_Console += ("User cancel action, calibration is fail." + Environment.NewLine);
                        m_Result = 999;
                        m_ErrorCode = 2712;
                        m_ErrorMsg = "User Cancel Action";
                    }
                    else
                    {
                        float ctX, ctY;
                        ctX = touchWindowWidth / 3.0f;
                        ctY = touchWindowHeight / 3.0f;
                        trackedTouchesGfx.Clear(Color.Empty);
                        trackedTouchesGfx.DrawString("Calibrating ...", lfFont, myColorYellow, ctX, ctY);
                        trackedTouchesGfx.DrawString("Save Image ...", lfFont, myColorRed, ctX, ctY + 200);
                        m_SelsatiaDevice.DebugInterfaceOpen = false; // Debug Interface turn off
                        lbDebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
                        m_SelsatiaDevice.ControllerStartDebugInterface();
                        m_Result = Ctrl_AutoCal(0);
                        if (lbDebugInterfaceOpen == false)
                        {
                            m_SelsatiaDevice.ControllerStopDebugInterface();
                        }
                    }
                } // end-if(m_Result == 100)
                // Closes the form on both the pass and the fail paths of the flash branch.
                close_window();
            } // end-if(m_LowLimit > 0)

            lfFont.Dispose();
            return (int)m_Result;
        } // end-public int Calibration()

        /// <summary>
        /// Rebuilds the full-screen form if an earlier close_window disposed it. It then drops the
        /// current trackedTouchesGfx and draws on the form's own graphics instead. Sizes come from
        /// the form, and the two text lines match the first calibration frame.
        /// </summary>
        public void open_window()
        {
            const float fontSize = 50;
            System.Drawing.Font lfFont = null;
            Module1.ConsoleShow("TouchPanel::open_window()");
            myColorYellow = Brushes.Yellow;
            myColorRed = Brushes.Red;

            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true)
            {
                m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, true, 3);
            }

            // Disposes whatever trackedTouchesGfx held, usually the panel graphics from
            // PrepareEnv, before taking the form's graphics. After that, CleanUp sees the form's
            // object and leaves it alone.
            if (trackedTouchesGfx != null) {
                trackedTouchesGfx.Dispose();
                trackedTouchesGfx = null;
            }

            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
            m_SelsatiaDevice.m_FullScreen.Show();
            m_SelsatiaDevice.m_FullScreen.BringToFront();
            m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;
            trackedTouchesGfx.Clear(Color.Empty);
            float ctX, ctY;

            ctX = touchWindowWidth / 3.0f;
            ctY = touchWindowHeight / 3.0f;
            lfFont = new System.Drawing.Font("Arial", fontSize);
            trackedTouchesGfx.DrawString("Calibrating ...", lfFont, myColorYellow, ctX, ctY);
            trackedTouchesGfx.DrawString("Don't Touch", lfFont, myColorRed, ctX, ctY + 200);
            lfFont.Dispose();
            showmessage = true;
        }

        /// <summary>
        /// In WinForms, closing a shown modeless form also disposes it, which is why open_window
        /// checks IsDisposed and rebuilds. The guard skips Close on a form that is already
        /// disposed.
        /// </summary>
        public void close_window()
        {
            Module1.ConsoleShow("TouchPanel::close_window()");
            if (!m_SelsatiaDevice.m_FullScreen.IsDisposed)
            {
                m_SelsatiaDevice.m_FullScreen.Close();
            }
        }

        /// <summary>
        /// Shows the touch data window modally. After it closes, logs the final statistics, ten
        /// finger coordinates and three timestamps to both console and log, then returns 100.
        /// </summary>
        public int ShowTouchInfo()
        {
            String lsMsg;
            int lwFingerIndex;

            Module1.ConsoleShow("TouchPanel::ShowTouchInfo()");
            MOD_SetImageSrc(0x0000, true);
            // Created here when PrepareEnv did not create it, for example because the subtype at
            // that time was not 1, 3 or 5.
            if (ShowTouchData_wnd == null)
            {
                ShowTouchData_wnd = new BriteFen.ShowTouchData(this.m_SelsatiaDevice);
            }
            ShowTouchData_wnd.m_Display = true;

            ShowTouchData_wnd.m_JetColor = (int)m_LowLimit;
            ShowTouchData_wnd.m_ShowType = (int)m_HighLimit;
            // Convert.ToInt32 throws on a non-numeric m_StrValue, and a null string gives 0.
            ShowTouchData_wnd.m_ShowRange = Convert.ToInt32(m_StrValue);
            ShowTouchData_wnd.PreSetEnv();
            ShowTouchData_wnd.ShowDialog();

            uint lwOption;
            // Fixed at 0x000F, so all four statistics lines below are always written.
            lwOption = 0x000F;
            // Processing Data
            if ((lwOption & 0x0001) == 0x0001)
            {
                lsMsg = "Processing_Max=" + ShowTouchData_wnd.m_reg_max + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            if ((lwOption & 0x0002) == 0x0002)
            {
                lsMsg = "Processing_Min=" + ShowTouchData_wnd.m_reg_min + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            if ((lwOption & 0x0004) == 0x0004)
            {
                lsMsg = "Processing_Avg=" + ShowTouchData_wnd.m_reg_mean + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            if ((lwOption & 0x0008) == 0x0008)
            {
                lsMsg = "Processing_StdDev=" + ShowTouchData_wnd.m_reg_std + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            // XY Coordinate
            for (lwFingerIndex = 0; lwFingerIndex < 10; lwFingerIndex++)
            {
                int lwNumber;
                lwNumber = lwFingerIndex + 1;
                lsMsg = "X_coord[" + (lwNumber.ToString()) + "]=" + ShowTouchData_wnd.m_finger_X_End[lwFingerIndex] + ", Y_coord[" + (lwNumber.ToString()) + "]=" + ShowTouchData_wnd.m_finger_Y_End[lwFingerIndex] + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            // Time Stamp
            lsMsg = "Timestamp(16 bits)=" + ShowTouchData_wnd.m_TimeStamp16_End + Environment.NewLine;
            m_Console += (lsMsg);
            m_LogContent += (lsMsg);

            lsMsg = "Timestamp(32 bits)=" + ShowTouchData_wnd.m_TimeStamp32_End + Environment.NewLine;
            m_Console += (lsMsg);
            m_LogContent += (lsMsg);

            lsMsg = "Timestamp(sec)=" + ShowTouchData_wnd.m_TimeStampSec_End + Environment.NewLine;
            m_Console += (lsMsg);
            m_LogContent += (lsMsg);

            ShowTouchData_wnd.PreClrEnv();
            ShowTouchData_wnd.Close();

            return 100;
        }

        /// <summary>
        /// Shows the window in Gaussian mode at 280x150, then checks its statistics against limits
        /// parsed from m_StrValue. Returns 100 on a pass, or 999 with error 2713 when a limit is
        /// broken in the direction m_HighLimit selects.
        /// </summary>
        public int ShowGaussian()
        {
            String lsMsg;
            String[] lsLimits;
            int lwOption;
            int lwTimeoutExit = 0;
            int lwMaxLimit = 0;
            int lwMinLimit = 0;
            int lwAvgLimit = 0;
            int lwStdDevLimit = 0;
            int result;

            Module1.ConsoleShow("TouchPanel::ShowGaussian()");
            MOD_SetImageSrc(0x0000, true);
            if (ShowTouchData_wnd == null)
            {
                ShowTouchData_wnd = new BriteFen.ShowTouchData(this.m_SelsatiaDevice);
            }
            ShowTouchData_wnd.m_Display = false;
            ShowTouchData_wnd.m_ShowData = (int)m_LowLimit;
            ShowTouchData_wnd.m_ShowType = (int)m_HighLimit;

            // Value: Timeout;Max;Min;Avg;StdDev
            lsLimits = m_StrValue.Split(new char[] { ';' });
            // A missing field keeps 0, TryParse sets an unparsable field to 0, and a limit of 0 is
            // skipped in the checks below. For "5;300;0;0;40" the timeout is 5, Max is 300 and
            // StdDev is 40, while Min and Avg are not checked.
            if (lsLimits.Length > 0)
            {
                int.TryParse(lsLimits[0], out lwTimeoutExit);
            }
            ShowTouchData_wnd.m_TimeoutExit = lwTimeoutExit;
            if (lsLimits.Length > 1)
            {
                int.TryParse(lsLimits[1], out lwMaxLimit);
            }
            ShowTouchData_wnd.m_Max_Limit = lwMaxLimit;
            if (lsLimits.Length > 2)
            {
                int.TryParse(lsLimits[2], out lwMinLimit);
            }
            ShowTouchData_wnd.m_Min_Limit = lwMinLimit;
            if (lsLimits.Length > 3)
            {
                int.TryParse(lsLimits[3], out lwAvgLimit);
            }
            ShowTouchData_wnd.m_Avg_Limit = lwAvgLimit;
            if (lsLimits.Length > 4)
            {
                int.TryParse(lsLimits[4], out lwStdDevLimit);
            }
            ShowTouchData_wnd.m_StdDev_Limit = lwStdDevLimit;
            ShowTouchData_wnd.m_Gaussian_Mode = 1;
            ShowTouchData_wnd.m_ShowRange = 0;
            ShowTouchData_wnd.Width = 280;
            ShowTouchData_wnd.Height = 150;
            // PreSetEnv runs before ShowDialog, which blocks until the window closes. PreClrEnv
            // runs after it, and the m_reg_* values read below are those left when the window
            // closed.
            ShowTouchData_wnd.PreSetEnv();
            ShowTouchData_wnd.ShowDialog();
            ShowTouchData_wnd.PreClrEnv();

            // Processing Data
            lwOption = (int)m_LowLimit;
            if ((lwOption & 0x0001) == 0x0001)
            {
                lsMsg = "Processing_Max=" + ShowTouchData_wnd.m_reg_max + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            if ((lwOption & 0x0002) == 0x0002)
            {
                lsMsg = "Processing_Min=" + ShowTouchData_wnd.m_reg_min + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            if ((lwOption & 0x0004) == 0x0004)
            {
                lsMsg = "Processing_Avg=" + ShowTouchData_wnd.m_reg_mean + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            if ((lwOption & 0x0008) == 0x0008)
            {
                lsMsg = "Processing_StdDev=" + ShowTouchData_wnd.m_reg_std + Environment.NewLine;
                m_Console += (lsMsg);
                m_LogContent += (lsMsg);
            }

            // A limit counts only when it is above 0, so casting it to uint keeps its value.
            bool lbOverUpper = (lwMaxLimit > 0 && ShowTouchData_wnd.m_reg_max > (uint)lwMaxLimit)
                || (lwMinLimit > 0 && ShowTouchData_wnd.m_reg_min > (uint)lwMinLimit)
                || (lwAvgLimit > 0 && ShowTouchData_wnd.m_reg_mean > (uint)lwAvgLimit)
                || (lwStdDevLimit > 0 && ShowTouchData_wnd.m_reg_std > (uint)lwStdDevLimit);
            bool lbUnderLower = (lwMaxLimit > 0 && ShowTouchData_wnd.m_reg_max < (uint)lwMaxLimit)
                || (lwMinLimit > 0 && ShowTouchData_wnd.m_reg_min < (uint)lwMinLimit)
                || (lwAvgLimit > 0 && ShowTouchData_wnd.m_reg_mean < (uint)lwAvgLimit)
                || (lwStdDevLimit > 0 && ShowTouchData_wnd.m_reg_std < (uint)lwStdDevLimit);

            // Mode 2 fails when any enabled statistic exceeds its limit, and modes 0 and 1 fail
            // when any enabled statistic falls below it. Other modes never fail. Example: mode 2,
            // a Max limit of 300 and a measured max of 320 give 2713.
            if ((m_HighLimit == 2 && lbOverUpper) || ((m_HighLimit == 0 || m_HighLimit == 1) && lbUnderLower))
            {
                m_ErrorCode = 2713;
                m_ErrorMsg = "Noise is over range";
                ShowTouchData_wnd.PreClrEnv();
                result = 999;
            }
            else
            {
                ShowTouchData_wnd.PreClrEnv();
                ShowTouchData_wnd.Close();
                result = 100;
            }

            return result;
        }

        /// <summary>
        /// Picks the check from firmwareId: bits 12-15 choose the family (0x8000 or 0x2000), and
        /// the low 12 bits give the build. Example: 0x8177 has build 0x177 = 375 and takes
        /// LocalMinCheck_R375, or SetMask when Module1.btq is set. 0x2175 (build 373) takes
        /// LocalMinCheck_R619. Any other family returns 0, which Execute records as a fail.
        /// </summary>
        public int LocalMinCheck()
        {
            int result = 0;

            // Get Device Version Number
            if ((m_SelsatiaDevice.firmwareId & 0xF000) == 0x8000)
            {
                // Build 0x0972 is excluded here. In this family it then meets the next test (>=
                // 369) and goes to LocalMinCheck_R619.
                if (((m_SelsatiaDevice.firmwareId & 0xFFF) >= 375) && ((m_SelsatiaDevice.firmwareId & 0xFFF) != 0x0972))
                {
                    if (!Module1.btq)
                    {
                        result = LocalMinCheck_R375();
                    }
                    else
                    {
                        result = SetMask();
                    }
                }
                else if ((m_SelsatiaDevice.firmwareId & 0xFFF) >= 369)
                {
                    result = LocalMinCheck_R619();
                }
                else
                {
                    result = LocalMinCheck_R618_and_before();
                }
            } // end-if
            else if ((m_SelsatiaDevice.firmwareId & 0xF000) == 0x2000)
            {
                // In this family the thresholds are 376 and 371, and 0x0972 is excluded from both,
                // so that build falls through to LocalMinCheck_R618_and_before.
                if (((m_SelsatiaDevice.firmwareId & 0xFFF) >= 376) && ((m_SelsatiaDevice.firmwareId & 0xFFF) != 0x0972))
                {
                    if (!Module1.btq)
                    {
                        result = LocalMinCheck_R375();
                    }
                    else
                    {
                        result = SetMask();
                    }
                } // end-if
                else if (((m_SelsatiaDevice.firmwareId & 0xFFF) >= 371) && ((m_SelsatiaDevice.firmwareId & 0xFFF) != 0x0972))
                {
                    result = LocalMinCheck_R619();
                }
                else
                {
                    result = LocalMinCheck_R618_and_before();
                }
            } // end-if

            return result;
        }

        /// <summary>
        /// Only records the percentage and turns on the INI flag; it always returns 100.
        /// </summary>
        public int SetDefaultLocalMinThreshold(int threshold_percent)
        {
            int result;

            m_UseLocalMinThresholdFromINI = true;
            m_threshold_percent = threshold_percent;

            result = 100;

            return result;
        }

        /// <summary>
        /// Decides the model from firmwareId. The first four of its eight hex digits are the upper
        /// 16 bits, and the low 12 bits are the build. Example: 0x053200C2 gives 0x0532 and build
        /// 194, so it returns true. Any upper value above 0x0532 returns true whatever the build.
        /// </summary>
        public Boolean Check_DXDY_Model()
        {
            int lwProjID;
            bool lbDXDY_Model;
            String lsFWDate = null;

            Module1.ConsoleShow("TouchPanel::Check_DXDY_Model()");

            lsFWDate = m_SelsatiaDevice.firmwareId.ToString("X8").Substring(0, 4);
            if (lsFWDate.Length > 0)
            {
                lwProjID = Convert.ToInt32(lsFWDate, 16); // Get Ptool Rxxx
            }
            else
            {
                lwProjID = 0;
            }

            int lwFW;
            lwFW = (int)m_SelsatiaDevice.firmwareId & 0x0FFF; // FW R Build Number, (R194 or Above)
            if ((lwFW >= 194 && lwProjID == 0x0532) || (lwProjID > 0x0532))
            {
                lbDXDY_Model = true;
            }
            else
            {
                lbDXDY_Model = false;
            }

            return lbDXDY_Model;
        } // end-Check_DXDY_Model()

        /// <summary>
        /// Wraps the public m_WindowHandle field, which the five-argument constructor also sets.
        /// </summary>
        public IntPtr WindowHandle {
            get { return m_WindowHandle; }
            set { m_WindowHandle = value; }
        }

        #region IDisposable 成员
        /// <summary>
        /// With disposing true it releases the panel graphics through CleanUp and then disposes the
        /// base, and the finally keeps the base dispose if CleanUp throws. With false it goes
        /// straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) // True: being call by user or system, need to clean resource
            {
                try
                {
                    CleanUp();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else // False: being call by CLR, resource of unmanaged object was freed, free your resource only
            {
                base.Dispose(false);
            }
        }
        #endregion
    }
}
