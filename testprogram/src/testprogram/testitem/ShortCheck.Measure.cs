/*
 * Runs one of the short checks chosen by m_SubType on averaged raw frames from the device and logs
 * each failing line or cell. Each check first parses its StrValue fields through Measure, which
 * also reads and averages the frames and sets the panel width and height. The pin-disabling checks
 * then reconfigure the channel select registers through SelectPins, take more frames, and
 * re-enable every pin before looking at the result. Any failure sets m_Result to 999 but the check
 * goes on, so every bad line is reported. Execute maps the final m_Result to pass or fail.
 */
using System;
using System.Drawing;

namespace testprogram.testitem
{
    /// <summary>
    /// The short checks. Each sub type reads its own StrValue layout (see SetupDesc's defaults):
    ///   0 Std    : ChannelMode;ShowMatrix;SaveData2Log;nbOfEnableCD;SaveTestRawdata;MarkFailArea;
    ///              MaskThreshold;Frames;ShortTolerance(%);Ratio;Tuning_Num;...
    ///              the deviation of each CS line along its CD cells, in % of its mean.
    ///   1 CD     : ChannelMode;ShowMatrix;SaveData2Log;SaveTestRawdata;MarkFailArea;DoubleLayer;
    ///              Frames;ShortTolerance;EdgeRatio;...  CD line averages within the limits and
    ///              CD_checkValid's step test between neighbours.
    ///   2 CD Disable Pin : Frames;StartPinOddOrEven;ShowMatrix;SaveTestRawdata;MarkFailArea;SaveData2Log
    ///              with every other CD pin disabled, each enabled CD line's average within the limits.
    ///   3 CS Disable Pin (Ratio) : StartPinOddOrEven;ShowMatrix;SaveTestRawdata;MarkFailArea;Frames;...
    ///              each enabled CS line: full / disabled-pin average below LowLimit, and the
    ///              disabled-pin average at least HighLimit.
    ///   5 Merge  : Frames;ShowMatrix;SaveTestRawdata;MarkFailArea
    ///              the odd and even disabled-pin frames merged must match the full frame within
    ///              ShortTolerance %.
    ///   6-8 Totem: ShowMatrix;SaveTestRawdata;MarkFailArea;Threshold
    ///              cells above Threshold, and CD lines Check_Totem_CD_Short marks from them.
    /// The pins are selected through the channel select registers CD_CHNSEL0-5 / CS_CHNSEL0-5
    /// (commands 20-25 / 26-31, one bit per pin, 1 = enabled).
    /// </summary>
    public partial class ShortCheck
    {
        /// <summary>
        /// Base command of the six CD select registers; SelectPins adds 0 to 5 to reach commands 20
        /// to 25.
        /// </summary>
        private const byte CommandCdChannelSelect = 20;
        private const byte CommandCsChannelSelect = 26;

        public override void Execute()
        {
            Module1.ConsoleShow("ShortCheck::Execute()");
            ResetProgress(1, 14);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);
            // A device problem ends the run before EventStartRun is raised, so no stop event
            // follows either.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            raise_EventStartRun(this, EventArgs.Empty);
            // The checks only ever lower m_Result to 999, so it has to start at 100 for each run.
            m_Result = 100;
            bool measured;
            switch (m_SubType)
            {
                case 0: measured = CheckStd(); break;
                case 1: measured = CheckCdAverage(); break;
                case 2: measured = CheckCdDisablePin(); break;
                case 3: measured = CheckCsDisablePinRatio(); break;
                case 5: measured = CheckMerge(); break;
                case 6:
                case 7:
                case 8: measured = CheckTotem(); break;
                // Sub types with no check here (such as 4) pass without measuring.
                default: measured = true; break;
            }
            // measured is false when parsing or frame reading failed; error code 1301 is used only
            // when a check ran to the end and found a failure.
            if (measured && m_Result != 100)
            {
                m_ErrorCode = 1301;
                m_ErrorMsg = "Short Check Fail";
            }
            m_TestState = (m_Result == 100) ? t_TState.TS_Pass : t_TState.TS_Fail;
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        /// <summary>Reads the fields, then the averaged frame; null on error.</summary>
        private double[] Measure(int[] p_Fields, Action p_Store, int p_Frames)
        {
            // A null field list skips parsing and storing, so later frames in a multi-step check
            // reuse the settings from the first call.
            if (p_Fields != null)
            {
                if (!ParseStrValue(p_Fields))
                {
                    return null;
                }
                p_Store();
            }
            // A negative frame count means the parsed m_NbOfFrames; CheckTotem passes 1 to use a
            // single frame.
            ushort[][] frames = ReadRawFrames(p_Frames < 0 ? m_NbOfFrames : p_Frames);
            if (frames == null)
            {
                return null;
            }
            // Width and height come from the device after every read, and all the checks index the
            // averaged frame as row * m_TP_Width + column.
            m_TP_Width = m_SelsatiaDevice.FrameWidth;
            m_TP_Height = m_SelsatiaDevice.FrameHeight;
            double[] average = AverageFrames(frames);
            if (m_SaveTestRawdata != 0)
            {
                SaveRawCsv("ShortCheck" + m_SubType, average, m_TP_Width);
            }
            return average;
        }

