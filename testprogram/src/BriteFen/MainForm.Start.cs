using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using parameters;
using pelrevan;
using testprogram;

namespace BriteFen
{
    /// <summary>Chip models as GetChipModel finds them; only those from TC_1783_0_DUT on may be tested.</summary>
    public enum chipsID
    {
        NONE = 0,
        TC_1783_0_DUT,
        TC_1783_1_DUT,
        TC_1783_2_DUT,
        TC_1783_3_DUT,
        TC_1783_4_DUT,
        CC_DUT,
        unknown
    }

    /// <summary>The window's start, the device connection and the device-change notices.</summary>
    public partial class MainForm
    {
        /// <summary>Password of the advanced functions until a .encp program or Change Password sets another.</summary>
        private const string DefaultPassword = "00000000";
        /// <summary>The controller's own USB ids, used unless the program has a "Customer PID/VID" item.</summary>
        private const ushort DefaultVid = 0xFFF0;
        private const ushort DefaultPid = 0x0001;
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public MainForm() : this(null, null)
        {
        }

        public MainForm(string p_ProgramFile, byte[] p_Password)
        {
            InitializeComponent();
            m_SelsatiaDevice = new SelsatiaDevice();
            m_SelsatiaDevice.DSP_Stopped = true;
            m_SelsatiaDevice.m_DefinedPSW = p_Password ?? Encoding.ASCII.GetBytes(DefaultPassword);
            m_ParametersTemp = new Parameters();
            m_TestProgram = new TestProgram();
            m_TestProgram.m_SelsatiaDevice = m_SelsatiaDevice;
            m_TestProgram.WindowHandle = Handle;
            m_TestProgram.m_MainFormHandle = Handle;
            m_TestProgram.EventTPMonitorReset += new EventHandler(CatchMonitorReset);
            m_TestProgram.EventChangeRichTextBoxColor += new EventHandler(CatchChangeRichTextBoxColor);
            m_TestProgram.EventClickConDisconButton += new EventHandler(CatchClickConDisconButton);
            EventCatchExecute += new EventHandler(CatchExecute);
            ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
            ScreenHeight = Screen.PrimaryScreen.Bounds.Height;
            checkBox_AutoRun.Checked = GetPluggedInAndRunValue();
            m_TestProgram.readOptions(Module1.GetCurrentPath() + "\\config.ini");
            if (p_ProgramFile != null && m_TestProgram.loadProgram(p_ProgramFile))
            {
                Text = Text + " - " + m_TestProgram.getProgramName();
            }
            m_TestProgram.getPIDVID();
            showAdvance(true);
            updateModelStatus(0);
        }

        /// <summary>Opens the test-program editor; the window follows its changes when it closes.</summary>
        private void button_Config_Click(object sender, EventArgs e)
        {
            PTool_Params_wnd = new PTool_Params(m_TestProgram, m_SelsatiaDevice.m_DefinedPSW);
            PTool_Params_wnd.ShowDialog(this);
            PTool_Params_wnd.Dispose();
            if (m_TestProgram.m_UpdateStatus)
            {
                m_TestProgram.m_UpdateStatus = false;
                m_TestProgram.getPIDVID();
            }
        }

        /// <summary>The first activation connects to the device.</summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            if (!connect_first_time)
            {
                connect_first_time = true;
                CheckDeviceConnect();
            }
        }

        /// <summary>
        /// Attaches the touch, custom and parameter interfaces of the device with the program's
        /// customer VID/PID (else the controller's own), reads its identity and loads the XMLS
        /// parameter file config.ini names. p_ShowMessage reports a missing device in a box.
        /// </summary>
        private bool connepelreVan(bool p_ShowMessage)
        {
            ushort vid = m_TestProgram.m_DefinedVID > 0 ? (ushort)m_TestProgram.m_DefinedVID : DefaultVid;
            ushort pid = m_TestProgram.m_DefinedPID > 0 ? (ushort)m_TestProgram.m_DefinedPID : DefaultPid;
            if (!m_SelsatiaDevice.m_HidTouch.attachUsbDevice(vid, pid))
            {
                if (p_ShowMessage)
                {
                    MessageBox.Show("No device found (VID=0x" + vid.ToString("X4") + ", PID=0x" + pid.ToString("X4") + ").", "SelsaTia GUI Message");
                }
                return false;
            }
            m_SelsatiaDevice.m_HidCustom.attachUsbDevice(vid, pid);
            m_SelsatiaDevice.m_Parameters.setMyUsbVid(vid);
            m_SelsatiaDevice.m_Parameters.setMyUsbPid(pid);
            m_SelsatiaDevice.readDeviceID();
            if (m_SelsatiaDevice.firmwareId == uint.MaxValue)
            {
                m_SelsatiaDevice.m_HidCustom.detachUsbDevice();
                m_SelsatiaDevice.m_HidTouch.detachUsbDevice();
                return false;
            }
            // A device that answers without firmware is in its boot loader (ISP).
            m_SelsatiaDevice.IsISPMode = m_SelsatiaDevice.firmwareId == 0;
            m_SelsatiaDevice.openRandomAccessParameters();
            m_SelsatiaDevice.m_HidParams.attachUsbDevice(vid, pid);
            string xml = m_TestProgram.m_DefineXmlFullName;
            if (xml != null && xml.Length > 0 && File.Exists(Module1.AppendCurrentPath(xml)))
            {
                m_XMLConfigPath = Module1.AppendCurrentPath(xml);
                LoadXML(new MemoryStream(File.ReadAllBytes(m_XMLConfigPath)));
            }
            return true;
        }

