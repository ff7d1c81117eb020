using System;
using System.Collections.Generic;
using System.Threading;
using HidStandIn;

namespace UsbHid
{
    /// <summary>
    /// One HID interface/collection of the controller. A reader thread moves its input reports into
    /// a locked queue, touch reports (report id 1 on interface 0, collection 0) into a ring of
    /// p_RingDepth reports of their own. Commands go out as feature reports, long packets as a row
    /// of output reports.
    /// </summary>
    public class usbHidCommunication : IDisposable
    {
        private const byte TouchReportId = 1;
        private const byte WakeReportId = 0x0D;

        private readonly int m_Interface;
        private readonly int m_RingDepth;
        private readonly int m_ReportLength;
        private readonly int m_Collection;
        private HidHandle m_Handle;
        private readonly Queue<byte[]> m_InQueue = new Queue<byte[]>();
        private readonly Queue<List<byte>> m_TouchRing = new Queue<List<byte>>();
        private Thread m_Reader;
        private volatile bool m_StopReader;
        private int m_LastInputTick;
        private bool m_InputSinceArm;

        public bool threadRunning;

        public event EventHandler EventStartWakingUp;
        public event EventHandler EventStopWakingUp;
        public event EventHandler EventNewData;

        /// <param name="p_Interface">USB interface number</param>
        /// <param name="p_Endpoints">interrupt endpoints of the interface (in and out)</param>
        /// <param name="p_RingDepth">input reports kept before the oldest is dropped</param>
        /// <param name="p_ReportLength">report length, report id included</param>
        /// <param name="p_Collection">top-level collection</param>
        public usbHidCommunication(int p_Interface, int p_Endpoints, int p_RingDepth, int p_ReportLength, int p_Collection)
        {
            m_Interface = p_Interface;
            m_RingDepth = p_RingDepth;
            m_ReportLength = p_ReportLength;
            m_Collection = p_Collection;
        }

        private bool isTouchInterface
        {
            get { return m_Interface == 0 && m_Collection == 0; }
        }

        /// <summary>Opens the interface of the device with this VID/PID; the touch reader starts here.</summary>
        public bool attachUsbDevice(ushort p_Vid, ushort p_Pid)
        {
            detachUsbDevice();
            m_Handle = HidBus.Open(p_Vid, p_Pid, m_Interface, m_Collection);
            if (m_Handle != null && isTouchInterface)
            {
                enableStreaming();
            }
            return m_Handle != null;
        }

        public void detachUsbDevice()
        {
            AbordThread();
            if (m_Handle != null)
            {
                m_Handle.Close();
                m_Handle = null;
            }
            lock (m_InQueue)
            {
                m_InQueue.Clear();
            }
            ResetTouchPacketRWIndex();
        }

        public bool isDeviceAttached()
        {
            HidHandle handle = m_Handle;
            return handle != null && !handle.Closed;
        }

        public int getInBufLen()
        {
            return isDeviceAttached() ? m_Handle.InputReportLength : 0;
        }

        public int getFeatureByteLength()
        {
            return isDeviceAttached() ? m_Handle.FeatureReportLength : m_ReportLength;
        }

        public void enableStreaming()
        {
            if (threadRunning || !isDeviceAttached())
            {
                return;
            }
            m_StopReader = false;
            m_Reader = new Thread(ReaderThread);
            m_Reader.IsBackground = true;
            threadRunning = true;
            m_Reader.Start();
        }

        public void AbordThread()
        {
            m_StopReader = true;
            Thread reader = m_Reader;
            if (reader != null && reader != Thread.CurrentThread)
            {
                reader.Join(1000);
            }
            m_Reader = null;
            threadRunning = false;
        }

        private void ReaderThread()
        {
            HidHandle handle = m_Handle;
            while (!m_StopReader && handle != null && !handle.Closed)
            {
                byte[] report = handle.Read(50);
                if (report == null)
                {
                    continue;
                }
                Received(report);
            }
            threadRunning = false;
        }

