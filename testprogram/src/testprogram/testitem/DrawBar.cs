/*
 * Implements a touch drawing test item that paints live controller touches onto a panel of the
 * test form. Each constructor hands its arguments to the TestItem base and then calls SetupDesc,
 * which fills in the test's names, description and limits from the sub type. If that call throws,
 * the constructor disposes the base part. PrepareEnv must run before any drawing: it records the
 * panel and screen sizes, opens a Graphics on the panel, builds the colour palettes and creates a
 * hidden full-screen window on the device. Each call to update_touches_tab reads touches into
 * m_Touches, draws a dot for each down finger, and, when m_DrawType is above zero, draws a line
 * from that finger's position in m_prevTouches; it then saves the frame and raises m_FingerCount
 * to the peak count seen.
 */
namespace testprogram.testitem {
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Timers;
    using System.Windows.Forms;
    using testprogram;

    public partial class DrawBar : TestItem
    {
        // Fields
        public System.Windows.Forms.Form m_myForm;     // form window pointer

        public bool m_FreeTest; // variable for debuging
        /// <summary>
        /// When above zero, update_touches_tab also joins each down finger to its position in the
        /// previous frame with a line; at zero or below it draws dots only.
        /// </summary>
        public int m_DrawType;
        /// <summary>
        /// Highest number of fingers seen down at once, raised at the end of update_touches_tab and
        /// never lowered there; while it is 0 each down touch clears the panel before it is drawn,
        /// so putting it back to 0 starts a fresh drawing.
        /// </summary>
        public int m_FingerCount;
        public int m_PathWidth;
        public bool m_CrossPassOrFail;
        public bool m_CrossPass;
        public bool m_CrossFail;
        public bool m_NoTouchInCrossTest;
        public int m_FrameWidth;

        public int m_TestType;
        public int m_DrawTestStage; // control for test stage
        public int m_DrawTestLineCnt; // control for single line test and frame/cross test
        public int[] m_PrevXForDirectionCheck; // variable for draw direction check
        public int[] m_PrevYForDirectionCheck; // variable for draw direction check
        /// <summary>
        /// Number of slots with tipsw set in the latest frame, counted again from zero on every
        /// update_touches_tab call that receives touch data.
        /// </summary>
        public int realcount;

        public System.Windows.Forms.Panel m_BarTouches; // pointer to touch content panel on form window
        public bool m_flagRetry;      // retry test button
        public bool m_flagNext;       // next test button
        public bool m_flagDrawCancel; // cancel button, can disable finger touch anywhere
        public int m_enableTarget; // target item, or-ed together
        public uint m_MaxResolutionWidth;
        public uint m_MaxResolutionHeight;

        public int m_SimpleDrawStageFailCnt;
        public unsafe short* m_physicalWidth;
        public unsafe short* m_physicalHeight;
        public int m_SizeFrom;
        public int m_LastTouchTime;
        public int m_TouchStillComing;
        public bool m_flagOutOfPath;

        /// <summary>
        /// Panel size in pixels, copied from the panel in PrepareEnv; touch x and y are multiplied
        /// by these values, so they must be set before anything is drawn.
        /// </summary>
        public int touchWindowWidth;
        public int touchWindowHeight;
        public int touchPanelWidth;
        public int touchPanelHeight;
        public int marginTouchWindow;
        public int marginExtWindow;
        public int ScreenWidth;
        public int ScreenHeight;

        /// <summary>
        /// Set only by the constructor that takes a window handle; the other constructors leave it
        /// at IntPtr.Zero.
        /// </summary>
        public IntPtr m_WindowHandle;

        public int PaintColor;
        /// <summary>
        /// Set to 3 in PrepareEnv and used as the dot diameter; update_touches_tab sets it to 1 as
        /// soon as it draws a connecting line, so later dots are single pixels until PrepareEnv
        /// runs again.
        /// </summary>
        public int PaintThickness;       // line thickness
        public bool PaintLines;

