/*
 * Implements a short-check test item whose subtype chooses the description, the default
 * semicolon-separated parameter string and, for some subtypes, the limits set by SetupDesc. Every
 * constructor forwards to a base TestItem constructor, runs SetupDesc, and disposes the base
 * object if SetupDesc throws. show_matrix and close_matrix work on the full-screen form that
 * PrepareEnv creates on the device, and none of the three checks it for null; trackedTouchesGfx
 * moves from the panel to that form when the matrix is shown. CD_checkValid judges one CD line and
 * its partner against their outer neighbours in CD_avg, and Check_Totem_CD_Short marks CD rows
 * whose diagonal cells, three columns away, are flagged in a result image.
 */
using System.Drawing;
using System.Media;
using System.Windows.Forms;

using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;

namespace testprogram.testitem
{
    public partial class ShortCheck : TestItem
    {
        #region Variable
        public bool m_UseDP = false;
        public int m_CriteriaOption = 0;
        public bool m_reverseLowBits = false;
        public bool m_UseMutiDrive;
        public bool m_StartPinOddOrEvenFlag;
        public short m_SwissKnifeValue;
        public short m_SwissKnifeValue2;
        /// <summary>
        /// PrepareEnv assigns a new, empty Panel here rather than the panel it is given, and
        /// drawing goes through trackedTouchesGfx instead.
        /// </summary>
        public Panel m_BarTouches;
        int m_NbOfFrames = 0;
        int m_ChannelMode = 1;
        int m_ShowMatrix = 0;
        int m_USB_DBG_CFG = 0;
        int m_Tuning_Num = 5;
        int m_AUTOCAL_GEN_CONF = 0;
        int m_GEN_CONF = 0;
        int m_TEST0 = 0;
        int m_DAQ_CONF7 = 0;
        int m_DAQ_CONF10 = 0;
        int m_DAQ_CONF14 = 0;
        int m_DAQ_CONF15 = 0;
        int m_DAQ_CONF13 = 0;
        int m_CD_CHNSEL0 = 0;
        int m_CD_CHNSEL1 = 0;
        int m_CD_CHNSEL2 = 0;
        int m_CD_CHNSEL3 = 0;
        int m_CD_CHNSEL4 = 0;
        int m_CD_CHNSEL5 = 0;   
        int m_ST_CONF = 0;
        int m_CS_CHNSEL0 = 0;
        int m_CS_CHNSEL1 = 0;
        int m_CS_CHNSEL2 = 0;
        int m_CS_CHNSEL3 = 0;
        int m_CS_CHNSEL4 = 0;
        int m_CS_CHNSEL5 = 0;
        int m_CTS_CFG = 0;
        int m_SampleChannel = 0;
        int m_SaveData2Log = 0;
        int m_Boundary = 0;
        int m_DoCSCalibration = 0;
        int m_DAQ_CONF2 = 0;
        int m_DAQ_CONF8 = 0;
        int m_DAQ_CONF9 = 0;
        int m_CDOE_OFF_DLY = 0;
        int m_THRESHOLD = 0;

