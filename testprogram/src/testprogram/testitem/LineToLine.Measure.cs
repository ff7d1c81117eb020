/*
 * Checks how the averaged raw frame changes from one CD line to the next. CD_Average_Diff reads
 * its settings from StrValue and averages the frames. It then reduces each row to its mean and
 * compares every pair of neighbouring rows against the limits, taken in whichever order they were
 * given.
 */
using System;

namespace testprogram.testitem
{
    /// <summary>
    /// StrValue "1;0;0;0" holds ChannelMode;SaveData2Log;SaveTestRawdata;Frames (0 = one frame).
    /// </summary>
    public partial class LineToLine
    {
        /// <summary>
        /// The difference between the averages of neighbouring CD lines must lie between the two
        /// limits (by default 0 and 3000).
        /// </summary>
        public void CD_Average_Diff()
        {
            int[] fields = { 1, 0, 0, 0 };
            ushort[][] frames = null;
            if (ParseStrValue(fields))
            {
                m_ChannelMode = fields[0];
                m_SaveData2Log = fields[1];
                m_SaveTestRawdata = fields[2];
                frames = ReadRawFrames(fields[3]);
            }
            // When StrValue cannot be parsed or no frames are read, m_Result keeps whatever value
            // it already held, and the test state follows from that.
            if (frames != null)
            {
                int width = m_SelsatiaDevice.FrameWidth;
                int height = m_SelsatiaDevice.FrameHeight;
                double[] average = AverageFrames(frames);
                if (m_SaveTestRawdata != 0)
                {
                    SaveRawCsv("LineToLine", average, width);
                }
                double[] cd = new double[height];
                for (int i = 0; i < average.Length; i++)
                {
                    // Cell i lies on row i / width, and each cell adds its share of the row's
                    // mean. With width 40, cell 85 adds a fortieth of its value to CD2.
                    cd[i / width] += average[i] / width;
                }
                // The limits are swapped when given in reverse order, so 3000 and 0 behave the
                // same as 0 and 3000.
                double low = Math.Min(m_LowLimit, m_HighLimit);
                double high = Math.Max(m_LowLimit, m_HighLimit);
                m_Result = 100;
                for (int y = 0; y + 1 < height; y++)
                {
                    // The difference is taken without sign, so a drop of 500 and a rise of 500 are
                    // judged alike.
                    double diff = Math.Abs(cd[y + 1] - cd[y]);
                    if (m_SaveData2Log != 0)
                    {
                        m_LogContent += "CD" + y + "-CD" + (y + 1) + " = " + diff.ToString("0") + Environment.NewLine;
                    }
                    if (diff < low || diff > high)
                    {
                        m_Console += "CD" + y + "-CD" + (y + 1) + " = " + diff.ToString("0") + " (" + low + "~" + high + ")" + Environment.NewLine;
                        m_Result = 999;
                        m_ErrorCode = 1401;
                        m_ErrorMsg = "Line To Line Fail";
                    }
                }
            }
            m_TestState = (m_Result == 100) ? t_TState.TS_Pass : t_TState.TS_Fail;
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }
    }
}