        /// <summary>Shows the device's serial number, hardware id, XMLS ids and IC serial number.</summary>
        private void function_GetXMLID()
        {
            m_SerialNumber = m_SelsatiaDevice.serialNo.ToString("X8");
            m_HardwareId = (int)m_SelsatiaDevice.hardwareId;
            textBox_SN.Text = m_SerialNumber;
            textBox_HWID.Text = m_SelsatiaDevice.hardwareId.ToString("X8");
            textBox_XmlID1.Text = m_SelsatiaDevice.Command_XMLS_ID1.ToString("X4");
            textBox_XmlID2.Text = m_SelsatiaDevice.Command_XMLS_ID2.ToString("X4");
            textBox_ICSerialNumber.Text = m_SelsatiaDevice.ICSerialNumber;
        }

        /// <summary>
        /// Builds (or updates) the headed parameters and the configuration from the file's
        /// Parameters element: one Parameter each, with Id, Name, Type, Length and Value, and
        /// optionally Description and Protection.
        /// </summary>
        private void LoadXML_Parameters(XmlElement RootElement, bool BuildNotUpdate, bool notWellAlignedFW)
        {
            XmlElement parameters = RootElement["Parameters"];
            if (BuildNotUpdate)
            {
                m_SelsatiaDevice.m_Parameters.create_default_config();
            }
            if (parameters == null)
            {
                return;
            }
            foreach (XmlNode node in parameters.ChildNodes)
            {
                if (node["Id"] == null || node["Value"] == null)
                {
                    continue;
                }
                ushort id = Convert.ToUInt16(node["Id"].InnerText);
                HeadedParameter parameter;
                if (!m_SelsatiaDevice.m_HeadedParameters.m_Parameters.TryGetValue(id, out parameter))
                {
                    if (!BuildNotUpdate)
                    {
                        continue;
                    }
                    parameter = new HeadedParameter();
                    m_SelsatiaDevice.m_HeadedParameters.m_Parameters.Add(id, parameter);
                }
                if (BuildNotUpdate)
                {
                    parameter.Name = node["Name"] != null ? node["Name"].InnerText : "";
                    parameter.ParamType = node["Type"] != null ? Convert.ToByte(node["Type"].InnerText) : (byte)0;
                    parameter.Length = node["Length"] != null ? Convert.ToUInt16(node["Length"].InnerText) : (ushort)0;
                    parameter.Description = node["Description"] != null ? node["Description"].InnerText : "";
                    if (node["Protection"] != null)
                    {
                        parameter.Protection = node["Protection"].InnerText;
                    }
                    parameter.Available = !notWellAlignedFW;
                }
                parameter.Value = node["Value"].InnerText;
            }
        }

        /// <summary>
        /// Device notices from the window RegisterIF0 registered. Removal moves a reset
        /// handshake from 1 to 12 and leaves the device disconnected; arrival reconnects (a
        /// handshake at 2 goes to 22 when the device is back, 23 when not) and starts the test
        /// when Auto run is checked.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != WM_DEVICECHANGE)
            {
                return;
            }
            int change = (int)m.WParam;
            if (change == DBT_DEVICEREMOVECOMPLETE && !m_SelsatiaDevice.m_HidTouch.isDeviceAttached())
            {
                if (m_SelsatiaDevice.RebootDevice == 1)
                {
                    m_SelsatiaDevice.RebootDevice = 12;
                }
                if (!m_SelsatiaDevice.DSP_Stopped)
                {
                    DeviceDisconnect();
                }
            }
            else if (change == DBT_DEVICEARRIVAL && m_SelsatiaDevice.DSP_Stopped)
            {
                bool handshake = m_SelsatiaDevice.RebootDevice == 2;
                bool connected = CheckDeviceConnect();
                if (handshake)
                {
                    m_SelsatiaDevice.RebootDevice = connected ? 22 : 23;
                }
                else if (connected && m_AutoRun && !Module1.g_ProcessGoing)
                {
                    BeginInvoke(new MethodInvoker(delegate { button_Start_Click(this, EventArgs.Empty); }));
                }
            }
        }
    }
}
