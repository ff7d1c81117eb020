using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using testprogram.testitem;

namespace testprogram
{
    /// <summary>The worker that runs the items, the reader of saved programs, and the config.ini options.</summary>
    public partial class TestProgram
    {
        public int getItemCount()
        {
            return m_TestList.Count;
        }

        /// <summary>
        /// Runs the items in order on its own thread, reports each one to the datalog and the
        /// console, and stops at the first failure unless told to go on. At the end the state is
        /// pass or fail, the console goes to the window, the debug interface is stopped when
        /// asked, and FileDispatcher files the log away when config.ini says so.
        /// </summary>
        private void WorkerThread()
        {
            Module1.ConsoleShow("TestProgram::WorkerThread()");
            bool failed = false;
            m_ProgramState = tPState.PS_StateRun;
            m_Console = "";
            m_BarCode = "";
            m_BarCodeScanned = false;
            foreach (TestItem item in m_TestList)
            {
                item.Reset();
            }
            foreach (TestItem item in m_TestList)
            {
                item.Execute();
                m_Tested += 1;
                TestItemReport(item);
                BarCodeInfo barcode = item as BarCodeInfo;
                if (barcode != null && barcode.m_BarCode != null && barcode.m_BarCode.Length > 0)
                {
                    m_BarCode = barcode.m_BarCode;
                    m_BarCodeScanned = true;
                }
                if (item.getState() != t_TState.TS_Pass)
                {
                    failed = true;
                    if (!m_RunBatch_NoStop)
                    {
                        break;
                    }
                }
            }
            m_ProgramState = failed ? tPState.PS_StateFail : tPState.PS_StatePass;
            m_Console += failed ? ">> FAIL <<" : ">> PASS <<";
            if (m_richTextBox != null && !m_richTextBox.IsDisposed)
            {
                m_richTextBox.Invoke(new MethodInvoker(delegate { m_richTextBox.Text = m_Console; }));
            }
            if (m_DisconnectWhenDone && m_SelsatiaDevice != null)
            {
                if (m_SelsatiaDevice.ControllerType == "S")
                {
                    m_SelsatiaDevice.ControllerStopDebugInterface_WD();
                }
                else
                {
                    m_SelsatiaDevice.ControllerStopDebugInterface();
                }
            }
            if (m_UseFileDispatcher)
            {
                System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(
                    Module1.AppendCurrentPath("FileDispatcher.exe"),
                    "JalriTec " + (failed ? "FAIL" : "PASS") + (m_BarCode.Length > 0 ? " " + m_BarCode : ""));
                start.UseShellExecute = false;
                try
                {
                    System.Diagnostics.Process.Start(start).WaitForExit();
                }
                catch (Exception e)
                {
                    m_Console += Environment.NewLine + "FileDispatcher: " + e.Message;
                }
            }
        }

        private static T ReadItem<T>(T p_Item, XmlNode p_Node) where T : TestItem
        {
            p_Item.setEnConsole(Convert.ToBoolean(p_Node["EnableConsole"].InnerText));
            p_Item.setEnLog(Convert.ToBoolean(p_Node["EnableLog"].InnerText));
            if (p_Node["LowLimit"] != null)
            {
                p_Item.setLowLimit(Convert.ToDouble(p_Node["LowLimit"].InnerText));
                p_Item.setHighLimit(Convert.ToDouble(p_Node["HighLimit"].InnerText));
                p_Item.setStrValue(p_Node["StrValue"].InnerText);
            }
            return p_Item;
        }

        /// <summary>
        /// Reads a program written by saveProgram: each TestType back to its class, built with its
        /// sub type, position and name, added at the end through the overload of its type. The
        /// items read so far are kept when a TestType is unknown; false then.
        /// </summary>
        public bool loadProgram(string p_FileName)
        {
            Module1.ConsoleShow("TestProgram::loadProgram()");
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(p_FileName);
            clearTestList();
            setProgramName(document.DocumentElement.GetAttribute("name"));
            foreach (XmlNode node in document.DocumentElement.SelectNodes("TestItem"))
            {
                string type = node["TestType"].InnerText;
                string name = node["TestName"].InnerText;
                uint sub = node["SubType"] != null ? Convert.ToUInt32(node["SubType"].InnerText) : 0u;
                int position = getItemCount();
                switch (type)
                {
                    case "ConnepelreVan": addAfterTestItem(-1, ReadItem(new ConnepelreVan(sub, position, name), node)); break;
                    case "DeviceInfo": addAfterTestItem(-1, ReadItem(new DeviceInfo(sub, position, name), node)); break;
                    case "OpenShort":
                    case "OpenShort_Cell": addAfterTestItem(-1, ReadItem(new OpenShort(sub, position, name), node)); break;
                    case "NoiseTest": addAfterTestItem(-1, ReadItem(new NoiseTest(sub, position, name), node)); break;
                    case "ShortCheck": addAfterTestItem(-1, ReadItem(new ShortCheck(sub, position, name), node)); break;
                    case "ProgFlash": addAfterTestItem(-1, ReadItem(new ProgFlash(sub, position, name), node)); break;
                    case "SetupConfig": addAfterTestItem(-1, ReadItem(new SetupConfig(sub, position, name), node)); break;
                    case "DrawBar": addAfterTestItem(-1, ReadItem(new DrawBar(sub, position, name), node)); break;
                    case "TouchPanel": addAfterTestItem(-1, ReadItem(new TouchPanel(sub, position, name), node)); break;
                    case "PanelShift": addAfterTestItem(-1, ReadItem(new PanelShift(sub, position, name), node)); break;
                    case "BarCodeInfo": addAfterTestItem(-1, ReadItem(new BarCodeInfo(sub, position, name), node)); break;
                    case "LineToLine": addAfterTestItem(-1, ReadItem(new LineToLine(sub, position, name), node)); break;
                    default: return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The options config.ini's [Test] section gives: CleanLogBeforeTest and
        /// UseFileDispatcher ("T" = on), and XMLFile, the parameter file loaded at connect.
        /// </summary>
        public void readOptions(string p_IniFile)
        {
            StringBuilder buffer = new StringBuilder(1024);
            Module1.MyGetPrivateProfileString("Test", "CleanLogBeforeTest", "", buffer, 1024, p_IniFile);
            m_CleanLogBeforeTest = buffer.ToString().ToUpper() == "T";
            Module1.MyGetPrivateProfileString("Test", "UseFileDispatcher", "", buffer, 1024, p_IniFile);
            m_UseFileDispatcher = buffer.ToString().ToUpper() == "T";
            Module1.MyGetPrivateProfileString("Test", "XMLFile", "", buffer, 1024, p_IniFile);
            m_DefineXmlFullName = buffer.ToString();
        }
    }
}