        /// <summary>
        /// PrepareEnv sets this to 6 and then uses it as the second dimension of prevCoords.
        /// </summary>
        public int NPOINTS_HISTORY;
        /// <summary>
        /// Stays null until PrepareEnv allocates it with 10 rows and NPOINTS_HISTORY columns.
        /// </summary>
        public System.Drawing.PointF[,] prevCoords = null;

        public int kr; // resize factor, 1 matches on F1 key press, 2 matches on F2 key press
        public Image trackedTouchesImg = null;
        public Graphics trackedTouchesGfx = null; // only gfx is used for messy windows forms
        public Graphics trackedTouchesGfxCopy = null; // only gfx is used for messy windows forms
        /// <summary>
        /// Bitmap that SysTick copies onto the panel at the origin; PrepareEnv does not create it,
        /// so it must be assigned before the timer fires.
        /// </summary>
        public Bitmap DrawingBuffer;
        public SolidBrush myBrush;
        /// <summary>
        /// Palette used by update_touches_tab, indexed by (touch ID - 1) % 10, so it must hold at
        /// least 10 brushes; PrepareEnv fills the four named palettes but does not assign this
        /// array.
        /// </summary>
        public Brush[] myColors;
        public Brush[] myBasicColors;
        public Brush[] myLum75Colors;
        public Brush[] myFluoColors;
        public Brush[] myVivaciousColors;

        public int r;
        public int c;
        /// <summary>
        /// Shared loop index for both loops in update_touches_tab; because it is a field, it holds
        /// m_Touches.nMax after a call that runs to the end.
        /// </summary>
        public int idx;

        public int radius;
        /// <summary>
        /// Panel position of the touch being drawn, after scaling and any F1 or F2 mirroring.
        /// </summary>
        public int ximage;
        public int yimage;
        /// <summary>
        /// Dot diameter for the current touch: 0 when PaintThickness is 1, which means a single
        /// pixel, and otherwise PaintThickness itself.
        /// </summary>
        public int zimage;

        // for advanced and simple frame/cross test
        public int m_pointcount; // number of finger for pox test
        public unsafe coordinate* crossline;
        public int m_NbOfFingerTest;
        public int m_MaxTouches;
        public bool m_CheckLineInArea;
        public unsafe coordinate_head* line_head; // head pointer of linked list

        //Draw My Line: ZALNOZA-282 implementation
        public int m_tempCountDownTime;
        public int m_TestTime;
        public int m_UseTestTime; // user set test time, because m_TestTime is used for two countdown, so use this one
        public long m_IniTime;
        public int m_FailureTolerance;
        public int m_TenFingerCountinuousCount;
        public int m_CountinuousCount;
        public long m_PreTimeStamp;
        public int m_UseFailureTolerance;
        public int m_CountdownAndShowFail;
        public bool m_FullScreenUsed;
        public int m_RedBarDelayTime;
        public bool m_OutOfPathFlag; // if out of path, flag it, but not remove the red bar
        public bool m_AnyFingerRemoveFlag; // if any finger remove, flag it, but not remove the red bar
        public int m_DoNotUseAlertWindow;
        public bool m_GetTouch; // added for analyze the resolution automatically
        public string m_ExecutionFileName; // name of independent draw test executable
        public int m_GridBackground; // show grid background if selected

        // these are export from the chart.xlsx
        public int m_EventType;
        public int m_LCD_W_mm;
        public int m_LCD_H_mm;
        public int m_PathHeight;
        public int m_TimeLimit;
        public int m_FailureLimits;
        public int m_DrawingPattern;
        public int m_PointSize;

        public int m_horizontalPathWidth;
        public int m_verticalPathWidth;
        public int m_horizontalFrameWidth;
        public int m_verticalFrameWidth;
        public int m_horizontalCircleWidth;
        public int m_verticalCircleWidth;

