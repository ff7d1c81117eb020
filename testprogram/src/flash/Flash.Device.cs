using System;
using System.Runtime.InteropServices;
using UsbHid;

namespace ctlibrary2.flash
{
    public enum SetupConfigOpCode
    {
        SetupConfigOpCodePFlashRead = 0,
        SetupConfigOpCodePFlashWrite = 1
    }

    public enum SetupConfigErrCode
    {
        SetupConfigErrCodeConfigNull = 1
    }
}

namespace flash
{
    /// <summary>Host to device flash packet, 32-bit address (269 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stHost2DevFlashPacket
    {
        public fixed byte Prefix[3];
        public ushort Checksum;
        public ushort Command;
        public ushort Length;
        public uint Address;
        public fixed byte Data[256];
    }

    /// <summary>Host to device flash packet, 16-bit address (1035 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stHost2DevFlashPacket16
    {
        public fixed byte Prefix[3];
        public ushort Checksum;
        public ushort Command;
        public ushort Length;
        public ushort Address;
        public fixed byte Data[1024];
    }

    /// <summary>Legacy host to device flash packet, magic 0xFFFE (1035 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stHost2DevFlashPacketLegacy
    {
        public fixed byte Prefix[3];
        public ushort Magic;
        public ushort Command;
        public ushort Length;
        public ushort Address;
        public fixed byte Data[1024];
    }

    /// <summary>Device to host flash packet (25 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDev2HostFlashPacket
    {
        public fixed byte Prefix[3];
        public ushort Checksum;
        public ushort Command;
        public ushort Length;
        public fixed byte Data[16];
    }

    /// <summary>Legacy device to host flash packet (41 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDev2HostFlashPacketLegacy
    {
        public fixed byte Prefix[3];
        public ushort Magic;
        public ushort Command;
        public ushort Length;
        public fixed byte Data[32];
    }

    /// <summary>The C runtime's FILE, held only as a pointer.</summary>
    public struct _iobuf
    {
    }

    /// <summary>
    /// The serial flash reached through the control endpoint (feature reports): request
    /// [0x0E][op][address u32][length u16][data], answered on the same interface by
    /// [0x0E][op][status][busy][..][data from byte 8]; status 0 = done.
    /// </summary>
    public partial class Flash
    {
        private const byte FlashReportId = 0x0E;
        private const int ChunkSize = 56;
        private const int ErrorCommunication = 6;
        private const int ErrorChecksum = 9;
        private const uint ParameterAddress = 237568u;
        private const uint ParameterSize = 16384u;

        private enum Ep0Op : byte
        {
            EnableFlash = 1, DisableFlash, Lock, Unlock, WriteEnable, WriteDisable,
            WrProtectEnable, WrProtectDisable, EraseAll, ErasePage, IsBusy, PageRead, PageWrite
        }

        /// <summary>The parameter area as last read by PFlashOperation.</summary>
        private byte[] m_PFlashData;

        public byte[] PFlashData
        {
            get { return this.m_PFlashData; }
        }

        /// <summary>One step of the 16-bit signature register: shift with feedback, then add the input.</summary>
        public uint MISR(uint crc, uint input)
        {
            uint feedback = ((crc >> 15) ^ (crc >> 11) ^ (crc >> 4)) & 1u;
            return (((crc << 1) | feedback) ^ input) & 0xFFFFu;
        }

        private unsafe byte[] Ep0(usbHidCommunication hHidComm, Ep0Op op, uint address, int length, byte* data)
        {
            if (hHidComm == null)
            {
                return null;
            }
            byte[] request = new byte[8 + length];
            request[0] = FlashReportId;
            request[1] = (byte)op;
            request[2] = (byte)address;
            request[3] = (byte)(address >> 8);
            request[4] = (byte)(address >> 16);
            request[5] = (byte)(address >> 24);
            request[6] = (byte)length;
            request[7] = (byte)(length >> 8);
            for (int i = 0; data != null && i < length; i++)
            {
                request[8 + i] = data[i];
            }
            if (!hHidComm.hid_set_feature(request))
            {
                return null;
            }
            byte[] reply = new byte[hHidComm.getInBufLen()];
            for (int tries = 0; tries < 10 && reply.Length > 8; tries++)
            {
                fixed (byte* p = reply)
                {
                    if (hHidComm.read_bytes(p, (ushort)reply.Length) && reply[0] == FlashReportId && reply[1] == (byte)op)
                    {
                        return reply[2] == 0 ? reply : null;
                    }
                }
            }
            return null;
        }

