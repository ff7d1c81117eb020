/*
 * Wraps one touch controller that is reached over two HID interfaces, and holds its identity,
 * settings and latest touch, image and palm data. readDeviceID turns firmwareId into a controller
 * type letter and a protocol number, and those two values gate most other methods. The
 * debug-stream start and stop methods branch on type "S" and need protocol 1, the palm queries
 * need protocol 2, and touch decoding runs only for type "S". ControllerGetTouches keeps a frame
 * open across calls in temp_Touches, using GetTouchesComplete, m_receivedTouchCount, TempTimeStamp
 * and GotTouchReportFirstPacket as shared state, and publishes finished frames to
 * m_TouchesContainer. Flash work goes through m_Flash, with OperateFlashPreSetting and
 * OperateFlashPostSetting around it, and Dispose releases the HID, parameter and flash objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BriteFen;
using flash;
using parameters;
using UsbHid;
using ctlibrary2.flash;

namespace pelrevan
{
    public partial class SelsatiaDevice : IDisposable
    {
        private ushort m_reverseId;
        /// <summary>
        /// Bytes per touch slot in the multi-packet report. The value 5 matches the flag byte plus
        /// four coordinate bytes that each slot uses in ControllerGetTouches. Only the timestamp
        /// position is computed from it; the slot parser steps through its own fixed offsets.
        /// </summary>
        private byte m_NBytesTouch;
        private byte[] m_inBuffer;
        /// <summary>
        /// Number of touch slots received so far for the frame being assembled. It grows by
        /// NTouchPerReport with every accepted packet and returns to 0 whenever a frame completes
        /// or is dropped. For example, two packets give 20, which reaches the default nTouchesMax.
        /// </summary>
        private int m_receivedTouchCount;

        public bool m_AS1623_Limit;
        public byte[] m_DefinedPSW;

        /// <summary>
        /// m_HidTouch and m_HidCustom are separate HID interfaces. Wake-up events come only from
        /// the touch interface and are forwarded to this class's own events.
        /// </summary>
        public SelsatiaDevice()
        {
            this.m_currentImgSrc = 0;
            // The hardware signature buffer is 256 bytes until a caller replaces it through
            // hwSignature.
            this.m_hwSignature = new byte[256];
            this.m_FW_MoreInfo = "No more info about firmware";
            // This must be set before the two TouchesContainer objects below are built, because
            // both are sized from it. The touch loops later index slots 0 to m_nTouchesMax - 1 in
            // those containers.
            this.m_nTouchesMax = 20;
            // Ten touches per report over a 20-touch maximum means a full frame may span two
            // packets.
            this.m_NTouchPerReport = 10u;
            this.m_NBytesTouch = 5;
            // Holds the last completed frame. ControllerGetTouches assigns into it from
            // temp_Touches, and it is never filled packet by packet.
            this.m_TouchesContainer = new TouchesContainer(this.m_nTouchesMax);
            this.m_AlgoVersion = 0;
            this.m_ProtocolVersion = 0;
            this.m_ImagePolling = false;
            // A 48 by 32 default frame. FrameWidth is the row stride for ControllerGetZ, so it
            // must match the image layout that the device actually sends.
            this.m_FrameWidth = 48;
            this.m_FrameHeight = 32;
            // Two separate HID channels. The touch one carries commands, feature reports, touch
            // packets and wake-up events. The custom one is polled for stream activity and is
            // handed to flash operations.
            this.m_HidTouch = new UsbHid.usbHidCommunication(0, 2, 8, 65, 0);
            this.m_HidCustom = new UsbHid.usbHidCommunication(1, 2, 1531, 65, 0);
            // Wake-up events are hooked only on the touch interface. The Catch handlers re-raise
            // them with this device as the sender, so subscribers never see the HID object.
            this.m_HidTouch.EventStartWakingUp += new EventHandler(this.CatchStartWakingUp);
            this.m_HidTouch.EventStopWakingUp += new EventHandler(this.CatchStopWakingUp);
            // The parameter and flash helpers are created eagerly. m_HidParams stays null until
            // openRandomAccessParameters runs.
            this.m_Parameters = new Parameters();
            this.m_HeadedParameters = new HeadedParameters();
            this.m_Flash = new Flash();
            this.m_DebugInterfaceOpen = false;
            this.DSP_Stopped = false;
            this.chA_X = 0;
            this.chA_Y = 0;
            this.chA_en = false;
            // Each of the four scope channels gets a 64-sample buffer, exposed through the ChA to
            // ChD sample properties.
            this.m_ChA_Samples = new ushort[64];
            this.chB_X = 0;
            this.chB_Y = 0;
            this.chB_en = false;
            this.m_ChB_Samples = new ushort[64];
            this.chC_X = 0;
            this.chC_Y = 0;
            this.chC_en = false;
            this.m_ChC_Samples = new ushort[64];
            this.chD_X = 0;
            this.chD_Y = 0;
            this.chD_en = false;
            this.m_ChD_Samples = new ushort[64];
            // The palm arrays have a fixed 64 entries. The cluster and water queries reject a
            // reported count larger than this.
            this.m_PalmRegions = new PalmRegion_v2[64];
            this.m_PalmClusters = new PalmCluster[64];
            this.m_PalmWaters = new PalmWater[64];
            this.m_AS1623_Limit = false;
            this.m_frameSizeMax = 0;
            this.m_rawDataBufSize = 0;
            this.m_isISPMode = false;
            // Starting with true makes the first ControllerGetTouches call clear temp_Touches
            // before any packet is merged.
            this.GetTouchesComplete = true;
            // temp_Touches is the staging container for multi-packet frames. Its contents carry
            // over between calls until a frame completes or is dropped.
            this.temp_Touches = new TouchesContainer(this.m_nTouchesMax);
            this.m_receivedTouchCount = 0;
            this.m_GotTouchReportFirstPacket = false;
        }

        /// <summary>
        /// Disposes the owned HID, parameter and flash objects and drops the buffer references.
        /// Palm water data is not touched here.
        /// </summary>
        private void ReleaseResources()
        {
            if (this.m_HidTouch != null)
            {
                this.m_HidTouch.Dispose();
            }

            if (this.m_HidCustom != null)
            {
                this.m_HidCustom.Dispose();
            }

            // m_HidParams is null unless openRandomAccessParameters was called, so the null check
            // covers the common case where it was never opened.
            if (this.m_HidParams != null)
            {
                this.m_HidParams.Dispose();
            }

            if (this.m_Parameters != null)
            {
                this.m_Parameters.Dispose();
            }

            if (this.m_Flash != null)
            {
                this.m_Flash.Dispose();
            }

            // Dropping these array references lets the garbage collector reclaim them. Any later
            // call that reads them after disposal finds null.
            if (this.m_inBuffer != null)
            {
                this.m_inBuffer = null;
            }

            if (this.m_Image != null)
            {
                this.m_Image = null;
            }

            if (this.m_ChA_Samples != null)
            {
                this.m_ChA_Samples = null;
            }

            if (this.m_ChB_Samples != null)
            {
                this.m_ChB_Samples = null;
            }

            if (this.m_ChC_Samples != null)
            {
                this.m_ChC_Samples = null;
            }

            if (this.m_ChD_Samples != null)
            {
                this.m_ChD_Samples = null;
            }

            // Only a non-empty parameter array is dropped, and an empty array reference is left in
            // place. clearParameters uses the same condition.
            if (this.m_RandomAccessParameters != null && this.m_RandomAccessParameters.Length > 0)
            {
                this.m_RandomAccessParameters = null;
            }

            if (this.m_PalmRegions != null)
            {
                this.m_PalmRegions = null;
            }

            if (this.m_PalmClusters != null)
            {
                this.m_PalmClusters = null;
            }
        }

        #region currentImgSrc

        /// <summary>
        /// Starts at 0. OperateFlashPreSetting sends source 0 to the device without changing this
        /// field, and OperateFlashPostSetting does not send it again.
        /// </summary>
        private ushort m_currentImgSrc;

        public ushort currentImgSrc
        {
            get
            {
                return this.m_currentImgSrc;
            }
            set
            {
                this.m_currentImgSrc = value;
            }
        }

        #endregion

        #region FW_MoreInfo

        private string m_FW_MoreInfo;

        public string FW_MoreInfo
        {
            get
            {
                return this.m_FW_MoreInfo;
            }
            set
            {
                this.m_FW_MoreInfo = value;
            }
        }

        #endregion

        #region nTouchesMax

        /// <summary>
        /// The containers are sized from this value once, in the constructor, and the setter does
        /// not resize them. CopyTouchContainer, InitializeTouchContainer and ControllerGetTouches
        /// loop up to whatever value it holds at the time of the call.
        /// </summary>
        private byte m_nTouchesMax;

        public byte nTouchesMax
        {
            get
            {
                return this.m_nTouchesMax;
            }
            set
            {
                this.m_nTouchesMax = value;
            }
        }

        #endregion

        #region hwSignature

        private byte[] m_hwSignature;

        public byte[] hwSignature
        {
            get
            {
                return this.m_hwSignature;
            }
            set
            {
                this.m_hwSignature = value;
            }
        }

        #endregion

        #region serialNo

        private uint m_serialNo;

        public uint serialNo
        {
            get
            {
                return this.m_serialNo;
            }
            set
            {
                this.m_serialNo = value;
            }
        }

        #endregion

        #region hardwareId

        private uint m_hardwareId;

        public uint hardwareId
        {
            get
            {
                return this.m_hardwareId;
            }
            set
            {
                this.m_hardwareId = value;
            }
        }

        #endregion

        #region firmwareId

        /// <summary>
        /// Packed identity filled during readDeviceID. The top byte becomes AlgoVersion, the fifth
        /// hex digit chooses the type letter, the low 12 bits become SVNRevision, and the upper 16
        /// bits choose the command code in initCmdStruct.
        /// </summary>
        private uint m_firmwareId;

        public uint firmwareId
        {
            get
            {
                return this.m_firmwareId;
            }
            set
            {
                this.m_firmwareId = value;
            }
        }

        #endregion

        #region revisionId

        private ushort m_revisionId;

        public ushort revisionId
        {
            get
            {
                return this.m_revisionId;
            }
            set
            {
                this.m_revisionId = value;
            }
        }

        #endregion

        #region build_no

        private ushort m_build_no;

        public ushort build_no
        {
            get
            {
                return this.m_build_no;
            }
            set
            {
                this.m_build_no = value;
            }
        }

        #endregion

        #region ControllerType

        /// <summary>
        /// A single letter set by readDeviceID: R, T, S, U or X. Every check uses string equality,
        /// so before readDeviceID the null value matches no branch and ControllerGetTouches returns
        /// false.
        /// </summary>
        private string m_ControllerType;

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

        #endregion

        #region FWVersion

        /// <summary>
        /// Set by readDeviceID from the first four hex digits of firmwareId as "a.b.cd". For
        /// example, 0x12342ABC gives "1.2.34".
        /// </summary>
        private string m_FWVersion;

        public string FWVersion
        {
            get
            {
                return this.m_FWVersion;
            }
            set
            {
                this.m_FWVersion = value;
            }
        }

        #endregion

        #region SVNRevision

        /// <summary>
        /// The low 12 bits of firmwareId, so the range is 0 to 4095. Revision 776 is the threshold
        /// that changes the reply delays and enables the water query.
        /// </summary>
        private ushort m_SVNRevision;

        public ushort SVNRevision
        {
            get
            {
                return this.m_SVNRevision;
            }
            set
            {
                this.m_SVNRevision = value;
            }
        }

        #endregion

        #region SVNFwLocalModif

        private byte m_SVNFwLocalModif;

        public byte SVNFwLocalModif
        {
            get
            {
                return this.m_SVNFwLocalModif;
            }
            set
            {
                this.m_SVNFwLocalModif = value;
            }
        }

        #endregion

        #region NTouchPerReport
        /// <summary>
        /// Stored as uint but exposed as byte, so the getter returns only the low byte. The setter
        /// accepts a byte, so any value written through it always fits.
        /// </summary>
        private uint m_NTouchPerReport;

        public byte NTouchPerReport
        {
            get
            {
                return (byte)this.m_NTouchPerReport;
            }
            set
            {
                this.m_NTouchPerReport = value;
            }
        }

        #endregion

        #region SVNAlgoRevision

        private ushort m_SVNAlgoRevision;

        public ushort SVNAlgoRevision
        {
            get
            {
                return this.m_SVNAlgoRevision;
            }
            set
            {
                this.m_SVNAlgoRevision = value;
            }
        }

        #endregion

        #region SVNAlgoLocalModif

        private byte m_SVNAlgoLocalModif;

        public byte SVNAlgoLocalModif
        {
            get
            {
                return this.m_SVNAlgoLocalModif;
            }
            set
            {
                this.m_SVNAlgoLocalModif = value;
            }
        }

        #endregion

        #region ICSerialNumber

        private string m_ICSerialNumber;

        public string ICSerialNumber
        {
            get
            {
                return this.m_ICSerialNumber;
            }
            set
            {
                this.m_ICSerialNumber = value;
            }
        }

        #endregion

        #region isTC256A

        private bool m_isTC256A;

        public bool isTC256A
        {
            get
            {
                return this.m_isTC256A;
            }
            set
            {
                this.m_isTC256A = value;
            }
        }

        #endregion

        #region IsISPMode
        private bool m_isISPMode;

        public bool IsISPMode
        {
            get
            {
                return this.m_isISPMode;
            }
            set
            {
                this.m_isISPMode = value;
            }
        }

        #endregion

        #region AlgoVersion

        /// <summary>
        /// The top byte of firmwareId. Values 37 and 35 switch the device to protocol 2 in
        /// readDeviceID.
        /// </summary>
        private byte m_AlgoVersion;

        public byte AlgoVersion
        {
            get
            {
                return this.m_AlgoVersion;
            }
            set
            {
                this.m_AlgoVersion = value;
            }
        }

        #endregion

        #region ProtocolVersion

        /// <summary>
        /// Stays 0 until readDeviceID runs. With 0, the debug-stream start and stop, which need 1,
        /// and the palm queries, which need 2, do nothing.
        /// </summary>
        private byte m_ProtocolVersion;

        public byte ProtocolVersion
        {
            get
            {
                return this.m_ProtocolVersion;
            }
            set
            {
                this.m_ProtocolVersion = value;
            }
        }

        public int m_RebootDevice;
        public int RebootDevice
        {
            get
            {
                return this.m_RebootDevice;
            }
            set
            {
                this.m_RebootDevice = value;
            }
        }

        public string m_BoardType;
        public string BoardType
        {
            get
            {
                return this.m_BoardType;
            }
            set
            {
                this.m_BoardType = value;
            }
        }

        #endregion

        #region FrameWidth

        /// <summary>
        /// Used as the row stride in ControllerGetZ, where index = y * FrameWidth + x.
        /// </summary>
        private ushort m_FrameWidth;

        public ushort FrameWidth
        {
            get
            {
                return this.m_FrameWidth;
            }
            set
            {
                this.m_FrameWidth = value;
            }
        }

        #endregion

        #region FrameHeight

        private ushort m_FrameHeight;

        public ushort FrameHeight
        {
            get
            {
                return this.m_FrameHeight;
            }
            set
            {
                this.m_FrameHeight = value;
            }
        }

        #endregion

        #region FirstCS

        private ushort m_FirstCS;

        public ushort FirstCS
        {
            get
            {
                return this.m_FirstCS;
            }
            set
            {
                this.m_FirstCS = value;
            }
        }

        #endregion

        #region FirstCD

        private ushort m_FirstCD;

        public ushort FirstCD
        {
            get
            {
                return this.m_FirstCD;
            }
            set
            {
                this.m_FirstCD = value;
            }
        }

        #endregion

        #region LastCS

        private ushort m_LastCS;

        public ushort LastCS
        {
            get
            {
                return this.m_LastCS;
            }
            set
            {
                this.m_LastCS = value;
            }
        }

        #endregion

        #region LastCD

        private ushort m_LastCD;

        public ushort LastCD
        {
            get
            {
                return this.m_LastCD;
            }
            set
            {
                this.m_LastCD = value;
            }
        }

        #endregion

        #region USB_DBG_CFG

        private ushort m_USB_DBG_CFG;

        public ushort USB_DBG_CFG
        {
            get
            {
                return this.m_USB_DBG_CFG;
            }
            set
            {
                this.m_USB_DBG_CFG = value;
            }
        }

        #endregion

        #region Image

        /// <summary>
        /// The latest image as row-major 16-bit values. Both ControllerGetImg overloads and
        /// ControllerGetZ read it, and ReleaseResources sets it to null.
        /// </summary>
        private ushort[] m_Image;
        #endregion
        public int m_frameSizeMax=0; 

        public int m_rawDataBufSize=0;

        #region chA_X

        private ushort m_chA_X;

        public ushort chA_X
        {
            get
            {
                return this.m_chA_X;
            }
            set
            {
                this.m_chA_X = value;
            }
        }

        #endregion

        #region chA_Y

        private ushort m_chA_Y;

        public ushort chA_Y
        {
            get
            {
                return this.m_chA_Y;
            }
            set
            {
                this.m_chA_Y = value;
            }
        }

        #endregion

        #region chA_en

        private bool m_chA_en;

        public bool chA_en
        {
            get
            {
                return this.m_chA_en;
            }
            set
            {
                this.m_chA_en = value;
            }
        }

        #endregion

        #region chB_X

        private ushort m_chB_X;

        public ushort chB_X
        {
            get
            {
                return this.m_chB_X;
            }
            set
            {
                this.m_chB_X = value;
            }
        }

        #endregion

        #region chB_Y

        private ushort m_chB_Y;

        public ushort chB_Y
        {
            get
            {
                return this.m_chB_Y;
            }
            set
            {
                this.m_chB_Y = value;
            }
        }

        #endregion

        #region chB_en

        private bool m_chB_en;

        public bool chB_en
        {
            get
            {
                return this.m_chB_en;
            }
            set
            {
                this.m_chB_en = value;
            }
        }

        #endregion

        #region chC_X

        private ushort m_chC_X;

        public ushort chC_X
        {
            get
            {
                return this.m_chC_X;
            }
            set
            {
                this.m_chC_X = value;
            }
        }

        #endregion

        #region chC_Y

        private ushort m_chC_Y;

        public ushort chC_Y
        {
            get
            {
                return this.m_chC_Y;
            }
            set
            {
                this.m_chC_Y = value;
            }
        }

        #endregion

        #region chC_en

        private bool m_chC_en;

        public bool chC_en
        {
            get
            {
                return this.m_chC_en;
            }
            set
            {
                this.m_chC_en = value;
            }
        }

        #endregion

        #region chD_X

        private ushort m_chD_X;

        public ushort chD_X
        {
            get
            {
                return this.m_chD_X;
            }
            set
            {
                this.m_chD_X = value;
            }
        }

        #endregion

        #region chD_Y

        private ushort m_chD_Y;

        public ushort chD_Y
        {
            get
            {
                return this.m_chD_Y;
            }
            set
            {
                this.m_chD_Y = value;
            }
        }

        #endregion

        #region chD_en

        private bool m_chD_en;

        public bool chD_en
        {
            get
            {
                return this.m_chD_en;
            }
            set
            {
                this.m_chD_en = value;
            }
        }

        #endregion

        #region Scope1stSampleIdx

        private ushort m_Scope1stSampleIdx;

        public ushort Scope1stSampleIdx
        {
            get
            {
                return this.m_Scope1stSampleIdx;
            }
        }

        #endregion

        #region ScopeSampleNb

        private ushort m_ScopeSampleNb;

        public ushort ScopeSampleNb
        {
            get
            {
                return this.m_ScopeSampleNb;
            }
        }

        #endregion

        #region ChA_Samples

        private ushort[] m_ChA_Samples;

        /// <summary>
        /// Returns the array itself, not a copy, so callers see later writes to it and share it
        /// with this object.
        /// </summary>
        public ushort[] ChA_Samples => this.m_ChA_Samples;

        #endregion

        #region ChB_Samples

        private ushort[] m_ChB_Samples;

        public ushort[] ChB_Samples => this.m_ChB_Samples;

        #endregion

        #region ChC_Samples

        private ushort[] m_ChC_Samples;

        public ushort[] ChC_Samples => this.m_ChC_Samples;
        #endregion

        #region ChD_Samples

        private ushort[] m_ChD_Samples;

        public ushort[] ChD_Samples => this.m_ChD_Samples;

        #endregion

        /// <summary>
        /// Filled by ControllerGetRegions. Entries after the last one written keep the cleared ID
        /// 0, State 0 and IsValid false from that call.
        /// </summary>
        public PalmRegion_v2[] m_PalmRegions;

        public ushort m_PalmTxCounter;

        /// <summary>
        /// Filled by ControllerGetClusters. Entries after the last one written keep ID 0 and State
        /// 0, but their corner coordinates keep older values.
        /// </summary>
        public PalmCluster[] m_PalmClusters;

        /// <summary>
        /// Filled by ControllerGetWaters, with the same layout and clearing as the cluster array.
        /// ReleaseResources leaves this reference alone.
        /// </summary>
        public PalmWater[] m_PalmWaters;
        public RandomAccessParameter[] m_RandomAccessParameters;

        public RandomAccessParameter[] RandomAccessParameters
        {
            get
            {
                return this.m_RandomAccessParameters;
            }
            set
            {
                this.m_RandomAccessParameters = value;
            }
        }

        #region DebugInterfaceOpen

        /// <summary>
        /// Tracks whether the device's debug stream is believed open. For types other than "S",
        /// start proceeds only while it is false and stop only while it is true, so a wrong value
        /// blocks the matching call.
        /// </summary>
        public bool m_DebugInterfaceOpen;

        public bool DebugInterfaceOpen
        {
            get
            {
                return this.m_DebugInterfaceOpen;
            }
            set
            {
                this.m_DebugInterfaceOpen = value;
            }
        }

        #endregion

        #region ImagePolling

        /// <summary>
        /// Set together with ProtocolVersion in readDeviceID: true for protocol 2 and false for
        /// protocol 1.
        /// </summary>
        private bool m_ImagePolling;

        public bool ImagePolling
        {
            get
            {
                return this.m_ImagePolling;
            }
            set
            {
                this.m_ImagePolling = value;
            }
        }

        #endregion

        #region GetTouchesComplete

        /// <summary>
        /// True between frames and false while a multi-packet frame is partly assembled.
        /// ControllerGetTouches returns true and raises EventNewTouch only while it is true.
        /// </summary>
        private bool m_GetTouchesComplete;

        public bool GetTouchesComplete
        {
            get
            {
                return this.m_GetTouchesComplete;
            }
            set
            {
                this.m_GetTouchesComplete = value;
            }
        }

        #endregion

        public TouchesContainer temp_Touches;

        #region DeviceBootReady

        public bool m_DeviceBootReady;

        public bool DeviceBootReady
        {
            get
            {
                return this.m_DeviceBootReady;
            }
            set
            {
                this.m_DeviceBootReady = value;
            }
        }

        #endregion

        #region TempTimeStamp

        /// <summary>
        /// Timestamp of the frame being assembled. Every touch merged into temp_Touches gets it as
        /// its t value, and a packet carrying a different timestamp restarts the frame.
        /// </summary>
        private ushort m_TempTimeStamp;

        public ushort TempTimeStamp
        {
            get
            {
                return this.m_TempTimeStamp;
            }
            set
            {
                this.m_TempTimeStamp = value;
            }
        }

        #endregion

        #region GotTouchReportFirstPacket

        /// <summary>
        /// Set once a packet with a nonzero touch count starts a frame that needs more packets.
        /// Follow-up packets with a zero count are accepted only while it is set.
        /// </summary>
        private bool m_GotTouchReportFirstPacket;

        public bool GotTouchReportFirstPacket
        {
            get
            {
                return this.m_GotTouchReportFirstPacket;
            }
            set
            {
                this.m_GotTouchReportFirstPacket = value;
            }
        }

        #endregion

        public int m_RandomAccessWrong=0;

        public int RandomAccessWrong
        {
            get
            {
                return this.m_RandomAccessWrong;
            }
            set
            {
                this.m_RandomAccessWrong = value;
            }
        }

        public TouchesContainer m_TouchesContainer;

        public bool Status_SoftReset;
        public bool Status_ParameterMode;
        public bool Status_FlashMode;
        public bool Status_UpdateFW;
        public bool Status_UpdatePFlash;
        public bool Status_UpdateRefImg;
        public bool Status_RetrievePFlash;
        public bool Status_RetrieveRefImg;
        public bool Status_AlgoEnable;
        public bool Status_CalibrationFull;
        public bool Status_CalibrationAuto;
        public bool Status_TouchesDetected;
        public bool Status_PopLocalMin;
        public bool Status_PopRegion;
        public bool Status_PopFinish;
        public int Status_N_localmin;
        public byte Status_ResetCounter;
        public ushort Status_ImgSource;
        public bool Status_SetTestCommandReady;
        public bool Status_PowerOnPalmNotReady;
        public bool Status_PowerOnPalmFinish;
        public bool Status_PowerOnPalmProcessing;
        public bool Status_PowerOnPalmByPass;

        #region Status_Execution_Button_Lock

        public bool m_Status_Execution_Button_Lock;

        public bool Status_Execution_Button_Lock
        {
            get
            {
                return this.m_Status_Execution_Button_Lock;
            }
            set
            {
                this.m_Status_Execution_Button_Lock = value;
            }
        }

        #endregion

        #region Command_XMLS_ID1

        public int m_Command_XMLS_ID1;

        public int Command_XMLS_ID1
        {
            get
            {
                return this.m_Command_XMLS_ID1;
            }
            set
            {
                this.m_Command_XMLS_ID1 = value;
            }
        }

        #endregion

        #region Command_XMLS_ID2

        public int m_Command_XMLS_ID2;

        public int Command_XMLS_ID2
        {
            get
            {
                return this.m_Command_XMLS_ID2;
            }
            set
            {
                this.m_Command_XMLS_ID2 = value;
            }
        }

        #endregion

        #region Command_Phy_Frmbuf_W

        public int m_Command_Phy_Frmbuf_W;

        public int Command_Phy_Frmbuf_W
        {
            get
            {
                return this.m_Command_Phy_Frmbuf_W;
            }
            set
            {
                this.m_Command_Phy_Frmbuf_W = value;
            }
        }

        #endregion

        #region Command_Phy_Frmbuf_H

        public int m_Command_Phy_Frmbuf_H;

        public int Command_Phy_Frmbuf_H
        {
            get
            {
                return this.m_Command_Phy_Frmbuf_H;
            }
            set
            {
                this.m_Command_Phy_Frmbuf_H = value;
            }
        }

        #endregion

        #region Command_Phy_X0

        public int m_Command_Phy_X0;

        public int Command_Phy_X0
        {
            get
            {
                return this.m_Command_Phy_X0;
            }
            set
            {
                this.m_Command_Phy_X0 = value;
            }
        }

        #endregion

        #region Command_Phy_X1

        public int m_Command_Phy_X1;

        public int Command_Phy_X1
        {
            get
            {
                return this.m_Command_Phy_X1;
            }
            set
            {
                this.m_Command_Phy_X1 = value;
            }
        }

        #endregion

        #region Command_Phy_Y0

        public int m_Command_Phy_Y0;

        public int Command_Phy_Y0
        {
            get
            {
                return this.m_Command_Phy_Y0;
            }
            set
            {
                this.m_Command_Phy_Y0 = value;
            }
        }

        #endregion

        #region Command_Phy_Y1

        public int m_Command_Phy_Y1;

        public int Command_Phy_Y1
        {
            get
            {
                return this.m_Command_Phy_Y1;
            }
            set
            {
                this.m_Command_Phy_Y1 = value;
            }
        }

        #endregion

        #region Command_CTS_CFG

        public int m_Command_CTS_CFG;

        public int Command_CTS_CFG
        {
            get
            {
                return this.m_Command_CTS_CFG;
            }
            set
            {
                this.m_Command_CTS_CFG = value;
            }
        }

        #endregion

        #region Command_LCD_W_mm_x10

        public int m_Command_LCD_W_mm_x10;

        public int Command_LCD_W_mm_x10
        {
            get
            {
                return this.m_Command_LCD_W_mm_x10;
            }
            set
            {
                this.m_Command_LCD_W_mm_x10 = value;
            }
        }

        #endregion

        #region Command_LCD_H_mm_x10

        public int m_Command_LCD_H_mm_x10;

        public int Command_LCD_H_mm_x10
        {
            get
            {
                return this.m_Command_LCD_H_mm_x10;
            }
            set
            {
                this.m_Command_LCD_H_mm_x10 = value;
            }
        }

        #endregion

        #region Command_AUTOCAL_GEN_CFG

        public int m_Command_AUTOCAL_GEN_CFG;

        public int Command_AUTOCAL_GEN_CFG
        {
            get
            {
                return this.m_Command_AUTOCAL_GEN_CFG;
            }
            set
            {
                this.m_Command_AUTOCAL_GEN_CFG = value;
            }
        }

        #endregion

        #region Command_CAL_NFRAMES

        public int m_Command_CAL_NFRAMES;

        public int Command_CAL_NFRAMES
        {
            get
            {
                return this.m_Command_CAL_NFRAMES;
            }
            set
            {
                this.m_Command_CAL_NFRAMES = value;
            }
        }

        #endregion

        #region Command_THRESHOLD

        public int m_Command_THRESHOLD;

        public int Command_THRESHOLD
        {
            get
            {
                return this.m_Command_THRESHOLD;
            }
            set
            {
                this.m_Command_THRESHOLD = value;
            }
        }

        #endregion

        /// <summary>
        /// The touch interface carries commands, feature reports, touch packets and wake-up events.
        /// Most methods check isDeviceAttached on it before talking to the device.
        /// </summary>
        public UsbHid.usbHidCommunication m_HidTouch;

        /// <summary>
        /// The custom interface runs the streaming thread. Its activity flag is polled during the
        /// debug-stream start and stop, and it is passed to flash operations.
        /// </summary>
        public UsbHid.usbHidCommunication m_HidCustom;

        /// <summary>
        /// Null until openRandomAccessParameters creates it, and disposed in ReleaseResources if
        /// present.
        /// </summary>
        public UsbHid.usbHidCommunication m_HidParams;

        public Flash m_Flash;

        public Parameters m_Parameters;

        public HeadedParameters m_HeadedParameters;

        public FullScreen m_FullScreen;
        #region SupportCommandSpeedup
        public bool m_SupportCommandSpeedup;

        public bool SupportCommandSpeedup
        {
            get
            {
                return this.m_SupportCommandSpeedup;
            }
            set
            {
                this.m_SupportCommandSpeedup = value;
            }
        }
        #endregion


        /// <summary>
        /// Builds a display string from the hex form of firmwareId. The fifth hex digit picks the
        /// type letter, ISP mode overrides it with "I", and the low 12 bits are the revision. For
        /// example, 0x12342ABC gives "S1.234 (r2748)". If firmwareId is 0, the result is an empty
        /// string.
        /// </summary>
        public string get_fwIdString()
        {
            string result = "";
            // A zero ID gives an empty string, and no type letter or ISP prefix appears.
            if (this.firmwareId != 0)
            {
                // X8 pads to eight digits, so the fixed indices 0 to 4 are valid for any value.
                // For example, 0x42ABC becomes 00042ABC, and its fifth digit is 2.
                string idHex = this.firmwareId.ToString("X8");
                char typeDigit = idHex[4];
                if (typeDigit == '1')
                {
                    result = "T";
                }
                else if (typeDigit == '2')
                {
                    result = "S";
                }
                else if (typeDigit == '3')
                {
                    result = "U";
                }
                else if (typeDigit == '8')
                {
                    result = "S";
                }
                else
                {
                    result = "X";
                }

                // This overrides the type letter after it is chosen. Unlike readDeviceID, this
                // method has no R case for FFFF in the upper half; such IDs also take their letter
                // from the fifth digit.
                if (this.IsISPMode)
                {
                    result = "I";
                }

                // For 0x12342ABC these lines append 1, .2, .3 and 4 to S, which gives S1.2.34
                // before the revision suffix.
                result = result + idHex[0];
                result = result + "." + idHex[1];
                result = result + "." + idHex[2];
                result = result + idHex[3];
                // Masking with 4095 keeps the low 12 bits. 0x12342ABC gives 0xABC, which is 2748,
                // the same value readDeviceID stores in SVNRevision.
                uint revision = this.firmwareId & 4095u;
                result = result + " (r" + revision.ToString() + ")";
            }

            return result;
        }

        /// <summary>
        /// Stops the custom interface's thread. openThread restarts it with enableStreaming, which
        /// ControllerStartDebugInterface also calls when the thread is not running.
        /// </summary>
        public void closeThread()
        {
            if (this.m_HidCustom != null)
            {
                this.m_HidCustom.AbordThread();
            }
        }

        public void openThread()
        {
            if (this.m_HidCustom != null)
            {
                this.m_HidCustom.enableStreaming();
            }
        }

        /// <summary>
        /// Hands the operation to m_Flash together with both interfaces and the current type
        /// string. That string is null until readDeviceID has run.
        /// </summary>
        public int PFlashOperation(SetupConfigOpCode p_Operation)
        {
            int result;
            result = this.m_Flash.PFlashOperation(p_Operation, this.m_HidCustom, this.m_HidTouch, this.m_ControllerType);
            return result;
        }

        /// <summary>
        /// Copies only the first nTouchesMax slots; both containers must hold at least that many.
        /// </summary>
        private void CopyTouchContainer(TouchesContainer Dst, TouchesContainer Src)
        {
            // Copies field by field, including the raw xu and yu words, so Dst keeps its own slot
            // objects rather than sharing Src's.
            for (int i = 0; i < this.m_nTouchesMax; i++)
            {
                Dst.touches[i].ID = Src.touches[i].ID;
                Dst.touches[i].x = Src.touches[i].x;
                Dst.touches[i].y = Src.touches[i].y;
                Dst.touches[i].xu = Src.touches[i].xu;
                Dst.touches[i].yu = Src.touches[i].yu;
                Dst.touches[i].z = Src.touches[i].z;
                Dst.touches[i].t = Src.touches[i].t;
                Dst.touches[i].tipsw = Src.touches[i].tipsw;
            }

            // The frame-level fields are copied as well, so Dst gets Src's timestamp, announced
            // total and slot count.
            Dst.TimeStamp = Src.TimeStamp;
            Dst.nTotal = Src.nTotal;
            Dst.nMax = Src.nMax;
        }

        /// <summary>
        /// Clears every slot up to the current nTouchesMax and sets nMax to that value.
        /// ControllerGetTouches calls it when a new frame starts or a frame with a changed
        /// timestamp is dropped.
        /// </summary>
        private void InitializeTouchContainer(TouchesContainer TargetTouchContiner)
        {
            for (int i = 0; i < this.m_nTouchesMax; i++)
            {
                TargetTouchContiner.touches[i].ID = 0;
                TargetTouchContiner.touches[i].x = 0f;
                TargetTouchContiner.touches[i].y = 0f;
                TargetTouchContiner.touches[i].xu = 0;
                TargetTouchContiner.touches[i].yu = 0;
                TargetTouchContiner.touches[i].z = 0;
                TargetTouchContiner.touches[i].t = 0;
                TargetTouchContiner.touches[i].tipsw = false;
            }

            TargetTouchContiner.TimeStamp = 0;
            TargetTouchContiner.nTotal = 0;
            TargetTouchContiner.nMax = this.nTouchesMax;
        }

        /// <summary>
        /// For type "S" the stream is toggled with command 5 and the image source is selected with
        /// command 16. Only the low byte of currentImgSrc is sent, and a 100 ms gap follows each
        /// command.
        /// </summary>
        public void ControllerStartDebugInterface_WD()
        {
            // Nothing is sent and the flag is left as it is when the touch interface has no device
            // attached.
            if (!this.m_HidTouch.isDeviceAttached())
            {
                return;
            }

            if (this.ControllerType == "S")
            {
                // The flag is set before either command goes out, and nothing here checks whether
                // the commands reached the device.
                this.m_DebugInterfaceOpen = true;
                this.ControllerSendCommand(this.m_HidTouch, 5, 1);
                Thread.Sleep(100);
                // The cast keeps only the low byte. For example, a source of 0x0103 sends 3.
                this.ControllerSendCommand(this.m_HidTouch, 16, (byte)this.currentImgSrc);
                Thread.Sleep(100);
            }
            else
            {
                this.ControllerStartDebugInterface();
            }
        }

        /// <summary>
        /// The stop counterpart for type "S": it wakes the device, then sends command 5 with value
        /// 0. Other types go to ControllerStopDebugInterface.
        /// </summary>
        public void ControllerStopDebugInterface_WD()
        {
            if (!this.m_HidTouch.isDeviceAttached())
            {
                return;
            }

            if (this.ControllerType == "S")
            {
                // If the device cannot be woken, the flag stays set, so the state remains
                // consistent with the device.
                if (!this.m_HidTouch.WakeUp_Device())
                {
                    return;
                }

                this.m_DebugInterfaceOpen = false;
                // The flag is cleared before the command is sent, once wake-up has succeeded.
                this.ControllerSendCommand(this.m_HidTouch, 5, 0);
                Thread.Sleep(100);
            }
            else
            {
                this.ControllerStopDebugInterface();
            }
        }

        /// <summary>
        /// Subscriber list updated with a compare-and-swap retry loop, so concurrent add and remove
        /// calls cannot lose a handler.
        /// </summary>
        public event EventHandler EventProcessData;

        protected void raise_EventProcessData(object sender, EventArgs e)
        {
            // The handler is copied to a local first, so one removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler eventHandler = this.EventProcessData;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        /// <summary>
        /// Prepares for flash operations: stops the debug stream, sets the image source to 0, then
        /// sends command 1 with 255. The 20 ms gaps space out the commands. Call
        /// OperateFlashPostSetting afterwards to restore streaming.
        /// </summary>
        public void OperateFlashPreSetting()
        {
            this.ControllerSendCommand(this.m_HidTouch, 5, 0);
            Thread.Sleep(20);
            this.ControllerSendCommand(this.m_HidTouch, 16, 0);
            Thread.Sleep(20);
            this.ControllerSendCommand(this.m_HidTouch, 1, 255);
            Thread.Sleep(20);
        }

        /// <summary>
        /// Reopens the stream with command 5 and value 1, then sends command 0 with 255. Neither
        /// this method nor OperateFlashPreSetting updates m_DebugInterfaceOpen, and the image
        /// source is not sent again.
        /// </summary>
        public void OperateFlashPostSetting()
        {
            this.ControllerSendCommand(this.m_HidTouch, 5, 1);
            Thread.Sleep(20);
            this.ControllerSendCommand(this.m_HidTouch, 0, 255);
            Thread.Sleep(20);
        }

        public bool DSP_Stopped;

        public event EventHandler EventNewImage;

        protected void raise_EventNewImage(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.EventNewImage;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        /// <summary>
        /// For non-"S" controllers this opens the debug stream on the custom interface. It waits up
        /// to 2 s for activity, pumping the UI message loop so the window stays responsive, then
        /// settles for about 500 ms before marking the interface open. It runs only with protocol 1
        /// and only if the interface is not already open.
        /// </summary>
        public void ControllerStartDebugInterface()
        {
            if (!this.m_HidTouch.isDeviceAttached())
            {
                return;
            }

            // Type "S" is routed to the _WD variant. That variant calls back here only for non-"S"
            // types, so the two never call each other in a loop.
            if (this.ControllerType == "S")
            {
                this.ControllerStartDebugInterface_WD();
                this.m_DebugInterfaceOpen = true;
            }
            else
            {
                // The 2000 ms limit is measured with Environment.TickCount differences. Because
                // int subtraction wraps, the elapsed time stays correct when the counter rolls
                // over.
                int timeout = 2000;
                // The attached check is repeated here along with the open flag and protocol 1.
                // With any other protocol value this branch does nothing.
                if (!this.m_DebugInterfaceOpen && this.m_HidTouch.isDeviceAttached() && this.ProtocolVersion == 1)
                {
                    // The streaming thread must be running so that isActive can report activity
                    // from the custom interface while the loop below waits.
                    if (!this.m_HidCustom.threadRunning)
                    {
                        this.m_HidCustom.enableStreaming();
                    }

                    // Type "T" must be woken first; if wake-up fails, nothing is sent and the
                    // interface stays closed.
                    if (this.ControllerType == "T" && !this.m_HidTouch.WakeUp_Device())
                    {
                        return;
                    }

                    // Listeners hear about the opening before the command goes out, and a 40 ms
                    // gap comes between the event and command 5.
                    this.raise_EventDbgIFOpening(this, EventArgs.Empty);
                    Thread.Sleep(40);
                    this.ControllerSendCommand(this.m_HidTouch, 5, 1);
                    this.m_HidCustom.isActive(true);
                    int start = Environment.TickCount;
                    // The loop polls isActive until it reports true or the timeout passes.
                    // Application.DoEvents keeps processing window messages, so UI event handlers
                    // can run before this method returns.
                    while (!this.m_HidCustom.isActive() && Environment.TickCount - start < timeout)
                    {
                        Application.DoEvents();
                    }

                    // EventDbgIFOpened is raised even on timeout so listeners can close their
                    // progress display; m_DebugInterfaceOpen is still set only on success.
                    if (Environment.TickCount - start >= timeout)
                    {
                        this.raise_EventDbgIFOpened(this, EventArgs.Empty);
                    }
                    else
                    {
                        this.raise_EventDbgIFOpened(this, EventArgs.Empty);
                        // Fifty 10 ms steps give about 500 ms of settling time, still pumping
                        // messages, before the flag is set.
                        for (int i = 0; i < 500; i += 10)
                        {
                            Thread.Sleep(10);
                            Application.DoEvents();
                        }

                        this.m_DebugInterfaceOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the start sequence: sends command 5 with value 0 and waits up to 2 s for the
        /// custom stream to go quiet. On timeout the interface is left marked open.
        /// </summary>
        public void ControllerStopDebugInterface()
        {
            if (!this.m_HidTouch.isDeviceAttached())
            {
                return;
            }

            // Type "S" goes to the _WD variant, and the flag is then cleared here even if that
            // variant returned after a failed wake-up.
            if (this.ControllerType == "S")
            {
                this.ControllerStopDebugInterface_WD();
                this.m_DebugInterfaceOpen = false;
            }
            else if (this.m_DebugInterfaceOpen && this.m_HidTouch.isDeviceAttached() && this.ProtocolVersion == 1)
            {
                this.ControllerSendCommand(this.m_HidTouch, 5, 0);
                this.m_HidCustom.isActive(true);
                int start = Environment.TickCount;
                // Waits while the custom interface still reports activity, up to 2000 ms, pumping
                // window messages as the start sequence does.
                while (this.m_HidCustom.isActive() && Environment.TickCount - start < 2000)
                {
                    Application.DoEvents();
                }

                if (Environment.TickCount - start >= 2000)
                {
                    return;
                }

                // After the stream goes quiet, about 500 ms of settling passes before the flag is
                // cleared.
                for (int i = 0; i < 500; i += 10)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }

                this.m_DebugInterfaceOpen = false;
            }
        }

        public event EventHandler EventStartWakingUp;

        protected void raise_EventStartWakingUp(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.EventStartWakingUp;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        public event EventHandler EventStopWakingUp;

        protected void raise_EventStopWakingUp(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.EventStopWakingUp;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        public event EventHandler EventDbgIFOpening;

        protected void raise_EventDbgIFOpening(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.EventDbgIFOpening;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        public event EventHandler EventDbgIFOpened;

        protected void raise_EventDbgIFOpened(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.EventDbgIFOpened;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        /// <summary>
        /// Re-raises the HID interface's wake-up notice with this device as the sender.
        /// </summary>
        public void CatchStartWakingUp(object Sender, EventArgs e)
        {
            raise_EventStartWakingUp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Re-raises the HID interface's end-of-wake-up notice with this device as the sender.
        /// </summary>
        public void CatchStopWakingUp(object Sender, EventArgs e)
        {
            raise_EventStopWakingUp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fills the header of a DSP command structure. Firmware whose upper 16 bits are at least
        /// 4884 uses command code 241, and older firmware uses 4. The following two 16-bit fields
        /// and the two bytes after them are set to all ones.
        /// </summary>
        public unsafe void initCmdStruct(DspCmdStruct* s)
        {
            // Dividing by 65536 keeps the upper 16 bits of firmwareId. An ID whose upper half is
            // 4883 gets code 4, and 4884 or more gets 241.
            if (this.firmwareId / 65536u >= 4884U)
            {
                s->Code = 241;
            }
            else
            {
                s->Code = 4;
            }

            s->Arg1 = 255;
            s->Arg2 = 255;
            s->Pad0 = -1;
            s->Pad1 = -1;
        }

        /// <summary>
        /// A shortcut that always sends on the touch interface, which is where all the commands in
        /// this class go.
        /// </summary>
        public void ControllerSendCommand(byte cmd, ushort val)
        {
            this.ControllerSendCommand(this.m_HidTouch, cmd, val);
        }
        public event EventHandler EventNewTouch;

        protected void raise_EventNewTouch(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.EventNewTouch;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }

        }

        /// <summary>
        /// Reads one HID touch packet and merges it into temp_Touches; returns true, fills
        /// p_Touches and raises EventNewTouch only when a full frame has been assembled. Only
        /// controller type "S" is handled; every other type returns false without reading.
        /// </summary>
        public unsafe bool ControllerGetTouches(TouchesContainer p_Touches)
        {
            // The pointer stays null unless a packet is read. The shared free at the end relies on
            // that to skip paths that allocated nothing.
            byte* buffer = null;
            ushort offset = 0;
            ushort rawX;
            ushort rawY;
            byte flags;
            ushort timeStamp;
            bool result;
            List<byte> list = null;
            // The output slots are cleared on every call, even when no frame completes. The raw xu
            // and yu words and nTotal are not reset here, so they keep older values until a
            // completed frame overwrites them.
            for (int j = 0; j < this.m_nTouchesMax; j++)
            {
                p_Touches.touches[j].ID = 0;
                p_Touches.touches[j].x = 0f;
                p_Touches.touches[j].y = 0f;
                p_Touches.touches[j].z = 0;
                p_Touches.touches[j].t = 0;
                p_Touches.touches[j].tipsw = false;
            }

            p_Touches.TimeStamp = 0;
            // A previous frame finished, so a new one starts from an empty staging container;
            // while a multi-packet frame is in progress the staged touches are kept.
            if (this.GetTouchesComplete)
            {
                this.InitializeTouchContainer(this.temp_Touches);
            }

            if (this.m_ControllerType == "S")
            {
                // A 62-byte input buffer is read as one self-contained report holding 10 touches
                // of 6 bytes each (flag, ID, X low/high, Y low/high), then a total count.
                if (this.m_HidTouch.getInBufLen() == 62)
                {
                    // Unmanaged memory is allocated for the read. The failed-read path frees it
                    // before returning, and the success path frees it at the shared cleanup below.
                    buffer = (byte*)Marshal.AllocHGlobal(62);
                    if (!this.m_HidTouch.read_bytes(buffer, 62))
                    {
                        Marshal.FreeHGlobal((IntPtr)buffer);
                        return false;
                    }

                    // Skips the report ID byte at offset 0.
                    offset++;
                    // This layout always has 10 slots, whatever NTouchPerReport holds, and writes
                    // p_Touches.touches[k] directly, so the container needs at least 10 slots.
                    for (ushort k = 0; k < 10; k++)
                    {
                        flags = buffer[offset];
                        offset++;
                        // Bit 4 of the flag byte is the tip switch in this 62-byte layout.
                        if ((flags & 16) == 16)
                        {
                            p_Touches.touches[k].tipsw = true;
                        }
                        else
                        {
                            p_Touches.touches[k].tipsw = false;
                        }

                        p_Touches.touches[k].ID = buffer[offset];
                        offset++;
                        rawX = buffer[offset];
                        offset++;
                        // Little-endian: low byte first, then high byte shifted by 8. For example,
                        // bytes 0x00 and 0x40 give 16384.
                        rawX = (ushort)(rawX + (buffer[offset] << 8));
                        offset++;
                        rawY = buffer[offset];
                        offset++;
                        rawY = (ushort)(rawY + (buffer[offset] << 8));
                        offset++;
                        // Coordinates are scaled to 0..1 against 32767; for example a raw X of
                        // 16384 gives about 0.5.
                        p_Touches.touches[k].x = (float)(rawX / 32767.0);
                        p_Touches.touches[k].y = (float)(rawY / 32767.0);
                        p_Touches.touches[k].xu = rawX;
                        p_Touches.touches[k].yu = rawY;
                        p_Touches.touches[k].z = 255;
                    }

                    // After the report ID and 10 slots of 6 bytes, offset is 61, the last byte of
                    // the 62-byte buffer, which holds the total count.
                    p_Touches.nTotal = buffer[offset];
                    offset++;
                }
                else
                {
                    // An empty input buffer ends any frame in progress and resets the multi-packet
                    // state, so the next packet starts a fresh frame.
                    if (this.m_HidTouch.getInBufLen() == 0)
                    {
                        this.GetTouchesComplete = true;
                        this.m_receivedTouchCount = 0;
                        this.GotTouchReportFirstPacket = false;
                        return false;
                    }

                    // A null packet returns false without touching the frame state, so a frame in
                    // progress stays open for the next call.
                    list = this.m_HidTouch.GetTouchPacket();
                    if (list == null)
                    {
                        return false;
                    }

                    offset = 0;
                    // The packet is copied into unmanaged memory; every early return after this
                    // point must free it, or the block leaks.
                    buffer = (byte*)Marshal.AllocHGlobal(list.Count);
                    // The list is copied byte by byte so the same pointer-based parsing can be
                    // used as in the fixed-length path.
                    for (int l = 0; l < list.Count; l++)
                    {
                        buffer[l] = list[l];
                    }

                    byte reportId = buffer[offset];
                    offset++;
                    // Only report ID 1 carries touches; any other report drops the partial frame.
                    if (reportId != 1)
                    {
                        Marshal.FreeHGlobal((IntPtr)buffer);
                        this.GetTouchesComplete = true;
                        this.m_receivedTouchCount = 0;
                        this.GotTouchReportFirstPacket = false;
                        return false;
                    }

                    // The timestamp sits right after the touch slots. With 10 touches per report
                    // and m_NBytesTouch of 5 it is read from bytes 51 and 52, counting the report
                    // ID at byte 0.
                    int timeStampOffset = (int)(this.m_NTouchPerReport * this.m_NBytesTouch);
                    timeStamp = (ushort)(buffer[timeStampOffset + 1] | (buffer[timeStampOffset + 2] << 8));
                    // The timestamp ties the packets of one frame together. A new timestamp while
                    // a frame is still open means a packet was lost, so the partial frame is
                    // discarded and collection restarts with this packet.
                    if (this.GetTouchesComplete)
                    {
                        // A fresh frame takes this packet's timestamp and starts counting slots
                        // from zero.
                        this.TempTimeStamp = timeStamp;
                        this.m_receivedTouchCount = 0;
                        this.GotTouchReportFirstPacket = false;
                    }
                    else if (this.TempTimeStamp != timeStamp)
                    {
                        this.TempTimeStamp = timeStamp;
                        this.GetTouchesComplete = true;
                        this.m_receivedTouchCount = 0;
                        this.InitializeTouchContainer(this.temp_Touches);
                        this.GotTouchReportFirstPacket = false;
                    }

                    // Each slot uses one flag byte and four coordinate bytes, five in all. Empty
                    // slots skip the same four bytes, so offsets stay aligned.
                    for (ushort k2 = 0; k2 < this.NTouchPerReport; k2++)
                    {
                        flags = buffer[offset];
                        offset++;
                        // Bits 3..7 of the flag byte hold a 1-based slot index, from 0 to 31; 0
                        // marks an empty slot.
                        byte touchIndex = (byte)((flags >> 3) & 31);
                        // An index above nTouchesMax would write past the staging array, so the
                        // whole frame is dropped. An index equal to nTouchesMax still passes and
                        // becomes the last slot after the decrement.
                        if (touchIndex > this.m_nTouchesMax)
                        {
                            Marshal.FreeHGlobal((IntPtr)buffer);
                            this.GetTouchesComplete = true;
                            this.m_receivedTouchCount = 0;
                            this.GotTouchReportFirstPacket = false;
                            return false;
                        }

                        if (touchIndex == 0)
                        {
                            // An empty slot still takes 4 coordinate bytes in the packet, so they
                            // are skipped to keep the offsets aligned.
                            offset = (ushort)(offset + 4);
                            continue;
                        }

                        // Turns the 1-based index into an array slot. For example, flags 25,
                        // binary 11001, give index 3 and slot 2, with the tip bit set.
                        touchIndex--;
                        // In this layout bit 0 of the flag byte is the tip switch, unlike bit 4 in
                        // the 62-byte report.
                        if ((flags & 1) == 1)
                        {
                            this.temp_Touches.touches[touchIndex].tipsw = true;
                        }
                        else
                        {
                            this.temp_Touches.touches[touchIndex].tipsw = false;
                        }

                        // The stored ID is rebuilt from the slot position and always equals the
                        // slot number plus 1, so a given slot always carries the same ID.
                        this.temp_Touches.touches[touchIndex].ID = (byte)(touchIndex + 1);
                        rawX = buffer[offset];
                        offset++;
                        // Bit 15 of each coordinate word is masked off, so X and Y stay within
                        // 0..32767 and map to 0..1.
                        rawX = (ushort)(rawX + ((buffer[offset] & 127) << 8));
                        offset++;
                        rawY = buffer[offset];
                        offset++;
                        rawY = (ushort)(rawY + ((buffer[offset] & 127) << 8));
                        offset++;
                        this.temp_Touches.touches[touchIndex].x = (float)(rawX / 32767.0);
                        this.temp_Touches.touches[touchIndex].y = (float)(rawY / 32767.0);
                        this.temp_Touches.touches[touchIndex].xu = rawX;
                        this.temp_Touches.touches[touchIndex].yu = rawY;
                        this.temp_Touches.touches[touchIndex].z = 255;
                        // Every touch in a frame gets the frame's timestamp, because any packet
                        // with a different one restarts the frame above.
                        this.temp_Touches.touches[touchIndex].t = this.TempTimeStamp;
                    }

                    // Steps over the 2-byte timestamp to reach the touch-count byte.
                    offset = (ushort)(offset + 2);
                    // The count grows by a full report's worth of slots, including empty ones. For
                    // example, with an announced total of 13, the first packet gives 10 and the
                    // second gives 20, which reaches 13.
                    this.m_receivedTouchCount = this.m_receivedTouchCount + this.NTouchPerReport;
                    // A nonzero count marks the first packet of a frame and gives the total number
                    // of touches. A zero count marks a follow-up packet, which only counts once a
                    // first packet has been seen.
                    if (buffer[offset] == 0 && this.GotTouchReportFirstPacket)
                    {
                        // The frame is complete once the slots received cover either nTouchesMax
                        // or the announced total; otherwise the method waits for more packets.
                        if (this.nTouchesMax <= this.m_receivedTouchCount)
                        {
                            // A complete frame is copied into the caller's container here. The
                            // counters are reset so the next packet starts a new frame.
                            this.GetTouchesComplete = true;
                            this.CopyTouchContainer(p_Touches, this.temp_Touches);
                            this.m_receivedTouchCount = 0;
                            this.GotTouchReportFirstPacket = false;
                        }
                        else if (this.temp_Touches.nTotal <= this.m_receivedTouchCount)
                        {
                            this.GetTouchesComplete = true;
                            this.CopyTouchContainer(p_Touches, this.temp_Touches);
                            this.m_receivedTouchCount = 0;
                            this.GotTouchReportFirstPacket = false;
                        }
                        else
                        {
                            this.GetTouchesComplete = false;
                        }
                    }
                    else if (buffer[offset] != 0 && !this.GotTouchReportFirstPacket)
                    {
                        // Stores the announced total from the first packet, which later follow-up
                        // packets are checked against.
                        this.temp_Touches.nTotal = buffer[offset];
                        // After a single packet the count is 10. A total of 4 completes at once,
                        // while a total of 13 leaves the frame open and sets the first-packet flag
                        // for the follow-up.
                        if (this.nTouchesMax <= this.m_receivedTouchCount)
                        {
                            this.GetTouchesComplete = true;
                            this.CopyTouchContainer(p_Touches, this.temp_Touches);
                            this.m_receivedTouchCount = 0;
                            this.GotTouchReportFirstPacket = false;
                        }
                        else if (this.temp_Touches.nTotal <= this.m_receivedTouchCount)
                        {
                            this.GetTouchesComplete = true;
                            this.CopyTouchContainer(p_Touches, this.temp_Touches);
                            this.m_receivedTouchCount = 0;
                            this.GotTouchReportFirstPacket = false;
                        }
                        else
                        {
                            this.GetTouchesComplete = false;
                            this.GotTouchReportFirstPacket = true;
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            // Frees the unmanaged block for both the fixed-length and the list-based path. Setting
            // the pointer to null marks it as released.
            if (buffer != null)
            {
                Marshal.FreeHGlobal((IntPtr)buffer);
                buffer = null;
            }

            // Only a completed frame is published; callers see false while packets are still being
            // collected.
            if (this.GetTouchesComplete)
            {
                // The staged frame is published to m_TouchesContainer before EventNewTouch fires,
                // so handlers that read that container see the new frame.
                this.m_TouchesContainer.Assign(this.temp_Touches);
                this.raise_EventNewTouch(this, EventArgs.Empty);
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        public void ControllerGetImg(ushort[] touchImg, bool p_Premium)
        {
            // Without p_Premium the refresh is skipped and the stored image is copied as it is.
            // The full m_Image length is copied, so touchImg must be at least that long or
            // Array.Copy throws.
            if (p_Premium && !this.updateImageData())
            {
                return;
            }

            Array.Copy(this.m_Image, touchImg, this.m_Image.Length);
        }

        /// <summary>
        /// Copies at most the shorter of the two arrays and does nothing if the refresh fails or
        /// the target is null.
        /// </summary>
        public void ControllerGetImg(ushort[] touchImg)
        {
            if (this.updateImageData())
            {
                if (touchImg != null)
                {
                    Array.Copy(this.m_Image, touchImg, Math.Min(this.m_Image.Length, touchImg.Length));
                }
            }
        }

        /// <summary>
        /// Looks up one pixel of the last image with row-major indexing, y * FrameWidth + x. For
        /// example, with width 48, point (3, 2) is index 99. The index is cast to 16 bits before
        /// the bounds check.
        /// </summary>
        public bool ControllerGetZ(ushort p_X, ushort p_Y, ref ushort p_Z)
        {
            ushort index = (ushort)(p_Y * this.m_FrameWidth + p_X);
            bool result;
            if (index >= this.m_Image.Length)
            {
                result = false;
            }
            else
            {
                // p_Z is written only on success; when the method returns false, the caller's
                // value is left unchanged.
                p_Z = this.m_Image[index];
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Queries palm clusters through a feature report whose fifth byte selects the data kind: 7
        /// for clusters, 8 for regions, 9 for waters. The reply echoes that kind either at byte 0
        /// or at byte 1.
        /// </summary>
        public bool ControllerGetClusters()
        {
            // Under any protocol other than 2, nothing is sent and the stored clusters keep their
            // previous contents.
            if (this.m_ProtocolVersion != 2)
            {
                return false;
            }

            // The request is sized from the interface's feature length. Only the first five bytes
            // are set, and the rest stay zero.
            byte[] featureReport = new byte[this.m_HidTouch.getFeatureByteLength()];
            featureReport[0] = 194;
            featureReport[1] = 1;
            featureReport[2] = 159;
            featureReport[3] = 0;
            featureReport[4] = 7;
            if (!this.m_HidTouch.hid_set_feature(featureReport))
            {
                return false;
            }

            // Firmware revisions below 776 get a 6 ms pause before the reply is read; newer ones
            // need only 1 ms.
            if (this.SVNRevision < 776)
            {
                Thread.Sleep(6);
            }
            else
            {
                Thread.Sleep(1);
            }

            bool commandReportReceived = false;
            byte[] report = this.ControllerGetBuffer(ref commandReportReceived);
            if (!commandReportReceived || report.Length == 0)
            {
                return false;
            }

            ushort index = 0;
            // At least two bytes are needed, because the kind marker may sit at byte 1.
            if (report.Length < 2)
            {
                return false;
            }

            // If the marker is at byte 0, the count is at byte 1; if it is at byte 1, the count is
            // at byte 2. For example, a reply whose second byte is 7 and third byte is 3 announces
            // three clusters.
            if (report[index] != 7)
            {
                if (report[1] != 7)
                {
                    return false;
                }

                index = (ushort)(index + 2);
            }
            else
            {
                index++;
            }

            byte count = report[index];
            index++;
            // A count larger than the 64-entry array is rejected rather than truncated.
            if (count > this.m_PalmClusters.Length)
            {
                return false;
            }

            // All 64 entries get ID and State reset before filling, so entries past the new count
            // read as ID 0. Their coordinates are not cleared.
            for (int i = 0; i < this.m_PalmClusters.Length; i++)
            {
                this.m_PalmClusters[i].State = 0;
                this.m_PalmClusters[i].ID = 0;
            }

            // Each cluster takes 10 bytes: ID, state, then C0, R0, C1 and R1 as little-endian
            // words. The loop stops at an ID of 0 or when fewer than 10 bytes remain.
            for (int slot = 0; slot < count && index + 10 <= report.Length; slot++)
            {
                // Each entry needs 10 bytes. With the count at byte 2, data starts at byte 3, so
                // two clusters need a reply of 23 bytes, since 3 + 10 + 10 = 23.
                this.m_PalmClusters[slot].ID = report[index];
                index++;
                if (this.m_PalmClusters[slot].ID == 0)
                {
                    break;
                }

                this.m_PalmClusters[slot].State = report[index];
                index++;
                // Each coordinate is a little-endian word: the byte at index + 1 is the high byte
                // and the byte at index is the low byte.
                this.m_PalmClusters[slot].C0 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmClusters[slot].R0 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmClusters[slot].C1 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmClusters[slot].R1 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
            }

            return true;
        }

        /// <summary>
        /// Queries palm regions with kind 8, using the same request and reply framing as the
        /// cluster query, but with 12-byte entries that include an area word.
        /// </summary>
        public bool ControllerGetRegions()
        {
            if (this.m_ProtocolVersion != 2)
            {
                return false;
            }

            byte[] featureReport = new byte[this.m_HidTouch.getFeatureByteLength()];
            featureReport[0] = 194;
            featureReport[1] = 1;
            featureReport[2] = 159;
            featureReport[3] = 0;
            // Only this fifth byte differs from the cluster and water requests.
            featureReport[4] = 8;
            if (!this.m_HidTouch.hid_set_feature(featureReport))
            {
                return false;
            }

            bool commandReportReceived = false;
            byte[] report = this.ControllerGetBuffer(ref commandReportReceived);
            if (!commandReportReceived || report.Length == 0)
            {
                return false;
            }

            // Here the pause comes after the reply has already been read, unlike in the cluster
            // and water queries.
            if (this.SVNRevision < 776)
            {
                Thread.Sleep(6);
            }
            else
            {
                Thread.Sleep(1);
            }

            ushort index = 0;
            if (report.Length < 2)
            {
                return false;
            }

            // The reply must echo kind 8 at byte 0 or byte 1, or the stored regions are left
            // untouched.
            if (report[index] != 8)
            {
                if (report[1] != 8)
                {
                    return false;
                }

                index = (ushort)(index + 2);
            }
            else
            {
                index++;
            }

            // Unlike clusters and waters, the count is not checked against the 64-entry array.
            byte count = report[index];
            index++;
            // IsValid, State and ID are reset for all 64 entries before the new data is parsed.
            for (int i = 0; i < this.m_PalmRegions.Length; i++)
            {
                this.m_PalmRegions[i].IsValid = false;
                this.m_PalmRegions[i].State = 0;
                this.m_PalmRegions[i].ID = 0;
            }

            // Each region takes 12 bytes: the cluster layout plus a little-endian Area word.
            for (int slot = 0; slot < count && index + 12 <= report.Length; slot++)
            {
                // With the count at byte 1, data starts at byte 2, and three regions need 2 + 36 =
                // 38 bytes. A shorter reply stops early without failing.
                this.m_PalmRegions[slot].ID = report[index];
                index++;
                if (this.m_PalmRegions[slot].ID == 0)
                {
                    break;
                }

                this.m_PalmRegions[slot].State = report[index];
                index++;
                this.m_PalmRegions[slot].C0 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmRegions[slot].R0 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmRegions[slot].C1 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmRegions[slot].R1 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                // Area is the extra fifth word that makes region entries 12 bytes long instead of
                // 10.
                this.m_PalmRegions[slot].Area = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
            }

            return true;
        }

        /// <summary>
        /// Queries palm waters with kind 9. It has the same 10-byte entry layout and count check as
        /// the cluster query, but needs both protocol 2 and revision 776 or later.
        /// </summary>
        public bool ControllerGetWaters()
        {
            if (this.m_ProtocolVersion != 2)
            {
                return false;
            }

            // Water data exists only from firmware revision 776 onward.
            if (this.SVNRevision < 776)
            {
                return false;
            }

            byte[] featureReport = new byte[this.m_HidTouch.getFeatureByteLength()];
            featureReport[0] = 194;
            featureReport[1] = 1;
            featureReport[2] = 159;
            featureReport[3] = 0;
            featureReport[4] = 9;
            if (!this.m_HidTouch.hid_set_feature(featureReport))
            {
                return false;
            }

            // The revision check above means only the shorter 1 ms delay can apply here.
            Thread.Sleep(1);
            bool commandReportReceived = false;
            byte[] report = this.ControllerGetBuffer(ref commandReportReceived);
            if (!commandReportReceived || report.Length == 0)
            {
                return false;
            }

            ushort index = 0;
            if (report.Length < 2)
            {
                return false;
            }

            if (report[index] != 9)
            {
                if (report[1] != 9)
                {
                    return false;
                }

                index = (ushort)(index + 2);
            }
            else
            {
                index++;
            }

            byte count = report[index];
            index++;
            // As with clusters, a count above 64 fails the whole query, and the earlier data stays
            // in place.
            if (count > this.m_PalmWaters.Length)
            {
                return false;
            }

            // ID and State are cleared for every entry, but the coordinates of unused entries keep
            // their older values.
            for (int i = 0; i < this.m_PalmWaters.Length; i++)
            {
                this.m_PalmWaters[i].State = 0;
                this.m_PalmWaters[i].ID = 0;
            }

            for (int slot = 0; slot < count && index + 10 <= report.Length; slot++)
            {
                this.m_PalmWaters[slot].ID = report[index];
                index++;
                if (this.m_PalmWaters[slot].ID == 0)
                {
                    break;
                }

                this.m_PalmWaters[slot].State = report[index];
                index++;
                this.m_PalmWaters[slot].C0 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmWaters[slot].R0 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmWaters[slot].C1 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
                this.m_PalmWaters[slot].R1 = (ushort)((report[index + 1] << 8) + report[index]);
                index = (ushort)(index + 2);
            }

            return true;
        }

        /// <summary>
        /// Reads the identity and derives the controller type, version, revision, algorithm and
        /// protocol version from firmwareId. A first read that returns 0 is retried once. If that
        /// first read took over 2 s, the user is first asked to wake the device by touching the
        /// panel.
        /// </summary>
        public void readDeviceID()
        {
            // The time of the first read is recorded, so a slow failure, which could point to a
            // sleeping device, can be told apart from a quick one.
            int start_t = Environment.TickCount;
            this.readFeatureReport();
            if (this.firmwareId == 0)
            {
                // The message box blocks until OK is pressed, giving time to touch the panel
                // before the single retry below.
                if (Environment.TickCount - start_t > 2000)
                {
                    MessageBox.Show(
                        "The selsatia device could be sleeping. Click OK and wake it up in touching the touch panel. Thank you.",
                        "SelsaTia GUI Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                // Only one retry is made. If it also returns 0, parsing still runs on 0 below.
                this.readFeatureReport();
            }

            // An all-ones ID is treated as no answer and leaves the derived fields unchanged.
            if (this.firmwareId != uint.MaxValue)
            {
                // An ID of 0 after the retry still reaches this point. It gives 00000000, type X,
                // version 0.0.00, revision 0 and algorithm 0, and so protocol 1.
                string idHex = this.firmwareId.ToString("X8");
                // If the upper 16 bits are FFFF, the type is "R"; otherwise it is chosen by the
                // fifth hex digit, and both 2 and 8 map to "S".
                if (idHex.Substring(0, 4).ToUpper() == "FFFF")
                {
                    this.ControllerType = "R";
                }
                else if (idHex.Substring(4, 1).ToUpper() == "1")
                {
                    this.ControllerType = "T";
                }
                else if (idHex.Substring(4, 1).ToUpper() == "2")
                {
                    this.ControllerType = "S";
                }
                else if (idHex.Substring(4, 1).ToUpper() == "3")
                {
                    this.ControllerType = "U";
                }
                else if (idHex.Substring(4, 1).ToUpper() == "8")
                {
                    this.ControllerType = "S";
                }
                else
                {
                    this.ControllerType = "X";
                }

                // Flash keeps its own copy of the type, so the copy is updated every time the type
                // is derived here.
                this.m_Flash.ControllerType = this.ControllerType;
                // Takes the first four hex digits. For 0x12342ABC this gives 1.2.34, type S from
                // digit 2, and revision 2748.
                this.FWVersion = string.Concat(idHex[0], ".", idHex[1], ".", idHex[2], idHex[3]);
                this.SVNRevision = (ushort)(this.firmwareId & 4095u);
                // Shifting right by 24 leaves only the top byte, so AlgoVersion is always in the
                // range 0 to 255.
                this.m_AlgoVersion = (byte)(this.firmwareId >> 24);
                // Algorithm versions 37 and 35, from the top byte, select protocol 2 with image
                // polling. The cluster, region and water queries work only under protocol 2, and
                // the debug-stream start and stop only under protocol 1.
                if (this.m_AlgoVersion == 37 || this.m_AlgoVersion == 35)
                {
                    // Image polling is turned on together with protocol 2 and off with protocol 1,
                    // so the two fields always change together.
                    this.m_ProtocolVersion = 2;
                    this.m_ImagePolling = true;
                }
                else
                {
                    this.m_ProtocolVersion = 1;
                    this.m_ImagePolling = false;
                }
            }
        }

        /// <summary>
        /// Creates the parameter channel only once; a second call keeps the existing one.
        /// </summary>
        public void openRandomAccessParameters()
        {
            if (this.m_HidParams != null)
            {
                return;
            }

            this.m_HidParams = new usbHidCommunication(0, 2, 8, 65, 2);
        }

        /// <summary>
        /// Stops the thread and detaches the device, but keeps the object. A later
        /// openRandomAccessParameters sees a non-null reference and returns without creating a new
        /// channel.
        /// </summary>
        public void closeRandomAccessParameters()
        {
            if (this.m_HidParams != null)
            {
                this.m_HidParams.AbordThread();
                this.m_HidParams.detachUsbDevice();
            }
        }

        /// <summary>
        /// Empties the parameter list if it has entries and drops a non-empty random-access array.
        /// An empty array reference is kept.
        /// </summary>
        public void clearParameters()
        {
            if (!this.m_Parameters.isEmpty())
            {
                this.m_Parameters.clear();
            }

            if (this.RandomAccessParameters != null && this.RandomAccessParameters.Length > 0)
            {
                this.RandomAccessParameters = null;
            }
        }

        /// <summary>
        /// Reads pages 24 to 31 between unlock and lock. It returns false if any of the three steps
        /// fails. A failed read relocks the flash before it returns.
        /// </summary>
        public unsafe bool GetPlatformIDFromFlash(sbyte* buffer)
        {
            // Starting at 999 means that if unlocking fails, status stays nonzero, no read or lock
            // is attempted, and the method returns false.
            int status = 999;
            bool result;
            bool pageRead = false;
            status = this.m_Flash.UnlockFlash(this.m_HidTouch);
            if (status == 0)
            {
                // Reads pages 24 to 31 inclusive into the caller's buffer, which must be large
                // enough for that range.
                pageRead = this.m_Flash.EP0_SF_PageRead(this.m_HidTouch, 24u, 31u, buffer);
                if (!pageRead)
                {
                    this.m_Flash.LockFlash(this.m_HidTouch);
                    return false;
                }

                // After a successful read the result comes from the lock step, so a failed lock
                // makes the method return false even though the buffer has been filled.
                status = this.m_Flash.LockFlash(this.m_HidTouch);
            }

            if (status == 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Clears the first-packet flag along with the HID packet indices, so no half-assembled
        /// frame survives the reset.
        /// </summary>
        public void ResetHidTouchTouchPacketList()
        {
            // Only the first-packet flag and the HID read and write indices are reset.
            // GetTouchesComplete, m_receivedTouchCount and temp_Touches keep their values.
            this.GotTouchReportFirstPacket = false;
            this.m_HidTouch.ResetTouchPacketRWIndex();
        }

        /// <summary>
        /// With disposing false nothing is released. Resources are freed only through the public
        /// Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime that finalization is no longer needed, because cleanup has already
            // run.
            GC.SuppressFinalize(this);
        }

        private enum PlatformID : int
        {
            WM0023 = 17155,
            TC357T = 16899,
            TC256A = 16643,
            TC253T = 9474,
        }
    }
}