        public int m_pointOuterLTX;
        public int m_pointOuterLTY;
        public int m_pointOuterRTX;
        public int m_pointOuterRTY;
        public int m_pointOuterLBX;
        public int m_pointOuterLBY;
        public int m_pointOuterRBX;
        public int m_pointOuterRBY;

        public int m_pointInnerLTX; // these p points are used for drawing characters
        public int m_pointInnerLTY;
        public int m_pointInnerRTX;
        public int m_pointInnerRTY;
        public int m_pointInnerLBX;
        public int m_pointInnerLBY;
        public int m_pointInnerRBX;
        public int m_pointInnerRBY;

        public int m_pointCrossLTBX;
        public int m_pointCrossLTBY;
        public int m_pointCrossLTRY;
        public int m_pointCrossLTRX;
        public int m_pointCrossRTBX;
        public int m_pointCrossRTBY;
        public int m_pointCrossRTLY;
        public int m_pointCrossRTLX;
        public int m_pointCrossLBTX;
        public int m_pointCrossLBTY;
        public int m_pointCrossLBRY;
        public int m_pointCrossLBRX;
        public int m_pointCrossRBLY;
        public int m_pointCrossRBLX;
        public int m_pointCrossRBTX;
        public int m_pointCrossRBTY;

        public int m_middleUpX;
        public int m_middleUpY;
        public int m_middleLeftX;
        public int m_middleLeftY;
        public int m_middleButtomX;
        public int m_middleButtomY;
        public int m_middleRightX;
        public int m_middleRightY;

        public int m_arrowLength;
        public int m_LTRB_rotate_headx;
        public int m_LTRB_rotate_heady; // rotate arrow angle is 15, left is left arrow which becomes up arrow
        public int m_RTLB_rotate_headx;
        public int m_RTLB_rotate_heady;
        public int m_LTRB_rotate_tailx;
        public int m_LTRB_rotate_taily;
        public int m_RTLB_rotate_tailx;
        public int m_RTLB_rotate_taily;
        public int m_LTRB_rotate_leftx;
        public int m_LTRB_rotate_lefty;
        public int m_RTLB_rotate_leftx;
        public int m_RTLB_rotate_lefty;
        public int m_LTRB_rotate_rightx;
        public int m_LTRB_rotate_righty;
        public int m_RTLB_rotate_rightx;
        public int m_RTLB_rotate_righty;

        public System.Drawing.Point m_pointOuterLT;
        public System.Drawing.Point m_pointOuterRT;
        public System.Drawing.Point m_pointOuterLB;
        public System.Drawing.Point m_pointOuterRB;

        public System.Drawing.Point m_pointInnerLT; // these p points are used for drawing characters
        public System.Drawing.Point m_pointInnerRT;
        public System.Drawing.Point m_pointInnerLB;
        public System.Drawing.Point m_pointInnerRB;

        public System.Drawing.Point m_pointCrossLTB;
        public System.Drawing.Point m_pointCrossLTR;
        public System.Drawing.Point m_pointCrossRTB;
        public System.Drawing.Point m_pointCrossRTL;
        public System.Drawing.Point m_pointCrossLBT;
        public System.Drawing.Point m_pointCrossLBR;
        public System.Drawing.Point m_pointCrossRBL;
        public System.Drawing.Point m_pointCrossRBT;

        public System.Drawing.Point m_pointMiddleUp;
        public System.Drawing.Point m_pointMiddleLeft;
        public System.Drawing.Point m_pointMiddleButtom;
        public System.Drawing.Point m_pointMiddleRight;

        public double m_a1; // for sort points, calculate slope and intercept
        public double m_a2;
        public double m_a3;
        public double m_a4;
        public double m_b1;
        public double m_b2;
        public double m_b3;
        public double m_b4;

