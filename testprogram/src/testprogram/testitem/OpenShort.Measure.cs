/*
 * Runs the open/short checks on raw data and records their golden sample. ParseSettings reads
 * StrValue. MeasureAverage reads and averages the frames and sets the panel size m_TP_Width by
 * m_TP_Height. The line-average test and the golden-cell test mark failed cells in a flag array
 * and pass it to Judge, which sets the error and the state and can paint the cell matrix.
 * OpenShortGolden gathers per-cell, per-column and per-row statistics with Statistic, and
 * LoadGolden reads cell averages and deviations from an ini file. Cells are stored row by row:
 * cell i is at column i % width and row i / width.
 */
using System;
using System.Drawing;
using System.Text;

namespace testprogram.testitem
{
    /// <summary>
    /// The measurements: line averages against the limits (sub type 0), cells against the golden
    /// sample file (sub type 20), and the golden sample itself. StrValue "8;0;0;0;0" holds
    /// frames;channel mode;show matrix;save raw data;mark fail area.
    /// </summary>
    public partial class OpenShort
    {
        private int m_NbOfFrames;

        private bool ParseSettings()
        {
            int[] fields = { 8, 0, 0, 0, 0 };
            // On an unreadable StrValue the state is set to fail here, so every caller only has to
            // return.
            if (!ParseStrValue(fields))
            {
                m_TestState = t_TState.TS_Fail;
                return false;
            }
            m_NbOfFrames = fields[0];
            m_ChannelMode = fields[1];
            m_ShowMatrix = fields[2];
            m_SaveTestRawdata = fields[3];
            m_MarkFailArea = fields[4];
            return true;
        }

        /// <summary>Reads the settings and the averaged frame; null (and a failed state) on error.</summary>
        private double[] MeasureAverage()
        {
            if (!ParseSettings())
            {
                return null;
            }
            ushort[][] frames = ReadRawFrames(m_NbOfFrames);
            if (frames == null)
            {
                m_TestState = t_TState.TS_Fail;
                return null;
            }
            // The panel size is taken here, and every later loop and Judge's matrix rely on it.
            m_TP_Width = m_SelsatiaDevice.FrameWidth;
            m_TP_Height = m_SelsatiaDevice.FrameHeight;
            double[] average = AverageFrames(frames);
            if (m_SaveTestRawdata != 0)
            {
                SaveRawCsv("OpenShort", average, m_TP_Width);
            }
            return average;
        }

        private bool InLimits(double p_Value)
        {
            // Both limits are inclusive.
            return p_Value >= m_LowLimit && p_Value <= m_HighLimit;
        }

        /// <summary>The average of each CS line and each CD line must be within the limits.</summary>
        public void OpenTest_Line_Avg()
        {
            double[] average = MeasureAverage();
            if (average == null)
            {
                return;
            }
            double[] cs = new double[m_TP_Width];
            double[] cd = new double[m_TP_Height];
            for (int y = 0; y < m_TP_Height; y++)
            {
                for (int x = 0; x < m_TP_Width; x++)
                {
                    // Each cell adds its share to both means. With 4 rows, a value of 400 adds 100
                    // to its CS mean.
                    cs[x] += average[y * m_TP_Width + x] / m_TP_Height;
                    cd[y] += average[y * m_TP_Width + x] / m_TP_Width;
                }
            }
            bool[] failed = new bool[average.Length];
            m_Result = 100;
            for (int x = 0; x < m_TP_Width; x++)
            {
                if (!InLimits(cs[x]))
                {
                    m_Console += "CS" + x + " = " + cs[x].ToString("0") + " (" + m_LowLimit + "~" + m_HighLimit + ")" + Environment.NewLine;
                    m_Result = 999;
                    // A failing CS line marks every cell in its column. A cell that lies in both a
                    // failing column and a failing row is still marked only once.
                    for (int y = 0; y < m_TP_Height; y++) failed[y * m_TP_Width + x] = true;
                }
            }
            for (int y = 0; y < m_TP_Height; y++)
            {
                if (!InLimits(cd[y]))
                {
                    m_Console += "CD" + y + " = " + cd[y].ToString("0") + " (" + m_LowLimit + "~" + m_HighLimit + ")" + Environment.NewLine;
                    m_Result = 999;
                    for (int x = 0; x < m_TP_Width; x++) failed[y * m_TP_Width + x] = true;
                }
            }
            Judge(failed, 1101, "Open Short Fail");
        }