        private void Fail(string p_Text)
        {
            m_Console += p_Text + Environment.NewLine;
            // m_Result stays at 999, and later lines are still checked so each failure is logged.
            m_Result = 999;
        }

        /// <summary>Enables every pin, or disables the pins of one parity (0 even, 1 odd), on CD or CS.</summary>
        private void SelectPins(bool p_Cd, int p_DisabledParity)
        {
            // Registers hold one bit per pin, 16 pins each. 0xAAAA clears bits 0, 2, 4 and so on,
            // disabling the even pins; 0x5555 disables the odd pins, and 0xFFFF enables every pin.
            ushort mask = p_DisabledParity < 0 ? (ushort)0xFFFF : (p_DisabledParity == 0 ? (ushort)0xAAAA : (ushort)0x5555);
            byte command = p_Cd ? CommandCdChannelSelect : CommandCsChannelSelect;
            for (byte k = 0; k < 6; k++)
            {
                m_SelsatiaDevice.ControllerSendCommand((byte)(command + k), mask);
            }
            if (p_Cd)
            {
                // The CHNSEL fields mirror what was sent, so they always match the registers.
                m_CD_CHNSEL0 = m_CD_CHNSEL1 = m_CD_CHNSEL2 = m_CD_CHNSEL3 = m_CD_CHNSEL4 = m_CD_CHNSEL5 = mask;
            }
            else
            {
                m_CS_CHNSEL0 = m_CS_CHNSEL1 = m_CS_CHNSEL2 = m_CS_CHNSEL3 = m_CS_CHNSEL4 = m_CS_CHNSEL5 = mask;
            }
        }

        private bool CheckStd()
        {
            // Starting values for the fields in the StrValue order of sub type 0; ParseStrValue
            // gets this array, and the delegate copies it into the fields only after a successful
            // parse.
            int[] f = { 1, 0, 0, 90, 0, 0, 0, 10, 10, 10, 10 };
            double[] avg = Measure(f, delegate
            {
                m_ChannelMode = f[0]; m_ShowMatrix = f[1]; m_SaveData2Log = f[2]; m_nbOfEnableCD = f[3];
                m_SaveTestRawdata = f[4]; m_MarkFailArea = f[5]; m_MaskThreshold = f[6]; m_NbOfFrames = f[7];
                m_ShortTolerance = f[8]; m_Ratio = f[9]; m_Tuning_Num = f[10];
            }, -1);
            if (avg == null)
            {
                return false;
            }
            // Only the first m_nbOfEnableCD rows count, capped at the panel height.
            int rows = Math.Min(m_nbOfEnableCD, m_TP_Height);
            for (int x = 0; x < m_TP_Width; x++)
            {
                double sum = 0, squares = 0;
                for (int y = 0; y < rows; y++)
                {
                    double v = avg[y * m_TP_Width + x];
                    sum += v;
                    squares += v * v;
                }
                double mean = sum / rows;
                // Population standard deviation from the mean of squares minus the squared mean;
                // Max(0, …) stops rounding from giving a tiny negative under the root.
                double std = Math.Sqrt(Math.Max(0, squares / rows - mean * mean));
                // The deviation is compared in percent of the mean: mean 1000 with std 120 is 12
                // %, which fails a 10 % tolerance. A mean of zero or less fails at once.
                if (mean <= 0 || std * 100 / mean > m_ShortTolerance)
                {
                    Fail("CS" + x + " std = " + std.ToString("0.0") + " mean = " + mean.ToString("0") + " (" + m_ShortTolerance + "%)");
                }
            }
            return true;
        }

