using System;
using System.Windows.Forms;
using UsbHid;
using ctlibrary2.flash;

namespace flash
{
    public partial class Flash : IDisposable
    {
        unsafe private int flashInit;
        private unsafe byte* flashBuffer;
        private unsafe stHost2DevFlashPacketLegacy* sHost2DevLegacy;
        private unsafe stDev2HostFlashPacketLegacy* sDev2HostLegacy;
        private unsafe stHost2DevFlashPacket* sHost2Dev;
        private unsafe stHost2DevFlashPacket16* sHost2Dev16;
        private unsafe stDev2HostFlashPacket* sDev2Host;
        private uint m_ExpectedFileChecksum;
        private uint m_ComputedFileChecksum;
        private uint firmwareSize;
        private uint m_FileSize;
        private unsafe _iobuf* SetupConfigFile;
        private bool m_isLegacy;
        private bool m_16not32;
        private string m_ControllerType;

        public FwSection[] m_Sections;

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

            this.m_isLegacy = false;
            this.m_16not32 = false;
        }

        unsafe private void crb()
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

        unsafe public uint CalChecksum(byte* buffer, int length)
        {
            uint num = uint.MaxValue;
            int i;
            for (i = 0; i < (int)length / 4; i++)
            {
                int num2 = i * 4;
                num = (num << 1 | (((num & 2147483648u) >> 31) ^ (((num & 2097152u) >> 21) ^ ((num & 2u) >> 1))));
                num ^= ((uint)buffer[num2 + 3] << 24 | (uint)buffer[num2 + 2] << 16 | (uint)buffer[num2 + 1] << 8 | (uint)buffer[num2]);
            }
            return (uint)((int)num);
        }

        public bool SF_Inst_Flash_Enable(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;

            isComSuccess = this.EP0_Enable_Flash(hHidTouch);

            return isComSuccess;
        }

        public bool SF_Inst_Flash_Disable(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;

            isComSuccess = this.EP0_Disable_Flash(hHidTouch);

            return isComSuccess;
        }

