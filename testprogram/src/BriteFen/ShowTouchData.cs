using System;
using System.Drawing;
using System.Windows.Forms;
using pelrevan;

namespace BriteFen
{
    /// <summary>
    /// Modal view of the controller's live data. With m_Display it shows the touches (m_ShowType
    /// 0) or the raw image (m_ShowType 1) in jet colours (m_JetColor 1) or grey, scaled to
    /// m_ShowRange when it is above 0. In Gaussian mode (m_Gaussian_Mode 1) it gathers the
    /// maximum, minimum, mean and deviation of the raw values over the frames. It closes by
    /// itself after m_TimeoutExit seconds when that is above 0.
    /// </summary>
    public class ShowTouchData : Form
    {
        private const int MaxFingers = 20;
        private readonly SelsatiaDevice m_SelsatiaDevice;
        private readonly Timer m_Timer = new Timer();
        private readonly PictureBox m_View = new PictureBox();
        private readonly TouchesContainer m_Touches = new TouchesContainer(MaxFingers);
        private bool m_Streaming;
        private int m_Started;
        private double m_Sum;
        private double m_SumOfSquares;
        private long m_Count;
        private ushort m_LastStamp;

        public bool m_Display;
        public int m_JetColor;
        public int m_ShowType;
        public int m_ShowData;
        public int m_ShowRange;
        public int m_Gaussian_Mode;
        public int m_TimeoutExit;
        public int m_Max_Limit;
        public int m_Min_Limit;
        public int m_Avg_Limit;
        public int m_StdDev_Limit;

        public uint m_reg_max;
        public uint m_reg_min;
        public uint m_reg_mean;
        public uint m_reg_std;
        public int[] m_finger_X_End = new int[MaxFingers];
        public int[] m_finger_Y_End = new int[MaxFingers];
        public uint m_TimeStamp16_End;
        public uint m_TimeStamp32_End;
        public double m_TimeStampSec_End;

        public ShowTouchData(SelsatiaDevice p_SelsatiaDevice)
        {
            m_SelsatiaDevice = p_SelsatiaDevice;
            Text = "Show Touch Data";
            ClientSize = new Size(480, 320);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            m_View.Dock = DockStyle.Fill;
            m_View.BackColor = Color.Black;
            Controls.Add(m_View);
            m_Timer.Interval = 30;
            m_Timer.Tick += new EventHandler(Tick);
            // The timeout is counted from when the form is first shown, not from construction.
            Shown += delegate { m_Started = Environment.TickCount; m_Timer.Start(); };
            FormClosing += delegate { m_Timer.Stop(); };
            KeyDown += delegate (object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); };
        }

        /// <summary>Clears the results and starts the raw stream when the raw image is wanted.</summary>
        public void PreSetEnv()
        {
            m_reg_max = 0;
            // Starting at uint.MaxValue lets the first sample become the minimum. PreClrEnv puts
            // it back to 0 when no sample arrived.
            m_reg_min = uint.MaxValue;
            m_reg_mean = 0;
            m_reg_std = 0;
            m_Sum = m_SumOfSquares = 0;
            m_Count = 0;
            m_TimeStamp16_End = m_TimeStamp32_End = 0;
            m_TimeStampSec_End = 0;
            Array.Clear(m_finger_X_End, 0, MaxFingers);
            Array.Clear(m_finger_Y_End, 0, MaxFingers);
            // m_Streaming makes the stream start only once, and PreClrEnv stops it only if it was
            // started.
            if ((m_Gaussian_Mode == 1 || m_ShowType == 1) && !m_Streaming)
            {
                m_SelsatiaDevice.ControllerStartDebugInterface_WD();
                m_Streaming = true;
            }
        }

        /// <summary>Stops what PreSetEnv started; a second call does nothing.</summary>
        public void PreClrEnv()
        {
            m_Timer.Stop();
            if (m_Streaming)
            {
                m_Streaming = false;
                m_SelsatiaDevice.ControllerStopDebugInterface_WD();
            }
            if (m_Count == 0)
            {
                m_reg_min = 0;
            }
        }

        private void Tick(object sender, EventArgs e)
        {
            if (m_Gaussian_Mode == 1 || m_ShowType == 1)
            {
                ReadImage();
            }
            else
            {
                ReadTouches();
            }
            // The subtraction is done on int, so it still gives the elapsed milliseconds when
            // Environment.TickCount wraps. m_TimeoutExit is in seconds.
            if (m_TimeoutExit > 0 && Environment.TickCount - m_Started >= m_TimeoutExit * 1000)
            {
                Close();
            }
        }

