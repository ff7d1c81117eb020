/*
 * Measures how the touch panel is offset from the display and stores a correction in the
 * controller. MeasureSpot picks a spot set and runs startSequence once per spot. Meanwhile the
 * CatchTouch event handler adds the first contact's position into fields that MeasureSpot zeroes
 * before each spot. The per-spot averages go to computeCoefficients, and its A and B are packed
 * into feature report 0x10 and sent to the device. InverseEdge reads that report back and, using
 * the panel size PrepareEnv set, turns it into per-corner shifts in millimetres. Both return 100
 * or a Fail code and append their text to the console and log.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BriteFen;
using pelrevan;

namespace testprogram.testitem
{
    /// <summary>
    /// Capture of the spots (live touches on crosses, or the edge corners from PSEdgeForm), the
    /// fit, and the calibration kept in the controller's RAM, written and read with feature
    /// report 0x10: [0x10][1 = write][A00 A01 A10 A11 as float][B0 B1 as short], a read answers
    /// [0x10][1 = set][same values].
    /// </summary>
    public partial class PanelShift
    {
        private const byte CalibrationReportId = 0x10;
        private readonly TouchesContainer m_Touches = new TouchesContainer(20);
        /// <summary>
        /// Per-spot running sums and count: CatchTouch adds to them, and MeasureSpot zeroes them
        /// before each spot and divides sum by count afterwards.
        /// </summary>
        private double m_SumX;
        private double m_SumY;
        private int m_Positions;

        /// <summary>Takes the full-screen canvas the other items get, and the panel size in mm.</summary>
        public override void PrepareEnv(Panel BarTouches, Form myForm, FullScreen p_FullScreen, int p_ScreenW, int p_ScreenH)
        {
            // A new hidden canvas owned by the form is built here instead of using p_FullScreen;
            // MeasureSpot rebuilds it if a previous run's Close disposed it.
            m_FullScreen = new FullScreen(p_ScreenW, p_ScreenH, true, 3);
            m_FullScreen.Owner = myForm;
            m_FullScreen.Hide();
            // Panel size in whole mm. The device's tenth-mm value is integer-divided, so 3456
            // gives 345. Without it, the pixel count is divided by the constant and truncated, so
            // 1000 pixels give 264.
            m_TP_Width = m_SelsatiaDevice.Command_LCD_W_mm_x10 > 0 ? m_SelsatiaDevice.Command_LCD_W_mm_x10 / 10 : (int)(p_ScreenW / 3.779527559055);
            m_TP_Height = m_SelsatiaDevice.Command_LCD_H_mm_x10 > 0 ? m_SelsatiaDevice.Command_LCD_H_mm_x10 / 10 : (int)(p_ScreenH / 3.779527559055);
        }

        /// <summary>
        /// Adds the position of the report's first contact, then counts the report, so the sums
        /// are complete when the capture loop sees the count.
        /// </summary>
        public void CatchTouch(object sender, EventArgs e)
        {
            // m_TouchesReceived below is incremented whether or not the read succeeded or held a
            // touching contact, so it counts reports, not positions.
            if (m_SelsatiaDevice.ControllerGetTouches(m_Touches))
            {
                foreach (OneTouch touch in m_Touches.touches)
                {
                    // Only the first contact with a non-zero ID and its tip switch set is used;
                    // the break stops there, so extra fingers in one report add nothing.
                    if (touch.ID != 0 && touch.tipsw)
                    {
                        m_SumX += touch.xu;
                        m_SumY += touch.yu;
                        m_Positions++;
                        break;
                    }
                }
            }
            m_TouchesReceived++;
        }

        /// <summary>Spot targets in device units: mode 0 three, 1 five, 2 nine, 4 the four corners.</summary>
        private static Point[] Targets(int p_Mode)
        {
            double[][] spots;
            if (p_Mode == 0) spots = new[] { new[] { .25, .25 }, new[] { .75, .25 }, new[] { .5, .75 } };
            else if (p_Mode == 1) spots = new[] { new[] { .2, .2 }, new[] { .8, .2 }, new[] { .8, .8 }, new[] { .2, .8 }, new[] { .5, .5 } };
            else if (p_Mode == 2) spots = new[] { new[] { .1, .1 }, new[] { .5, .1 }, new[] { .9, .1 }, new[] { .1, .5 }, new[] { .5, .5 }, new[] { .9, .5 }, new[] { .1, .9 }, new[] { .5, .9 }, new[] { .9, .9 } };
            else if (p_Mode == 4) spots = new[] { new[] { 0.0, 0.0 }, new[] { 1.0, 0.0 }, new[] { 1.0, 1.0 }, new[] { 0.0, 1.0 } };
            else return new Point[0];
            // Fractions of full scale are multiplied by 32767 and truncated, e.g. 0.25 gives 8191.
            // Any other mode returns an empty array, which MeasureSpot reports as 2721.
            return Array.ConvertAll(spots, s => new Point((int)(s[0] * 32767), (int)(s[1] * 32767)));
        }

        /// <summary>Captures every spot, fits A and B, shows them and writes them to the device.</summary>
        public int MeasureSpot()
        {
            // Mode 4 is the default unless the sub type is 0. int.TryParse writes 0 on failure, so
            // a non-numeric first field selects the three-spot mode 0, not 4.
            int mode = 4;
            if (m_SubType == 0)
            {
                int.TryParse(m_StrValue.Split(';')[0], out mode);
            }
            m_TargetedXY = Targets(mode);
            // A single slot: in corner mode the point is read from index 0 after each spot's
            // sequence.
            m_ReceivedXY = new Point[1];
            m_AveragedXY = new double[m_TargetedXY.Length, 2];
            m_TestCanceled = false;
            if (m_TargetedXY.Length == 0)
            {
                return Fail(2721, "Compute Coefficients Error");
            }
            // Only the touch modes show the canvas and send device commands; corner mode captures
            // through startSequence alone.
            if (mode != 4)
            {
                if (m_FullScreen == null || m_FullScreen.IsDisposed)
                {
                    m_FullScreen = new FullScreen(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, true, 3);
                }
                // Esc routes to stopSequence; the handler is removed after the loop, so repeated
                // runs on the same canvas don't stack handlers.
                m_FullScreen.EventCatchEsc += stopSequence;
                m_FullScreen.Show();
                m_FullScreen.BringToFront();
                m_SelsatiaDevice.ResetHidTouchTouchPacketList();
                m_SelsatiaDevice.ControllerSendCommand(0, 255);
            }
            int result = 100;
            // The loop ends at the first failing spot because result leaves 100; m_SpotIndex is a
            // field, so it is left one past the last spot handled.
            for (m_SpotIndex = 0; m_SpotIndex < m_TargetedXY.Length && result == 100; m_SpotIndex++)
            {
                m_SequenceFinished = false;
                // Cleared per spot so each average covers only the touches caught during this
                // spot's sequence.
                m_SumX = m_SumY = 0;
                m_Positions = 0;
                startSequence(m_SpotIndex);
                if (m_TestCanceled)
                {
                    result = Fail(2712, "User Cancel Action");
                }
                else if (mode == 4)
                {
                    m_AveragedXY[m_SpotIndex, 0] = m_ReceivedXY[0].X;
                    m_AveragedXY[m_SpotIndex, 1] = m_ReceivedXY[0].Y;
                }
                else if (m_Positions == 0)
                {
                    result = Fail(2720, "No Touch Received");
                }
                else
                {
                    // E.g. three positions at x 100, 102 and 104 average to 102.
                    m_AveragedXY[m_SpotIndex, 0] = m_SumX / m_Positions;
                    m_AveragedXY[m_SpotIndex, 1] = m_SumY / m_Positions;
                }
                SetProgress(1, 100);
            }
            if (mode != 4)
            {
                m_FullScreen.EventCatchEsc -= stopSequence;
                m_FullScreen.Close();
            }
            if (result != 100)
            {
                return result;
            }
            if (!computeCoefficients())
            {
                return Fail(2721, "Compute Coefficients Error");
            }
            m_Message = "A00=" + m_A00.ToString("0.0000") + " A01=" + m_A01.ToString("0.0000") + " A10=" + m_A10.ToString("0.0000") + " A11=" + m_A11.ToString("0.0000")
                + " B0=" + m_B0 + " B1=" + m_B1 + " Angle=" + m_Angle.ToString("0.000");
            m_Console += m_Message + Environment.NewLine;
            m_LogContent += m_Message + Environment.NewLine;
            // The report is 23 bytes: the id, write flag 1, four floats at 2, 6, 10 and 14, then
            // B0 at 18 and B1 at 20. B0 and B1 each take the first two bytes of their BitConverter
            // form, and byte 22 stays zero.
            byte[] report = new byte[23];
            report[0] = CalibrationReportId;
            report[1] = 1;
            float[] a = { m_A00, m_A01, m_A10, m_A11 };
            for (int i = 0; i < 4; i++)
            {
                Array.Copy(BitConverter.GetBytes(a[i]), 0, report, 2 + i * 4, 4);
            }
            Array.Copy(BitConverter.GetBytes(m_B0), 0, report, 18, 2);
            Array.Copy(BitConverter.GetBytes(m_B1), 0, report, 20, 2);
            return m_SelsatiaDevice.m_HidTouch.hid_set_feature(report) ? 100 : Fail(2722, "Write Calibration Error");
        }

        /// <summary>
        /// Reads the calibration back and turns it into the four corners' shifts in mm: a corner
        /// the touch panel reports at M is shown at T = A*M + B, so M = A^-1 (T - B).
        /// </summary>
        public int InverseEdge()
        {
            // The read request is the report id with flag 0; a missing reply, or a flag other than
            // 1, means nothing is stored.
            byte[] reply = m_SelsatiaDevice.Request(m_SelsatiaDevice.m_HidTouch, new byte[] { CalibrationReportId, 0 });
            if (reply == null || reply[1] != 1)
            {
                return Fail(2723, "No Calibration In Device");
            }
            // Offsets mirror the layout MeasureSpot writes.
            double a00 = BitConverter.ToSingle(reply, 2), a01 = BitConverter.ToSingle(reply, 6);
            double a10 = BitConverter.ToSingle(reply, 10), a11 = BitConverter.ToSingle(reply, 14);
            double b0 = BitConverter.ToInt16(reply, 18), b1 = BitConverter.ToInt16(reply, 20);
            // A near-zero determinant can't be inverted, and a zero panel size would zero every
            // shift, so both fail.
            double det = a00 * a11 - a01 * a10;
            if (Math.Abs(det) < 1E-9 || m_TP_Width == 0 || m_TP_Height == 0)
            {
                return Fail(2721, "Compute Coefficients Error");
            }
            Point[] corners = Targets(4);
            for (int i = 0; i < corners.Length; i++)
            {
                double tx = corners[i].X - b0, ty = corners[i].Y - b1;
                // Inverse of the 2x2 matrix by cofactors divided by the determinant.
                double mx = (a11 * tx - a01 * ty) / det, my = (a00 * ty - a10 * tx) / det;
                // Shift of the reported corner from the shown one, scaled to mm over 32768 units.
                // E.g. with A identity and B = (100, -50), corner (32767, 0) gives T-B = (32667,
                // 50). With width 345 and height 194 mm, DX = -1.05 and DY = 0.30.
                double dx = (mx - corners[i].X) * m_TP_Width / 32768.0, dy = (my - corners[i].Y) * m_TP_Height / 32768.0;
                string line = "DX" + i + "=" + dx.ToString("0.00") + " DY" + i + "=" + dy.ToString("0.00");
                m_Console += line + Environment.NewLine;
                m_LogContent += line + Environment.NewLine;
            }
            return 100;
        }
    }
}