        public bool SF_Lock_Chip(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;
            bool bDoLocking = true;
            int num = 0;

            isComSuccess = true;
            while (bDoLocking && isComSuccess)
            {
                switch (num)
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
                    num++;
                }
            }
            return isComSuccess;
        }

        public bool SF_Unlock_Chip(usbHidCommunication hHidTouch)
        {
            bool isComSuccess = false;
            bool flag = true;
            int num = 0;
            isComSuccess = true;
            while (flag && isComSuccess)
            {
                if (num == 0)
                {
                    isComSuccess = this.EP0_SF_Unlock(hHidTouch);
                    flag = false;
                }
                else
                {
                    isComSuccess = false;
                    flag = false;
                }
                if (isComSuccess)
                {
                    num++;
                }
            }
            return isComSuccess;
        }

        public bool SF_Erase_Chip(usbHidCommunication hHidTouch, int Mode, bool ProtectEnable)
        {
            bool isComSuccess = false;
            int n = 0;
            uint address = 0u;
            int num = 0;
            bool isBusy = false;
            int num2 = 0;
            int n2 = 0;
            bool flag = true;
            isBusy = false;
            num = 0;
            num2 = 0;
            isComSuccess = true;
            n = 0;
            if (Mode == 1)
            {
                address = 237568u;
                n = 4;
            }
            else if (Mode == 2)
            {
                address = 4096u;
                int num3 = (int)this.firmwareSize;
                n = (num3 + 4095) / 4096;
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
            while (flag && (isComSuccess || isBusy))
            {
                switch (num)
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
                            isComSuccess = this.SF_Inst_Erase_Page(hHidTouch, address + (uint)(n2 * 4096), 2);
                        }
                        break;
                    case 3:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            num2++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (num2 > 100)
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
                        flag = false;
                        break;
                    default:
                        isComSuccess = false;
                        flag = false;
                        break;
                }
                if (isComSuccess == true && !isBusy)
                {
                    if (num == 3 && Mode > 0)
                    {
                        n2++;
                        if (n2 * 4 < n)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 4;
                        }
                    }
                    else
                    {
                        num++;
                    }
                }
            }
            return isComSuccess;
        }

        unsafe public bool SF_Program_Chip(usbHidCommunication hHidTouch, int Mode, bool ProtectEnable)
        {
            bool isComSuccess = false;
            int num = 0;
            int num2 = 0;
            bool isBusy = false;
            int num3 = 0;
            int num4 = 0;
            bool flag = true;
            byte* ptr = this.flashBuffer;
            int num5 = (int)this.firmwareSize;
            isComSuccess = true;
            if (Mode == 0)
            {
                num = 0;
            }
            else if (Mode == 1)
            {
                num = 237568;
            }
            else if (Mode == 2)
            {
                num = 4096;
            }
            else
            {
                num = 253952;
            }
            while (flag && (isComSuccess || isBusy))
            {
                switch (num2)
                {
                    case 0:
                        isComSuccess = this.SF_Inst_WrProtect_Disable(hHidTouch);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Write_Enable(hHidTouch);
                        break;
                    case 2:
                        isComSuccess = this.EP0_SF_PageWrite(hHidTouch, (uint)num, (uint)(num + num5 - 1), (sbyte*)ptr);
                        break;
                    case 3:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            num3++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (num3 > 100)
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
                        flag = false;
                        break;
                    default:
                        isComSuccess = false;
                        flag = false;
                        break;
                }
                if (isComSuccess && !isBusy)
                {
                    num2++;
                }

                num4++;
                if (num4 % 50 == 0)
                {
                    //  Sleep for 10 msec every 50 iterations
                    Module1.Sleep(10u);
                    num4 = 0;
                }
            }
            return isComSuccess;
        }
        unsafe public bool SF_Checksum_Chip(usbHidCommunication hHidTouch, int Mode, uint* Checksum)
        {
            bool isComSuccess = false;
            int num = 0;
            int num2 = 0;
            sbyte* ptr = null;
            int num3 = 0;
            int num4 = 0;
            bool isBusy;
            int num5 = 0;
            bool flag = true;
            isBusy = false;
            num2 = 0;
            num5 = 0;
            ptr = null;
            num3 = (int)this.firmwareSize;
            isComSuccess = true;
            if (Mode == 0)
            {
                num = 0;
            }
            else if (Mode == 1)
            {
                num = 237568;
            }
            else if (Mode == 2)
            {
                num = 4096;
            }
            else
            {
                num = 253952;
            }
            while (flag && (isComSuccess || isBusy))
            {
                switch (num5)
                {
                    case 0:
                        ptr = (sbyte*)Module1.@new((uint)(num3 + 1));
                        Module1.memset(ptr, 0, (uint)(num3 + 1));
                        isComSuccess = this.EP0_SF_PageRead(hHidTouch, (uint)num, (uint)(num + num3 - 1), ptr);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            num2++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (num2 > 100)
                        {
                            isComSuccess = false;
                            isBusy = false;
                        }
                        break;
                    case 2:
                        *Checksum = (uint)this.getChecksum(ptr, num3);
                        this.m_Sections[0].ChecksumFromDevice = (ushort)(*Checksum);
                        flag = false;
                        break;
                    default:
                        isComSuccess = false;
                        flag = false;
                        break;
                }
                if (isComSuccess && !isBusy)
                {
                    num5++;
                }
                num4++;
                if (num4 % 50 == 0)
                {
                    //  Sleep for 10 msec every 50 iterations
                    Module1.Sleep(10u);
                    num4 = 0;
                }
            }
            if (ptr != null)
            {
                Module1.delete(ptr);
            }
            return isComSuccess;
        }

        unsafe public bool SF_RecoveryFirmware_Checksum(usbHidCommunication hHidTouch, int Mode, uint* Checksum, uint* ChecksumFromHeader)
        {
            bool isComSuccess = false;
            int n = 0;
            uint num = 0u;
            sbyte* ptr = null;
            sbyte* array = null;
            sbyte* array2 = null;
            sbyte* ptr2 = null;
            sbyte* ptr3 = null;
            int m;
            int num2;
            int m2;
            int m3;
            int m4;
            uint n2;
            bool isBusy = false;
            int num3;
            int num4 = 0;
            int num5 = 0;
            bool flag = true;
            ptr = null;
            array2 = null;
            uint n3 = 0u;
            array = null;
            ptr2 = null;
            sbyte* array3 = null;
            sbyte* ptr5 = null;
            sbyte* array4 = null;
            int num6 = 0;
            m2 = 0;
            num = 0u;
            m3 = 0;
            isComSuccess = true;
            m2 = 151552;
            ptr = (sbyte*)Module1.@new(13u);
            array = (sbyte*)Module1.@new(5u);
            array3 = (sbyte*)Module1.@new(5u);
            array2 = (sbyte*)Module1.@new(9u);
            Module1.memset(array, 0, 5u);
            Module1.memset(array3, 0, 5u);
            Module1.memset(array2, 0, 9u);
            isComSuccess = this.EP0_SF_PageRead(hHidTouch, (uint)(m2 + 4), (uint)(m2 + 12 - 1), ptr);
            for (m4 = 3; m4 >= 0; m4--)
            {
                array[3 - m4] = ptr[m4 + 4];
            }
            array[4] = 0;
            for (n = 0; n < 4; n++)
            {
                array2[n * 2] = (sbyte)((array[n] & 240) >> 4);
                array2[n * 2 + 1] = (sbyte)(array[n] & 15);
            }
            array2[8] = 0;
            for (m = 0; m < 8; m++)
            {
                num += (uint)(array2[m] * (int)Module1.pow(16.0, (double)(7 - m)));
            }
            *ChecksumFromHeader = num;
            ptr2 = (sbyte*)Module1.@new(5u);
            array4 = (sbyte*)Module1.@new(5u);
            ptr5 = (sbyte*)Module1.@new(9u);
            Module1.memset(ptr2, 0, 5u);
            Module1.memset(array4, 0, 5u);
            Module1.memset(ptr5, 0, 9u);
            for (m3 = 3; m3 >= 0; m3--)
            {
                ptr2[3 - m3] = ptr[m3];
            }
            ptr2[4] = 0;
            for (n = 0; n < 4; n++)
            {
                ptr5[n * 2] = (sbyte)((ptr2[n] & 240) >> 4);
                ptr5[n * 2 + 1] = (sbyte)(ptr2[n] & 15);
            }
            ptr5[8] = 0;
            for (num2 = 0; num2 < 8; num2++)
            {
                n3 += (uint)((int)ptr5[num2] * (int)Module1.pow(16.0, (double)(7 - num2)));
            }
            n2 = n3 * 28u;
            if (n2 > 1044480u || n3 > 1044480u)
            {
                Module1.delete(ptr); Module1.delete(array); Module1.delete(array2); Module1.delete(array3); Module1.delete(ptr2); Module1.delete(array4); Module1.delete(ptr5);
                return false;
            }
            while (flag && (isComSuccess || isBusy))
            {
                num3 = num4;
                switch (num3)
                {
                    case 0:
                        ptr3 = (sbyte*)Module1.@new(n2 + 1u);
                        Module1.memset(ptr3, 0, n2 + 1u);
                        isComSuccess = this.EP0_SF_PageRead(hHidTouch, (uint)(m2 + 32), (uint)(m2 + 32) + n2 - 1u, ptr3);
                        break;
                    case 1:
                        isComSuccess = this.SF_Inst_Is_Busy(hHidTouch);
                        isBusy = isComSuccess;
                        if (isComSuccess == true)
                        {
                            num5++;
                            Module1.Sleep(100u);
                        }
                        isComSuccess = (!isComSuccess);
                        if (num5 > 100)
                        {
                            isComSuccess = false;
                            isBusy = false;
                        }
                        break;
                    case 2:
                        *Checksum = this.CalChecksum((byte*)ptr3, (int)n2);
                        flag = false;
                        break;
                    default:
                        isComSuccess = false;
                        flag = false;
                        break;
                }
                if (isComSuccess == true && !isBusy)
                {
                    num4++;
                }
                num6++;
                if (num6 % 50 == 0)
                {
                    //  Sleep for 10 msec every 50 iterations
                    Module1.Sleep(10u);
                    num6 = 0;
                }
            }
            Module1.delete(ptr); Module1.delete(array); Module1.delete(array2); Module1.delete(array3); Module1.delete(ptr2); Module1.delete(array4); Module1.delete(ptr5);
            if (ptr3 != null)
            {
                Module1.delete(ptr3);
            }
            return isComSuccess;
        }
        
        unsafe public uint getChecksum(sbyte* flashBuffer, int firmwareSize)
        {
            m_ComputedFileChecksum = 0u;
            uint num = 0u;
            uint num3 = m_FileSize;
            //
            //  Get overall file checksum, always from the file's own buffer
            //
            for (uint num2 = 0; num2 < num3; num2++)
            {
                uint input = (uint)this.flashBuffer[num2];
                num = MISR(num, input & 255);
            }
            m_ComputedFileChecksum = num;
            
            //
            //  Get the checksum of the firmware image
            //
            for (int i = 0; i < 1; i++)
            {
                num = 0;
                for (uint num2 = 0; num2 < (uint)firmwareSize; num2++)
                {
                    uint input = (uint)flashBuffer[num2];
                    num = MISR(num, input & 255);
                }
            }
            return num;
        }

        unsafe public int FillFlashBuffer(uint p_Address, byte p_Byte)
        {
            int num = 0;
            if (p_Address >= 262145u)
            {
                return 1;
            }
            this.flashBuffer[p_Address] = p_Byte;
            this.m_FileSize += 1u;
            return num;
        }

        unsafe public int ParseFlashBuffer()
        {
            int num = 0;
            if (this.m_FileSize > 262144u)
            {
                num = 2;
            }
            else if (this.m_FileSize == 0u)
            {
                num = 3;
            }
            else
            {
                if (this.m_Sections != null)
                {
                    this.m_Sections = null;
                }
                if (this.m_FileSize >= 6u && ((int)this.flashBuffer[(int)this.m_FileSize - 1] == 38) && (
                        ((int)this.flashBuffer[(int)this.m_FileSize - 2] == 25) && ((int)
                            this.flashBuffer[(int)this.m_FileSize - 3] == 86) && ((int)
                    this.flashBuffer[(int)this.m_FileSize - 4] == 16)))
                {
                    byte b = this.flashBuffer[(int)this.m_FileSize - 5];
                    byte b2 = this.flashBuffer[(int)this.m_FileSize - 6];
                    this.m_Sections = new FwSection[(int)b2];
                    if (this.m_FileSize < (uint)b2 * 9u + 6u)
                    {
                        return 6;
                    }
                    if (b == 0)
                    {
                        return 6;
                    }
                    else if (b == 1)
                    {
                        if (this.m_ControllerType != "T" && this.m_ControllerType != "R")
                        {
                            return 6;
                        }
                    }
                    else if (b == 2)
                    {
                        if (this.m_ControllerType != "S")
                        {
                            return 6;
                        }
                    }
                    else if (b == 4)
                    {
                        if (this.m_ControllerType != "U")
                        {
                            return 6;
                        }
                    }
                    for (int i = 0; i < (int)b2; i++)
                    {
                        FwSection[] array = this.m_Sections;
                        int num2 = i;
                        array[num2].Type = this.flashBuffer[(int)this.m_FileSize - i * 9 - 7];
                        uint address;
                        address = (uint)this.flashBuffer[(int)this.m_FileSize - i * 9 - 11];
                        address += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 10] << 8);
                        address += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 9] << 16);
                        address += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 8] << 24);
                        uint num3;
                        num3 = (uint)this.flashBuffer[(int)this.m_FileSize - i * 9 - 15];
                        num3 += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 14] << 8);
                        num3 += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 13] << 16);
                        num3 += (uint)(this.flashBuffer[(int)this.m_FileSize - i * 9 - 12] << 24);
                        this.m_Sections[num2].Address = address;
                        this.m_Sections[num2].SizeInBytes = num3 - this.m_Sections[num2].Address + 1u;
                        this.m_Sections[num2].Checked = false;
                        this.m_Sections[num2].ChecksumFromFile = 0;
                    }
                    this.firmwareSize = this.m_FileSize - (uint)((uint)b2 * 9u + 6u);
                }
                else
                {
                    this.firmwareSize = this.m_FileSize;
                    this.m_Sections = new FwSection[1];
                    this.m_Sections[0].Type = byte.MaxValue;
                    this.m_Sections[0].Address = 0u;
                    this.m_Sections[0].Checked = true;
                    this.m_Sections[0].SizeInBytes = this.firmwareSize;
                    this.m_Sections[0].ChecksumFromFile = 0;
                    this.m_Sections[0].ChecksumFromDevice = 0;
                }
                this.CalcChecksumFw();
                if (this.m_ComputedFileChecksum == 0u)
                {
                    num = 4;
                }
                else
                {
                    num = 0;
                }
            }
            return num;
        }

        public int EraseFlash(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2)
        {
            return EraseFlash(hHidComm1, hHidComm2, "T");
        }

        public int WriteFlash(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, string p_ControllerType)
        {
            bool p_IgnoreChecksum = false;
            return this.WriteFlash(hHidComm1, hHidComm2, p_ControllerType, p_IgnoreChecksum);
        }

        public int WriteFlash(usbHidCommunication hHidComm1)
        {
            return this.WriteFlash(hHidComm1, null, "S", false);
        }

        unsafe public int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, ushort currentImgSrc)
        {
            return this.ChecksumFlashRequest(firmwareLength, pChecksum, hHidComm1, hHidComm2, currentImgSrc, "T");
        }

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
			int num = 0;
			int num2 = 0;
			int retries = 0;
			if ((p_ControllerType == "T") || (p_ControllerType == "R"))
			{
				if (this.m_isLegacy || this.m_16not32)
				{
					//  Do not read if legacy/different controller
					num2 = -1;
					return num2;
				}
				
				int num3 = 6;
				int num4 = 7;
				do
				{
					//  The request is sent on the first attempt and again
					//  after every ten failed attempts
					if (retries % 10 == 0)
					{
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
						num = (int)tx[12];
						num3 = this.TxPacket(hHidComm);
						num2 = num3;
					}
					if (num3 == 0)
					{
						uint num5;
						num4 = 7;
						Module1.Sleep(10u);
						this.SetDefaultRxPacket();
						num4 = this.RxPacket(hHidComm, hHidComm, 3u);
						if (num4 == 0)
						{
							byte* rx = (byte*)this.sDev2Host;
							int num6 = (int)(rx[9] & 255 | (rx[10] & 255) << 8);
							if (num6 == (num << 8 & 65280))
							{
								for (num5 = 0u; num5 < length; num5 += 1u)
								{
									p_BytesRead[(int)num5] = rx[9 + (int)(num5 + 2u)];
								}
								num4 = 0;
							}
							else
							{
								num4 = 8;
								retries++;
							}
						}
						else
						{
							retries++;
						}
						num2 = num4;
					}
					else
					{
						num2 = num3;
						Module1.Sleep(10u);
						retries++;
					}
					Application.DoEvents();
				}
				while ((num2 != 0) && (retries < 20));
			}
			else if (p_ControllerType == "S")
			{
				num2 = -1;
			}
			else
			{
				num2 = -1;
			}
			return num2;
		}

        public int ReadFlash(uint address, uint length, usbHidCommunication hHidComm, byte[] p_BytesRead)
        {
            return this.ReadFlash(address, length, hHidComm, p_BytesRead, "T");
        }

        public int PFlashOperation(SetupConfigOpCode p_Operation, usbHidCommunication hHidComm1, usbHidCommunication hHidComm2)
        {
            return this.PFlashOperation(p_Operation, hHidComm1, hHidComm2, "T");
        }

        unsafe public int LockFlash(usbHidCommunication hHidComm)
        {
            if (this.SF_Lock_Chip(hHidComm) && this.SF_Inst_Flash_Disable(hHidComm))
            {
                return 0;
            }
            return 6;
        }

        unsafe public int UnlockFlash(usbHidCommunication hHidComm)
        {
            if (this.SF_Inst_Flash_Enable(hHidComm) && this.SF_Unlock_Chip(hHidComm))
            {
                return 0;
            }
            return 6;
        }

        unsafe public int TxPacket(usbHidCommunication hHidComm)
        {
            uint num = 0u;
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
                num = this.CalcChecksumPkt(this.sHost2Dev16);
                ((sbyte*)this.sHost2Dev16)[3] = (sbyte)(num & 255u);
                ((sbyte*)this.sHost2Dev16)[4] = (sbyte)((num & 65280u) >> 8);
                if (hHidComm.send_bytes_synchronous((byte*)this.sHost2Dev16, 1035))
                {
                    result = 0;
                }
                return result;
            }
            else
            {
                num = this.CalcChecksumPkt(this.sHost2Dev);
                ((sbyte*)this.sHost2Dev)[3] = (sbyte)(num & 255u);
                ((sbyte*)this.sHost2Dev)[4] = (sbyte)((num & 65280u) >> 8);
                if (hHidComm.send_bytes_synchronous((byte*)this.sHost2Dev, 269))
                {
                    result = 0;
                }
                return result;
            }
        }

        unsafe public int RxPacket(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, uint expectedCmdId, ushort currentImgSrc)
        {
            int num = 0;
            int num2 = 0;
            if (this.m_isLegacy)
            {
                this.ControllerSendCommand(hHidComm2, 16, 254);
                byte* ptr = (byte*)Module1.@new((uint)hHidComm1.getInBufLen());
                stDev2HostFlashPacketLegacy* ptr2 = (stDev2HostFlashPacketLegacy*)ptr;
                uint num3;
                uint num4;
                num2 = 0;
                do
                {
                    Module1.AdvSleep(10u, 1);
                    hHidComm1.read_bytes(ptr, (ushort)hHidComm1.getInBufLen());
                    num3 = ((uint)((int)(*(sbyte*)((void*)((ulong)ptr2+3))) & 255) |
                            (uint)((*(sbyte*)((void*)((ulong)ptr2 + 4))) & 255) << 8);
                    num4 = ((uint)((int)(*(sbyte*)((void*)((ulong)ptr2 + 5))) & 255) |
                                 (uint)((int)(*(sbyte*)((void*)((ulong)ptr2 + 6))) & 255) << 8);
                    num2++;
                } while ((num3 != 65534u || num4 != expectedCmdId) && num2 < 400);
                if (num2 < 400)
                {
                    Module1.memcpy(this.sDev2HostLegacy, ptr, 41u);
                    num = 0;
                }
                else
                {
                    Module1.memset(this.sDev2HostLegacy, 0, 41u);
                    num = 7;
                }
                if (ptr != null)
                {
                    Module1.delete(ptr);
                }
                //  Send command to signal recv complete
                this.ControllerSendCommand(hHidComm2, 16, (byte)currentImgSrc);
            }
            else
            {
                byte* ptr3 = (byte*)Module1.@new((uint)hHidComm1.getInBufLen());
                stDev2HostFlashPacket* ptr4 = (stDev2HostFlashPacket*)ptr3;
                num2 = 0;
                do
                {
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
                    num = this.TxPacket(hHidComm1);
                    if (num == 0)
                    {
                        num = 7;
                        Module1.AdvSleep(80u, 1);
                        hHidComm1.read_bytes(ptr3, (ushort)hHidComm1.getInBufLen());
                        uint num5 = this.CalcChecksumPkt(ptr4);
                        uint num6 = ((uint)((int)(*(sbyte*)((void*)((ulong)ptr4 + 3))) & 255) |
                                     (uint)((int)(*(sbyte*)((void*)((ulong)ptr4 + 4))) & 255) << 8);
                        if (num5 == num6)
                        {
                            uint num7 = ((uint)((int)(*(sbyte*)((void*)((ulong)ptr4 + 5))) & 255) |
                                         (uint)((int)(*(sbyte*)((void*)((ulong)ptr4 + 6))) & 255) << 8);
                            if (num7 == expectedCmdId)
                            {
                                num = 0;
                            }
                        }
                    }
                    num2++;
                } while (num != 0 && num2 < 10);
                if (num == 0)
                {
                    Module1.memcpy(this.sDev2Host, ptr3, 25u);
                    num = 0;
                }
                else
                {
                    Module1.memset(this.sDev2Host, 0, 25u);
                    num = 7;
                }
                if (ptr3 != null)
                {
                    Module1.delete(ptr3);
                }
            }
            return num;
        }

        public int RxPacket(usbHidCommunication hHidComm1, usbHidCommunication hHidComm2, uint expectedCmdId)
        {
            return this.RxPacket(hHidComm1, hHidComm2, expectedCmdId, 0);
        }

        public int RxPacket(usbHidCommunication hHidComm, uint expectedCmdId)
        {
            return this.RxPacket(hHidComm, hHidComm, expectedCmdId, 0);
        }

        unsafe public void CalcChecksumFw()
        {
            uint num = 0u;
            m_ComputedFileChecksum = 0u;
            uint num3 = m_FileSize;
            //
            //  Get overall file checksum
            //
            for (uint num2 = 0; num2 < num3; num2++)
            {
                uint input = (uint)flashBuffer[num2];
                num = MISR(num, input & 255);
            }
            m_ComputedFileChecksum = num;

            //
            //  Get the checksum for each section
            //
            for (int i = 0; i < m_Sections.Length; i++)
            {
                num = 0;
                uint num4 = m_Sections[i].Address;
                for (uint num2 = num4; num2 < System.Math.Min(num4 + m_Sections[i].SizeInBytes, firmwareSize); num2++)
                {
                    uint input = (uint)flashBuffer[num2];
                    num = MISR(num, input & 255);
                }
                m_Sections[i].ChecksumFromFile = (ushort)num;
            }

        }

        unsafe public uint CalcChecksumPkt(stDev2HostFlashPacket* p)
        {
            uint num = 0u;
            if (p == null)
            {
                return num;
            }
            uint num3 = (uint)((int)((byte*)p)[7] & 255 | ((int)((byte*)p)[8] & 255) << 8);
            if (num3 > 18u)
            {
                return num;
            }
            byte* ptr = (byte*)((ulong)p + 5);
            uint num5 = 4u;
            num5 += num3;
            for (uint num4 = 0u; num4 < num5; num4 += 1u)
            {
                num = MISR(num, *ptr & 255u);
                ptr++;
            }
            return num;
        }

        unsafe public uint CalcChecksumPkt(stHost2DevFlashPacket16* p)
        {
            uint num = 0u;
            if (p == null)
            {
                return num;
            }
            uint num2 = (uint)((int)((byte*)p)[7] & 255 | ((int)((byte*)p)[8] & 255) << 8);
            if (num2 > 256u)
            {
                return num;
            }
            byte* ptr = (byte*)((ulong)p + 5);
            uint num3 = 6u;
            num3 += num2;
            for (uint num4 = 0u; num4 < num3; num4 += 1u)
            {
                num = MISR(num, *ptr & 255u);
                ptr++;
            }
            return num;
        }

        unsafe public uint CalcChecksumPkt(stHost2DevFlashPacket* p)
        {
            uint num = 0u;
            if (p == null)
            {
                return num;
            }
            uint num2 = (uint)((int)((byte*)p)[7] & 255 | ((int)((byte*)p)[8] & 255) << 8);
            if (num2 > 256u)
            {
                return num;
            }
            byte* ptr = (byte*)((ulong)p + 5);
            uint num3 = 8u;
            num3 += num2;
            for (uint num4 = 0u; num4 < num3; num4 += 1u)
            {
                num = MISR(num, *ptr & 255u);
                ptr++;
            }
            return num;
        }

        public uint xor(uint i1, uint i2)
        {
            return i1 ^ i2;
        }

        unsafe public void SetDefaultTxPacket()
        {
            if (this.m_isLegacy)
            {
                Module1.memset(this.sHost2DevLegacy, 0, 1035u);
                Module1.memset((byte*)((ulong)this.sHost2DevLegacy + 11u), -1, 1024u);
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

        unsafe public int FlashInit(usbHidCommunication hHidComm)
        {
            int num = 0;
            if (this.flashInit == 0)
            {
                this.flashInit = 1;
                this.SetDefaultTxPacket();
                ((sbyte*)this.sHost2DevLegacy)[5] = 6;
                ((sbyte*)this.sHost2DevLegacy)[6] = 0;
                num = this.TxPacket(hHidComm);
                num = this.TxPacket(hHidComm);
                num = this.TxPacket(hHidComm);
                num = this.TxPacket(hHidComm);
            }
            return num;
        }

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

        protected virtual void Dispose(bool Dispose1)
        {
            if (Dispose1)
            {
                this.crb();
                return;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