        private void ReadImage()
        {
            if (!m_SelsatiaDevice.updateImageData())
            {
                return;
            }
            int w = m_SelsatiaDevice.FrameWidth, h = m_SelsatiaDevice.FrameHeight;
            ushort[] image = new ushort[w * h];
            m_SelsatiaDevice.ControllerGetImg(image, false);
            foreach (ushort v in image)
            {
                m_reg_max = Math.Max(m_reg_max, v);
                m_reg_min = Math.Min(m_reg_min, v);
                m_Sum += v;
                m_SumOfSquares += (double)v * v;
                m_Count++;
            }
            // The sums run over every frame since PreSetEnv, so these figures are for the whole
            // run, not the last frame.
            double mean = m_Sum / m_Count;
            m_reg_mean = (uint)Math.Round(mean);
            // Computes the deviation as sqrt(E[x²] - mean²), with Max(0) absorbing small negative
            // rounding results. For samples 2 and 4, that is sqrt(10 - 9) = 1.
            m_reg_std = (uint)Math.Round(Math.Sqrt(Math.Max(0, m_SumOfSquares / m_Count - mean * mean)));
            if (!m_Display)
            {
                return;
            }
            // With m_ShowRange 1000, a value of 250 maps to 0.25. Without a range the span is
            // min..max, and min + 1 keeps high above low so the division never has a zero span.
            double low = m_ShowRange > 0 ? 0 : m_reg_min;
            double high = m_ShowRange > 0 ? m_ShowRange : Math.Max(m_reg_max, m_reg_min + 1);
            Bitmap bitmap = new Bitmap(w, h);
            for (int i = 0; i < image.Length; i++)
            {
                double t = Math.Max(0, Math.Min(1, (image[i] - low) / (high - low)));
                bitmap.SetPixel(i % w, i / w, m_JetColor != 0 ? Jet(t) : Color.FromArgb((int)(t * 255), (int)(t * 255), (int)(t * 255)));
            }
            // The old bitmap is disposed only after the new one is set, so the view never holds a
            // disposed image.
            Image old = m_View.Image;
            m_View.SizeMode = PictureBoxSizeMode.StretchImage;
            m_View.Image = bitmap;
            if (old != null)
            {
                old.Dispose();
            }
        }

        /// <summary>Blue through cyan, yellow and red for 0..1.</summary>
        private static Color Jet(double t)
        {
            // Each channel is 1.5 - |4t - c|, clamped to 0..1. t = 0 gives half blue, t = 0.5
            // gives full green with half red and half blue, and t = 1 gives half red.
            Func<double, int> channel = c => (int)(255 * Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - c))));
            return Color.FromArgb(channel(3), channel(2), channel(1));
        }

        private void ReadTouches()
        {
            if (!m_SelsatiaDevice.ControllerGetTouches(m_Touches))
            {
                return;
            }
            Graphics g = m_Display ? m_View.CreateGraphics() : null;
            for (int i = 0; i < MaxFingers; i++)
            {
                OneTouch touch = m_Touches.touches[i];
                // Slots with ID 0 are skipped and keep their last end position.
                if (touch.ID == 0)
                {
                    continue;
                }
                m_finger_X_End[i] = touch.xu;
                m_finger_Y_End[i] = touch.yu;
                if (touch.t != m_LastStamp)
                {
                    // The ushort cast absorbs the 16-bit stamp wrapping. For example, going from
                    // 65530 to 4 adds 10.
                    m_TimeStamp32_End += (ushort)(touch.t - m_LastStamp);
                    m_LastStamp = touch.t;
                }
                m_TimeStamp16_End = touch.t;
                if (g != null && touch.tipsw)
                {
                    // touch.x and touch.y are multiplied by the view size, so they are taken as
                    // fractions of it. The dot is 8 pixels wide and centred on the touch.
                    g.FillEllipse(Brushes.Lime, touch.x * m_View.Width - 4, touch.y * m_View.Height - 4, 8, 8);
                }
            }
            // One count of the time stamp is 100 us.
            m_TimeStampSec_End = m_TimeStamp32_End / 10000.0;
            if (g != null)
            {
                g.Dispose();
            }
        }
    }
}
