/*
 * Drives erasing, programming, reading back and checksumming of a device's serial flash over USB
 * HID, working from an in-memory copy of a firmware file. File bytes come in through
 * FillFlashBuffer. ParseFlashBuffer then splits off an optional section trailer and sets
 * firmwareSize and m_Sections, and the SF_ methods act on flash regions picked by a Mode number.
 * Every device exchange reuses one request buffer and one reply buffer per packet format. isLegacy
 * and is16not32 pick the format, so SetDefaultTxPacket, TxPacket and RxPacket all depend on these
 * flags staying the same during an exchange. Erase, program and checksum run as step machines that
 * poll a busy flag between phases, and the unmanaged buffers allocated in the constructor are
 * released by Dispose.
 */
using System;
using System.Windows.Forms;
using UsbHid;
using ctlibrary2.flash;

namespace flash
{
    public partial class Flash : IDisposable
    {
        /// <summary>
        /// Zero until FlashInit has run once. It is set before the packets are sent, so a later
        /// call does nothing even if those sends failed.
        /// </summary>
        unsafe private int flashInit;
        /// <summary>
        /// Holds the loaded file, one byte larger than the 262144-byte limit ParseFlashBuffer
        /// accepts. FillFlashBuffer writes it; parsing, the checksums and SF_Program_Chip read it.
        /// </summary>
        private unsafe byte* flashBuffer;
        /// <summary>
        /// Request buffer used when isLegacy is set. TxPacket sends all 1035 bytes as they are,
        /// with no packet checksum added.
        /// </summary>
        private unsafe stHost2DevFlashPacketLegacy* sHost2DevLegacy;
        /// <summary>
        /// Legacy reply copy: RxPacket fills its 41 bytes, or zeroes them on timeout.
        /// </summary>
        private unsafe stDev2HostFlashPacketLegacy* sDev2HostLegacy;
        /// <summary>
        /// Default-format request, 269 bytes. Bytes 3–4 receive the packet checksum and bytes 5–6
        /// the command.
        /// </summary>
        private unsafe stHost2DevFlashPacket* sHost2Dev;
        /// <summary>
        /// Request buffer used when is16not32 is set and isLegacy is not.
        /// </summary>
        private unsafe stHost2DevFlashPacket16* sHost2Dev16;
        /// <summary>
        /// Reply copy shared by both non-legacy formats. ReadFlash takes the echoed address and the
        /// data out of it.
        /// </summary>
        private unsafe stDev2HostFlashPacket* sDev2Host;
        /// <summary>
        /// Set to 0 by the constructor and only returned by GetExpectedChecksum and
        /// ExpectedFileChecksum.
        /// </summary>
        private uint m_ExpectedFileChecksum;
        /// <summary>
        /// MISR value over the whole loaded file, written by CalcChecksumFw and getChecksum.
        /// ParseFlashBuffer reports 4 when it is 0.
        /// </summary>
        private uint m_ComputedFileChecksum;
        /// <summary>
        /// Length of the image part of the file, meaning the file minus any section trailer.
        /// ParseFlashBuffer sets it; programming, read-back and the Mode 2 erase use it as their
        /// byte count.
        /// </summary>
        private uint firmwareSize;
        /// <summary>
        /// Counts FillFlashBuffer calls; it does not track the highest address written.
        /// </summary>
        private uint m_FileSize;
        private unsafe _iobuf* SetupConfigFile;
        /// <summary>
        /// When true, this takes precedence over m_16not32 in every packet routine.
        /// </summary>
        private bool m_isLegacy;
        private bool m_16not32;
        /// <summary>
        /// Compared with the target byte of a file trailer in ParseFlashBuffer.
        /// </summary>
        private string m_ControllerType;

        /// <summary>
        /// Null until ParseFlashBuffer runs. SF_Checksum_Chip and CalcChecksumFw index it without a
        /// null check.
        /// </summary>
        public FwSection[] m_Sections;

        /// <summary>
        /// Allocates every unmanaged buffer up front. Only the first four image bytes are preset to
        /// 0xFF; the rest keep whatever malloc returned until FillFlashBuffer writes them.
        /// m_FileSize starts at 0, so the first byte filled makes the size 1.
        /// </summary>
        unsafe public Flash()
        {
            this.flashBuffer = (byte*)Module1.malloc(262145u);
            Module1.memset(this.flashBuffer, 255, 4u);
            this.m_ExpectedFileChecksum = 0u;
            this.firmwareSize = 0u;
            this.flashInit = 0;
            this.sDev2Host = (stDev2HostFlashPacket*)Module1.@new(25u);
            this.sHost2Dev = (stHost2DevFlashPacket*)Module1.@new(269u);
            this.sDev2HostLegacy = (stDev2HostFlashPacketLegacy*)Module1.@new(41u);
            this.sHost2DevLegacy = (stHost2DevFlashPacketLegacy*)Module1.@new(1035u);
            this.sHost2Dev16 = (stHost2DevFlashPacket16*)Module1.@new(1035u);

            // Both flags start false, so packets use the 269-byte default format until isLegacy or
            // is16not32 is set.
            this.m_isLegacy = false;
            this.m_16not32 = false;
        }

        /// <summary>
        /// Uses free for the image buffer, which came from malloc, and delete for the packet
        /// buffers, which came from new, matching each allocation.
        /// </summary>
        unsafe private void FreeBuffers()
        {
            if (this.flashBuffer != null)
            {
                Module1.free(this.flashBuffer);
            }
            if (this.sDev2Host != null)
            {
                Module1.delete(this.sDev2Host);
            }
            if (this.sHost2Dev != null)
            {
                Module1.delete(this.sHost2Dev);
            }
            if (this.sDev2HostLegacy != null)
            {
                Module1.delete(this.sDev2HostLegacy);
            }
            if (this.sHost2DevLegacy != null)
            {
                Module1.delete(this.sHost2DevLegacy);
            }
            if (this.sHost2Dev16 != null)
            {
                Module1.delete(this.sHost2Dev16);
            }
            if (this.SetupConfigFile != null)
            {
                Module1.delete(this.SetupConfigFile);
            }
        }