        /// <summary>
        /// Each cell's average must lie between LowLimit and HighLimit percent of the golden
        /// sample's average for that cell, read from ptool_golden_limit.ini.
        /// </summary>
        public void OpenTest_Cell_Use_GoldenSample_Avg()
        {
            double[] average = MeasureAverage();
            if (average == null)
            {
                return;
            }
            // A missing or short golden file fails with 1003 before any cell is compared.
            if (!LoadGolden())
            {
                m_Result = 999;
                m_ErrorCode = 1003;
                m_ErrorMsg = "Golden File Error";
                m_TestState = t_TState.TS_Fail;
                return;
            }
            bool[] failed = new bool[average.Length];
            m_Result = 100;
            for (int y = 0; y < m_TP_Height; y++)
            {
                for (int x = 0; x < m_TP_Width; x++)
                {
                    double golden = get_Raw_Golden(0, x, y);
                    double value = average[y * m_TP_Width + x];
                    // The limits are percentages of the golden value. With golden 1000, LowLimit
                    // 80 and HighLimit 120, values from 800 to 1200 pass.
                    if (value < golden * m_LowLimit / 100.0 || value > golden * m_HighLimit / 100.0)
                    {
                        m_Console += "CS" + x + " CD" + y + " = " + value.ToString("0") + " (golden " + golden + ")" + Environment.NewLine;
                        failed[y * m_TP_Width + x] = true;
                        m_Result = 999;
                    }
                }
            }
            Judge(failed, 1102, "Open Short Cell Fail");
        }

        private void Judge(bool[] p_Failed, uint p_ErrorCode, string p_ErrorMsg)
        {
            // The error code and message are set only on a fail. The matrix is drawn only when
            // ShowMatrix is set and the canvas exists, and failed cells show red only when
            // MarkFailArea is also set.
            if (m_Result != 100)
            {
                m_ErrorCode = p_ErrorCode;
                m_ErrorMsg = p_ErrorMsg;
            }
            m_TestState = (m_Result == 100) ? t_TState.TS_Pass : t_TState.TS_Fail;
            if (m_ShowMatrix != 0 && m_SelsatiaDevice.m_FullScreen != null)
            {
                show_matrix();
                float cellW = touchWindowWidth / (float)m_TP_Width;
                float cellH = touchWindowHeight / (float)m_TP_Height;
                for (int i = 0; i < p_Failed.Length; i++)
                {
                    Brush brush = (p_Failed[i] && m_MarkFailArea != 0) ? Brushes.Red : Brushes.DimGray;
                    // Cells run left to right by column and top to bottom by row, with a one-pixel
                    // gap. A 1920-wide canvas with 40 CS lines gives 48-pixel cells.
                    trackedTouchesGfx.FillRectangle(brush, (i % m_TP_Width) * cellW, (i / m_TP_Width) * cellH, cellW - 1, cellH - 1);
                }
            }
        }

