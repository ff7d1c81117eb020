using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UsbHid;

namespace pelrevan
{
    /// <summary>
    /// A DSP command as sent in a feature report: the header initCmdStruct fills (code 241 or 4,
    /// two words 0x00FF, two bytes 0xFF), then the command id and its value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspCmdStruct
    {
        public short Code;
        public short Arg1;
        public short Arg2;
        public sbyte Pad0;
        public sbyte Pad1;
        public byte Command;
        public ushort Value;
    }

    /// <summary>
    /// The controller's report protocol: commands, identity, security-key check and raw images.
    /// </summary>
    public partial class SelsatiaDevice
    {
        private const byte CommandReportId = 0x0A;
        private const byte IdentityReportId = 0x0B;
        private const byte SecurityKeyReportId = 0x0C;
        private const byte ImageReportId = 0x20;

        public unsafe void ControllerSendCommand(usbHidCommunication hid, byte cmd, ushort val)
        {
            if (hid == null || !hid.isDeviceAttached())
            {
                return;
            }
            DspCmdStruct command;
            this.initCmdStruct(&command);
            command.Command = cmd;
            command.Value = val;
            byte[] report = new byte[hid.getFeatureByteLength()];
            report[0] = CommandReportId;
            byte* bytes = (byte*)&command;
            for (int i = 0; i < sizeof(DspCmdStruct); i++)
            {
                report[1 + i] = bytes[i];
            }
            hid.hid_set_feature(report);
        }

        /// <summary>
        /// Asks the touch interface for the identity record. With no answer, firmwareId becomes
        /// 0xFFFFFFFF.
        /// </summary>
        public void readFeatureReport()
        {
            byte[] reply = this.Request(this.m_HidTouch, new byte[] { IdentityReportId });
            if (reply == null)
            {
                this.firmwareId = uint.MaxValue;
                return;
            }
            this.firmwareId = BitConverter.ToUInt32(reply, 1);
            this.hardwareId = BitConverter.ToUInt32(reply, 5);
            this.serialNo = BitConverter.ToUInt32(reply, 9);
            this.revisionId = BitConverter.ToUInt16(reply, 13);
            this.build_no = BitConverter.ToUInt16(reply, 15);
            this.m_Command_XMLS_ID1 = BitConverter.ToUInt16(reply, 17);
            this.m_Command_XMLS_ID2 = BitConverter.ToUInt16(reply, 19);
            this.ICSerialNumber = System.Text.Encoding.ASCII.GetString(reply, 21, 16).TrimEnd('\0');
        }

        /// <summary>
        /// Sends a feature report and returns the input report answering it (same report id), or
        /// null when none comes.
        /// </summary>
        public unsafe byte[] Request(usbHidCommunication hid, byte[] request)
        {
            if (hid == null || !hid.hid_set_feature(request))
            {
                return null;
            }
            byte[] reply = new byte[hid.getInBufLen()];
            for (int tries = 0; tries < 10; tries++)
            {
                fixed (byte* p = reply)
                {
                    if (hid.read_bytes(p, (ushort)reply.Length) && reply[0] == request[0])
                    {
                        return reply;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The next command reply on the touch interface, without its report id.
        /// </summary>
        public unsafe byte[] ControllerGetBuffer(ref bool commandReportReceived)
        {
            byte[] report = new byte[this.m_HidTouch.getInBufLen()];
            commandReportReceived = false;
            if (report.Length == 0)
            {
                return new byte[0];
            }
            fixed (byte* p = report)
            {
                commandReportReceived = this.m_HidTouch.read_bytes(p, (ushort)report.Length);
            }
            if (!commandReportReceived)
            {
                return new byte[0];
            }
            byte[] result = new byte[report.Length - 1];
            Array.Copy(report, 1, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// The device's security-key check: a random challenge goes to the device, and its verdict
        /// comes back; 1 = genuine, 0 = not genuine, -1 = no answer.
        /// </summary>
        public int Vnd_Check_HashCode()
        {
            byte[] request = new byte[9];
            request[0] = SecurityKeyReportId;
            byte[] challenge = new byte[8];
            new RNGCryptoServiceProvider().GetBytes(challenge);
            Array.Copy(challenge, 0, request, 1, 8);
            byte[] reply = this.Request(this.m_HidTouch, request);
            if (reply == null)
            {
                return -1;
            }
            return reply[1] == 1 ? 1 : 0;
        }

        /// <summary>
        /// Reads one whole raw frame from the debug stream into m_Image (row = CD line, column = CS
        /// line). Each image report holds the frame size, the offset of its first value and 30
        /// values; a gap in the offsets drops the frame and waits for the next.
        /// </summary>
        public unsafe bool updateImageData()
        {
            usbHidCommunication hid = this.m_ProtocolVersion == 2 ? this.m_HidTouch : this.m_HidCustom;
            if (hid == null || !hid.isDeviceAttached())
            {
                return false;
            }
            byte[] report = new byte[hid.getInBufLen()];
            int expected = 0;
            for (int reads = 0; reads < 2000; reads++)
            {
                fixed (byte* p = report)
                {
                    if (!hid.read_bytes(p, (ushort)report.Length))
                    {
                        return false;
                    }
                }
                if (report[0] != ImageReportId)
                {
                    continue;
                }
                int offset = report[3] | report[4] << 8;
                if (offset != expected)
                {
                    expected = 0;
                    continue;
                }
                if (offset == 0 && (report[1] != this.m_FrameWidth || report[2] != this.m_FrameHeight || this.m_Image == null))
                {
                    this.m_FrameWidth = report[1];
                    this.m_FrameHeight = report[2];
                    this.ResizeArrays();
                }
                int total = this.m_FrameWidth * this.m_FrameHeight;
                for (int i = 0; i < 30 && offset + i < total; i++)
                {
                    this.m_Image[offset + i] = (ushort)(report[5 + i * 2] | report[6 + i * 2] << 8);
                }
                expected = offset + 30;
                if (expected >= total)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Reads a frame of the debug stream, which also tells the frame size.</summary>
        public bool rx_usb()
        {
            return this.updateImageData();
        }

        public void ResizeArrays()
        {
            this.m_frameSizeMax = this.m_FrameWidth * this.m_FrameHeight;
            this.m_rawDataBufSize = this.m_frameSizeMax * 2;
            if (this.m_Image == null || this.m_Image.Length != this.m_frameSizeMax)
            {
                this.m_Image = new ushort[this.m_frameSizeMax];
            }
        }
    }
}