        /// <summary>
        /// Computes a 32-bit checksum over whole 4-byte words, starting from 0xFFFFFFFF; the
        /// recovery image check uses it. Bytes after the last full word are ignored, so length 6
        /// reads only bytes 0–3, and length 0 returns 0xFFFFFFFF unchanged.
        /// </summary>
        unsafe public uint CalChecksum(byte* buffer, int length)
        {
            uint checksum = uint.MaxValue;
            int i;
            for (i = 0; i < length / 4; i++)
            {
                int offset = i * 4;
                // Shifts the register left by one and feeds bit 31 XOR bit 21 XOR bit 1 back into
                // bit 0, before the next word is mixed in.
                checksum = (checksum << 1 | (((checksum & 2147483648u) >> 31) ^ (((checksum & 2097152u) >> 21) ^ ((checksum & 2u) >> 1))));
                // Assembles each word little-endian: bytes 01 02 03 04 give 0x04030201.
                checksum ^= ((uint)buffer[offset + 3] << 24 | (uint)buffer[offset + 2] << 16 | (uint)buffer[offset + 1] << 8 | buffer[offset]);
            }
            return checksum;
        }

        /// <summary>
        /// Returns the EP0 enable result unchanged. UnlockFlash calls it before SF_Unlock_Chip.
        /// </summary>
        public bool SF_Inst_Flash_Enable(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;

            isComSuccess = this.EP0_Enable_Flash(hHidTouch);

            return isComSuccess;
        }

        /// <summary>
        /// Returns the EP0 disable result. LockFlash calls it only after SF_Lock_Chip has
        /// succeeded.
        /// </summary>
        public bool SF_Inst_Flash_Disable(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;

            isComSuccess = this.EP0_Disable_Flash(hHidTouch);

            return isComSuccess;
        }

        /// <summary>
        /// Runs write enable, then lock, then a 100 ms pause and write disable, in that order. It
        /// stops at the first step that fails and returns that step's result.
        /// </summary>
        public bool SF_Lock_Chip(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;
            bool bDoLocking = true;
            int step = 0;

            isComSuccess = true;
            // step advances only on success, so a failed step ends the loop with false; otherwise
            // the loop ends when step 2 clears bDoLocking.
            while (bDoLocking && isComSuccess)
            {
                switch (step)
                {
                    case 0:
                        isComSuccess = this.SF_Inst_Write_Enable(hHidTouch);
                        break;
                    case 1:
                        isComSuccess = this.EP0_SF_Lock(hHidTouch);
                        break;
                    case 2:
                        Module1.Sleep(100u);
                        isComSuccess = this.SF_Inst_Write_Disable(hHidTouch);
                        bDoLocking = false;
                        break;
                    default:
                        isComSuccess = false;
                        bDoLocking = false;
                        break;
                }
                if (isComSuccess)
                {
                    step++;
                }
            }
            return isComSuccess;
        }

        /// <summary>
        /// Same step-machine shape as SF_Lock_Chip, but with a single step: one EP0 unlock call
        /// whose result is returned.
        /// </summary>
        public bool SF_Unlock_Chip(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;
            bool running = true;
            int step = 0;
            isComSuccess = true;
            while (running && isComSuccess)
            {
                if (step == 0)
                {
                    isComSuccess = this.EP0_SF_Unlock(hHidTouch);
                    running = false;
                }
                else
                {
                    isComSuccess = false;
                    running = false;
                }
                if (isComSuccess)
                {
                    step++;
                }
            }
            return isComSuccess;
        }

        /// <summary>
        /// Erases flash in 4096-byte pages, or the whole chip when Mode is 0. Write-protect disable
        /// and write enable come before, write disable and an optional protect enable after. Mode 1
        /// erases one page at ParameterAddress, Mode 2 enough pages for firmwareSize starting at
        /// 4096, and Modes 3 and 12 one page each at their fixed address. Any other nonzero Mode
        /// leaves address 0 and n 0, so one page at 0 is erased.
        /// </summary>
        public bool SF_Erase_Chip(usbHidCommunication hHidTouch, int Mode, bool ProtectEnable)
        {
            bool isComSuccess = false;
            int n = 0;
            uint address = 0u;
            int step = 0;
            bool isBusy = false;
            int busyPolls = 0;
            int page = 0;
            bool running = true;
            isComSuccess = true;
            if (Mode == 1)
            {
                address = ParameterAddress;
                n = 4;
            }
            else if (Mode == 2)
            {
                address = 4096u;
                // Rounds firmwareSize up to whole pages, and n holds four times the page count.
                // Example: firmwareSize 10000 gives 3 pages and n = 12, so pages 0, 1 and 2 are
                // erased. firmwareSize 0 gives n = 0, but one page is still erased.
                n = ((int)this.firmwareSize + 4095) / 4096;
                n *= 4;
            }
            else if (Mode == 3)
            {
                address = 253952u;
                n = 2;
            }
            else if (Mode == 12)
            {
                address = 4096u;
                n = 4;
            }
            // The loop keeps going while the device reports busy, even though isComSuccess is
            // false then. It stops on any other failure, or once step 5 clears running.
            while (running && (isComSuccess || isBusy))
            {
                switch (step)
                {
                    case 0:
                        isComSuccess = this.SF_Inst_WrProtect_Disable(hHidTouch);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Write_Enable(hHidTouch);
                        break;
                    case 2:
                        if (Mode == 0)
                        {
                            isComSuccess = this.SF_Inst_Erase_All(hHidTouch, 2);
                        }
                        else
                        {
                            // Page offsets count from the base address: page 2 with base 4096
                            // erases at 12288.
                            isComSuccess = this.SF_Inst_Erase_Page(hHidTouch, address + (uint)(page * 4096), 2);
                        }
                        break;
                    // A true return from SF_Inst_Is_Busy means wait: isBusy is set and
                    // isComSuccess cleared so the step does not advance, and the loop sleeps 100
                    // ms and polls again. A false return, whatever its cause, counts as ready.
                    // After more than 100 busy polls, about 10 seconds, both flags are cleared and
                    // the method returns false. busyPolls is not reset between pages, so that
                    // limit covers the whole erase.
                    case 3:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            busyPolls++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (busyPolls > 100)
                        {
                            isComSuccess = false;
                            isBusy = false;
                        }
                        break;
                    case 4:
                        isComSuccess = this.SF_Inst_Write_Disable(hHidTouch);
                        break;
                    case 5:
                        // Protection is restored only when requested. running is cleared either
                        // way, and the method returns the last step's result.
                        if (ProtectEnable)
                        {
                            isComSuccess = this.SF_Inst_WrProtect_Enable(hHidTouch);
                        }
                        running = false;
                        break;
                    default:
                        isComSuccess = false;
                        running = false;
                        break;
                }
                if (isComSuccess == true && !isBusy)
                {
                    // After each page, control returns to write enable for the next page until
                    // page*4 reaches n, then moves on to write disable. Mode 0 simply moves on,
                    // since the whole chip was erased in one call.
                    if (step == 3 && Mode > 0)
                    {
                        page++;
                        if (page * 4 < n)
                        {
                            step = 1;
                        }
                        else
                        {
                            step = 4;
                        }
                    }
                    else
                    {
                        step++;
                    }
                }
            }
            return isComSuccess;
        }