        private bool CheckCdAverage()
        {
            int[] f = { 0, 0, 0, 0, 0, 0, 10, 10, 25 };
            double[] avg = Measure(f, delegate
            {
                m_ChannelMode = f[0]; m_ShowMatrix = f[1]; m_SaveData2Log = f[2]; m_SaveTestRawdata = f[3];
                m_MarkFailArea = f[4]; m_doubleLayer = f[5]; m_NbOfFrames = f[6]; m_ShortTolerance = f[7]; m_edge_ratio = f[8];
            }, -1);
            if (avg == null)
            {
                return false;
            }
            // Every row of the frame is taken as a CD line here.
            m_nbOfCD = m_TP_Height;
            for (int y = 0; y < m_nbOfCD; y++)
            {
                double sum = 0;
                for (int x = 0; x < m_TP_Width; x++)
                {
                    sum += avg[y * m_TP_Width + x];
                }
                // Rounded to an int and kept in CD_avg, where CD_checkValid reads the neighbour
                // step test from.
                CD_avg[y] = (int)Math.Round(sum / m_TP_Width);
                if (m_SaveData2Log != 0)
                {
                    m_LogContent += "CD" + y + " = " + CD_avg[y] + Environment.NewLine;
                }
                if (CD_avg[y] < m_LowLimit || CD_avg[y] > m_HighLimit)
                {
                    Fail("CD" + y + " = " + CD_avg[y] + " (" + m_LowLimit + "~" + m_HighLimit + ")");
                }
            }
            // With a double layer the neighbour pairs are two lines apart, so the last y tested is
            // m_nbOfCD - 3 instead of m_nbOfCD - 2.
            int step = (m_doubleLayer == 0) ? 1 : 2;
            for (int y = 0; y + step < m_nbOfCD; y++)
            {
                string check = CD_checkValid(y, m_edge_diff, m_ShortTolerance, m_edge_ratio);
                if (check != "Succ")
                {
                    Fail("CD" + y + "/" + (y + step) + " " + check);
                }
            }
            return true;
        }