        int m_CDOE_ON_DLY = 0;
        int m_CDCK_OFF_DLY = 0;
        int m_EXTENDED0 = 0;
        int m_EXTENDED1 = 0;
        int m_EXTENDED2 = 0;
        int m_EXTENDED3 = 0;
        int m_ShortTolerance = 10;
        int m_DAQ_CONF4 = 0;
        int m_CD_CS_CFG = 0;
        int m_DAQ_CONF3 = 0;
        int m_ST_LN_CS = 0;
        int m_SP_LN_CS = 0;
        int m_ST_LN_CD = 0;
        int m_SP_LN_CD = 0;
        int m_CDCK_ON_DLY = 0;
        int m_CDLL_ON_DLY = 0;
        int m_CDLL_OFF_DLY = 0;
        int m_nbOfEnableCD = 90;
        int m_SaveTestRawdata = 0;
        int m_MaskThreshold = 0;
        string m_PathOfSaveRawdata = "";
        int m_MarkFailArea = 0;
        int m_Ratio = 10;
        #endregion
        #region Freescale
        #region 0.18
        /// <summary>
        /// Holds per-CD averages for CD_checkValid, which reads up to four slots either side of the
        /// index; the fixed 1200 slots cap the usable CD count, and a lookup outside them throws.
        /// </summary>
        int[] CD_avg = new int[1200];
        /// <summary>
        /// CD_checkValid compares neighbour indices against this count to pick in-range lines. At
        /// index 0 it must be at least 3 in single-layer mode and at least 5 in double-layer mode,
        /// or the fallback lookups reach negative slots.
        /// </summary>
        int m_nbOfCD = 0;
        int m_CS_head = 0;
        int m_CS_tail = 0;
        int m_CD_head = 0;
        int m_CD_tail = 0;
        int m_lowLimit_1 = 115;
        int m_highLimit_1 = 4000;
        int m_lowLimit_2 = 0;
        int m_highLimit_2 = 0;
        int m_edge_diff = 800;
        int m_edge_ratio = 20;
        /// <summary>
        /// Nonzero makes CD_checkValid step by two lines, so the pair becomes index and index+2 and
        /// the outer neighbours become index-2 and index+4.
        /// </summary>
        int m_doubleLayer = 0;
        #endregion
        #endregion
        #region Display
        bool m_DebugInterfaceWasOpen;
        /// <summary>
        /// Bitmap sized to the panel passed to PrepareEnv.
        /// </summary>
        Image trackedTouchesImg;
        /// <summary>
        /// Starts as graphics for the panel passed to PrepareEnv; show_matrix disposes it and
        /// switches to the full-screen form's graphics.
        /// </summary>
        Graphics trackedTouchesGfx;
        SolidBrush myBrush;
        Brush[] myColors;
        Brush[] myBasicColors;
        Brush[] myLum75Colors;
        Brush[] myFluoColors;
        Brush[] myVivaciousColors;
        /// <summary>
        /// Holds the panel size after PrepareEnv and the full-screen form's size after show_matrix.
        /// </summary>
        int touchWindowWidth;
        int touchWindowHeight;
        int touchPanelWidth;
        int touchPanelHeight;
        int ScreenWidth;
        int ScreenHeight;
        int m_TP_Width;
        int m_TP_Height;
        #endregion