        /// <summary>
        /// Writes the first firmwareSize bytes of the image buffer in one page-write call. The base
        /// address depends on Mode: 0 for Mode 0, ParameterAddress for 1, 4096 for 2, and a fixed
        /// high address for any other value. The same protect, enable, busy-poll and disable steps
        /// as in SF_Erase_Chip surround the write, and ParseFlashBuffer must have set firmwareSize
        /// first.
        /// </summary>
        unsafe public bool SF_Program_Chip(usbHidCommunication hHidTouch, int Mode, bool ProtectEnable)
        {
            bool isComSuccess = false;
            int address = 0;
            int step = 0;
            bool isBusy = false;
            int busyPolls = 0;
            int loops = 0;
            bool running = true;
            byte* buffer = this.flashBuffer;
            int size = (int)this.firmwareSize;
            isComSuccess = true;
            if (Mode == 0)
            {
                address = 0;
            }
            else if (Mode == 1)
            {
                address = (int)ParameterAddress;
            }
            else if (Mode == 2)
            {
                address = 4096;
            }
            else
            {
                address = 253952;
            }
            while (running && (isComSuccess || isBusy))
            {
                switch (step)
                {
                    case 0:
                        isComSuccess = this.SF_Inst_WrProtect_Disable(hHidTouch);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Write_Enable(hHidTouch);
                        break;
                    case 2:
                        // The end address is inclusive: 100 bytes at 4096 cover 4096–4195.
                        isComSuccess = this.EP0_SF_PageWrite(hHidTouch, (uint)address, (uint)(address + size - 1), (sbyte*)buffer);
                        break;
                    case 3:
                        // Same busy poll as SF_Erase_Chip: up to 100 waits of 100 ms, moving on
                        // only once the device no longer reports busy.
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            busyPolls++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (busyPolls > 100)
                        {
                            isComSuccess = false;
                            isBusy = false;
                        }
                        break;
                    case 4:
                        isComSuccess = this.SF_Inst_Write_Disable(hHidTouch);
                        break;
                    case 5:
                        if (ProtectEnable)
                        {
                            isComSuccess = this.SF_Inst_WrProtect_Enable(hHidTouch);
                        }
                        running = false;
                        break;
                    default:
                        isComSuccess = false;
                        running = false;
                        break;
                }
                if (isComSuccess && !isBusy)
                {
                    step++;
                }

                // Every pass counts, busy polls included, so an extra 10 ms pause follows each
                // block of 50 passes.
                loops++;
                if (loops % 50 == 0)
                {
                    //  Sleep for 10 msec every 50 iterations
                    Module1.Sleep(10u);
                    loops = 0;
                }
            }
            return isComSuccess;
        }
        /// <summary>
        /// Reads back firmwareSize bytes from the region Mode selects, using the same addresses as
        /// SF_Program_Chip, and waits for the device to go idle. It returns false if the read or
        /// the poll fails. m_Sections must already exist, so ParseFlashBuffer has to run first.
        /// </summary>
        unsafe public bool SF_Checksum_Chip(usbHidCommunication hHidTouch, int Mode, uint* Checksum)
        {
            bool isComSuccess = false;
            int address = 0;
            int busyPolls = 0;
            sbyte* readBuffer = null;
            int size = (int)this.firmwareSize;
            int loops = 0;
            bool isBusy = false;
            int step = 0;
            bool running = true;
            isComSuccess = true;
            if (Mode == 0)
            {
                address = 0;
            }
            else if (Mode == 1)
            {
                address = (int)ParameterAddress;
            }
            else if (Mode == 2)
            {
                address = 4096;
            }
            else
            {
                address = 253952;
            }
            while (running && (isComSuccess || isBusy))
            {
                switch (step)
                {
                    case 0:
                        // One extra zeroed byte follows the data. The buffer is released after the
                        // loop however it ends.
                        readBuffer = (sbyte*)Module1.@new((uint)(size + 1));
                        Module1.memset(readBuffer, 0, (uint)(size + 1));
                        isComSuccess = this.EP0_SF_PageRead(hHidTouch, (uint)address, (uint)(address + size - 1), readBuffer);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            busyPolls++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (busyPolls > 100)
                        {
                            isComSuccess = false;
                            isBusy = false;
                        }
                        break;
                    // getChecksum also recomputes m_ComputedFileChecksum from the host image. Only
                    // the low 16 bits of the device checksum are kept in the first section.
                    case 2:
                        *Checksum = this.getChecksum(readBuffer, size);
                        this.m_Sections[0].ChecksumFromDevice = (ushort)(*Checksum);
                        running = false;
                        break;
                    default:
                        isComSuccess = false;
                        running = false;
                        break;
                }
                if (isComSuccess && !isBusy)
                {
                    step++;
                }
                loops++;
                if (loops % 50 == 0)
                {
                    //  Sleep for 10 msec every 50 iterations
                    Module1.Sleep(10u);
                    loops = 0;
                }
            }
            if (readBuffer != null)
            {
                Module1.delete(readBuffer);
            }
            return isComSuccess;
        }