        public System.Drawing.Point m_pointPathTopLB;
        public System.Drawing.Point m_pointPathTopRB;
        public System.Drawing.Point m_pointPathRightLT;
        public System.Drawing.Point m_pointPathRightLB;
        public System.Drawing.Point m_pointPathButtomRT;
        public System.Drawing.Point m_pointPathButtomLT;
        public System.Drawing.Point m_pointPathLeftRT;
        public System.Drawing.Point m_pointPathLeftRB;

        /// <summary>
        /// Current frame filled by ControllerGetTouches; this object and m_prevTouches must both
        /// exist before update_touches_tab runs.
        /// </summary>
        public pelrevan.TouchesContainer m_Touches;
        /// <summary>
        /// Copy of the last frame that was read, searched by touch ID to find each finger's
        /// previous position for the connecting line.
        /// </summary>
        public pelrevan.TouchesContainer m_prevTouches;

        // Methods
        public DrawBar(TestItem p_TestItem)
            : base(p_TestItem)
        {
            // The flag is set only after SetupDesc returns, so if SetupDesc throws, the finally
            // block calls the base Dispose before the exception leaves the constructor.
            bool success = false;
            try
            {
                // The sub type is taken from p_TestItem, so the new item gets that item's names
                // and description.
                SetupDesc(p_TestItem.SubType);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public DrawBar(uint p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            bool success = false;
            try
            {
                this.SetupDesc(p_SubType);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Same guarded setup as the other constructors, with the window handle stored as well.
        /// </summary>
        public DrawBar(uint p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice, IntPtr p_WindowHandle)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool success = false;
            try
            {
                this.SetupDesc(p_SubType);

                // Assigned after SetupDesc, so the handle is recorded only when setup has
                // succeeded.
                m_WindowHandle = p_WindowHandle;
                success = true;

            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public DrawBar(uint p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice)
                : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool success = false;
            try
            {
                SetupDesc(p_SubType);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public DrawBar(uint p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            bool success = false;
            try
            {
                SetupDesc(p_SubType);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public DrawBar(uint p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            bool success = false;
            try
            {
                SetupDesc(p_SubType);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public DrawBar(uint p_SubType)
            : base(p_SubType)
        {
            bool success = false;
            try
            {
                SetupDesc(p_SubType);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }


        /// <summary>
        /// Fills the XML type, XML name, description and type strings for sub types 0 to 5; for any
        /// other value those strings stay as they were, but the sub type, console, log and limit
        /// defaults are still set.
        /// </summary>
        public void SetupDesc(uint p_SubType)
        {

            Module1.ConsoleShow("DrawBar::SetupDesc()");

            if (p_SubType == 0)
            {
                m_XML_TestType = "DrawBar";
                m_XML_TestName = "Draw Test";
                m_Description = "Draw Test is intended to verify that the touches on screen are well acquired.";
                m_Type = "DrawBar\t\t: Draw Test";
            }
            if (p_SubType == 1)
            {
                m_XML_TestType = "DrawBar";
                m_XML_TestName = "Draw Frame/Cross Advanced Test";
                m_Description = "Draw Frame/Cross Advanced Test is intended to verify that the touches on screen are well acquired.";
                m_Type = "DrawBar\t\t: Draw Frame/Cross Advanced Test";
            }
            if (p_SubType == 2)
            {
                m_XML_TestType = "DrawBar";
                m_XML_TestName = "Draw Frame/Cross Simple Test";
                m_Description = "Draw Frame/Cross Simple Test is intended to verify that the touches on screen are well acquired.";
                m_Type = "DrawBar\t\t: Draw Frame/Cross Simple Test";
            }
            if (p_SubType == 3)
            {
                m_XML_TestType = "DrawBar";
                m_XML_TestName = "Four Points Test";
                m_Description = "Four Points Test is intended to verify that the touches on screen are well acquired.";
                m_Type = "DrawBar\t\t: Four Points Test";
            }
            if (p_SubType == 4)
            {
                m_XML_TestType = "DrawBar";
                m_XML_TestName = "Ten Fingers Test";
                m_Description = "Ten Fingers Test is intended to verify that the touches on screen are well acquired.";
                m_Type = "DrawBar\t\t: Ten Fingers Test";
            }
            if (p_SubType == 5)
            {
                m_XML_TestType = "DrawBar";
                m_XML_TestName = "Independent Draw Test";
                m_Description = "Independent Draw Test is intended to use external execution to test.";
                m_Type = "DrawBar\t\t: Independent Draw Test";
                m_StrValue = "Draw.exe;2;30;30;60;3;3;3"; // executable name;draw type;frame width;line width;time limit;failure tolerance limits;continuous times;start with 1-9-5
            }
            // These assignments run for every sub type, including values outside 0 to 5.
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            m_LowLimit = 5;
            m_HighLimit = 5;
        }

        /// <summary>
        /// Must run before update_touches_tab. It sets the drawing defaults, captures sizes and the
        /// panel's Graphics, and builds the palettes, prevCoords and the hidden full-screen window.
        /// </summary>
        public override void PrepareEnv(Panel BarTouches, Form myForm, BriteFen.FullScreen p_FullScreen, int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("DrawBar::PrepareEnv()");
            // Thickness and the line flag must be set here first, because they are passed to the
            // full-screen window created at the end of this method.
            NPOINTS_HISTORY = 6;
            kr = 1;
            PaintColor = 1;
            PaintThickness = 3;
            PaintLines = true;

            m_myForm = myForm;

            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;

            marginTouchWindow = 15;
            marginExtWindow = 20;

            // These sizes fix the scale for touch coordinates; if the panel is resized later, the
            // change is not picked up until PrepareEnv runs again.
            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;

            // create source image and retrieve its associate graphcis object
            trackedTouchesImg = new Bitmap(BarTouches.Width, BarTouches.Height);
            // CreateGraphics draws straight onto the panel's window surface, so marks painted
            // through it are not kept in the bitmap above and disappear when the panel repaints.
            trackedTouchesGfx = BarTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;

            // Four palettes of 10 brushes each; 10 matches the (ID - 1) % 10 index used when
            // drawing.
            myBasicColors = new Brush[10];
            myLum75Colors = new Brush[10];
            myFluoColors = new Brush[10];
            myVivaciousColors = new Brush[10];

            // The basic palette uses the shared system brushes instead of creating new SolidBrush
            // objects.
            myBasicColors[0] = Brushes.Red;
            myBasicColors[1] = Brushes.Lime;
            myBasicColors[2] = Brushes.SteelBlue;
            myBasicColors[3] = Brushes.HotPink;
            myBasicColors[4] = Brushes.Orange;
            myBasicColors[5] = Brushes.White;
            myBasicColors[6] = Brushes.LightGreen;
            myBasicColors[7] = Brushes.Cyan;
            myBasicColors[8] = Brushes.Yellow;
            myBasicColors[9] = Brushes.Gray;

            Color myLum75Color = default(Color);
            myLum75Color = Color.FromArgb(30, 214, 27);
            myLum75Colors[0] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(178, 193, 13);
            myLum75Colors[1] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(223, 178, 14);
            myLum75Colors[2] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(253, 159, 145);
            myLum75Colors[3] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(253, 154, 193);
            myLum75Colors[4] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(216, 165, 254);
            myLum75Colors[5] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(181, 178, 255);
            myLum75Colors[6] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(25, 202, 253);
            myLum75Colors[7] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(27, 206, 208);
            myLum75Colors[8] = new SolidBrush(myLum75Color);
            myLum75Color = Color.FromArgb(22, 212, 101);
            myLum75Colors[9] = new SolidBrush(myLum75Color);

            Color myFluoColor = default(Color);
            // Entries 5 to 9 repeat entries 0 to 4, so touch IDs that differ by 5 (for example 1
            // and 6) get the same colour in this palette.
            myFluoColor = Color.FromArgb(223, 255, 0);
            myFluoColors[0] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(255, 0, 131);
            myFluoColors[1] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(255, 149, 0);
            myFluoColors[2] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(0, 255, 58);
            myFluoColors[3] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(12, 208, 247);
            myFluoColors[4] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(223, 255, 0);
            myFluoColors[5] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(255, 0, 131);
            myFluoColors[6] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(255, 149, 0);
            myFluoColors[7] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(0, 255, 58);
            myFluoColors[8] = new SolidBrush(myFluoColor);
            myFluoColor = Color.FromArgb(12, 208, 247);
            myFluoColors[9] = new SolidBrush(myFluoColor);

            Color myVivaciousColor = default(Color);
            // This palette also repeats its first five colours in entries 5 to 9.
            myVivaciousColor = Color.FromArgb(204, 12, 57);
            myVivaciousColors[0] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(230, 120, 30);
            myVivaciousColors[1] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(200, 207, 2);
            myVivaciousColors[2] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(248, 252, 193);
            myVivaciousColors[3] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(22, 147, 167);
            myVivaciousColors[4] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(204, 12, 57);
            myVivaciousColors[5] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(230, 120, 30);
            myVivaciousColors[6] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(200, 207, 2);
            myVivaciousColors[7] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(248, 252, 193);
            myVivaciousColors[8] = new SolidBrush(myVivaciousColor);
            myVivaciousColor = Color.FromArgb(22, 147, 167);
            myVivaciousColors[9] = new SolidBrush(myVivaciousColor);

            // 10 rows by 6 columns of float points, all starting at (0, 0).
            prevCoords = new PointF[10, NPOINTS_HISTORY];

            // ---- full screen test window -------------------------------------
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, PaintLines, PaintThickness);
            trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;
            // Making the test form its owner keeps this window above that form and closes it
            // together with the form.
            m_SelsatiaDevice.m_FullScreen.Owner = myForm;
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            // The tracking area inside the window is also sized to the whole screen.
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;
            // Left hidden here; update_touches_tab only checks whether this window has been
            // disposed.
            m_SelsatiaDevice.m_FullScreen.Hide();
        }


        /// <summary>
        /// Handler with the System.Timers Elapsed signature; each tick copies all of DrawingBuffer
        /// onto the panel at its top-left corner, and the call throws if either DrawingBuffer or
        /// trackedTouchesGfx is still null.
        /// </summary>
        public void SysTick(object state, ElapsedEventArgs e)
        {
            trackedTouchesGfx.DrawImage(DrawingBuffer, 0, 0);
        }

        /// <summary>
        /// Plain get and set of m_BarTouches; setting it does not change the Graphics or sizes
        /// captured in PrepareEnv.
        /// </summary>
        public System.Windows.Forms.Panel BarTouches
        {
            get
            {
                return this.m_BarTouches;
            }
            set
            {
                this.m_BarTouches = value;
            }
        }

        /// <summary>
        /// Reads one frame of touches and paints it through the Graphics captured in PrepareEnv,
        /// then saves the frame and updates the finger counts.
        /// </summary>
        public void update_touches_tab(System.Windows.Forms.Panel BarTouches)
        {
            Module1.ConsoleShow("DrawBar::update_touches_tab()");

            // On a read failure nothing is drawn and neither m_prevTouches nor the finger counts
            // change, so the next successful frame still links back to the last good one.
            if (!m_SelsatiaDevice.ControllerGetTouches(m_Touches))
            {
                // we have an error with receiving touch data
                return;
            }

            // When nTotal is 0 the drawing is skipped, but the counting, the frame backup and the
            // maximum update below still run, which records that all fingers are up.
            if (m_Touches.nTotal != 0) // no touch, no further draw
            {
                // Each slot up to nMax is visited; only slots with a valid ID and tipsw set are
                // drawn.
                for (idx = 0; idx < m_Touches.nMax; idx += 1)
                {
                    // if touch is down, draw ellipse
                    if (m_Touches.touches[idx].ID == 0 || m_Touches.touches[idx].ID > 20)
                    {
                        // IDs of 0 or above 20 are treated as empty slots; IDs 1 to 20 pass and
                        // map to palette entries 0 to 9, so, for example, IDs 1 and 11 share a
                        // colour.
                        continue;
                    }

                    // A thickness of 1 means a single pixel is drawn instead of an ellipse.
                    if (PaintThickness == 1)
                    {
                        zimage = 0;
                    }
                    else
                    {
                        zimage = PaintThickness;  // zimage is use for dot size in touch content panel
                    }

                    // x is multiplied by the panel width: x 0.25 on an 800-pixel panel gives 200,
                    // and with F1 pressed the result is mirrored to 800 - 200 = 600.
                    if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == true)
                    {
                        ximage = touchWindowWidth - (int)(m_Touches.touches[idx].x * touchWindowWidth);
                    }
                    else
                    {
                        ximage = (int)(m_Touches.touches[idx].x * touchWindowWidth);
                    }

                    // F2 mirrors vertically in the same way: y 0.1 on a 600-pixel panel gives 60,
                    // or 540 when flipped.
                    if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == true)
                    {
                        yimage = touchWindowHeight - (int)(m_Touches.touches[idx].y * touchWindowHeight);
                    }
                    else
                    {
                        yimage = (int)(m_Touches.touches[idx].y * touchWindowHeight);
                    }

                    // Slots whose tip switch is off are skipped after their position is computed,
                    // so lifted fingers leave no mark.
                    if (m_Touches.touches[idx].tipsw == false)
                    {
                        continue;
                    }

                    // m_FingerCount is raised only after this loop, so in the first frame of a new
                    // test every down touch passes this check and clears the panel before it is
                    // drawn.
                    if (m_FingerCount == 0) // new test
                    {
                        // Ends the whole call, skipping the frame backup and count updates, once
                        // the full-screen window is disposed or there is no Graphics.
                        if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null)
                        {
                            return;
                        }
                        trackedTouchesGfx.Clear(Color.Empty);
                    }

                    if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null)
                    {
                        return;
                    }

                    // The dot is either a 1x1 rectangle or an ellipse of diameter zimage centred
                    // on the touch: with zimage 3 at (200, 60), the box is (199, 59, 3, 3).
                    if (zimage == 0)
                    {
                        trackedTouchesGfx.FillRectangle(myColors[(m_Touches.touches[idx].ID - 1) % 10], ximage, yimage, 1, 1);
                    }
                    else
                    {
                        // If drawing throws, the rest of this touch, including its line, is
                        // skipped and the loop moves on to the next slot.
                        try
                        {
                            System.Drawing.Rectangle ee = new System.Drawing.Rectangle(ximage - zimage / 2, yimage - zimage / 2, zimage, zimage);
                            trackedTouchesGfx.FillEllipse(myColors[(m_Touches.touches[idx].ID - 1) % 10], ee);
                        }
                        catch (Exception ex)
                        {
                            var errormessage = ex.Message;
                            continue;
                        }
                    }

                    // draw a line to prev point
                    if (m_DrawType > 0)
                    {
                        // Looks up the same finger by ID in the previous frame, scanning up to the
                        // current nMax; only a match that was also down gets a line, so a finger
                        // that has just landed shows a dot only.
                        for (int i = 0; i < m_Touches.nMax; i++)
                        {
                            if (m_prevTouches.touches[i].ID == m_Touches.touches[idx].ID && m_prevTouches.touches[i].tipsw == true)
                            {
                                int xprev;
                                int yprev;
                                // The previous point goes through the same scaling and mirroring,
                                // so both ends of the line are in panel pixels.
                                if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == true)
                                {
                                    xprev = touchWindowWidth - (int)(m_prevTouches.touches[i].x * touchWindowWidth);
                                }
                                else
                                {
                                    xprev = (int)(m_prevTouches.touches[i].x * touchWindowWidth);
                                }

                                if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == true)
                                {
                                    yprev = touchWindowHeight - (int)(m_prevTouches.touches[i].y * touchWindowHeight);
                                }
                                else
                                {
                                    yprev = (int)(m_prevTouches.touches[i].y * touchWindowHeight);
                                }

                                // draw from (yprev, xprev) to (yimage, ximage), draw direction from P1 to P2, direaction to up, down, left, right
                                int width = zimage;

                                double dy = yimage - yprev;
                                double dx = ximage - xprev;
                                if (dx == 0) dx = 1; // ZALNOZA-1508
                                double theta = Math.Atan(dy / dx);
                                if (dx < 0)
                                {
                                    theta = theta + 3.141592653589793;
                                }

                                PointF pointLeft = new PointF((float)(Convert.ToSingle(xprev) + Convert.ToSingle(width) / 2.0 * Convert.ToSingle(Math.Sin(theta))), (float)(Convert.ToSingle(yprev) - Convert.ToSingle(width) / 2.0 * Convert.ToSingle(Math.Cos(theta))));

                                PointF pointRight = new PointF((float)(Convert.ToSingle(ximage) + Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Sin(theta))), (float)(Convert.ToSingle(yimage) - Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Cos(theta))));

                                PointF pointRB = new PointF((float)(Convert.ToSingle(ximage) - Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Sin(theta))), (float)(Convert.ToSingle(yimage) + Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Cos(theta))));

                                PointF pointLB = new PointF((float)(Convert.ToSingle(xprev) - Convert.ToSingle(width) / 2.0 * Convert.ToSingle(Math.Sin(theta))), (float)(Convert.ToSingle(yprev) + Convert.ToSingle(width) / 2.0 * Convert.ToSingle(Math.Cos(theta))));
                                // to draw a quadrangle
                                PointF[] point = new PointF[4];
                                point[0] = pointLeft;
                                point[1] = pointRight;
                                point[2] = pointRB;
                                point[3] = pointLB;

                                // Checked again before the line is drawn; a disposed window ends
                                // the call here as well.
                                if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null)
                                {
                                    return;
                                }

                                // This write stays in the field: the next touch drawn gets zimage
                                // 0 and becomes a single pixel, and the pen below is 1 pixel wide.
                                PaintThickness = 1;
                                // Smoothing also stays off for every later dot drawn through this
                                // Graphics.
                                trackedTouchesGfx.SmoothingMode = SmoothingMode.None; // antia-alias not working on quadrangle
                                // The pen takes the finger's palette colour and is disposed as
                                // soon as its single DrawLine finishes.
                                using (System.Drawing.Pen segmentPen = new Pen(myColors[(m_Touches.touches[idx].ID - 1) % 10], Convert.ToSingle(PaintThickness)))
                                trackedTouchesGfx.DrawLine(segmentPen, Convert.ToSingle(xprev) + 0.5f, Convert.ToSingle(yprev) + 0.5f, Convert.ToSingle(ximage) + 0.5f, Convert.ToSingle(yimage) + 0.5f);
                            }
                        }
                    }
                }
            }

            // Counts the fingers down in this frame. Every slot up to nMax is scanned, as in the
            // drawing loop, because live touches need not sit in the first nTotal slots.
            realcount = 0;
            for (idx = 0; idx < m_Touches.nMax; idx += 1)
            {
                if (idx < m_Touches.nMax)
                {
                    if (m_Touches.touches[idx].tipsw == true)
                    {
                        realcount += 1;
                    }
                }
            }
            // backup the m_touches, so next time can connect lines.
            m_prevTouches.Assign(m_Touches);

            // Keeps a high-water mark: with counts of 2, then 4, then 1 across frames,
            // m_FingerCount ends at 4. Since it is never lowered here, the panel is cleared at the
            // start of drawing only until a finger count is first recorded.
            if (realcount > m_FingerCount)
            {
                m_FingerCount = realcount;
            }
        }


    }


}
