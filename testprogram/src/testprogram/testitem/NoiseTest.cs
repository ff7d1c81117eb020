/*
 * Measures how the raw values of each CS line, a column of the raw frame, vary over time. Measure
 * reads the frame count and the raw-save flag from StrValue and reads that many frames. For each
 * column it keeps the lowest and the highest value seen in any of its cells. Execute checks the
 * array its sub type selects against the limits and fails on any column outside them. NoiseGolden
 * stores both arrays as golden values, which get_CS_Golden reads later. Each constructor disposes
 * the base part and rethrows when SetupDesc throws.
 */
using System;

namespace testprogram.testitem
{
    /// <summary>
    /// Noise over time: reads raw frames and takes, per CS line, the lowest (sub type 0) or the
    /// highest (sub type 1) raw value of the line over all frames, which must be within the
    /// limits. StrValue "16;0" holds frames;save raw data.
    /// </summary>
    public class NoiseTest : TestItem
    {
        /// <summary>
        /// These stay null until a call to NoiseGolden succeeds.
        /// </summary>
        private ushort[] m_CS_Golden_Min;
        private ushort[] m_CS_Golden_Max;
        private int m_NbOfFrames;
        private int m_SaveTestRawdata;

        public NoiseTest(uint p_SubType, int p_Position, string p_TestName, pelrevan.SelsatiaDevice p_SelsatiaDevice)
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

        public NoiseTest(uint p_SubType, int p_Position, string p_TestName)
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

        public NoiseTest(uint p_SubType)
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

        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("NoiseTest::SetupDesc()");
            m_XML_TestType = "NoiseTest";
            if (p_SubType == 0)
            {
                m_XML_TestName = "Noise Test - Min";
                m_Type = "NoiseTest\t: Noise Test - Min";
                m_Description = "Noise test is intended to check the noise on the CS lines. It reads many raw data frames, and checks the lowest value of each line over time.";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestName = "Noise Test - Max";
                m_Type = "NoiseTest\t: Noise Test - Max";
                m_Description = "Noise test is intended to check the noise on the CS lines. It reads many raw data frames, and checks the highest value of each line over time.";
            }
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            // The defaults are 16 frames and no raw-data file. The limits are not set here.
            m_StrValue = "16;0";
        }

        /// <summary>Lowest and highest raw value per CS line over the frames; false on error.</summary>
        private bool Measure(out ushort[] p_Min, out ushort[] p_Max, out int p_Width)
        {
            // The outputs are set first, so after a false return the caller gets null arrays.
            // NoiseGolden then leaves its golden arrays null.
            p_Min = p_Max = null;
            p_Width = 0;
            int[] fields = { 16, 0 };
            if (!ParseStrValue(fields))
            {
                return false;
            }
            m_NbOfFrames = fields[0];
            m_SaveTestRawdata = fields[1];
            ushort[][] frames = ReadRawFrames(m_NbOfFrames);
            if (frames == null)
            {
                return false;
            }
            p_Width = m_SelsatiaDevice.FrameWidth;
            p_Min = new ushort[p_Width];
            p_Max = new ushort[p_Width];
            for (int x = 0; x < p_Width; x++)
            {
                // Each minimum starts at the top of the ushort range so the first value replaces
                // it. Each maximum starts at 0 from the array's creation.
                p_Min[x] = ushort.MaxValue;
            }
            foreach (ushort[] frame in frames)
            {
                for (int i = 0; i < frame.Length; i++)
                {
                    // Cell i belongs to column i % width, so with width 30, cell 65 updates CS5.
                    p_Min[i % p_Width] = Math.Min(p_Min[i % p_Width], frame[i]);
                    p_Max[i % p_Width] = Math.Max(p_Max[i % p_Width], frame[i]);
                }
            }
            if (m_SaveTestRawdata != 0)
            {
                // The raw-data file gets the average of the frames, not the minimum or maximum
                // arrays.
                SaveRawCsv("NoiseTest", AverageFrames(frames), p_Width);
            }
            return true;
        }

        public override void Execute()
        {
            Module1.ConsoleShow("NoiseTest::Execute()");
            ResetProgress(1, 14);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            raise_EventStartRun(this, EventArgs.Empty);
            ushort[] min, max;
            int width;
            // When Measure fails, m_Result is not set here, and the state follows whatever value
            // it already held.
            if (Measure(out min, out max, out width))
            {
                ushort[] line = (m_SubType == 0) ? min : max;
                m_Result = 100;
                for (int x = 0; x < width; x++)
                {
                    // Both limits are inclusive, and each out-of-range column adds its own console
                    // line.
                    if (line[x] < m_LowLimit || line[x] > m_HighLimit)
                    {
                        m_Console += "CS" + x + " = " + line[x] + " (" + m_LowLimit + "~" + m_HighLimit + ")" + Environment.NewLine;
                        m_Result = 999;
                        m_ErrorCode = 1201;
                        m_ErrorMsg = "Noise Fail";
                    }
                }
            }
            m_TestState = (m_Result == 100) ? t_TState.TS_Pass : t_TState.TS_Fail;
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        /// <summary>Measures the golden lowest and highest value of each CS line.</summary>
        public bool NoiseGolden()
        {
            int width;
            if (!Measure(out m_CS_Golden_Min, out m_CS_Golden_Max, out width))
            {
                return false;
            }
            m_Console += "Noise golden sample: " + width + " CS, " + m_NbOfFrames + " frames" + Environment.NewLine;
            return true;
        }

        /// <summary>Golden lowest (Type 0) or highest (Type 1) value of CS line Index; 0 where none was measured.</summary>
        public ushort get_CS_Golden(int Type, int Index)
        {
            ushort[] line = (Type == 0) ? m_CS_Golden_Min : m_CS_Golden_Max;
            // An index beyond the array, or a golden sample that was never measured, gives 0.
            return (line != null && Index < line.Length) ? line[Index] : (ushort)0;
        }
    }
}