        /// <summary>
        /// Measures the golden sample: per cell, per CS line and per CD line, the average and the
        /// standard deviation of the raw values over the frames.
        /// </summary>
        public bool OpenShortGolden()
        {
            if (!ParseSettings())
            {
                return false;
            }
            ushort[][] frames = ReadRawFrames(m_NbOfFrames);
            if (frames == null)
            {
                return false;
            }
            int w = m_SelsatiaDevice.FrameWidth;
            int h = m_SelsatiaDevice.FrameHeight;
            // The golden tables are created before any set_ call writes into them.
            CreateGolden();
            // Statistic is a struct, so the array elements need no new, and Add changes each
            // element in place.
            var cell = new Statistic[w * h];
            var cs = new Statistic[w];
            var cd = new Statistic[h];
            foreach (ushort[] frame in frames)
            {
                for (int i = 0; i < frame.Length; i++)
                {
                    cell[i].Add(frame[i]);
                    // The same value also feeds its column i % w and its row i / w.
                    cs[i % w].Add(frame[i]);
                    cd[i / w].Add(frame[i]);
                }
            }
            for (int i = 0; i < cell.Length; i++)
            {
                set_Raw_Golden(0, i % w, i / w, cell[i].Average);
                set_Raw_Golden(1, i % w, i / w, cell[i].Deviation);
            }
            for (int x = 0; x < w; x++)
            {
                set_CS_Golden(0, x, cs[x].Average);
                set_CS_Golden(1, x, cs[x].Deviation);
            }
            for (int y = 0; y < h; y++)
            {
                set_CD_Golden(0, y, cd[y].Average);
                set_CD_Golden(1, y, cd[y].Deviation);
            }
            m_Console += "Open Short golden sample: " + w + " CS x " + h + " CD, " + frames.Length + " frames" + Environment.NewLine;
            return true;
        }

        /// <summary>Reads [RAW_AVG] and [RAW_STD] of the golden file into the raw golden tables.</summary>
        private bool LoadGolden()
        {
            // The configured golden path is used when set. Otherwise ptool_golden_limit.ini is
            // taken from the program's folder.
            string path = (m_GoldenFilePath != null && m_GoldenFilePath.Length > 0) ? m_GoldenFilePath : Module1.AppendCurrentPath("ptool_golden_limit.ini");
            if (!System.IO.File.Exists(path))
            {
                return false;
            }
            CreateGolden();
            StringBuilder buffer = new StringBuilder(4096);
            for (int type = 0; type < 2; type++)
            {
                for (int y = 0; y < m_TP_Height; y++)
                {
                    // Each row is key CD_<y> in section RAW_AVG (type 0) or RAW_STD (type 1),
                    // holding comma-separated values. A row with fewer values than the width, or
                    // with a value that is not a ushort, makes the load fail. m_LoadGoldenFile is
                    // not set in that case.
                    Module1.MyGetPrivateProfileString(type == 0 ? "RAW_AVG" : "RAW_STD", "CD_" + y, "", buffer, buffer.Capacity, path);
                    string[] values = buffer.ToString().Split(',');
                    if (values.Length < m_TP_Width)
                    {
                        return false;
                    }
                    for (int x = 0; x < m_TP_Width; x++)
                    {
                        ushort value;
                        if (!ushort.TryParse(values[x], out value))
                        {
                            return false;
                        }
                        set_Raw_Golden(type, x, y, value);
                    }
                }
            }
            m_LoadGoldenFile = true;
            return true;
        }
    }

    /// <summary>Running average and standard deviation of raw values.</summary>
    internal struct Statistic
    {
        /// <summary>
        /// Sums are kept as doubles, so the sum of squares of many 16-bit values does not overflow.
        /// </summary>
        private double m_Sum;
        private double m_SumOfSquares;
        private int m_Count;

        public void Add(double p_Value)
        {
            m_Sum += p_Value;
            m_SumOfSquares += p_Value * p_Value;
            m_Count++;
        }

        public ushort Average
        {
            // The mean is rounded to a ushort with banker's rounding, so the values 100 and 101
            // give 100.5, which rounds to 100.
            get { return (ushort)Math.Round(m_Sum / m_Count); }
        }

        public ushort Deviation
        {
            // This is the population deviation, the square root of the mean of squares minus the
            // squared mean. For 100 and 102 that is 10202 minus 10201, giving 1. Math.Max stops a
            // slightly negative result from rounding error.
            get { return (ushort)Math.Round(Math.Sqrt(Math.Max(0, m_SumOfSquares / m_Count - (m_Sum / m_Count) * (m_Sum / m_Count)))); }
        }
    }
}