        private unsafe bool Ep0Done(usbHidCommunication hHidComm, Ep0Op op, uint address)
        {
            return this.Ep0(hHidComm, op, address, 0, null) != null;
        }

        public bool EP0_Enable_Flash(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.EnableFlash, 0u); }

        public bool EP0_Disable_Flash(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.DisableFlash, 0u); }

        public bool EP0_SF_Lock(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.Lock, 0u); }

        public bool EP0_SF_Unlock(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.Unlock, 0u); }

        public bool SF_Inst_Write_Enable(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.WriteEnable, 0u); }

        public bool SF_Inst_Write_Disable(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.WriteDisable, 0u); }

        public bool SF_Inst_WrProtect_Enable(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.WrProtectEnable, 0u); }

        public bool SF_Inst_WrProtect_Disable(usbHidCommunication hHidComm) { return this.Ep0Done(hHidComm, Ep0Op.WrProtectDisable, 0u); }

        public bool SF_Inst_Erase_All(usbHidCommunication hHidComm, int Mode) { return this.Ep0Done(hHidComm, Ep0Op.EraseAll, 0u); }

        /// <summary>Erases the 4 KB sector holding p_Address.</summary>
        public bool SF_Inst_Erase_Page(usbHidCommunication hHidComm, uint p_Address, int Mode) { return this.Ep0Done(hHidComm, Ep0Op.ErasePage, p_Address); }

        /// <summary>True while the flash is still busy; false when idle or when the device does not answer.</summary>
        public unsafe bool SF_Inst_Is_Busy(usbHidCommunication hHidComm)
        {
            byte[] reply = this.Ep0(hHidComm, Ep0Op.IsBusy, 0u, 0, null);
            return reply != null && reply[3] != 0;
        }

        /// <summary>Reads the bytes from p_Start to p_End, both included, into p_Buffer.</summary>
        public unsafe bool EP0_SF_PageRead(usbHidCommunication hHidComm, uint p_Start, uint p_End, sbyte* p_Buffer)
        {
            for (uint address = p_Start; address <= p_End; address += ChunkSize)
            {
                int length = (int)Math.Min(ChunkSize, p_End - address + 1);
                byte[] reply = this.Ep0(hHidComm, Ep0Op.PageRead, address, length, null);
                if (reply == null)
                {
                    return false;
                }
                for (int i = 0; i < length; i++)
                {
                    p_Buffer[address - p_Start + i] = (sbyte)reply[8 + i];
                }
            }
            return true;
        }

        /// <summary>Programs p_Buffer into the bytes from p_Start to p_End, both included.</summary>
        public unsafe bool EP0_SF_PageWrite(usbHidCommunication hHidComm, uint p_Start, uint p_End, sbyte* p_Buffer)
        {
            for (uint address = p_Start; address <= p_End; address += ChunkSize)
            {
                int length = (int)Math.Min(ChunkSize, p_End - address + 1);
                if (this.Ep0(hHidComm, Ep0Op.PageWrite, address, length, (byte*)(p_Buffer + (address - p_Start))) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The DSP command report, with the header of firmware that predates code 241.</summary>
        public void ControllerSendCommand(usbHidCommunication hHidComm, byte cmd, ushort val)
        {
            if (hHidComm == null)
            {
                return;
            }
            byte[] report = new byte[12];
            report[0] = 0x0A;
            report[1] = 4;
            report[3] = 255;
            report[5] = 255;
            report[7] = 255;
            report[8] = 255;
            report[9] = cmd;
            report[10] = (byte)val;
            report[11] = (byte)(val >> 8);
            hHidComm.hid_set_feature(report);
        }

        /// <summary>
        /// Erases the sectors the loaded firmware needs. Only type "S" is reached through the
        /// control endpoint; other types return -1.
        /// </summary>
        public int EraseFlash(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, string p_ControllerType)
        {
            if (p_ControllerType != "S")
            {
                return -1;
            }
            if (this.UnlockFlash(hHidComm1) != 0)
            {
                return ErrorCommunication;
            }
            bool erased = this.SF_Erase_Chip(hHidComm1, 2, true);
            int locked = this.LockFlash(hHidComm1);
            return erased && locked == 0 ? 0 : ErrorCommunication;
        }

        /// <summary>
        /// Programs the loaded firmware at 0x1000 and, unless told not to, reads it back and
        /// compares its checksum with the file's (error 9 when they differ).
        /// </summary>
        public unsafe int WriteFlash(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, string p_ControllerType, bool p_IgnoreChecksum)
        {
            if (p_ControllerType != "S")
            {
                return -1;
            }
            if (this.UnlockFlash(hHidComm1) != 0)
            {
                return ErrorCommunication;
            }
            bool written = this.SF_Program_Chip(hHidComm1, 2, true);
            int locked = this.LockFlash(hHidComm1);
            if (!written || locked != 0)
            {
                return ErrorCommunication;
            }
            if (p_IgnoreChecksum)
            {
                return 0;
            }
            uint checksum = 0u;
            return this.ChecksumFlashRequest(this.firmwareSize, &checksum, hHidComm1, hHidComm2, 0, p_ControllerType);
        }

        /// <summary>
        /// Reads back firmwareLength bytes of the firmware area, gives their checksum in
        /// pChecksum and compares it with the loaded file's: 0 equal, 9 different, 6 no answer.
        /// </summary>
        public unsafe int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, ushort currentImgSrc, string p_ControllerType)
        {
            if (p_ControllerType != "S")
            {
                return -1;
            }
            if (this.m_Sections == null)
            {
                this.m_Sections = new FwSection[1];
            }
            this.firmwareSize = firmwareLength;
            if (this.UnlockFlash(hHidComm1) != 0)
            {
                return ErrorCommunication;
            }
            bool read = this.SF_Checksum_Chip(hHidComm1, 2, pChecksum);
            this.LockFlash(hHidComm1);
            if (!read)
            {
                return ErrorCommunication;
            }
            this.m_ExpectedFileChecksum = this.getChecksum((sbyte*)this.flashBuffer, (int)this.firmwareSize);
            return *pChecksum == this.m_ExpectedFileChecksum ? 0 : ErrorChecksum;
        }

        /// <summary>
        /// Parameter-flash operations. Read fetches the parameter area (0x3A000, 16 KB); an area
        /// that is all 0xFF holds no parameters (SetupConfigErrCodeConfigNull). Write erases the
        /// area's first sector and programs the loaded buffer (FillFlashBuffer) there, then reads
        /// it back.
        /// </summary>
        public unsafe int PFlashOperation(ctlibrary2.flash.SetupConfigOpCode p_Operation, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, string p_ControllerType)
        {
            if (p_ControllerType != "S")
            {
                return -1;
            }
            if (this.UnlockFlash(hHidComm1) != 0)
            {
                return ErrorCommunication;
            }
            if (p_Operation == ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashWrite)
            {
                this.firmwareSize = this.m_FileSize;
                bool written = this.SF_Erase_Chip(hHidComm1, 1, false) && this.SF_Program_Chip(hHidComm1, 1, true);
                this.LockFlash(hHidComm1);
                if (!written || this.PFlashOperation(ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashRead, hHidComm1, hHidComm2, p_ControllerType) > 1)
                {
                    return ErrorCommunication;
                }
                for (uint i = 0; i < this.m_FileSize; i++)
                {
                    if (this.m_PFlashData[i] != this.flashBuffer[i])
                    {
                        return ErrorChecksum;
                    }
                }
                return 0;
            }
            byte[] area = new byte[ParameterSize];
            bool read;
            fixed (byte* p = area)
            {
                read = this.EP0_SF_PageRead(hHidComm1, ParameterAddress, ParameterAddress + ParameterSize - 1u, (sbyte*)p);
            }
            this.LockFlash(hHidComm1);
            if (!read)
            {
                return ErrorCommunication;
            }
            this.m_PFlashData = area;
            return Array.TrueForAll(area, b => b == 0xFF) ? (int)ctlibrary2.flash.SetupConfigErrCode.SetupConfigErrCodeConfigNull : 0;
        }
    }
}
