using System;
using System.Text;

namespace testprogram.testitem
{
    /// <summary>
    /// The reference image (kept by the controller at 0x3F000 of its flash, command 8 = auto
    /// calibration: 0 save, 1 clear, 2 reselect), the local-min mask (one bit per cell at
    /// 0x3E000, 0 = masked, so an erased sector masks nothing), raw data saving and the local-min checks.
    /// </summary>
    public partial class TouchPanel
    {
        private const byte CommandAutoCal = 8;
        private const uint ReferenceAddress = 0x3F000;
        private const uint MaskAddress = 0x3E000;
        private static ushort[] s_GlobalReference;

        private int Cells
        {
            get { return m_SelsatiaDevice.FrameWidth * m_SelsatiaDevice.FrameHeight; }
        }

        /// <summary>Reads a flash area between unlock and lock; null when the device does not answer.</summary>
        private unsafe byte[] ReadFlashArea(uint p_Address, int p_Length)
        {
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            byte[] area = new byte[p_Length];
            bool read;
            fixed (byte* p = area)
            {
                read = memory.UnlockFlash(m_SelsatiaDevice.m_HidTouch) == 0
                    && memory.EP0_SF_PageRead(m_SelsatiaDevice.m_HidTouch, p_Address, p_Address + (uint)p_Length - 1, (sbyte*)p);
            }
            memory.LockFlash(m_SelsatiaDevice.m_HidTouch);
            return read ? area : null;
        }

        /// <summary>Erases the mask sector and, when p_Mask is given, programs it there.</summary>
        private unsafe bool WriteMask(byte[] p_Mask)
        {
            flash.Flash memory = m_SelsatiaDevice.m_Flash;
            UsbHid.usbHidCommunication hid = m_SelsatiaDevice.m_HidTouch;
            bool ok = memory.UnlockFlash(hid) == 0 && memory.SF_Inst_WrProtect_Disable(hid)
                && memory.SF_Inst_Write_Enable(hid) && memory.SF_Inst_Erase_Page(hid, MaskAddress, 2);
            for (int i = 0; ok && i < 100 && memory.SF_Inst_Is_Busy(hid); i++)
            {
                Module1.Sleep(10);
            }
            if (ok && p_Mask != null)
            {
                fixed (byte* p = p_Mask)
                {
                    ok = memory.SF_Inst_Write_Enable(hid) && memory.EP0_SF_PageWrite(hid, MaskAddress, MaskAddress + (uint)p_Mask.Length - 1, (sbyte*)p);
                }
            }
            ok = ok && memory.SF_Inst_Write_Disable(hid) && memory.SF_Inst_WrProtect_Enable(hid);
            return memory.LockFlash(hid) == 0 && ok;
        }

        private static bool Erased(byte[] p_Area)
        {
            return Array.TrueForAll(p_Area, b => b == 0xFF);
        }

        /// <summary>Mode 0 saves the current image as reference, 1 clears it, 2 reselects it.</summary>
        public int Ctrl_AutoCal(int p_Mode)
        {
            m_SelsatiaDevice.ControllerSendCommand(CommandAutoCal, (ushort)p_Mode);
            if (p_Mode == 2)
            {
                return 100;
            }
            byte[] reference = ReadFlashArea(ReferenceAddress, 64);
            if (reference == null || Erased(reference) != (p_Mode == 1))
            {
                return Fail(2714, "Calibration Error");
            }
            return 100;
        }

        /// <summary>Saves LowLimit frames (StrValue option 1: only their average) to a CSV file beside the log.</summary>
        public int SaveRawData()
        {
            string[] fields = m_StrValue.Split(';');
            int.TryParse(fields[0], out m_SaveDataOption);
            ushort[][] frames = ReadRawFrames((int)m_LowLimit);
            if (frames == null)
            {
                return 999;
            }
            int width = m_SelsatiaDevice.FrameWidth;
            double[] values;
            if (m_SaveDataOption == 1)
            {
                values = AverageFrames(frames);
            }
            else
            {
                values = new double[frames.Length * frames[0].Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = frames[i / frames[0].Length][i % frames[0].Length];
                }
            }
            SaveRawCsv("RawData", values, width);
            m_Console += frames.Length + " frames saved" + Environment.NewLine;
            return 100;
        }