        /// <summary>
        /// Reads the header of the image stored at a fixed recovery base and reports the checksum
        /// recorded there through *ChecksumFromHeader. It then reads the image whose length the
        /// header gives and returns its CalChecksum through *Checksum. If the header read fails,
        /// the loop never starts and false is returned, but the header value is still written out.
        /// A byte size or word count above 1044480 returns false before any image read.
        /// </summary>
        unsafe public bool SF_RecoveryFirmware_Checksum(usbHidCommunication hHidTouch, int Mode, uint* Checksum, uint* ChecksumFromHeader)
        {
            bool isComSuccess = false;
            int nibble = 0;
            uint headerChecksum = 0u;
            sbyte* header = null;
            sbyte* checksumBytes = null;
            sbyte* checksumNibbles = null;
            sbyte* sizeBytes = null;
            sbyte* image = null;
            int digit;
            int sizeDigit;
            int recoveryBase;
            int sizeByteIndex;
            int byteIndex;
            uint imageSize;
            bool isBusy = false;
            int step = 0;
            int busyPolls = 0;
            bool running = true;
            uint imageWords = 0u;
            sbyte* sizeNibbles = null;
            int loops = 0;
            isComSuccess = true;
            recoveryBase = 151552;
            header = (sbyte*)Module1.@new(13u);
            checksumBytes = (sbyte*)Module1.@new(5u);
            checksumNibbles = (sbyte*)Module1.@new(9u);
            Module1.memset(checksumBytes, 0, 5u);
            Module1.memset(checksumNibbles, 0, 9u);
            // Reads eight header bytes, base+4 through base+11, into a 13-byte buffer. Bytes 0–3
            // hold the size field and bytes 4–7 the checksum field.
            isComSuccess = this.EP0_SF_PageRead(hHidTouch, (uint)(recoveryBase + 4), (uint)(recoveryBase + 12 - 1), header);
            // Reverses header bytes 4–7, then rebuilds the value from eight nibbles weighted by
            // powers of 16. The net effect is reading the field as a little-endian 32-bit number:
            // bytes 78 56 34 12 become 12 34 56 78, nibbles 1 to 8, giving 0x12345678.
            for (byteIndex = 3; byteIndex >= 0; byteIndex--)
            {
                checksumBytes[3 - byteIndex] = header[byteIndex + 4];
            }
            checksumBytes[4] = 0;
            for (nibble = 0; nibble < 4; nibble++)
            {
                // & 240 keeps only the high nibble even when the sbyte is negative, so byte 0x9A
                // still yields nibbles 9 and 10.
                checksumNibbles[nibble * 2] = (sbyte)((checksumBytes[nibble] & 240) >> 4);
                checksumNibbles[nibble * 2 + 1] = (sbyte)(checksumBytes[nibble] & 15);
            }
            checksumNibbles[8] = 0;
            for (digit = 0; digit < 8; digit++)
            {
                headerChecksum += (uint)(checksumNibbles[digit] * (int)Module1.pow(16.0, 7 - digit));
            }
            *ChecksumFromHeader = headerChecksum;
            sizeBytes = (sbyte*)Module1.@new(5u);
            sizeNibbles = (sbyte*)Module1.@new(9u);
            Module1.memset(sizeBytes, 0, 5u);
            Module1.memset(sizeNibbles, 0, 9u);
            // Decodes the size field in header bytes 0–3 the same way, as a little-endian value.
            for (sizeByteIndex = 3; sizeByteIndex >= 0; sizeByteIndex--)
            {
                sizeBytes[3 - sizeByteIndex] = header[sizeByteIndex];
            }
            sizeBytes[4] = 0;
            for (nibble = 0; nibble < 4; nibble++)
            {
                sizeNibbles[nibble * 2] = (sbyte)((sizeBytes[nibble] & 240) >> 4);
                sizeNibbles[nibble * 2 + 1] = (sbyte)(sizeBytes[nibble] & 15);
            }
            sizeNibbles[8] = 0;
            for (sizeDigit = 0; sizeDigit < 8; sizeDigit++)
            {
                imageWords += (uint)(sizeNibbles[sizeDigit] * (int)Module1.pow(16.0, 7 - sizeDigit));
            }
            // The field is multiplied by 28 to get the byte count: a field value of 100 means 2800
            // bytes are read.
            imageSize = imageWords * 28u;
            // Frees the header buffers and returns before any image buffer is allocated.
            if (imageSize > 1044480u || imageWords > 1044480u)
            {
                Module1.delete(header); Module1.delete(checksumBytes); Module1.delete(checksumNibbles); Module1.delete(sizeBytes); Module1.delete(sizeNibbles);
                return false;
            }
            while (running && (isComSuccess || isBusy))
            {
                switch (step)
                {
                    case 0:
                        image = (sbyte*)Module1.@new(imageSize + 1u);
                        Module1.memset(image, 0, imageSize + 1u);
                        // The image starts 32 bytes after the recovery base, and the inclusive end
                        // is start + imageSize − 1.
                        isComSuccess = this.EP0_SF_PageRead(hHidTouch, (uint)(recoveryBase + 32), (uint)(recoveryBase + 32) + imageSize - 1u, image);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            busyPolls++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (busyPolls > 100)
                        {
                            isComSuccess = false;
                            isBusy = false;
                        }
                        break;
                    // CalChecksum covers whole words only, so any bytes beyond the last full word
                    // of imageSize are left out.
                    case 2:
                        *Checksum = this.CalChecksum((byte*)image, (int)imageSize);
                        running = false;
                        break;
                    default:
                        isComSuccess = false;
                        running = false;
                        break;
                }
                if (isComSuccess == true && !isBusy)
                {
                    step++;
                }
                loops++;
                if (loops % 50 == 0)
                {
                    //  Sleep for 10 msec every 50 iterations
                    Module1.Sleep(10u);
                    loops = 0;
                }
            }
            // Frees the header buffers on every path that got past the size check.
            Module1.delete(header); Module1.delete(checksumBytes); Module1.delete(checksumNibbles); Module1.delete(sizeBytes); Module1.delete(sizeNibbles);
            if (image != null)
            {
                Module1.delete(image);
            }
            return isComSuccess;
        }
        
        /// <summary>
        /// Returns the MISR, starting from 0, over the first firmwareSize bytes of the buffer
        /// passed in. As a side effect it recomputes m_ComputedFileChecksum over the first
        /// m_FileSize bytes of the host image. The parameter hides the field of the same name:
        /// this.flashBuffer is the host image, and flashBuffer is the argument.
        /// </summary>
        unsafe public uint getChecksum(sbyte* flashBuffer, int firmwareSize)
        {
            m_ComputedFileChecksum = 0u;
            uint checksum = 0u;
            uint fileSize = m_FileSize;
            //
            //  Get overall file checksum, always from the file's own buffer
            //
            for (uint index = 0; index < fileSize; index++)
            {
                // Reads the field, not the parameter, so the file checksum never depends on the
                // buffer passed in.
                uint input = this.flashBuffer[index];
                checksum = MISR(checksum, input & 255);
            }
            m_ComputedFileChecksum = checksum;
            
            //
            //  Get the checksum of the firmware image
            //
            for (int i = 0; i < 1; i++)
            {
                // The enclosing loop runs exactly once, and the image checksum restarts from 0.
                checksum = 0;
                for (uint index = 0; index < (uint)firmwareSize; index++)
                {
                    // Bytes are read as sbyte and widened, so & 255 restores the 0–255 value
                    // before MISR sees it.
                    uint input = (uint)flashBuffer[index];
                    checksum = MISR(checksum, input & 255);
                }
            }
            return checksum;
        }

