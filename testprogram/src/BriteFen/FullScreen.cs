/*
 * Shows a borderless, black, form-sized panel on which touch points are marked. Each constructor
 * creates one Graphics on the panel with CreateGraphics, and every drawing call paints straight
 * onto the panel's live surface through it. drawCross scales a point from 0–32767 to panel pixels
 * and draws a crosshair, a circle and a coordinate label there. The Reset and Clear Image actions
 * wipe the surface. The Cancel button and the Close menu item share one path: it either closes the
 * form or raises EventCatchEsc, depending on m_CloseOnEsc. F1 and F2 toggle public flags that the
 * opener reads.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BriteFen
{
    /// <summary>
    /// Full screen form.
    /// </summary>
    public partial class FullScreen : System.Windows.Forms.Form
    {
        #region Form Declarations
        /// <summary>
        /// The layout code places this button at Top -35, above the panel's edge, so it is not
        /// seen. As the form's AcceptButton it still fires on Enter and clears the drawing.
        /// </summary>
        private System.Windows.Forms.Button button_reset;

        /// <summary>
        /// Constructors park this button at Top -50, out of sight, unless a visible Cancel is asked
        /// for. As the form's CancelButton it receives Esc either way.
        /// </summary>
        private System.Windows.Forms.Button button_escape;

        /// <summary>
        /// Public so the opener can reach the drawing surface. Every constructor sizes it to the
        /// full screen size it is given.
        /// </summary>
        public Panel TrackedTouches;
        /// <summary>
        /// Created once per constructor from the panel and reused by every drawing call. It is
        /// disposed in Dispose(bool) and also on the closing Cancel path.
        /// </summary>
        public Graphics trackedTouchesGfx;
        /// <summary>
        /// True means Cancel, Esc or the Close menu item closes the form. False means they raise
        /// EventCatchEsc and the form stays open.
        /// </summary>
        public bool m_CloseOnEsc = false;
        /// <summary>
        /// Set to true only just before the form closes through the Cancel path, so the opener can
        /// tell that Esc ended it.
        /// </summary>
        public bool m_PressEsc = false;
        /// <summary>
        /// Toggled rather than set by each key press, so an even number of F1 presses returns this
        /// flag to false. The same holds for F2.
        /// </summary>
        public bool m_PressF1 = false;
        public bool m_PressF2 = false;

        /// <summary>
        /// Five parallel tables that every constructor allocates at the same fixed size. This class
        /// only allocates them; their content is left to callers.
        /// </summary>
        public string[,] m_MsgXY;
        public int[,] m_MsgPosX1;
        public int[,] m_MsgPosX2;
        public int[,] m_MsgPosY1;
        public int[,] m_MsgPosY2;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only stored and returned through GridMode. Every constructor resets it to false.
        /// </summary>
        private bool m_GridMode = false;
        /// <summary>
        /// Together with touchPanelWidth, this sets the cell count of the checkerboard that
        /// DrawGrid builds. Constructors set 80 cells wide by 128 high.
        /// </summary>
        public int touchPanelHeight = 0;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem clearImageToolStripMenuItem;
        public int touchPanelWidth = 0;
        #endregion

        #region Constructor and Destructor
        static int m_testCnt = 0;

        /// <summary>
        /// InitializeComponent must run first, because the panel and buttons do not exist before
        /// it. The form and the panel are then resized from the designer's 906 by 479 to the given
        /// screen size. This overload and the next start with anti-aliased drawing.
        /// </summary>
        public FullScreen(int screen_W, int screen_H, bool p_CancelVisible, bool PaintLines, int PaintThickness)
        {

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Width = screen_W;
            this.Height = screen_H;
            TrackedTouches.Width = screen_W;
            TrackedTouches.Height = screen_H;
            trackedTouchesGfx = TrackedTouches.CreateGraphics();
            trackedTouchesGfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            trackedTouchesGfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // A visible Cancel button sets m_CloseOnEsc to false, so Cancel raises EventCatchEsc
            // instead of closing the form. When hidden, Esc closes the form.
            button_escape.Top = -50;
            m_CloseOnEsc = true;
            if (p_CancelVisible)
            {
                button_escape.Top = 0;
                m_CloseOnEsc = false;
            }
            m_GridMode = false;
            touchPanelWidth = 80;
            touchPanelHeight = 128;

            m_PressF1 = false;
            m_PressF2 = false;
            // The table sizes do not depend on screen_W or screen_H. Every overload uses the same
            // dimensions.
            m_MsgXY = new string[127,79];
            m_MsgPosX1 = new int[127,79];
            m_MsgPosX2 = new int[127,79];
            m_MsgPosY1 = new int[127,79];
            m_MsgPosY2 = new int[127,79];



        }
        /// <summary>
        /// Same setup as the overload above, but Cancel is always hidden and m_CloseOnEsc is true,
        /// so Esc always closes the form.
        /// </summary>
        public FullScreen(int screen_W, int screen_H, bool PaintLines, int PaintThickness)
        {

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Width = screen_W;
            this.Height = screen_H;
            TrackedTouches.Width = screen_W;
            TrackedTouches.Height = screen_H;
            trackedTouchesGfx = TrackedTouches.CreateGraphics();
            trackedTouchesGfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            trackedTouchesGfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            m_CloseOnEsc = true;

            button_escape.Top = -50;
            m_GridMode = false;
            touchPanelWidth = 80;
            touchPanelHeight = 128;

            m_PressF1 = false;
            m_PressF2 = false;
            m_MsgXY = new string[127, 79];
            m_MsgPosX1 = new int[127, 79];
            m_MsgPosX2 = new int[127, 79];
            m_MsgPosY1 = new int[127, 79];
            m_MsgPosY2 = new int[127, 79];
        }
        /// <summary>
        /// Cancel is hidden in this overload and smoothing is off from the start, so lines are
        /// hard-edged.
        /// </summary>
        public FullScreen(int screen_W, int screen_H)
        {

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Width = screen_W;
            this.Height = screen_H;
            TrackedTouches.Width = screen_W;
            TrackedTouches.Height = screen_H;
            trackedTouchesGfx = TrackedTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            trackedTouchesGfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            trackedTouchesGfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            m_CloseOnEsc = true;

            button_escape.Top = -50;
            m_GridMode = false;
            touchPanelWidth = 80;
            touchPanelHeight = 128;

            m_PressF1 = false;
            m_PressF2 = false;
            m_MsgXY = new string[127, 79];
            m_MsgPosX1 = new int[127, 79];
            m_MsgPosX2 = new int[127, 79];
            m_MsgPosY1 = new int[127, 79];
            m_MsgPosY2 = new int[127, 79];
        }
        /// <summary>
        /// Like the overload above, but it also centres the Cancel button horizontally. For
        /// example, a 1920-wide form gives Left = 960 - 75/2 = 960 - 37 = 923.
        /// </summary>
        public FullScreen(int screen_W, int screen_H, bool p_CancelVisible)
        {

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Width = screen_W;
            this.Height = screen_H;
            TrackedTouches.Width = screen_W;
            TrackedTouches.Height = screen_H;
            trackedTouchesGfx = TrackedTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            trackedTouchesGfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            trackedTouchesGfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            button_escape.Left = Convert.ToInt16(this.Width / 2 - button_escape.Width / 2);
            button_escape.Top = -50;
            m_CloseOnEsc = true;
            if (p_CancelVisible)
            {
                button_escape.Top = 0;
                m_CloseOnEsc = false;
            }
            m_GridMode = false;
            touchPanelWidth = 80;
            touchPanelHeight = 128;

            m_PressF1 = false;
            m_PressF2 = false;
            m_MsgXY = new string[127, 79];
            m_MsgPosX1 = new int[127, 79];
            m_MsgPosX2 = new int[127, 79];
            m_MsgPosY1 = new int[127, 79];
            m_MsgPosY2 = new int[127, 79];
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu, which was created with it. The panel Graphics is
            // not in components, so it is disposed here by hand.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                trackedTouchesGfx.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        public bool GridMode
        {
            get
            {
                return m_GridMode;
            }
            set
            {
                m_GridMode = value;
            }
        }
        /// <summary>
        /// Builds the controls in code. The Close and Clear Image items are attached to the panel's
        /// context menu, so they appear on a right-click over the drawing area.
        /// </summary>
        public void InitializeComponent()
        {
            System.Windows.Forms.ToolStripItem[] items = null;

            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FullScreen));
            this.button_reset = new System.Windows.Forms.Button();
            this.button_escape = new System.Windows.Forms.Button();
            this.TrackedTouches = new System.Windows.Forms.Panel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TrackedTouches.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_reset
            // 
            this.button_reset.Location = new System.Drawing.Point(3, -35);
            this.button_reset.Name = "button_reset";
            this.button_reset.Size = new System.Drawing.Size(65, 21);
            this.button_reset.TabIndex = 0;
            this.button_reset.Text = "reset";
            this.button_reset.UseVisualStyleBackColor = true;
            this.button_reset.Click += new System.EventHandler(this.button_reset_Click);
            // 
            // button_escape
            // 
            this.button_escape.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_escape.Location = new System.Drawing.Point(396, 0);
            this.button_escape.Name = "button_escape";
            this.button_escape.Size = new System.Drawing.Size(75, 21);
            this.button_escape.TabIndex = 1;
            this.button_escape.Text = "Cancel";
            this.button_escape.UseVisualStyleBackColor = true;
            this.button_escape.Click += new System.EventHandler(this.button_escape_Click);
            // 
            // TrackedTouches
            // 
            this.TrackedTouches.BackColor = System.Drawing.Color.Black;
            this.TrackedTouches.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.TrackedTouches.ContextMenuStrip = this.contextMenuStrip1;
            this.TrackedTouches.Controls.Add(this.button_reset);
            this.TrackedTouches.Controls.Add(this.button_escape);
            this.TrackedTouches.Location = new System.Drawing.Point(0, 0);
            this.TrackedTouches.Name = "TrackedTouches";
            this.TrackedTouches.Size = new System.Drawing.Size(906, 479);
            this.TrackedTouches.TabIndex = 51;
            // 
            // contextMenuStrip1
            // 
            items = new System.Windows.Forms.ToolStripItem[2];
            items[0] = this.closeToolStripMenuItem;
            items[1] = this.clearImageToolStripMenuItem;
            this.contextMenuStrip1.Items.AddRange(items);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(145, 48);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // clearImageToolStripMenuItem
            // 
            this.clearImageToolStripMenuItem.Name = "clearImageToolStripMenuItem";
            this.clearImageToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.clearImageToolStripMenuItem.Text = "Clear Image";
            this.clearImageToolStripMenuItem.Click += new System.EventHandler(this.clearImageToolStripMenuItem_Click);
            // 
            // FullScreen
            // 
            this.AcceptButton = this.button_reset;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_escape;
            this.ClientSize = new System.Drawing.Size(906, 479);
            this.Controls.Add(this.TrackedTouches);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "FullScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FullScreen";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FullScreen_KeyDown);
            this.TrackedTouches.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion



        /// <summary>
        /// Wipes what was drawn on the touch panel back to its background colour.
        /// </summary>
        public void clearScreen()
        {
            // Clear fills the whole surface with the panel's black back colour, removing crosses
            // and grid alike.
            trackedTouchesGfx.Clear(TrackedTouches.BackColor);
        }

        private void button_reset_Click(object sender, System.EventArgs e)
        {
            clearScreen();
        }

        private void button_escape_Click(object sender, System.EventArgs e)
        {
            if(m_CloseOnEsc){
                // CloseOnEsc is true when we call this form without visible Cancel button
                // i.e. when we've called from MfgTool
                m_PressEsc = true;
                // The panel graphics are disposed before Close because they were created by hand
                // with CreateGraphics; Dispose(bool) releases them on every other path.
                trackedTouchesGfx.Dispose();
                this.Close();
            }
            else
            {
                //raise event to signal to opener that we cancelled.
                raise_EventCatchEsc(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Drawing a target on the spot where user pressed. 
        /// </summary>
        public void drawCross(System.Drawing.Point p_Cross) {
            // r is the circle's diameter. Each arm reaches r/2 + 10 = 30 pixels on either side of
            // the point.
            UInt16 r = 40;
            Pen aPen = null;
            Brush aBrush = null ;
            Font aFont = null;

            // Smoothing is switched off on every call. After the first cross, the anti-alias mode
            // set by the first two constructors no longer applies.
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            r = 40;

            // The pen, brush and font are created on every call, drawn straight onto the panel's
            // surface and disposed. Nothing is kept, so a repaint of the panel can erase the
            // crosshairs.
            aPen = new System.Drawing.Pen(Brushes.White);
            aPen.Width = 1.0F;

            Point[] aPoint = new Point[4];

            // Touch values in 0–32767 are scaled to panel pixels with integer maths, multiplying
            // before dividing. For example, X = 16383 on a 906-wide panel gives 16383 * 906 /
            // 32767 = 452, so this arm starts at 422.
            aPoint[0].X = Convert.ToInt32(p_Cross.X * TrackedTouches.Width / 32767 - (r / 2 + 10));
            aPoint[0].Y = Convert.ToInt32(p_Cross.Y * TrackedTouches.Height / 32767);

            aPoint[1].X = Convert.ToInt32(p_Cross.X * TrackedTouches.Width / 32767 + r / 2 + 10);
            aPoint[1].Y = Convert.ToInt32(p_Cross.Y * TrackedTouches.Height / 32767);

            aPoint[2].X = Convert.ToInt32(p_Cross.X * TrackedTouches.Width / 32767);
            aPoint[2].Y = Convert.ToInt32(p_Cross.Y * TrackedTouches.Height / 32767 - (r / 2 + 10));

            aPoint[3].X = Convert.ToInt32(p_Cross.X * TrackedTouches.Width / 32767);
            aPoint[3].Y = Convert.ToInt32(p_Cross.Y * TrackedTouches.Height / 32767 + r / 2 + 10);

            trackedTouchesGfx.DrawLine(aPen, aPoint[2], aPoint[3]);
            trackedTouchesGfx.DrawLine(aPen, aPoint[0], aPoint[1]);
            // The box starts 10 pixels inside the arm ends, which is 20 pixels left of and above
            // the point. The 40-pixel circle is therefore centred on the point.
            Rectangle aRect = new Rectangle(aPoint[0].X + 10, aPoint[2].Y + 10, r, r);
            Rectangle aRectangle1 = aRect;
            trackedTouchesGfx.DrawEllipse(aPen, aRectangle1);
            

            aFont = new Font("Arial", 10.0F);
            aBrush = new SolidBrush(Color.White);
            // The label shows the scaled pixel position, not the raw touch value. It is drawn at
            // the arms' far ends, 30 pixels right of and below the point.
            int y = aPoint[0].Y;
            int x = aPoint[2].X;
            trackedTouchesGfx.DrawString("(" + x.ToString() +  ", " +  y.ToString() +  ")", aFont, aBrush, Convert.ToSingle (aPoint[1].X), Convert.ToSingle(aPoint[3].Y));
            aPen.Dispose(); aFont.Dispose(); aBrush.Dispose();

        }

        /// <summary>
        /// Builds a checkerboard bitmap of touchPanelWidth by touchPanelHeight pixels, one pixel
        /// per cell, and draws it scaled over the form's area.
        /// </summary>
        private void DrawGrid() {
            int row;
            int column;
            Bitmap gridBitmap = null;
            int matrixWidth;
            int matrixHeight;
            Rectangle SrcRect;
            Rectangle DestRect;
            Color dotColor;
            Color backgroundColor;

            // A zero dimension becomes 1 because Bitmap rejects a size of 0.
            if (touchPanelHeight == 0)
            {
                matrixHeight = 1;
            }
            else
            {
                matrixHeight = touchPanelHeight;
            }


            if (touchPanelWidth == 0)
            {
                matrixWidth = 1;
            }
            else
            {
                matrixWidth = touchPanelWidth;
            }

            gridBitmap = new Bitmap(matrixWidth, matrixHeight);
            for (int y = 0; y < matrixHeight; y++)
            {
                for (int x = 0; x < matrixWidth; x++)
                {
                    // The test is 1 when x and y are both even or both odd, which means x + y is
                    // even. So (0,0) and (1,1) get the dark colour, while (1,0) and (0,1) get the
                    // light one.
                    if (((y % 2) * (x % 2) + ((y + 1) % 2) * ((x + 1) % 2)) == 1)
                    {
                        dotColor = (Color.FromArgb(255,40,40,40));
                        gridBitmap.SetPixel(x, y, dotColor);
                    }
                    else
                    {
                        backgroundColor = (Color.FromArgb(255,100,100,100));
                        gridBitmap.SetPixel(x, y, backgroundColor);
                    }
                }
            }
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // This DrawImage overload takes the destination rectangle first. The whole bitmap is
            // therefore stretched into a form-sized rectangle, and with nearest-neighbour sampling
            // each cell becomes a block about 906 / 80 ≈ 11 pixels wide at the default size.
            SrcRect = new Rectangle(0,0,this.Width,this.Height);
            DestRect = new Rectangle(0,0,gridBitmap.Width,gridBitmap.Height);
            trackedTouchesGfx.DrawImage(gridBitmap,SrcRect,DestRect,GraphicsUnit.Pixel);

        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Close menu item reuses the Cancel logic. When Cancel is visible, it raises
            // EventCatchEsc rather than closing the form.
            button_escape_Click(sender, e);
        }

        private void clearImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            clearScreen();
        }

        /// <summary>
        /// Raised only from the Cancel path, and only when m_CloseOnEsc is false.
        /// </summary>
        public event EventHandler EventCatchEsc;


        protected void raise_EventCatchEsc(object sender, System.EventArgs e)
        {
            System.EventHandler handler = null;
            // Copying the delegate to a local first means that a handler removed after the null
            // check cannot turn the call into a null invocation.
            handler = EventCatchEsc;
            if ((handler != null))
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// KeyPreview lets the form see these keys before the focused child control does. Every
        /// other key is ignored here.
        /// </summary>
        private void FullScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                m_PressF1 = !(m_PressF1);
            }
            else if (e.KeyCode == Keys.F2)
            {
                m_PressF2 = !(m_PressF2);
            }
        }

    }

}