        private void Received(byte[] report)
        {
            m_LastInputTick = Environment.TickCount;
            m_InputSinceArm = true;
            if (isTouchInterface && report[0] == TouchReportId)
            {
                lock (m_TouchRing)
                {
                    if (m_TouchRing.Count >= m_RingDepth)
                    {
                        m_TouchRing.Dequeue();
                    }
                    m_TouchRing.Enqueue(new List<byte>(report));
                }
                EventHandler handler = EventNewData;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
                return;
            }
            lock (m_InQueue)
            {
                if (m_InQueue.Count >= Math.Max(m_RingDepth, 64))
                {
                    m_InQueue.Dequeue();
                }
                m_InQueue.Enqueue(report);
                Monitor.PulseAll(m_InQueue);
            }
        }

        /// <summary>The next input report that is not a touch report, waited for up to 200 ms.</summary>
        public unsafe bool read_bytes(byte* buffer, ushort length)
        {
            byte[] report = null;
            if (!isDeviceAttached())
            {
                return false;
            }
            if (threadRunning)
            {
                lock (m_InQueue)
                {
                    if (m_InQueue.Count == 0)
                    {
                        Monitor.Wait(m_InQueue, 200);
                    }
                    if (m_InQueue.Count > 0)
                    {
                        report = m_InQueue.Dequeue();
                    }
                }
            }
            else
            {
                report = m_Handle.Read(200);
                if (report != null)
                {
                    m_LastInputTick = Environment.TickCount;
                    m_InputSinceArm = true;
                }
            }
            if (report == null)
            {
                return false;
            }
            for (int i = 0; i < length && i < report.Length; i++)
            {
                buffer[i] = report[i];
            }
            return true;
        }

        /// <summary>The oldest touch report, or null; never waits.</summary>
        public List<byte> GetTouchPacket()
        {
            lock (m_TouchRing)
            {
                return m_TouchRing.Count > 0 ? m_TouchRing.Dequeue() : null;
            }
        }

        public void ResetTouchPacketRWIndex()
        {
            lock (m_TouchRing)
            {
                m_TouchRing.Clear();
            }
        }

        /// <summary>Sends a packet as consecutive output reports (report id 0), the last one padded.</summary>
        public unsafe bool send_bytes_synchronous(byte* buffer, int length)
        {
            if (!isDeviceAttached())
            {
                return false;
            }
            int payload = m_Handle.OutputReportLength - 1;
            for (int offset = 0; offset < length; offset += payload)
            {
                byte[] report = new byte[m_Handle.OutputReportLength];
                for (int i = 0; i < payload && offset + i < length; i++)
                {
                    report[1 + i] = buffer[offset + i];
                }
                if (!m_Handle.Write(report))
                {
                    return false;
                }
            }
            return true;
        }

        public bool hid_set_feature(byte[] report)
        {
            if (!isDeviceAttached())
            {
                return false;
            }
            byte[] full = new byte[m_Handle.FeatureReportLength];
            Array.Copy(report, full, Math.Min(report.Length, full.Length));
            return m_Handle.SetFeature(full);
        }

        /// <summary>Re-arms the activity watch: isActive() turns true with the next input report.</summary>
        public void isActive(bool p_Rearm)
        {
            if (p_Rearm)
            {
                m_InputSinceArm = false;
            }
        }

        /// <summary>True when input arrived since the last re-arm and within the last 200 ms.</summary>
        public bool isActive()
        {
            return m_InputSinceArm && Environment.TickCount - m_LastInputTick < 200;
        }

        /// <summary>Wakes a sleeping controller with a wake feature report.</summary>
        public bool WakeUp_Device()
        {
            EventHandler start = EventStartWakingUp;
            if (start != null)
            {
                start(this, EventArgs.Empty);
            }
            bool awake = hid_set_feature(new byte[] { WakeReportId });
            EventHandler stop = EventStopWakingUp;
            if (stop != null)
            {
                stop(this, EventArgs.Empty);
            }
            return awake;
        }

        /// <summary>Device arrival and removal notices go to this window as WM_DEVICECHANGE.</summary>
        public void RegisterIF0(IntPtr hWnd)
        {
            HidBus.RegisterDeviceNotification(hWnd);
        }

        public void Dispose()
        {
            detachUsbDevice();
            GC.SuppressFinalize(this);
        }
    }
}
