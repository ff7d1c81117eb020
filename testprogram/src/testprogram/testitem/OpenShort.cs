/*
 * Runs a touch panel open/short test step as one TestItem: the subtype chosen at construction
 * selects either a per-line average test or a per-cell test against golden data. Execute checks
 * the device model first and only then dispatches to the matching test routine. Golden average and
 * standard deviation tables live in this object; CreateGolden must run before the get/set
 * accessors read or store real values. PrepareEnv records screen and panel sizes, builds drawing
 * resources and a hidden full-screen form, which show_matrix and close_matrix later show and
 * close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BriteFen;

namespace testprogram.testitem
{
    public partial class OpenShort : TestItem
    {
        #region Variables
        /// <summary>
        /// PrepareEnv assigns a new empty Panel here; the BarTouches panel it receives is used only
        /// for its size and Graphics.
        /// </summary>
        public System.Windows.Forms.Panel m_BarTouches;

        /// <summary>
        /// Per-line golden tables, null until CreateGolden sizes CS tables to 128 entries (0..127)
        /// and CD tables to 80 entries (0..79).
        /// </summary>
        private UInt16[] m_CS_Golden_Avg;
        private UInt16[] m_CD_Golden_Avg;
        private UInt16[] m_CS_Golden_Std;
        private UInt16[] m_CD_Golden_Std;
        /// <summary>
        /// Per-cell golden tables indexed [CS, CD], 128 by 80 once CreateGolden has run.
        /// </summary>
        private UInt16[,] m_Raw_Golden_Avg;
        private UInt16[,] m_Raw_Golden_Std;

        /// <summary>
        /// Every call to SetupDesc resets this to false.
        /// </summary>
        private bool m_LoadGoldenFile;
        private string m_GoldenFilePath;
        private int m_ChannelMode;
        private int m_ShowMatrix;

        /// <summary>
        /// The bitmap is sized to the BarTouches panel and freed in Dispose; the Graphics starts as
        /// the panel's and show_matrix swaps it for the full-screen form's.
        /// </summary>
        System.Drawing.Image trackedTouchesImg;
        System.Drawing.Graphics trackedTouchesGfx;
        System.Drawing.SolidBrush myBrush;
        /// <summary>
        /// PrepareEnv fills indices 0 to 5 and 8 only, so entries 6, 7 and 9 stay null.
        /// </summary>
        System.Drawing.Brush[] myColors;

        System.Drawing.Brush[] myBasicColors;
        System.Drawing.Brush[] myLum75Colors;
        System.Drawing.Brush[] myFluoColors;
        System.Drawing.Brush[] myVivaciousColors;

        /// <summary>
        /// Set from BarTouches in PrepareEnv, then replaced by the full-screen form's size in
        /// show_matrix.
        /// </summary>
        int touchWindowWidth;
        int touchWindowHeight;
        int touchPanelWidth;
        int touchPanelHeight;
        /// <summary>
        /// Kept from PrepareEnv so show_matrix can rebuild the full-screen form at the same size
        /// after it has been disposed.
        /// </summary>
        int ScreenWidth;
        int ScreenHeight;

        int m_TP_Width;
        int m_TP_Height;

        int m_SaveTestRawdata;
        string m_PathOfSaveRawdata;
        int m_MarkFailArea;
        #endregion

        #region Constructor
        /// <summary>
        /// Each constructor lets the base build the item, then applies the subtype description; if
        /// SetupDesc throws, the base resources are released and the exception is rethrown. The
        /// call goes straight to base.Dispose, which is sufficient because no bitmap exists yet at
        /// this point.
        /// </summary>
        public OpenShort(TestItem p_TestItem)
            : base(p_TestItem)
        {
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public OpenShort(UInt32 p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Same as the other constructors, but also hands the device to the base, whose
        /// m_SelsatiaDevice later holds the full-screen form.
        /// </summary>
        public OpenShort(UInt32 p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public OpenShort(UInt32 p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public OpenShort(UInt32 p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public OpenShort(UInt32 p_SubType)
            : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Subtype 0 and subtype 20 each set their own XML type, name and description. Any other
        /// subtype leaves those fields as the base set them. The subtype itself, the console and
        /// log flags, the golden-load flag and m_StrValue are set on every call.
        /// </summary>
        public void SetupDesc(UInt32 p_SubType)
        {
            Module1.ConsoleShow("OpenShort::SetupDesc()");

            // Execute checks the same two values when it picks a test, so a subtype added here
            // also needs a branch there.
            if (p_SubType == 0)
            {
                m_XML_TestType = "OpenShort";
                m_XML_TestName = "Open Short - Avg";
                m_Type = "OpenShort\t: Open Short - Avg";
                m_Description = "Open Short test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the average of the data per row and per column.";
            }
            else if (p_SubType == 20)  // compare to golden sample
            {
                m_XML_TestType = "OpenShort_Cell";
                m_XML_TestName = "Open Short - Avg";
                m_Type = "OpenShort_Cell\t: Open Short - Avg";
                m_Description = "Open Short Cell test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the average of the data per row and per column.";
            }

            m_SubType = p_SubType;						// SubType from the part value in XML file
            m_enConsole = true;							// true: Enable  console information
            m_enLog = true;								// true: Enable  log file
            m_LoadGoldenFile = false;

            // The default setting string is overwritten on each call, so any value set before
            // SetupDesc is lost.
            m_StrValue = "8;0;0;0;0";
        }

        /// <summary>
        /// Resets progress and the error state, then stops early with code 1001 if CheckModel
        /// reports a problem. Otherwise it runs the subtype's test. A subtype other than 0 or 20
        /// runs no test but still fills the progress bar and raises the stop event.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("OpenShort::Execute()");

            // Initial Progress Bar
            ResetProgress(1, 14);

            // Initial Error Code
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);

            // This early return skips raise_EventStopRun, so the stop event is raised only when
            // the model check passes.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            // Subtype 0 takes the per-line average path and subtype 20 takes the cell path against
            // the golden sample.
            if (m_SubType == 0)
            {
                OpenTest_Line_Avg();
            }
            else if (m_SubType == 20)
            {
                OpenTest_Cell_Use_GoldenSample_Avg();
            }

            // The bar is filled before the stop event is raised, so listeners see a finished
            // progress state.
            FullProgress();
            
            // stop all engine
            raise_EventStopRun(this, EventArgs.Empty);
        }

        /// <summary>
        /// Discards any earlier golden data and allocates zeroed tables. MAX_CS = 127 gives 128 CS
        /// entries and MAX_CD = 79 gives 80 CD entries, so the raw tables are 128 × 80 = 10240
        /// cells each. Indices outside 0..127 or 0..79 in the accessors throw
        /// IndexOutOfRangeException.
        /// </summary>
        public void CreateGolden()
        {
            Module1.ConsoleShow("OpenShort::CreateGolden()");
            int MAX_CS = 127;
            int MAX_CD = 79;
            
            // re-init
            m_CS_Golden_Avg = null;
            m_CS_Golden_Avg = new UInt16[MAX_CS + 1];
            m_CD_Golden_Avg = null;
            m_CD_Golden_Avg = new UInt16[MAX_CD + 1];

            m_CS_Golden_Std = null;
            m_CS_Golden_Std = new UInt16[MAX_CS + 1];
            m_CD_Golden_Std = null;
            m_CD_Golden_Std = new UInt16[MAX_CD + 1];

            m_Raw_Golden_Avg = null;
            m_Raw_Golden_Avg = new UInt16[MAX_CS + 1, MAX_CD + 1];
            m_Raw_Golden_Std = null;
            m_Raw_Golden_Std = new UInt16[MAX_CS + 1, MAX_CD + 1];

            for (int i = 0; i <= MAX_CS; i++)
            {
                m_CS_Golden_Avg[i] = 0;
                m_CS_Golden_Std[i] = 0;
            }

            for (int i = 0; i <= MAX_CD; i++)
            {
                m_CD_Golden_Avg[i] = 0;
                m_CD_Golden_Std[i] = 0;
            }

            for (int GoldenCS = 0; GoldenCS <= MAX_CS; GoldenCS++)
            {
                for (int GoldenCD = 0; GoldenCD <= MAX_CD; GoldenCD++)
                {
                    m_Raw_Golden_Avg[GoldenCS, GoldenCD] = 0;
                    m_Raw_Golden_Std[GoldenCS, GoldenCD] = 0;
                }
            }
        }

        /// <summary>
        /// Must run before show_matrix, which relies on the screen size stored here and on
        /// m_SelsatiaDevice.m_FullScreen existing.
        /// </summary>
        public override void PrepareEnv(System.Windows.Forms.Panel BarTouches
            , System.Windows.Forms.Form myForm
            , BriteFen.FullScreen p_FullScreen
            , int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("OpenShort::PrepareEnv()");

            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;

            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;

            m_BarTouches = new System.Windows.Forms.Panel();
            // The bitmap matches the panel size at the time of the call; later resizes of the
            // panel are not tracked.
            trackedTouchesImg = new System.Drawing.Bitmap(BarTouches.Width, BarTouches.Height);
            trackedTouchesGfx = BarTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            myBasicColors = new System.Drawing.Brush[10];
            myColors = new System.Drawing.Brush[10];

            myBasicColors[0] = System.Drawing.Brushes.Red;
            myBasicColors[1] = System.Drawing.Brushes.Lime;
            myBasicColors[2] = System.Drawing.Brushes.SteelBlue;
            myBasicColors[3] = System.Drawing.Brushes.HotPink;
            myBasicColors[4] = System.Drawing.Brushes.Orange;
            myBasicColors[5] = System.Drawing.Brushes.White;
            myBasicColors[6] = System.Drawing.Brushes.LightGreen;
            myBasicColors[7] = System.Drawing.Brushes.Cyan;
            myBasicColors[8] = System.Drawing.Brushes.Yellow;
            myBasicColors[9] = System.Drawing.Brushes.Gray;

            myColors[0] = System.Drawing.Brushes.Blue;
            myColors[1] = System.Drawing.Brushes.Teal;
            myColors[2] = System.Drawing.Brushes.HotPink;
            myColors[3] = System.Drawing.Brushes.Red;

            myColors[4] = System.Drawing.Brushes.White;
            myColors[5] = System.Drawing.Brushes.Lime;
            myColors[8] = System.Drawing.Brushes.Yellow;

            // A new full-screen form replaces whatever the device held, on each PrepareEnv call.
            // It is owned by myForm, sized to the screen, and hidden until show_matrix.
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, true, 3);

            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            m_SelsatiaDevice.m_FullScreen.Owner = myForm;
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;

            m_SelsatiaDevice.m_FullScreen.Hide();
        }

        /// <summary>
        /// Shows the full-screen form and points drawing at its Graphics. The window size then
        /// follows that form.
        /// </summary>
        public void show_matrix()
        {
            Module1.ConsoleShow("OpenShort::show_matrix()");
            // A closed form is disposed, so a show after close_matrix builds a new form with the
            // stored screen size.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
            {
                m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(this.ScreenWidth, this.ScreenHeight, true, 3);
            }
            // The Graphics created in PrepareEnv from BarTouches is disposed before the field is
            // switched to the full-screen form's Graphics, which stays the form's own.
            if (trackedTouchesGfx != null && trackedTouchesGfx != m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx) { trackedTouchesGfx.Dispose(); }
            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
            m_SelsatiaDevice.m_FullScreen.Show();

            // Failures while raising or clearing the form are ignored, so the show still goes
            // ahead.
            try
            {
                m_SelsatiaDevice.m_FullScreen.BringToFront();
                m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(System.Drawing.Color.Empty);
            }
            catch { }

            // After this, width and height describe the full-screen form, not the BarTouches
            // panel.
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;

            // Clear screen as it start up.
            trackedTouchesGfx.Clear(System.Drawing.Color.Empty);
        }

        /// <summary>
        /// Closing a shown form disposes it. That is why the IsDisposed check is needed, and why
        /// show_matrix recreates the form next time. Exceptions from Close are swallowed.
        /// </summary>
        public void close_matrix()
        {
            Module1.ConsoleShow("OpenShort::close_matrix()");
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == false)
            {
                try
                {
                    m_SelsatiaDevice.m_FullScreen.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Type 0 reads the average and any other Type reads the standard deviation. For example,
        /// get_CS_Golden(1, 5) returns m_CS_Golden_Std[5]. It returns 0 before CreateGolden has
        /// run, and Index must be within 0..127.
        /// </summary>
        public UInt16 get_CS_Golden(int Type, int Index)
        {
            if (m_CS_Golden_Avg == null || m_CS_Golden_Std == null)
            {
                return 0;
            }
            else
            {
                if (Type == 0)
                {
                    return m_CS_Golden_Avg[Index];
                }
                else
                {
                    return m_CS_Golden_Std[Index];
                }
            }
        }

        /// <summary>
        /// Same rule as the CS getter: Type 0 reads the average, other values read the standard
        /// deviation. It returns 0 before CreateGolden, and Index must be within 0..79.
        /// </summary>
        public UInt16 get_CD_Golden(int Type, int Index)
        {
            if (m_CD_Golden_Avg == null || m_CD_Golden_Std == null)
            {
                return 0;
            }
            else
            {
                if (Type == 0)
                {
                    return m_CD_Golden_Avg[Index];
                }
                else
                {
                    return m_CD_Golden_Std[Index];
                }
            }
        }

        /// <summary>
        /// Before CreateGolden the value is dropped without error. Type 0 writes the average and
        /// any other Type writes the standard deviation.
        /// </summary>
        public void set_CS_Golden(int Type, int Index, UInt16 Value)
        {
            if (m_CS_Golden_Avg == null || m_CS_Golden_Std == null)
            {
                return;
            }

            if (Type == 0)
            {
                m_CS_Golden_Avg[Index] = Value;
            }
            else
            {
                m_CS_Golden_Std[Index] = Value;
            }
        }

        /// <summary>
        /// Same rule as the CS setter, with Index within 0..79.
        /// </summary>
        public void set_CD_Golden(int Type, int Index, UInt16 Value)
        {
            if (m_CD_Golden_Avg == null || m_CD_Golden_Std == null)
            {
                return;
            }

            if (Type == 0)
            {
                m_CD_Golden_Avg[Index] = Value;
            }
            else
            {
                m_CD_Golden_Std[Index] = Value;
            }
        }

        /// <summary>
        /// Indexed [CS, CD] with IndexCS in 0..127 and IndexCD in 0..79. It returns 0 before
        /// CreateGolden.
        /// </summary>
        public UInt16 get_Raw_Golden(int Type, int IndexCS, int IndexCD)
        {
            if (m_Raw_Golden_Avg == null || m_Raw_Golden_Std == null)
            {
                return 0;
            }
            else
            {
                if (Type == 0)
                {
                    return m_Raw_Golden_Avg[IndexCS, IndexCD];
                }
                else
                {
                    return m_Raw_Golden_Std[IndexCS, IndexCD];
                }
            }
        }

        /// <summary>
        /// Before CreateGolden the write is ignored. Otherwise Type 0 writes the average cell and
        /// any other Type writes the standard deviation cell.
        /// </summary>
        public void set_Raw_Golden(int Type, int IndexCS, int IndexCD, UInt16 Value)
        {
            if (m_Raw_Golden_Avg == null || m_Raw_Golden_Std == null)
            {
                return;
            }

            if (Type == 0)
            {
                m_Raw_Golden_Avg[IndexCS, IndexCD] = Value;
            }
            else
            {
                m_Raw_Golden_Std[IndexCS, IndexCD] = Value;
            }
        }

        public string GoldenFilePath
        {
            get
            {
                return m_GoldenFilePath;
            }

            set
            {
                m_GoldenFilePath = value;
            }
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // When called from the finalizer, only the base cleanup runs. Disposing releases the
            // bitmap made in PrepareEnv.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }
            // The finally block makes sure base cleanup runs even if disposing the bitmap throws.
            try
            {
                if (trackedTouchesImg != null) trackedTouchesImg.Dispose();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        #endregion
    }
}
