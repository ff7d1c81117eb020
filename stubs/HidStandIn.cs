// STAND-IN for the USB touch controller and the operating system's HID stack, which this machine
// does not have. It is reached only at the level of HID reports: an interface/collection opened by
// VID/PID, input, output and feature reports and their lengths, plug and unplug with
// WM_DEVICECHANGE to the window registered for notices. Everything above raw reports (commands,
// identity, touch decoding, images, flash protocol) is the program's own code. The controller
// computes its answers from its state: identity, modes set by commands, a 256 KB emulated SPI
// flash, raw images around a baseline with noise and faults a test may inject, scripted touches.
// It holds no vendor key: its answer to the security-key check is always "not genuine".
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace HidStandIn
{
    /// <summary>The operating system side: device list, opening interfaces, device-change notices.</summary>
    public static class HidBus
    {
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        private static readonly object s_Lock = new object();
        private static readonly List<IntPtr> s_Windows = new List<IntPtr>();
        private static readonly List<HidHandle> s_Open = new List<HidHandle>();
        private static VirtualController s_Device = new VirtualController();

        /// <summary>The plugged controller, or null.</summary>
        public static VirtualController Device
        {
            get { lock (s_Lock) return s_Device; }
        }

        public static void Plug(VirtualController device)
        {
            lock (s_Lock) s_Device = device;
            Notify(DBT_DEVICEARRIVAL);
        }

        /// <summary>Removes the controller; every handle opened on it is closed.</summary>
        public static void Unplug()
        {
            lock (s_Lock)
            {
                foreach (HidHandle h in s_Open) h.Close();
                s_Open.Clear();
                s_Device = null;
            }
            Notify(DBT_DEVICEREMOVECOMPLETE);
        }

        /// <summary>Opens one interface/collection of the plugged device; null when none matches.</summary>
        public static HidHandle Open(ushort vid, ushort pid, int p_Interface, int p_Collection)
        {
            lock (s_Lock)
            {
                if (s_Device == null || s_Device.Vid != vid || s_Device.Pid != pid || p_Interface > 1)
                    return null;
                HidHandle h = new HidHandle(s_Device, p_Interface, p_Collection);
                s_Open.Add(h);
                return h;
            }
        }

        public static void RegisterDeviceNotification(IntPtr hWnd)
        {
            lock (s_Lock)
            {
                if (!s_Windows.Contains(hWnd)) s_Windows.Add(hWnd);
            }
        }

        /// <summary>Posts WM_DEVICECHANGE to the registered windows through Mono's own message queue.</summary>
        private static void Notify(int evt)
        {
            IntPtr[] windows;
            lock (s_Lock) windows = s_Windows.ToArray();
            if (windows.Length == 0) return;
            Type xplat = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            if (xplat == null || msg == null) return;
            foreach (var m in xplat.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (m.Name != "PostMessage" || m.GetParameters().Length != 4) continue;
                foreach (IntPtr w in windows)
                    m.Invoke(null, new object[] { w, Enum.ToObject(msg, WM_DEVICECHANGE), (IntPtr)evt, IntPtr.Zero });
                return;
            }
        }
    }

    /// <summary>One opened interface/collection: its input report queue and its report lengths.</summary>
    public class HidHandle
    {
        public readonly VirtualController Device;
        public readonly int Interface;
        public readonly int Collection;
        private readonly Queue<byte[]> m_Input = new Queue<byte[]>();
        private volatile bool m_Closed;

        internal HidHandle(VirtualController device, int p_Interface, int p_Collection)
        {
            Device = device;
            Interface = p_Interface;
            Collection = p_Collection;
        }

        public int InputReportLength { get { return 65; } }
        public int OutputReportLength { get { return 65; } }
        public int FeatureReportLength { get { return 65; } }
        public bool Closed { get { return m_Closed; } }

        internal void Queue(byte[] report)
        {
            lock (m_Input)
            {
                if (m_Input.Count >= 4096) m_Input.Dequeue();
                m_Input.Enqueue(report);
                Monitor.PulseAll(m_Input);
            }
        }

        /// <summary>The next input report, or null after timeoutMs or when closed.</summary>
        public byte[] Read(int timeoutMs)
        {
            int deadline = Environment.TickCount + timeoutMs;
            while (true)
            {
                lock (m_Input)
                {
                    if (m_Closed) return null;
                    if (m_Input.Count > 0) return m_Input.Dequeue();
                }
                Device.Produce(this);
                lock (m_Input)
                {
                    if (m_Input.Count > 0 || m_Closed) continue;
                    int left = deadline - Environment.TickCount;
                    if (left <= 0) return null;
                    Monitor.Wait(m_Input, Math.Min(left, 4));
                }
            }
        }

        public bool Write(byte[] report)
        {
            return !m_Closed && report.Length == OutputReportLength;
        }

        public bool SetFeature(byte[] report)
        {
            return !m_Closed && Device.Feature(this, report);
        }

        public void Close()
        {
            m_Closed = true;
            lock (m_Input) Monitor.PulseAll(m_Input);
        }
    }

    /// <summary>A touch the controller reports: slot 1..20, position 0..32767, tip switch.</summary>
    public struct TouchPoint
    {
        public byte Slot;
        public ushort X;
        public ushort Y;
        public bool Tip;

        public TouchPoint(byte slot, ushort x, ushort y, bool tip)
        {
            Slot = slot;
            X = x;
            Y = y;
            Tip = tip;
        }
    }

    /// <summary>The controller's state and its answers.</summary>
    public class VirtualController
    {
        public const int FlashSize = 0x40000;
        public ushort Vid = 0xFFF0;
        public ushort Pid = 0x0001;
        public uint FirmwareId = 0x14028180;
        public uint HardwareId = 0x00001783;
        public uint SerialNo = 0x00012345;
        public ushort RevisionId = 2;
        public ushort BuildNo = 384;
        public ushort XmlsId1 = 0x0102;
        public ushort XmlsId2 = 0x0304;
        public string ICSerial = "VC0000000001";
        public int Width = 48;
        public int Height = 32;
        public int Baseline = 2000;
        public int Noise = 4;
        public int ResetAwayMs = 300;
        public int ResetBackMs = 3000;

        public bool Scanning;
        public bool Streaming;
        public ushort ImageSource;
        public bool FlashMode;
        public bool FlashLocked = true;
        public bool WriteEnabled;
        public bool WriteProtected = true;
        public readonly byte[] Flash = new byte[FlashSize];
        public readonly byte[] Calibration = new byte[20];
        public bool CalibrationSet;

        public readonly HashSet<int> OpenCs = new HashSet<int>();
        public readonly HashSet<int> OpenCd = new HashSet<int>();
        public readonly List<int[]> ShortedCs = new List<int[]>();
        public readonly List<int[]> ShortedCd = new List<int[]>();
        public readonly Dictionary<int, int> NoisyCells = new Dictionary<int, int>();
        public readonly Dictionary<int, int> CellOffset = new Dictionary<int, int>();
        public readonly ushort[] CdSelect = { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };
        public readonly ushort[] CsSelect = { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };

        private readonly object m_Lock = new object();
        private readonly Random m_Random = new Random(1);
        private readonly Queue<TouchPoint[]> m_TouchScript = new Queue<TouchPoint[]>();
        private ushort m_TimeStamp;
        private int m_NextTouchTick;
        private int m_NextFrameTick;
        private int m_BusyPolls;

        public VirtualController()
        {
            for (int i = 0; i < FlashSize; i++) Flash[i] = 0xFF;
        }

        /// <summary>Queues touch frames, reported one every 8 ms while the panel scans.</summary>
        public void AddTouchFrame(params TouchPoint[] points)
        {
            lock (m_Lock) m_TouchScript.Enqueue(points);
        }

        public int PendingTouchFrames
        {
            get { lock (m_Lock) return m_TouchScript.Count; }
        }

        /// <summary>Touch reports on the touch interface, image frames on the custom one, paced.</summary>
        internal void Produce(HidHandle h)
        {
            lock (m_Lock)
            {
                int now = Environment.TickCount;
                if (h.Interface == 0 && h.Collection == 0 && Scanning && !FlashMode && m_TouchScript.Count > 0 && now - m_NextTouchTick >= 0)
                {
                    m_NextTouchTick = now + 8;
                    foreach (byte[] r in TouchReports(m_TouchScript.Dequeue())) h.Queue(r);
                }
                if (h.Interface == 1 && Streaming && !FlashMode && now - m_NextFrameTick >= 0)
                {
                    m_NextFrameTick = now + 10;
                    foreach (byte[] r in ImageReports()) h.Queue(r);
                }
            }
        }

        /// <summary>Report id 1: 10 slots of flag, X, Y; time stamp; count in a frame's first packet.</summary>
        private IEnumerable<byte[]> TouchReports(TouchPoint[] points)
        {
            m_TimeStamp++;
            for (int first = 0; first == 0 || first < points.Length; first += 10)
            {
                byte[] r = new byte[65];
                r[0] = 1;
                for (int i = 0; i < 10 && first + i < points.Length; i++)
                {
                    TouchPoint p = points[first + i];
                    r[1 + i * 5] = (byte)((p.Slot << 3) | (p.Tip ? 1 : 0));
                    r[2 + i * 5] = (byte)p.X;
                    r[3 + i * 5] = (byte)(p.X >> 8);
                    r[4 + i * 5] = (byte)p.Y;
                    r[5 + i * 5] = (byte)(p.Y >> 8);
                }
                r[51] = (byte)m_TimeStamp;
                r[52] = (byte)(m_TimeStamp >> 8);
                r[53] = (byte)(first == 0 ? Math.Max(points.Length, 1) : 0);
                yield return r;
            }
        }

        private static bool Enabled(ushort[] select, int pin)
        {
            return pin / 16 >= select.Length || ((select[pin / 16] >> (pin % 16)) & 1) != 0;
        }

        /// <summary>
        /// The raw value of one cell (x = CS column, y = CD row). A disabled pin reads almost 0;
        /// a line shorted to a disabled one is pulled down with it; shorted CS lines disturb each
        /// other row by row, shorted CD lines both sink to 60 %; an open line reads about 150.
        /// </summary>
        public int Cell(int x, int y)
        {
            if (!Enabled(CsSelect, x) || !Enabled(CdSelect, y)) return 20;
            int value = Baseline + (x * 7 + y * 5) % 40;
            foreach (int[] pair in ShortedCs)
            {
                if (pair[0] != x && pair[1] != x) continue;
                if (!Enabled(CsSelect, pair[0] + pair[1] - x)) return 60;
                value = Baseline * (y % 2 == 0 ? 13 : 7) / 10;
            }
            foreach (int[] pair in ShortedCd)
            {
                if (pair[0] != y && pair[1] != y) continue;
                if (!Enabled(CdSelect, pair[0] + pair[1] - y)) return 60;
                value = Baseline * 6 / 10;
            }
            if (OpenCs.Contains(x) || OpenCd.Contains(y)) value = 150;
            int offset;
            if (CellOffset.TryGetValue(y * Width + x, out offset)) value += offset;
            int amplitude;
            if (!NoisyCells.TryGetValue(y * Width + x, out amplitude)) amplitude = Noise;
            return value + m_Random.Next(-amplitude, amplitude + 1);
        }

        /// <summary>Report id 0x20: width, height, first word offset, then 30 little-endian words.</summary>
        private IEnumerable<byte[]> ImageReports()
        {
            int total = Width * Height;
            for (int offset = 0; offset < total; offset += 30)
            {
                byte[] r = new byte[65];
                r[0] = 0x20;
                r[1] = (byte)Width;
                r[2] = (byte)Height;
                r[3] = (byte)offset;
                r[4] = (byte)(offset >> 8);
                for (int i = 0; i < 30 && offset + i < total; i++)
                {
                    int v = Cell((offset + i) % Width, (offset + i) / Width);
                    r[5 + i * 2] = (byte)v;
                    r[6 + i * 2] = (byte)(v >> 8);
                }
                yield return r;
            }
        }

        /// <summary>Feature reports: 0x0A command, 0x0B identity, 0x0C key check, 0x0D wake, 0x0E flash, 0x10 panel-shift calibration.</summary>
        internal bool Feature(HidHandle h, byte[] report)
        {
            lock (m_Lock)
            {
                switch (report[0])
                {
                    case 0x0A:
                        short code = (short)(report[1] | report[2] << 8);
                        if (code != 241 && code != 4) return false;
                        Command(report[9], (ushort)(report[10] | report[11] << 8));
                        return true;
                    case 0x0B:
                        byte[] id = new byte[65];
                        id[0] = 0x0B;
                        Put32(id, 1, FirmwareId);
                        Put32(id, 5, HardwareId);
                        Put32(id, 9, SerialNo);
                        Put16(id, 13, RevisionId);
                        Put16(id, 15, BuildNo);
                        Put16(id, 17, XmlsId1);
                        Put16(id, 19, XmlsId2);
                        for (int i = 0; i < ICSerial.Length && i < 16; i++) id[21 + i] = (byte)ICSerial[i];
                        h.Queue(id);
                        return true;
                    case 0x0C:
                        byte[] verdict = new byte[65];
                        verdict[0] = 0x0C;
                        h.Queue(verdict);
                        return true;
                    case 0x0D:
                        return true;
                    case 0x0E:
                        h.Queue(FlashOperation(report));
                        return true;
                    case 0x10:
                        if (report[1] == 1)
                        {
                            Array.Copy(report, 2, Calibration, 0, Calibration.Length);
                            CalibrationSet = true;
                            return true;
                        }
                        byte[] calibration = new byte[65];
                        calibration[0] = 0x10;
                        calibration[1] = (byte)(CalibrationSet ? 1 : 0);
                        Array.Copy(Calibration, 0, calibration, 2, Calibration.Length);
                        h.Queue(calibration);
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>0/1 scanning on/off, 5 stream, 16 image source, 7 soft reset, 8 auto calibration, 20-25 CD and 26-31 CS pin select.</summary>
        private void Command(byte cmd, ushort val)
        {
            if (cmd >= 20 && cmd < 26) CdSelect[cmd - 20] = val;
            if (cmd >= 26 && cmd < 32) CsSelect[cmd - 26] = val;
            switch (cmd)
            {
                case 0: Scanning = true; break;
                case 1: Scanning = false; break;
                case 5: Streaming = val != 0; break;
                case 16: if (val != 254) ImageSource = val; break;
                case 7: SoftReset(); break;
                case 8: AutoCalibration(val); break;
            }
        }

        /// <summary>Auto calibration: 0 saves the current image as reference at 0x3F000, 1 erases it.</summary>
        private void AutoCalibration(ushort mode)
        {
            if (mode > 1) return;
            for (int i = 0; i < 4096; i++) Flash[0x3F000 + i] = 0xFF;
            for (int i = 0; mode == 0 && i < Width * Height; i++)
            {
                int v = Cell(i % Width, i / Width);
                Flash[0x3F000 + i * 2] = (byte)v;
                Flash[0x3F000 + i * 2 + 1] = (byte)(v >> 8);
            }
        }

        /// <summary>Leaves the bus shortly after and comes back a few seconds later, as on a reboot.</summary>
        public void SoftReset()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(ResetAwayMs);
                HidBus.Unplug();
                Scanning = Streaming = FlashMode = false;
                WriteEnabled = false;
                Thread.Sleep(ResetBackMs);
                HidBus.Plug(this);
            });
        }

        /// <summary>
        /// Flash request: [0x0E][op][address u32][length u16][data]; answer [0x0E][op][status][data],
        /// status 0 done, 1 refused. Program turns bits from 1 to 0 only.
        /// </summary>
        private byte[] FlashOperation(byte[] q)
        {
            byte op = q[1];
            int address = q[2] | q[3] << 8 | q[4] << 16 | q[5] << 24;
            int length = q[6] | q[7] << 8;
            byte[] a = new byte[65];
            a[0] = 0x0E;
            a[1] = op;
            bool ok = FlashMode || op == 1;
            bool writable = ok && !FlashLocked && WriteEnabled && !WriteProtected;
            switch (op)
            {
                case 1: FlashMode = true; break;
                case 2: FlashMode = false; break;
                case 3: if (ok && WriteEnabled) FlashLocked = true; else ok = false; break;
                case 4: if (ok) FlashLocked = false; break;
                case 5: WriteEnabled = ok; break;
                case 6: if (ok) WriteEnabled = false; break;
                case 7: if (ok) WriteProtected = true; break;
                case 8: if (ok) WriteProtected = false; break;
                case 9:
                case 10:
                    ok = writable && address >= 0 && address + 4096 <= FlashSize;
                    if (ok)
                    {
                        int start = op == 9 ? 0 : address & ~0xFFF;
                        int end = op == 9 ? FlashSize : start + 4096;
                        for (int i = start; i < end; i++) Flash[i] = 0xFF;
                        WriteEnabled = false;
                        m_BusyPolls = 1;
                    }
                    break;
                case 11:
                    a[3] = (byte)(m_BusyPolls > 0 ? 1 : 0);
                    if (m_BusyPolls > 0) m_BusyPolls--;
                    break;
                case 12:
                    ok = ok && length <= 56 && address >= 0 && address + length <= FlashSize;
                    if (ok) Array.Copy(Flash, address, a, 8, length);
                    break;
                case 13:
                    ok = writable && length <= 56 && address >= 0 && address + length <= FlashSize;
                    if (ok) for (int i = 0; i < length; i++) Flash[address + i] &= q[8 + i];
                    break;
                default:
                    ok = false;
                    break;
            }
            a[2] = (byte)(ok ? 0 : 1);
            return a;
        }

        private static void Put32(byte[] b, int at, uint v)
        {
            Put16(b, at, (ushort)v);
            Put16(b, at + 2, (ushort)(v >> 16));
        }

        private static void Put16(byte[] b, int at, ushort v)
        {
            b[at] = (byte)v;
            b[at + 1] = (byte)(v >> 8);
        }
    }
}