        private bool CheckCdDisablePin()
        {
            int[] f = { 1, 0, 0, 0, 0, 0 };
            // This sub type parses its fields directly because its first reading is already a
            // disabled-pin one.
            if (!ParseStrValue(f))
            {
                return false;
            }
            m_NbOfFrames = f[0]; m_StartPinOddOrEvenFlag = f[1] != 0; m_ShowMatrix = f[2];
            m_SaveTestRawdata = f[3]; m_MarkFailArea = f[4]; m_SaveData2Log = f[5];
            for (int pass = 0; pass < 2; pass++)
            {
                // The start flag swaps the order: with the flag clear, pass 0 disables the even
                // pins and pass 1 the odd ones.
                int disabled = (pass + (m_StartPinOddOrEvenFlag ? 1 : 0)) % 2;
                SelectPins(true, disabled);
                double[] avg = Measure(null, null, -1);
                // All pins are re-enabled before the null test, so a failed read still leaves the
                // panel fully enabled.
                SelectPins(true, -1);
                if (avg == null)
                {
                    return false;
                }
                // Starts on the first enabled line: with the even lines disabled (0), y runs 1, 3,
                // 5 and so on.
                for (int y = 1 - disabled; y < m_TP_Height; y += 2)
                {
                    double sum = 0;
                    for (int x = 0; x < m_TP_Width; x++)
                    {
                        sum += avg[y * m_TP_Width + x];
                    }
                    double line = sum / m_TP_Width;
                    if (line < m_LowLimit || line > m_HighLimit)
                    {
                        Fail("CD" + y + " = " + line.ToString("0") + " (" + m_LowLimit + "~" + m_HighLimit + ")");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Column averages over all rows: index i falls in column i % p_Width, so in a 4-wide frame
        /// index 6 adds to column 2. Each value is divided by p_Height as it is added.
        /// </summary>
        private static double[] LineAverages(double[] p_Frame, int p_Width, int p_Height)
        {
            double[] cs = new double[p_Width];
            for (int i = 0; i < p_Frame.Length; i++)
            {
                cs[i % p_Width] += p_Frame[i] / p_Height;
            }
            return cs;
        }

        private bool CheckCsDisablePinRatio()
        {
            int[] f = { 0, 0, 0, 0, 1 };
            // The first frame is taken with every pin enabled; it is the reference for both
            // disabled-pin passes.
            double[] full = Measure(f, delegate
            {
                m_StartPinOddOrEvenFlag = f[0] != 0; m_ShowMatrix = f[1]; m_SaveTestRawdata = f[2];
                m_MarkFailArea = f[3]; m_NbOfFrames = f[4];
            }, -1);
            if (full == null)
            {
                return false;
            }
            double[] fullCs = LineAverages(full, m_TP_Width, m_TP_Height);
            for (int pass = 0; pass < 2; pass++)
            {
                int disabled = (pass + (m_StartPinOddOrEvenFlag ? 1 : 0)) % 2;
                SelectPins(false, disabled);
                double[] frame = Measure(null, null, -1);
                SelectPins(false, -1);
                if (frame == null)
                {
                    return false;
                }
                double[] cs = LineAverages(frame, m_TP_Width, m_TP_Height);
                for (int x = 1 - disabled; x < m_TP_Width; x += 2)
                {
                    // A disabled-pin average of zero or less gives MaxValue, which always fails
                    // the ratio limit.
                    double ratio = cs[x] > 0 ? fullCs[x] / cs[x] : double.MaxValue;
                    // Full over disabled-pin average must stay below LowLimit: 900 / 1000 = 0.9
                    // passes a limit of 1.0. The disabled-pin average itself must reach HighLimit.
                    if (ratio >= m_LowLimit || cs[x] < m_HighLimit)
                    {
                        Fail("CS" + x + " ratio = " + ratio.ToString("0.00") + " (" + m_LowLimit + "), disabled pin average = " + cs[x].ToString("0") + " (" + m_HighLimit + ")");
                    }
                }
            }
            return true;
        }

        private bool CheckMerge()
        {
            int[] f = { 8, 0, 0, 0 };
            double[] full = Measure(f, delegate
            {
                m_NbOfFrames = f[0]; m_ShowMatrix = f[1]; m_SaveTestRawdata = f[2]; m_MarkFailArea = f[3];
            }, -1);
            if (full == null)
            {
                return false;
            }
            double[] merged = new double[full.Length];
            // Unlike the other disabled-pin checks, the start flag is not used; the even pins are
            // always disabled first.
            for (int disabled = 0; disabled < 2; disabled++)
            {
                SelectPins(true, disabled);
                double[] frame = Measure(null, null, -1);
                SelectPins(true, -1);
                if (frame == null)
                {
                    return false;
                }
                for (int y = 1 - disabled; y < m_TP_Height; y += 2)
                {
                    // Each pass copies only its enabled rows: the odd rows when the even pins are
                    // off, then the even rows. Together they fill every row of merged.
                    Array.Copy(frame, y * m_TP_Width, merged, y * m_TP_Width, m_TP_Width);
                }
            }
            for (int i = 0; i < full.Length; i++)
            {
                // Cross-multiplied to avoid dividing by full. With full 1000 and a 10 % tolerance,
                // 1100 passes (10000 is not above 10000) and 1101 fails; a full value of 0 fails
                // on any difference.
                if (Math.Abs(merged[i] - full[i]) * 100 > full[i] * m_ShortTolerance)
                {
                    Fail("CS" + (i % m_TP_Width) + " CD" + (i / m_TP_Width) + " merged = " + merged[i].ToString("0") + " full = " + full[i].ToString("0"));
                }
            }
            return true;
        }

        private bool CheckTotem()
        {
            int[] f = { 0, 0, 0, 5000 };
            double[] avg = Measure(f, delegate
            {
                m_ShowMatrix = f[0]; m_SaveTestRawdata = f[1]; m_MarkFailArea = f[2]; m_THRESHOLD = f[3];
            }, 1);
            if (avg == null)
            {
                return false;
            }
            ushort[] resultImg = new ushort[avg.Length];
            ushort[] failedLines = new ushort[m_TP_Height];
            for (int i = 0; i < avg.Length; i++)
            {
                // Cells are marked 1 above the threshold and 0 otherwise, as the map
                // Check_Totem_CD_Short receives.
                resultImg[i] = (ushort)(avg[i] > m_THRESHOLD ? 1 : 0);
            }
            for (int i = 0; i < avg.Length; i++)
            {
                if (resultImg[i] == 1)
                {
                    // Called for each marked cell with its row and column; the CD lines it sets to
                    // 1 in failedLines are reported below.
                    Check_Totem_CD_Short(i / m_TP_Width, i % m_TP_Width, m_TP_Height, m_TP_Width, failedLines, resultImg);
                }
            }
            for (int y = 0; y < m_TP_Height; y++)
            {
                if (failedLines[y] == 1)
                {
                    Fail("CD" + y + " totem short");
                }
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The graphics object is disposed only when it is not the one the full-screen
                    // view still holds, so the shared one stays usable.
                    if (trackedTouchesGfx != null && (m_SelsatiaDevice == null || m_SelsatiaDevice.m_FullScreen == null || trackedTouchesGfx != m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx))
                    {
                        trackedTouchesGfx.Dispose();
                    }
                    trackedTouchesGfx = null;
                }
                finally
                {
                    // The finally block makes sure the base disposal runs even if disposing the
                    // graphics throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