        /// <summary>
        /// Stores one byte of the loaded file and grows m_FileSize by one. An address of 262145 or
        /// more returns 1 and stores nothing. ParseFlashBuffer treats bytes 0 to m_FileSize−1 as
        /// the file, so the sizes line up only when bytes arrive at consecutive addresses from 0;
        /// writing the same address twice still counts twice.
        /// </summary>
        unsafe public int FillFlashBuffer(uint p_Address, byte p_Byte)
        {
            int result = 0;
            if (p_Address >= 262145u)
            {
                return 1;
            }
            this.flashBuffer[p_Address] = p_Byte;
            this.m_FileSize += 1u;
            return result;
        }

        /// <summary>
        /// Validates the loaded file, splits off an optional section trailer and computes
        /// checksums. Return codes: 2 if the file exceeds 262144 bytes, 3 if it is empty, 6 if the
        /// trailer is too short or its target type does not fit m_ControllerType, 4 if the file
        /// checksum comes out 0, and 0 otherwise. On 0, firmwareSize and m_Sections describe the
        /// image.
        /// </summary>
        unsafe public int ParseFlashBuffer()
        {
            int result = 0;
            if (this.m_FileSize > 262144u)
            {
                result = 2;
            }
            else if (this.m_FileSize == 0u)
            {
                result = 3;
            }
            else
            {
                if (this.m_Sections != null)
                {
                    this.m_Sections = null;
                }
                // A trailer is recognised when the file has at least six bytes and its last four
                // match a fixed signature. The two bytes before the signature give the target type
                // and the section count.
                if (this.m_FileSize >= 6u && (this.flashBuffer[(int)this.m_FileSize - 1] == 38) && (
                        (this.flashBuffer[(int)this.m_FileSize - 2] == 25) && (
                            this.flashBuffer[(int)this.m_FileSize - 3] == 86) && (
                    this.flashBuffer[(int)this.m_FileSize - 4] == 16)))
                {
                    byte targetType = this.flashBuffer[(int)this.m_FileSize - 5];
                    byte sectionCount = this.flashBuffer[(int)this.m_FileSize - 6];
                    // Sections are allocated before the size check, so after a return of 6
                    // m_Sections holds zeroed entries.
                    this.m_Sections = new FwSection[sectionCount];
                    // Each section takes 9 bytes and the fixed part 6, so two sections need a file
                    // of at least 24 bytes.
                    if (this.m_FileSize < sectionCount * 9u + 6u)
                    {
                        return 6;
                    }
                    // Target 0 is always refused, 1 needs controller T or R, 2 needs S, and 4
                    // needs U. Any other value is accepted for every controller.
                    if (targetType == 0)
                    {
                        return 6;
                    }
                    else if (targetType == 1)
                    {
                        if (this.m_ControllerType != "T" && this.m_ControllerType != "R")
                        {
                            return 6;
                        }
                    }
                    else if (targetType == 2)
                    {
                        if (this.m_ControllerType != "S")
                        {
                            return 6;
                        }
                    }
                    else if (targetType == 4)
                    {
                        if (this.m_ControllerType != "U")
                        {
                            return 6;
                        }
                    }
                    // Section i is read backwards from the trailer: its type sits at end−9i−7, the
                    // start address in the four bytes before that (little-endian), and the end
                    // address in the four bytes before those. Example, a 100-byte file with one
                    // section: type at 93, start at 89–92, end at 85–88, firmwareSize 100 − 15 =
                    // 85.
                    for (int i = 0; i < sectionCount; i++)
                    {
                        this.m_Sections[i].Type = this.flashBuffer[(int)this.m_FileSize - i * 9 - 7];
                        uint address;
                        address = this.flashBuffer[(int)this.m_FileSize - i * 9 - 11];
                        address += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 10] << 8);
                        address += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 9] << 16);
                        address += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 8] << 24);
                        uint endAddress;
                        endAddress = this.flashBuffer[(int)this.m_FileSize - i * 9 - 15];
                        endAddress += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 14] << 8);
                        endAddress += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 13] << 16);
                        endAddress += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 12] << 24);
                        this.m_Sections[i].Address = address;
                        // The end address is inclusive: start 0 and end 0x0FFF give 4096 bytes.
                        this.m_Sections[i].SizeInBytes = endAddress - this.m_Sections[i].Address + 1u;
                        this.m_Sections[i].Checked = false;
                        this.m_Sections[i].ChecksumFromFile = 0;
                    }
                    // Leaves the trailer, 9 bytes per section plus 6, out of the image length.
                    this.firmwareSize = this.m_FileSize - (sectionCount * 9u + 6u);
                }
                else
                {
                    // Without a trailer the whole file becomes one section of type 0xFF at address
                    // 0, already marked checked.
                    this.firmwareSize = this.m_FileSize;
                    this.m_Sections = new FwSection[1];
                    this.m_Sections[0].Type = byte.MaxValue;
                    this.m_Sections[0].Address = 0u;
                    this.m_Sections[0].Checked = true;
                    this.m_Sections[0].SizeInBytes = this.firmwareSize;
                    this.m_Sections[0].ChecksumFromFile = 0;
                    this.m_Sections[0].ChecksumFromDevice = 0;
                }
                // Fills m_ComputedFileChecksum and each section's ChecksumFromFile from the host
                // buffer.
                this.CalcChecksumFw();
                if (this.m_ComputedFileChecksum == 0u)
                {
                    result = 4;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Defaults the controller type to T.
        /// </summary>
        public int EraseFlash(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2)
        {
            return EraseFlash(hHidComm1, hHidComm2, "T");
        }

        /// <summary>
        /// Defaults ignoring the checksum to false.
        /// </summary>
        public int WriteFlash(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, string p_ControllerType)
        {
            bool p_IgnoreChecksum = false;
            return this.WriteFlash(hHidComm1, hHidComm2, p_ControllerType, p_IgnoreChecksum);
        }

        /// <summary>
        /// Single-handle form for controller S; null is passed as the second handle.
        /// </summary>
        public int WriteFlash(usbHidCommunication hHidComm1)
        {
            return this.WriteFlash(hHidComm1, null, "S", false);
        }

        /// <summary>
        /// Defaults the controller type to T.
        /// </summary>
        unsafe public int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, ushort currentImgSrc)
        {
            return this.ChecksumFlashRequest(firmwareLength, pChecksum, hHidComm1, hHidComm2, currentImgSrc, "T");
        }

        /// <summary>
        /// Defaults the image source to 0.
        /// </summary>
        unsafe public int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2)
        {
            return this.ChecksumFlashRequest(firmwareLength, pChecksum, hHidComm1, hHidComm2, 0);
        }
		/// <param name="address">		The address at which to start reading. </param>
		/// <param name="length">		The number of bytes to read. </param>
		/// <param name="hHidComm">		Handle to an object used to send HID reports. </param>
		/// <param name="p_BytesRead">		An array in which to put the bytes that were read. </param>
		/// <param name="p_ControllerType">		Type of the p controller. </param>
		/// <returns>	An int. if 0, then the operation was successful</returns>
		
		unsafe public int ReadFlash(uint address, uint length, usbHidCommunication hHidComm, byte[] p_BytesRead,
		                            string p_ControllerType)
		{
			// Serves only controllers T and R in the default 32-bit packet format; legacy or
			// 16-bit mode, S, and any other type return −1. Each pass sends a request, fetches the
			// reply through RxPacket for command 3, and checks the echoed address before copying
			// length bytes into p_BytesRead, which must hold at least length bytes. Passes stop on
			// success or once retries reaches 20.
			int addressLow = 0;
			int result = 0;
			int retries = 0;
			if ((p_ControllerType == "T") || (p_ControllerType == "R"))
			{
				if (this.m_isLegacy || this.m_16not32)
				{
					//  Do not read if legacy/different controller
					result = -1;
					return result;
				}
				
				int txStatus = 6;
				int rxStatus = 7;
				do
				{
					//  The request is sent on the first attempt and again
					//  after every ten failed attempts
					if (retries % 10 == 0)
					{
						// The request goes out on the first pass and again when retries reaches
						// 10. Between resends a failed send's status stays in txStatus, so the
						// following passes only wait 10 ms and count. Bytes 5–6 carry 3, bytes 7–8
						// the length, 9–11 the low 24 address bits little-endian, and byte 12
						// repeats the lowest address byte.
						SetDefaultTxPacket();
						byte* tx = (byte*)this.sHost2Dev;
						tx[5] = 3;
						tx[6] = 0;
						tx[9] = (byte)(address & 255u);
						tx[10] = (byte)((address & 65280u) >> 8);
						tx[11] = (byte)((address & 16711680u) >> 16);
						tx[12] = (byte)(address & 255u);
						tx[7] = (byte)(length & 255u);
						tx[8] = (byte)((length & 65280u) >> 8);
						// Kept to check the echo in the reply.
						addressLow = tx[12];
						txStatus = this.TxPacket(hHidComm);
						result = txStatus;
					}
					if (txStatus == 0)
					{
						uint index;
						rxStatus = 7;
						// Gives the device 10 ms before its reply is polled.
						Module1.Sleep(10u);
						this.SetDefaultRxPacket();
						rxStatus = this.RxPacket(hHidComm, hHidComm, 3u);
						if (rxStatus == 0)
						{
							byte* rx = (byte*)this.sDev2Host;
							// Reply bytes 9–10 must equal addressLow shifted up one byte. For
							// address 0x1234, byte 9 must be 0x00 and byte 10 0x34; otherwise the
							// pass fails with status 8.
							int echoedAddress = rx[9] & 255 | (rx[10] & 255) << 8;
							if (echoedAddress == (addressLow << 8 & 65280))
							{
								for (index = 0u; index < length; index += 1u)
								{
									// Data starts at reply offset 11, right after the echoed
									// address.
									p_BytesRead[(int)index] = rx[9 + (int)(index + 2u)];
								}
								rxStatus = 0;
							}
							else
							{
								rxStatus = 8;
								retries++;
							}
						}
						else
						{
							retries++;
						}
						result = rxStatus;
					}
					else
					{
						result = txStatus;
						Module1.Sleep(10u);
						retries++;
					}
					// Keeps the Windows message loop running between retries.
					Application.DoEvents();
				}
				while ((result != 0) && (retries < 20));
			}
			else if (p_ControllerType == "S")
			{
				result = -1;
			}
			else
			{
				result = -1;
			}
			return result;
		}

        /// <summary>
        /// Defaults the controller type to T.
        /// </summary>
        public int ReadFlash(uint address, uint length, usbHidCommunication hHidComm, byte[] p_BytesRead)
        {
            return this.ReadFlash(address, length, hHidComm, p_BytesRead, "T");
        }

        /// <summary>
        /// Defaults the controller type to T.
        /// </summary>
        public int PFlashOperation(SetupConfigOpCode p_Operation, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2)
        {
            return this.PFlashOperation(p_Operation, hHidComm1, hHidComm2, "T");
        }

        /// <summary>
        /// Locks the chip, then disables flash access; the disable is skipped if locking fails.
        /// Returns 0 on success and 6 otherwise.
        /// </summary>
        unsafe public int LockFlash(usbHidCommunication hHidComm)
        {
            if (this.SF_Lock_Chip(hHidComm) && this.SF_Inst_Flash_Disable(hHidComm))
            {
                return 0;
            }
            return 6;
        }

        /// <summary>
        /// Enables flash access, then unlocks; the unlock is skipped if enabling fails. Returns 0
        /// or 6.
        /// </summary>
        unsafe public int UnlockFlash(usbHidCommunication hHidComm)
        {
            if (this.SF_Inst_Flash_Enable(hHidComm) && this.SF_Unlock_Chip(hHidComm))
            {
                return 0;
            }
            return 6;
        }

        /// <summary>
        /// Sends the request buffer that matches the mode flags, with legacy taking precedence. The
        /// legacy packet goes out as built; the other two first get CalcChecksumPkt's low 16 bits
        /// written little-endian into bytes 3–4. Returns 0 if the synchronous send succeeds, else
        /// 6. Callers must have filled the same buffer this picks.
        /// </summary>
        unsafe public int TxPacket(usbHidCommunication hHidComm)
        {
            uint checksum = 0u;
            int result = 6;
            if (this.m_isLegacy)
            {
                if (hHidComm.send_bytes_synchronous((byte*)this.sHost2DevLegacy, 1035))
                {
                    result = 0;
                }
                return result;
            }
            else if (is16not32)
            {
                checksum = this.CalcChecksumPkt(this.sHost2Dev16);
                ((sbyte*)this.sHost2Dev16)[3] = (sbyte)(checksum & 255u);
                ((sbyte*)this.sHost2Dev16)[4] = (sbyte)((checksum & 65280u) >> 8);
                if (hHidComm.send_bytes_synchronous((byte*)this.sHost2Dev16, 1035))
                {
                    result = 0;
                }
                return result;
            }
            else
            {
                checksum = this.CalcChecksumPkt(this.sHost2Dev);
                ((sbyte*)this.sHost2Dev)[3] = (sbyte)(checksum & 255u);
                ((sbyte*)this.sHost2Dev)[4] = (sbyte)((checksum & 65280u) >> 8);
                if (hHidComm.send_bytes_synchronous((byte*)this.sHost2Dev, 269))
                {
                    result = 0;
                }
                return result;
            }
        }

        /// <summary>
        /// Fetches a reply whose command id, in bytes 5–6 little-endian, equals expectedCmdId, and
        /// copies it into the reply buffer. Returns 0 on success, or 7 with the reply buffer
        /// zeroed.
        /// </summary>
        unsafe public int RxPacket(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, uint expectedCmdId, ushort currentImgSrc)
        {
            int result = 0;
            int attempts = 0;
            if (this.m_isLegacy)
            {
                // Legacy path: sends a command on the second handle first, then reads the first
                // handle every 10 ms, up to 400 times, until bytes 3–4 hold 0xFFFE and the command
                // id matches. Afterwards another command on the second handle passes
                // currentImgSrc.
                this.ControllerSendCommand(hHidComm2, 16, 254);
                // Sized to the handle's input report length so read_bytes can fill a whole report.
                byte* report = (byte*)Module1.@new((uint)hHidComm1.getInBufLen());
                uint header;
                uint commandId;
                attempts = 0;
                do
                {
                    Module1.AdvSleep(10u, 1);
                    hHidComm1.read_bytes(report, (ushort)hHidComm1.getInBufLen());
                    header = (uint)(report[3] | report[4] << 8);
                    commandId = (uint)(report[5] | report[6] << 8);
                    attempts++;
                } while ((header != 65534u || commandId != expectedCmdId) && attempts < 400);
                if (attempts < 400)
                {
                    // Only the first 41 bytes of the report are kept.
                    Module1.memcpy(this.sDev2HostLegacy, report, 41u);
                    result = 0;
                }
                else
                {
                    Module1.memset(this.sDev2HostLegacy, 0, 41u);
                    result = 7;
                }
                if (report != null)
                {
                    Module1.delete(report);
                }
                //  Send command to signal recv complete
                this.ControllerSendCommand(hHidComm2, 16, (byte)currentImgSrc);
            }
            else
            {
                // Non-legacy path: each attempt sends a fresh request carrying command 4, waits 80
                // ms and reads one report. The report is accepted only when its bytes 3–4 equal
                // CalcChecksumPkt over it and the command id matches, with up to 10 attempts. Both
                // request and reply go through hHidComm1 here.
                byte* report = (byte*)Module1.@new((uint)hHidComm1.getInBufLen());
                stDev2HostFlashPacket* packet = (stDev2HostFlashPacket*)report;
                attempts = 0;
                do
                {
                    // Clears the request buffer, so anything built in it before this call is
                    // overwritten.
                    this.SetDefaultTxPacket();
                    if (is16not32)
                    {
                        ((sbyte*)this.sHost2Dev16)[5] = 4;
                        ((sbyte*)this.sHost2Dev16)[6] = 0;
                    }
                    else
                    {
                        ((sbyte*)this.sHost2Dev)[5] = 4;
                        ((sbyte*)this.sHost2Dev)[6] = 0;
                    }
                    result = this.TxPacket(hHidComm1);
                    if (result == 0)
                    {
                        result = 7;
                        Module1.AdvSleep(80u, 1);
                        hHidComm1.read_bytes(report, (ushort)hHidComm1.getInBufLen());
                        uint computed = this.CalcChecksumPkt(packet);
                        uint received = (uint)(report[3] | report[4] << 8);
                        if (computed == received)
                        {
                            uint commandId = (uint)(report[5] | report[6] << 8);
                            if (commandId == expectedCmdId)
                            {
                                result = 0;
                            }
                        }
                    }
                    attempts++;
                } while (result != 0 && attempts < 10);
                if (result == 0)
                {
                    // The first 25 bytes of the accepted report become sDev2Host.
                    Module1.memcpy(this.sDev2Host, report, 25u);
                    result = 0;
                }
                else
                {
                    Module1.memset(this.sDev2Host, 0, 25u);
                    result = 7;
                }
                if (report != null)
                {
                    Module1.delete(report);
                }
            }
            return result;
        }

        /// <summary>
        /// Defaults the image source to 0.
        /// </summary>
        public int RxPacket(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, uint expectedCmdId)
        {
            return this.RxPacket(hHidComm1, hHidComm2, expectedCmdId, 0);
        }

        /// <summary>
        /// Uses the same handle for both roles.
        /// </summary>
        public int RxPacket(usbHidCommunication hHidComm, uint expectedCmdId)
        {
            return this.RxPacket(hHidComm, hHidComm, expectedCmdId, 0);
        }

        /// <summary>
        /// Recomputes m_ComputedFileChecksum as the MISR over all m_FileSize bytes. Then each
        /// section's checksum is taken over its bytes from Address, clipped at firmwareSize so
        /// trailer bytes never count. Only the low 16 bits go into ChecksumFromFile. m_Sections
        /// must not be null, and a section starting at or beyond firmwareSize gets 0.
        /// </summary>
        unsafe public void CalcChecksumFw()
        {
            uint checksum = 0u;
            m_ComputedFileChecksum = 0u;
            uint fileSize = m_FileSize;
            //
            //  Get overall file checksum
            //
            for (uint index = 0; index < fileSize; index++)
            {
                uint input = flashBuffer[index];
                checksum = MISR(checksum, input & 255);
            }
            m_ComputedFileChecksum = checksum;

            //
            //  Get the checksum for each section
            //
            for (int i = 0; i < m_Sections.Length; i++)
            {
                checksum = 0;
                uint start = m_Sections[i].Address;
                // Example: Address 4096, SizeInBytes 8192 and firmwareSize 10000 cover bytes
                // 4096–9999.
                for (uint index = start; index < System.Math.Min(start + m_Sections[i].SizeInBytes, firmwareSize); index++)
                {
                    uint input = flashBuffer[index];
                    checksum = MISR(checksum, input & 255);
                }
                m_Sections[i].ChecksumFromFile = (ushort)checksum;
            }

        }

        /// <summary>
        /// Checksums a reply packet by running MISR from byte 5, just after the checksum in bytes
        /// 3–4, over 4 header bytes plus the payload length read from bytes 7–8. A length of 10
        /// covers bytes 5–18. A null packet or a length above 18 returns 0.
        /// </summary>
        unsafe public uint CalcChecksumPkt(stDev2HostFlashPacket* p)
        {
            uint checksum = 0u;
            if (p == null)
            {
                return checksum;
            }
            uint length = (uint)(((byte*)p)[7] & 255 | (((byte*)p)[8] & 255) << 8);
            if (length > 18u)
            {
                return checksum;
            }
            byte* ptr = (byte*)p + 5;
            uint count = 4u;
            count += length;
            for (uint index = 0u; index < count; index += 1u)
            {
                checksum = MISR(checksum, *ptr & 255u);
                ptr++;
            }
            return checksum;
        }

        /// <summary>
        /// Same scheme for the 16-bit request: 6 header bytes from byte 5 plus the length, which
        /// may be at most 256. Length 0 covers bytes 5–10.
        /// </summary>
        unsafe public uint CalcChecksumPkt(stHost2DevFlashPacket16* p)
        {
            uint checksum = 0u;
            if (p == null)
            {
                return checksum;
            }
            uint length = (uint)(((byte*)p)[7] & 255 | (((byte*)p)[8] & 255) << 8);
            if (length > 256u)
            {
                return checksum;
            }
            byte* ptr = (byte*)p + 5;
            uint count = 6u;
            count += length;
            for (uint index = 0u; index < count; index += 1u)
            {
                checksum = MISR(checksum, *ptr & 255u);
                ptr++;
            }
            return checksum;
        }

        /// <summary>
        /// Same scheme for the default request: 8 header bytes from byte 5 (command, length and
        /// address bytes 9–12) plus the length, at most 256. Length 0 covers bytes 5–12.
        /// </summary>
        unsafe public uint CalcChecksumPkt(stHost2DevFlashPacket* p)
        {
            uint checksum = 0u;
            if (p == null)
            {
                return checksum;
            }
            uint length = (uint)(((byte*)p)[7] & 255 | (((byte*)p)[8] & 255) << 8);
            if (length > 256u)
            {
                return checksum;
            }
            byte* ptr = (byte*)p + 5;
            uint count = 8u;
            count += length;
            for (uint index = 0u; index < count; index += 1u)
            {
                checksum = MISR(checksum, *ptr & 255u);
                ptr++;
            }
            return checksum;
        }

        public uint xor(uint i1, uint i2)
        {
            return i1 ^ i2;
        }

        /// <summary>
        /// Resets the request buffer the mode flags select. A legacy packet is zeroed, then 1024
        /// bytes from offset 11 are filled with 0xFF and bytes 3–4 are set to 254 and 255. The
        /// other two formats are simply zeroed.
        /// </summary>
        unsafe public void SetDefaultTxPacket()
        {
            if (this.m_isLegacy)
            {
                Module1.memset(this.sHost2DevLegacy, 0, 1035u);
                Module1.memset((byte*)this.sHost2DevLegacy + 11, -1, 1024u);
                ((byte*)this.sHost2DevLegacy)[3] = 254;
                ((byte*)this.sHost2DevLegacy)[4] = 255;
                return;
            }
            else if (is16not32)
            {
                Module1.memset(this.sHost2Dev16, 0, 1035u);
                return;
            }
            else
            {
                Module1.memset(this.sHost2Dev, 0, 269u);
                return;
            }
        }

        /// <summary>
        /// Both non-legacy formats share one reply buffer, so there are only two cases.
        /// </summary>
        unsafe public void SetDefaultRxPacket()
        {
            if (this.m_isLegacy)
            {
                Module1.memset(this.sDev2HostLegacy, 0, 41u);
                return;
            }
            Module1.memset(this.sDev2Host, 0, 25u);
        }

        public uint GetFirmwareSize()
        {
            return this.firmwareSize;
        }

        public uint GetExpectedChecksum()
        {
            return this.m_ExpectedFileChecksum;
        }

        /// <summary>
        /// Runs once per object. It writes command 6 into bytes 5–6 of the legacy request and sends
        /// four times, returning only the last send's status. The command goes only into the legacy
        /// buffer, while TxPacket picks its buffer from the mode flags.
        /// </summary>
        unsafe public int FlashInit(usbHidCommunication hHidComm)
        {
            int result = 0;
            if (this.flashInit == 0)
            {
                this.flashInit = 1;
                this.SetDefaultTxPacket();
                ((sbyte*)this.sHost2DevLegacy)[5] = 6;
                ((sbyte*)this.sHost2DevLegacy)[6] = 0;
                result = this.TxPacket(hHidComm);
                result = this.TxPacket(hHidComm);
                result = this.TxPacket(hHidComm);
                result = this.TxPacket(hHidComm);
            }
            return result;
        }

        /// <summary>
        /// Changing this between building a request and sending it makes TxPacket send a different
        /// buffer.
        /// </summary>
        public bool isLegacy
        {
            get
            {
                return this.m_isLegacy;
            }
            set
            {
                this.m_isLegacy = value;
            }
        }

        /// <summary>
        /// Selects the 16-bit request format, but only when isLegacy is false.
        /// </summary>
        public bool is16not32
        {
            get
            {
                return this.m_16not32;
            }
            set
            {
                this.m_16not32 = value;
            }
        }

        public uint ExpectedFileChecksum
        {
            get
            {
                return this.m_ExpectedFileChecksum;
            }
        }

        public uint ComputedFileChecksum
        {
            get
            {
                return this.m_ComputedFileChecksum;
            }
        }

        /// <summary>
        /// Setting it replaces the byte count FillFlashBuffer keeps, which ParseFlashBuffer and the
        /// checksums use as the file length.
        /// </summary>
        public uint FlashSize
        {
            get
            {
                return this.m_FileSize;
            }
            set
            {
                this.m_FileSize = value;
            }
        }

        /// <summary>
        /// Must be set before ParseFlashBuffer whenever a trailer names target type 1, 2 or 4,
        /// since those are checked against it.
        /// </summary>
        public string ControllerType
        {
            get
            {
                return this.m_ControllerType;
            }
            set
            {
                this.m_ControllerType = value;
            }
        }

        /// <summary>
        /// Frees the unmanaged buffers only when called with true; a call with false frees nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FreeBuffers();
                return;
            }
        }

        /// <summary>
        /// Frees the unmanaged buffers and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