        /// <summary>Keeps the average of the frames as the reference image of the local-min checks.</summary>
        public int UseGlobalReferenceImage()
        {
            ushort[][] frames = ReadRawFrames(Math.Max(1, (int)m_LowLimit));
            if (frames == null)
            {
                return 999;
            }
            double[] average = AverageFrames(frames);
            s_GlobalReference = new ushort[average.Length];
            for (int i = 0; i < average.Length; i++)
            {
                s_GlobalReference[i] = (ushort)Math.Round(average[i]);
            }
            return 100;
        }

        /// <summary>The global reference image, else the controller's saved one; null when there is none.</summary>
        private ushort[] Reference()
        {
            if (s_GlobalReference != null && s_GlobalReference.Length == Cells)
            {
                return s_GlobalReference;
            }
            byte[] saved = ReadFlashArea(ReferenceAddress, Cells * 2);
            if (saved == null || Erased(saved))
            {
                return null;
            }
            ushort[] reference = new ushort[Cells];
            Buffer.BlockCopy(saved, 0, reference, 0, saved.Length);
            return reference;
        }

        /// <summary>Cells whose average lies more than their threshold below the reference: the local minima.</summary>
        private bool[] LocalMinima(Func<ushort, double> p_Threshold, out int p_Result)
        {
            int[] fields = { 8, 100 };
            p_Result = 999;
            if (!ParseStrValue(fields))
            {
                return null;
            }
            m_Threshold = fields[1];
            ushort[][] frames = ReadRawFrames(fields[0]);
            if (frames == null)
            {
                return null;
            }
            ushort[] reference = Reference();
            if (reference == null)
            {
                p_Result = Fail(2715, "No Reference Image");
                return null;
            }
            double[] average = AverageFrames(frames);
            bool[] minima = new bool[average.Length];
            for (int i = 0; i < average.Length; i++)
            {
                minima[i] = reference[i] - average[i] > p_Threshold(reference[i]);
            }
            p_Result = 100;
            return minima;
        }

        private int LocalMinCheck(Func<ushort, double> p_Threshold, bool p_UseMask)
        {
            int result;
            bool[] minima = LocalMinima(p_Threshold, out result);
            if (minima == null)
            {
                return result;
            }
            byte[] mask = p_UseMask ? ReadFlashArea(MaskAddress, (minima.Length + 7) / 8) : null;
            int width = m_SelsatiaDevice.FrameWidth;
            for (int i = 0; i < minima.Length; i++)
            {
                if (minima[i] && (mask == null || (mask[i / 8] & (1 << (i % 8))) != 0))
                {
                    m_Console += "Local min at CS" + (i % width) + " CD" + (i / width) + Environment.NewLine;
                    result = Fail(2716, "Local Min Error");
                }
            }
            return result;
        }

        /// <summary>StrValue "frames;threshold": threshold in raw counts below the reference; masked cells are skipped.</summary>
        public int LocalMinCheck_R375()
        {
            return LocalMinCheck(reference => m_Threshold, true);
        }

        /// <summary>As R375, with the threshold in percent of the reference when the INI sets one.</summary>
        public int LocalMinCheck_R619()
        {
            return LocalMinCheck(reference => m_UseLocalMinThresholdFromINI ? reference * m_threshold_percent / 100.0 : m_Threshold, true);
        }

        /// <summary>As R619, without the mask, which older firmware does not have.</summary>
        public int LocalMinCheck_R618_and_before()
        {
            return LocalMinCheck(reference => m_UseLocalMinThresholdFromINI ? reference * m_threshold_percent / 100.0 : m_Threshold, false);
        }

        /// <summary>Masks the cells that are local minima now.</summary>
        public int SetMask()
        {
            int result;
            bool[] minima = LocalMinima(reference => m_Threshold, out result);
            if (minima == null)
            {
                return result;
            }
            byte[] mask = new byte[(minima.Length + 7) / 8];
            for (int i = 0; i < mask.Length; i++)
            {
                mask[i] = 0xFF;
            }
            for (int i = 0; i < minima.Length; i++)
            {
                if (minima[i])
                {
                    mask[i / 8] &= (byte)~(1 << (i % 8));
                }
            }
            return WriteMask(mask) ? 100 : Fail(2717, "Write Mask Error");
        }

        public int RemoveMask()
        {
            return WriteMask(null) ? 100 : Fail(2717, "Write Mask Error");
        }
    }
}