        /// <summary>
        /// flag becomes true only after SetupDesc returns, so the finally block disposes the base
        /// object only when SetupDesc throws, and the exception still reaches the caller. The other
        /// constructors repeat this guard.
        /// </summary>
        public ShortCheck(TestItem p_TestItem): base(p_TestItem)
        {
            bool flag = false;
            try
            {
                // Reads the subtype from the item passed in rather than from a parameter.
                this.SetupDesc(p_TestItem.SubType);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        public ShortCheck(uint p_SubType, TestItem p_TestItem): base(p_SubType, p_TestItem)
        {
            bool flag = false;
            try
            {
                this.SetupDesc(p_SubType);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Passes the device on to the base constructor; the setup follows the same guarded
        /// pattern.
        /// </summary>
        public ShortCheck(uint p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice): base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool flag = false;
            try
            {
                this.SetupDesc(p_SubType);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        public ShortCheck(uint p_SubType, int p_Position, string p_TestName): base(p_SubType, p_Position, p_TestName)
        {
            bool flag = false;
            try
            {
                this.SetupDesc(p_SubType);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        public ShortCheck(uint p_SubType, int p_Position): base(p_SubType, p_Position)
        {
            bool flag = false;
            try
            {
                this.SetupDesc(p_SubType);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        public ShortCheck(uint p_SubType): base(p_SubType)
        {
            bool flag = false;
            try
            {
                this.SetupDesc(p_SubType);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        #region SetupDesc
        /// <summary>
        /// Chooses by subtype the XML type and name, the display strings, the default parameter
        /// string and sometimes the limits. Subtype 4 and any value above 8 take the last branch.
        /// Subtype 0 sets no limit and subtype 1 sets only the high one, so the other limits keep
        /// their earlier values.
        /// </summary>
        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("ShortCheck::SetupDesc()");
            if (0 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - Std";
                m_Type = "ShortCheck\t: Short Check - Std";
                m_Description = "Short Check test is intended to check bad contact on the CS pins. It reads many raw data frames, "+
                               "and compute the standard deviation of the data per column.";
                // Default field counts differ by subtype: fifteen here, fourteen for 1, six for 2,
                // eight for 3, four for 5 to 8 and five for the fallback.
                m_StrValue = "1;0;0;90;0;0;0;10;10;10;10;1;0;0;0";
            }
            else if(1 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - CD";
				m_Type = "ShortCheck\t: Short Check - CD";
                m_Description = "Short Check test is intended to check bad contact on the CD pins. It reads many raw data frames, " +
                               "and compute the averaged of the data per column.";
                m_StrValue = "0;0;0;0;0;0;10;10;25;10;0;0;0;0";
                m_HighLimit = 3000;
            }
            else if (2 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - CD use Disable Pin";
                m_Type = "ShortCheck\t: Short Check - CD use Disable Pin";
                m_Description = "Short Check test is intended to check bad contact on the CD pins use Disable Pin. It reads many raw data frames, " +
                               "and compute the averaged of the data per Enable column.";
                m_StrValue = "1;0;0;0;0;0";
                LowLimit = 130;
                m_HighLimit = 65500;
            }
            else if (3 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - CS use Disable Pin(Ratio)";
                m_Type = "ShortCheck\t: Short Check - CS use Disable Pin(Ratio)";
                m_Description = "Short Check test is intended to check bad contact on the CS pins use Disable Pin. It reads many raw data frames, " +
                               "and compute the averaged of the data per Enable column. " + 
                               "And use ratio between original raw data and raw data use disable pin to do shortcheck.";
                m_StrValue = "0;0;0;0;1;0;0;0";
                // Fractional low limit. LowLimit is set through the property, while the high limit
                // is written straight to m_HighLimit.
                LowLimit = 1.5; 
                m_HighLimit = 130;
            }
            else if (5 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - CD use Disable Pin Merge";
                m_Type = "ShortCheck\t: Short Check - CD use Disable Pin Merge";
                m_Description = "Short Check test is intended to check bad contact on the CD pins use Disable Pin Merge. It reads many raw data frames, " +
                               "and compares rawdata by merging disable pin rawdata.";
                m_StrValue = "8;0;0;0";
                LowLimit = 0;
                m_HighLimit = 0;
            }
            else if (6 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - Check Totem for CI2.1S";
                m_Type = "ShortCheck\t: Short Check - Check Totem for CI2.1S";
                m_Description = "Short Check test is intended to check the Totem we expect for CI2.1S.";
                m_StrValue = "0;0;0;5000";
                LowLimit = 0;
                m_HighLimit = 0;
            }
            else if (7 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - Check Totem for TM1.75";
                m_Type = "ShortCheck\t: Short Check - Check Totem for TM1.75";
                m_Description = "Short Check test is intended to check the Totem we expect for TM1.75.";
                // Subtypes 6, 7 and 8 share identical defaults and limits and differ only in their
                // names.
                m_StrValue = "0;0;0;5000";
                LowLimit = 0;
                m_HighLimit = 0;
            }
            else if (8 == p_SubType)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - Check Totem for TM1.8";
                m_Type = "ShortCheck\t: Short Check - Check Totem for TM1.8";
                m_Description = "Short Check test is intended to check the Totem we expect for TM1.8.";
                m_StrValue = "0;0;0;5000";
                LowLimit = 0;
                m_HighLimit = 0;
            }
            else
            {
                // Only this branch stores the subtype and turns on console and log output; the
                // named subtypes leave m_SubType, m_enConsole and m_enLog as they were.
                m_SubType = p_SubType;

                m_enConsole = true;
                m_enLog = true;
                m_StrValue = "1;0;0;90;0";
            }
        }
        #endregion
        #region PrepareEnv
        /// <summary>
        /// Records the screen and panel sizes, builds the bitmap, graphics and colour tables, then
        /// creates a full-screen form on the device. That form is sized to the screen, owned by
        /// myForm and left hidden for show_matrix.
        /// </summary>
        public override void PrepareEnv(Panel BarTouches, Form myForm, BriteFen.FullScreen p_FullScreen, int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("ShortCheck::PrepareEnv()");

            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;

            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;

            this.m_BarTouches = new Panel();
            trackedTouchesImg = new Bitmap(BarTouches.Width, BarTouches.Height);
            // This graphics object is bound to the caller's panel and is used until show_matrix
            // replaces it.
            trackedTouchesGfx = BarTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Ten-slot palettes filled with shared Brushes instances, which this class does not
            // own.
            myBasicColors = new Brush[10];
            myColors = new Brush[10];
            myBasicColors[0] = Brushes.Red; myBasicColors[1] = Brushes.Lime; myBasicColors[2] = Brushes.SteelBlue;
            myBasicColors[3] = Brushes.HotPink; myBasicColors[4] = Brushes.Orange; myBasicColors[5] = Brushes.White;
            myBasicColors[6] = Brushes.LightGreen; myBasicColors[7] = Brushes.Cyan; myBasicColors[8] = Brushes.Yellow;
            myBasicColors[9] = Brushes.Gray;
            myColors[0] = Brushes.Blue; myColors[1] = Brushes.Teal; myColors[2] = Brushes.HotPink;
            myColors[3] = Brushes.Red; myColors[4] = Brushes.White; myColors[5] = Brushes.Lime;
            myColors[8] = Brushes.Yellow;
            // Replaces any form already on the device with a new one built from the stored screen
            // size.
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, true, 3);
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            m_SelsatiaDevice.m_FullScreen.Owner = myForm;
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.Hide();
        }
        #endregion

        /// <summary>
        /// Shows the device's full-screen form, rebuilding it first if close_matrix has disposed
        /// it. It also switches trackedTouchesGfx to the form's graphics, so later drawing lands on
        /// the form.
        /// </summary>
        public void show_matrix()
        {
            Module1.ConsoleShow("ShortCheck::show_matrix()");
            // Closing a form shown with Show disposes it, and this rebuild is what lets
            // close_matrix and show_matrix alternate.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
            {
                m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, true, 3);
            }
            // Releases the graphics made in PrepareEnv before taking the full-screen form's own
            // graphics, so the old handle is not leaked; the form's own is left to the form.
            if (trackedTouchesGfx != null && trackedTouchesGfx != m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx)
            {
                trackedTouchesGfx.Dispose();
                trackedTouchesGfx = null;
            }

            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
            m_SelsatiaDevice.m_FullScreen.Show();
            m_SelsatiaDevice.m_FullScreen.BringToFront();
            m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);

            // From here on, the touch window size is the form's rather than the panel's size
            // recorded in PrepareEnv.
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;

            trackedTouchesGfx.Clear(Color.Empty);
        }

        /// <summary>
        /// Closes the form unless it is already disposed, so a second call does nothing.
        /// </summary>
        public void close_matrix()
        {
            Module1.ConsoleShow("ShortCheck::close_matrix()");
            if (!m_SelsatiaDevice.m_FullScreen.IsDisposed)
            {
                m_SelsatiaDevice.m_FullScreen.Close();
            }
        }

        #region FreeScale
        /// <summary>
        /// Returns "Succ" unless the line at cd_index and its partner sit well above or below their
        /// outer neighbours on both sides. A failure needs the two steps to disagree by more than
        /// threshold, the pair to lie within diff of each other, and the larger step over the
        /// smaller to be below ratio.
        /// </summary>
        public string CD_checkValid(int cd_index, int threshold, int diff, int ratio)
        {
            int index = 0;
            int low1 = 0;
            int low2 = 0;
            int toss1 = 0;
            int toss2 = 0;
            int temp = 0;
            int temp1 = 0;
            int cal_ratio = 0;
            string ret_string = null;

            index = 0;
            ret_string = "Succ";
            index = cd_index;
            if (m_doubleLayer == 0)
            {
                // At index 0 there is no earlier line, so the line after the partner stands in for
                // it.
                if ((index - 1) < 0)
                {
                    toss1 = CD_avg[index + 2];
                }
                else
                {
                    toss1 = CD_avg[index - 1];
                }

                low1 = CD_avg[index];
                // The partner index+1 is not checked against m_nbOfCD, so cd_index must stay below
                // m_nbOfCD - 1.
                low2 = CD_avg[index + 1];

                // Past the end, the line before the pair stands in, so both outer values come from
                // the same side.
                if ((index + 2) >= m_nbOfCD)
                {
                    toss2 = CD_avg[index - 1];
                }
                else
                {
                    toss2 = CD_avg[index + 2];
                }
            }
            else
            {
                // Double-layer mode uses the same layout with stride 2, and each fallback mirrors
                // to the other side at the same distance.
                if ((index - 2) < 0)
                {
                    toss1 = CD_avg[index + 4];
                }
                else
                {
                    toss1 = CD_avg[index - 2];
                }

                low1 = CD_avg[index];
                if ((index + 2) >= m_nbOfCD)
                {
                    low2 = CD_avg[index - 4];
                }
                else
                {
                    low2 = CD_avg[index + 2];
                }

                if ((index + 4) >= m_nbOfCD)
                {
                    toss2 = CD_avg[index - 2];
                }
                else
                {
                    toss2 = CD_avg[index + 4];
                }
            }

            // temp is the step into the pair and temp1 the step out of it. A steady slope such as
            // 1000, 800, 600, 400 gives -200 and -200, so diff_final is 0 and the line passes.
            temp = low1 - toss1;//diff between the CD
            temp1 = toss2 - low2;//diff between the CD

            int diff_final = Module1.abs(temp1 - temp);

            {
                // 11 is kept when a step is zero. When both are, diff_final is 0, so a
                // non-negative threshold cannot fail.
                cal_ratio = 11;

                // Larger step over smaller, using integer division: 400/390 = 1. If either step is
                // 0, the ratio stays 11, whichever side the step is on.
                if (Module1.abs(temp) > Module1.abs(temp1) && 0 != temp1)
                {
                    cal_ratio = Module1.abs(temp) / Module1.abs(temp1);
                }
                else if (0 != temp && 0 != temp1)
                {
                    cal_ratio = Module1.abs(temp1) / Module1.abs(temp);
                }
            }
            {
                // Worked case: toss1 1000, low1 600, low2 610 and toss2 1010 give temp -400, temp1
                // 400, diff_final 800, AVG_diff 10 and ratio 400/400 = 1. With threshold 700, diff
                // 800 and ratio 20, all three tests hold and the text reads Diff = 800(700)
                // AVG_diff = 10(800) Ratio = 1 (20).
                if ((diff_final > threshold) && Module1.abs(low1 - low2) < diff && cal_ratio < ratio)
                {
                    ret_string = "Diff = " + diff_final.ToString() + "(" + threshold.ToString() + ")"
                                    + " AVG_diff = " + Module1.abs(low1 - low2).ToString() + "(" + diff.ToString() + ")"
                                    + " Ratio = " + (cal_ratio).ToString() + " (" + ratio.ToString() + ")";
                }
            }
            return ret_string;
        }

        /// <summary>
        /// For the cell at row and column of a row-major resultImg nbOfCS wide, checks the up to
        /// four cells one row up or down and three columns left or right. Each one equal to 1 marks
        /// both row and that neighbour's row in CD_failed_line. The cell itself is not read.
        /// </summary>
        public void Check_Totem_CD_Short(int row, int column, int nbOfCD, int nbOfCS, ushort[] CD_failed_line, ushort[] resultImg)
        {
            // The nested branches only drop neighbours that fall outside the grid; each in-range
            // combination repeats the same test.
            if ((column - 3) >= 0)
            {
                if ((column + 3) < nbOfCS)
                {
                    if ((row - 1) >= 0)
                    {
                        if ((row + 1) < nbOfCD)
                        {
                            // With nbOfCS 20, row 4 and column 5, the upper cells are indices
                            // 3*20+2 = 62 and 3*20+8 = 68.
                            if ((resultImg[(row-1) * nbOfCS + (column - 3)] == 1) || (resultImg[(row - 1) * nbOfCS + (column + 3)] == 1))
                            {
                                // Marks are only set to 1 and never cleared, so earlier marks
                                // persist across calls; the array needs at least nbOfCD entries.
                                CD_failed_line[row] = 1;
                                CD_failed_line[row - 1] = 1;
                            }
                            if ((resultImg[(row + 1) * nbOfCS + (column - 3)] == 1) || (resultImg[(row + 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row + 1] = 1;                              
                            }

                        }
                        else
                        {
                            // On the last row only the row above can be checked.
                            if ((resultImg[(row - 1)* nbOfCS + (column - 3)] == 1) || (resultImg[(row - 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row - 1] = 1;
                            }
                        }
                    }
                    else
                    {
                        // On row 0 only the row below can be checked.
                        if ((row + 1) < nbOfCD)
                        {
                            if ((resultImg[(row + 1) * nbOfCS + (column - 3)] == 1) || (resultImg[(row + 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row + 1] = 1;

                            }
                        }
                    }
                    

                }
                else
                {
                    // Near the right edge only the left diagonal, column-3, is in range.
                    if ((row - 1) >= 0)
                    {
                        if ((row + 1) < nbOfCD)
                        {
                            if ((resultImg[(row - 1) * nbOfCS + (column - 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row - 1] = 1;
                            }
                            if ((resultImg[(row + 1) * nbOfCS + (column - 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row + 1] = 1;

                            }
                        }
                        else
                        {
                            if ((resultImg[(row - 1) * nbOfCS + (column - 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row - 1] = 1;
                            }
                        }
                    }
                    else
                    {
                        if ((row + 1) < nbOfCD)
                        {
                            if ((resultImg[(row + 1) * nbOfCS + (column - 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row + 1] = 1;

                            }
                        }
                    }
                    
                }
            }
            else
            {
                // Near the left edge only column+3 is checked. If the grid is too narrow for
                // either offset, nothing is examined and no row is marked.
                if ((column + 3) < nbOfCS)
                {
                    if ((row - 1) >= 0)
                    {
                        if ((row + 1) < nbOfCD)
                        {
                            if ((resultImg[(row - 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row - 1] = 1;
                            }
                            if ((resultImg[(row + 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row + 1] = 1;

                            }
                        }
                        else
                        {
                            if ((resultImg[(row - 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row - 1] = 1;
                            }
                        }
                    }
                    else
                    {
                        if ((row + 1) < nbOfCD)
                        {
                            if ((resultImg[(row + 1) * nbOfCS + (column + 3)] == 1))
                            {
                                CD_failed_line[row] = 1;
                                CD_failed_line[row + 1] = 1;

                            }
                        }
                    }
                    
                }

            }
        }
        #endregion
    }
}
