using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BriteFen;
using HidStandIn;
using testprogram;
using testprogram.testitem;
using Xunit;

/// <summary>
/// The start and what lies behind the security-key check: the window's jobs, and TestProgram
/// run directly, as START and Golden run it once a genuine device has answered.
/// </summary>
public class StartTests : IDisposable
{
    /// <summary>
    /// The GUID suffix keeps temporary folders from different test instances apart.
    /// </summary>
    private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "start_" + Guid.NewGuid().ToString("N"));
    private readonly string m_Home = Directory.GetCurrentDirectory();
    private readonly Form m_Form = new Form();
    private readonly RichTextBox m_Console = new RichTextBox();
    private readonly ProgressBar m_Progress = new ProgressBar();

    public StartTests()
    {
        Directory.CreateDirectory(m_Folder);
        // The log file ptool_testlog.txt is opened by its bare name, so it is created in this
        // folder.
        Directory.SetCurrentDirectory(m_Folder);
        m_Form.Controls.Add(m_Console);
        m_Form.Controls.Add(m_Progress);
        m_Form.Show();
    }

    public void Dispose()
    {
        // Switches back to the original directory first, so the folder is no longer the working
        // directory when it is deleted recursively.
        Directory.SetCurrentDirectory(m_Home);
        m_Form.Dispose();
        Directory.Delete(m_Folder, true);
        // config.ini is written through AppendCurrentPath by some tests and by MainForm on exit,
        // so it is deleted here to keep it from reaching the next test.
        File.Delete(Module1.AppendCurrentPath("config.ini"));
    }

    private string ProgramFile(string p_Items)
    {
        string file = Path.Combine(m_Folder, "prog.clth");
        File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><TestProgram name=\"Line 1\">" + p_Items + "</TestProgram>");
        return file;
    }

    private static string Item(string p_Type, string p_Name, uint p_SubType, string p_StrValue)
    {
        // Every item logs to console and file, and has limits 0 and 1; the SubType and StrValue
        // select and parameterise what the item does.
        return "<TestItem><TestType>" + p_Type + "</TestType><TestName>" + p_Name + "</TestName><EnableConsole>True</EnableConsole>"
            + "<EnableLog>True</EnableLog><SubType>" + p_SubType + "</SubType><LowLimit>0</LowLimit><HighLimit>1</HighLimit>"
            + "<StrValue>" + p_StrValue + "</StrValue></TestItem>";
    }

    private TestProgram Loaded(Rig p_Rig, string p_Items)
    {
        var program = new TestProgram();
        program.m_SelsatiaDevice = p_Rig.Device;
        Assert.True(program.loadProgram(ProgramFile(p_Items)));
        program.DefProgress(m_Progress, m_Console);
        // A lot is started before Execute is called.
        program.StartLot("");
        return program;
    }

    [Fact]
    public void WorkerRunsTheProgramAndLogsEachItem()
    {
        using (var rig = new Rig())
        {
            TestProgram program = Loaded(rig, Item("DeviceInfo", "FW", 15, "0x14028180") + Item("DeviceInfo", "Other FW", 15, "0x1") + Item("DeviceInfo", "IDs", 107, ""));
            Assert.Equal("Line 1", program.getProgramName());
            Assert.Equal(3, program.getItemCount());

            program.Execute(false);

            // A single failing item is enough to put the whole program into the fail state.
            Assert.Equal(tPState.PS_StateFail, program.getState());
            Assert.EndsWith(">> FAIL <<", m_Console.Text);
            Assert.True(File.Exists("ptool_testlog.txt"), m_Console.Text + "|" + Directory.GetCurrentDirectory() + "|" + string.Join(",", Directory.GetFiles(m_Folder)));
            string[] log = File.ReadAllLines("ptool_testlog.txt");
            Assert.Equal(2, log.Length);
            Assert.StartsWith(">>DeviceInfo, Check FWID, PASS, 0000, (null), ", log[0]);
            Assert.StartsWith(">>DeviceInfo, Check FWID, FAIL, 1010, FWID Mismatch, ", log[1]);

            // The log is deleted first, so the six lines checked next come only from the second
            // run.
            File.Delete("ptool_testlog.txt");
            program.Execute(false, false, true);
            log = File.ReadAllLines("ptool_testlog.txt");
            Assert.Equal(6, log.Length);
            Assert.Equal("SN = 0x00012345", log[3]);
            Assert.StartsWith(">>DeviceInfo, Get HW/SN/FW, PASS", log[5]);
        }
    }

    [Fact]
    public void PassingProgramHandsTheLogToFileDispatcher()
    {
        // Written before the program reads its options, so the dispatcher flag is set for this
        // run.
        File.WriteAllText(Module1.AppendCurrentPath("config.ini"), "[Test]\r\nUseFileDispatcher=T\r\n");
        using (var rig = new Rig())
        {
            TestProgram program = Loaded(rig, Item("DeviceInfo", "FW", 15, "0x14028180"));
            program.readOptions(Module1.AppendCurrentPath("config.ini"));

            program.Execute(true);

            Assert.Equal(tPState.PS_StatePass, program.getState());
            Assert.EndsWith(">> PASS <<", m_Console.Text);
            // After the pass, ptool_testlog.txt is left empty and its content is found in the one
            // timestamped ptool_testlog_*.txt copy.
            Assert.Equal("", File.ReadAllText("ptool_testlog.txt"));
            string copy = Assert.Single(Directory.GetFiles(m_Folder, "ptool_testlog_*.txt"));
            Assert.StartsWith(">>DeviceInfo, Check FWID, PASS", File.ReadAllText(copy));
        }
        // m_UseFileDispatcher is static, so it is reset here to keep the setting from reaching
        // other tests.
        TestProgram.m_UseFileDispatcher = false;
    }

    [Fact]
    public void GoldenFileFeedsTheCellTest()
    {
        string golden = Module1.AppendCurrentPath("ptool_golden_limit.ini");
        using (var rig = new Rig())
        {
            var program = new TestProgram();
            program.m_SelsatiaDevice = rig.Device;

            // No program is loaded here; SaveGoldenFile works straight from the device set on the
            // program.
            Assert.True(program.SaveGoldenFile());

            string[] lines = File.ReadAllLines(golden);
            Assert.Equal("[OPEN_SHORT]", lines[0]);
            // The second and third lines of the OPEN_SHORT section hold 128 and 80 comma-separated
            // values, and each CD_ line in RAW_AVG holds 128.
            Assert.Equal(128, lines[1].Split(',').Length);
            Assert.Equal(80, lines[2].Split(',').Length);
            Assert.Contains("[RAW_AVG]", lines);
            Assert.Equal(128, Array.Find(lines, l => l.StartsWith("CD_31=")).Split(',').Length);

            var cell = new OpenShort(20, 0, "Cell", rig.Device);
            cell.setLowLimit(90);
            cell.setHighLimit(110);
            cell.Execute();
            Assert.Equal(t_TState.TS_Pass, cell.getState());

            rig.Controller.OpenCd.Add(3);
            cell.Execute();
            Assert.Equal(t_TState.TS_Fail, cell.getState());
            Assert.Equal(1102u, cell.Errorcode);
            Assert.Contains("CS0 CD3 = ", cell.getConsole());
        }
        File.Delete(golden);
    }

    [Fact]
    public void UtilityModeBuildsOneItemPrograms()
    {
        using (var rig = new Rig())
        {
            var program = new TestProgram();
            program.m_SelsatiaDevice = rig.Device;
            string firmware = Path.Combine(m_Folder, "fw.bin");
            File.WriteAllBytes(firmware, Rig.Firmware(3000, 2));

            // Utility mode 0 programs the file as firmware; the path is passed with backslash
            // separators.
            program.addUtoolItem(0, 0, firmware.Replace('/', '\\'), false);
            Assert.Equal(1, program.getItemCount());
            program.DefProgress(m_Progress, m_Console);
            program.Execute(false);
            Assert.Equal(tPState.PS_StatePass, program.getState());
            // The last payload byte (index 2999) is found at flash offset 0x1000 + 2999, so the
            // payload is written starting at 0x1000.
            Assert.Equal(File.ReadAllBytes(firmware)[2999], rig.Controller.Flash[0x1000 + 2999]);

            // Index 0 now holds a TouchPanel rather than the firmware item, built from this
            // comma-separated option string.
            program.addUtoolItem(2, 3, "True,15,2,5,800", false);
            TestItem gaussian = program.getTestItem(0);
            Assert.IsType<TouchPanel>(gaussian);
            // Only the last two fields of "True,15,2,5,800" end up in the item's StrValue, joined
            // with a semicolon.
            Assert.Equal("5;800", gaussian.getStrValue());
        }
    }

    private static T Field<T>(object p_Object, string p_Name)
    {
        // Reads a private instance field by reflection; a wrong name makes GetField return null
        // and the call throw.
        return (T)p_Object.GetType().GetField(p_Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p_Object);
    }

    private static void Pump(int p_Milliseconds)
    {
        // Spins the message loop for the given time, so timers and device-change messages are
        // handled on this thread.
        int end = Environment.TickCount + p_Milliseconds;
        while (Environment.TickCount < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Answers the next PasswordForm with the text (and the old password when given).</summary>
    private static void AnswerPassword(string p_Password, string p_OldPassword = null)
    {
        // A WinForms timer ticks on this UI thread, so it is armed before the click and answers
        // while the dialog waits for input.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
            {
                if (!(form is PasswordForm)) continue;
                // Stopped at the first match, so each call answers exactly one dialog.
                timer.Stop();
                ((TextBox)form.Controls.Find("textBox1", true)[0]).Text = p_Password;
                if (p_OldPassword != null) ((TextBox)form.Controls.Find("textBox_comment", true)[0]).Text = p_OldPassword;
                ((Button)form.Controls.Find("button_ok", true)[0]).PerformClick();
                return;
            }
        };
        timer.Start();
    }

    /// <summary>Presses OK on every message box that opens while the test runs.</summary>
    private static System.Windows.Forms.Timer DismissMessageBoxes()
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
            {
                // Matched by type name, and only one form is closed per tick.
                if (form.GetType().Name.Contains("MessageBox"))
                {
                    form.Close();
                    return;
                }
            }
        };
        timer.Start();
        // Returned so that the test's using block disposes the timer and stops the dismissing when
        // the test ends.
        return timer;
    }

    private static void Click(Form p_Form, string p_Button)
    {
        ((Button)p_Form.Controls.Find(p_Button, true)[0]).PerformClick();
    }

    private static string Box(Form p_Form, string p_Name)
    {
        // Controls.Find searches child controls recursively; a missing name throws on [0].
        return p_Form.Controls.Find(p_Name, true)[0].Text;
    }

    [Fact]
    public void WindowOpensClosesAndFollowsUnplugAndReplug()
    {
        using (var rig = new Rig(false))
        using (var window = new MainForm())
        {
            // Both interfaces are detached, so the OPEN click must connect and read the model and
            // serial on its own.
            rig.Device.m_HidTouch.detachUsbDevice();
            rig.Device.m_HidCustom.detachUsbDevice();
            window.Show();
            Click(window, "StartAlgo");
            Assert.Equal("F/W ID : S1.4.02 (r384) R2-B384", Box(window, "textBox_Model"));
            Assert.Equal("00012345", Box(window, "textBox_SN"));
            Assert.Equal("DUT (VID=0xFFF0, PID=0x0001) is connected !", Box(window, "textBox_Status"));
            Assert.Equal("CLOSE", Box(window, "StartAlgo"));

            Click(window, "button_Start");
            Assert.StartsWith("You have connected an unkown device", Box(window, "richTextBox_Console"));

            // Unplugging and pumping lets the window see the removal and show "Unload device !".
            HidBus.Unplug();
            Pump(500);
            Assert.Equal("Unload device !", Box(window, "textBox_Status"));
            HidBus.Plug(rig.Controller);
            // The longer pump leaves time for the window to reconnect and read the serial number
            // again after the replug.
            Pump(1500);
            Assert.Equal("00012345", Box(window, "textBox_SN"));

            // The same button now reads CLOSE; clicking it disconnects, clears the model box and
            // relabels the button OPEN.
            Click(window, "StartAlgo");
            Assert.Equal("", Box(window, "textBox_Model"));
            Assert.Equal("OPEN", Box(window, "StartAlgo"));
        }
    }

    [Fact]
    public void AdvanceUnlocksWithThePasswordAndChangePasswordNeedsTheOldOne()
    {
        using (DismissMessageBoxes())
        using (var window = new MainForm())
        {
            window.Show();
            Button advance = (Button)window.Controls.Find("button_Advance", true)[0];

            // A wrong password leaves the Advance button visible, and "00000000" unlocks it and
            // hides it.
            AnswerPassword("wrong");
            advance.PerformClick();
            Assert.True(advance.Visible);

            AnswerPassword("00000000");
            advance.PerformClick();
            Assert.False(advance.Visible);

            // The change is refused because the old password is wrong, and "00000000" still
            // unlocks afterwards.
            AnswerPassword("abcdefgh", "wrong");
            Click(window, "button1");
            Pump(200);
            AnswerPassword("00000000");
            advance.PerformClick();
            Assert.False(advance.Visible);

            // With the right old password the change takes effect, and "abcdefgh" unlocks from
            // then on.
            AnswerPassword("abcdefgh", "00000000");
            Click(window, "button1");
            AnswerPassword("abcdefgh");
            advance.PerformClick();
            Assert.False(advance.Visible);
        }
    }

    [Fact]
    public void AutoRunIsSavedInConfigIniAtExit()
    {
        // Disposing the window saves the checkbox, and a second window loads it back from
        // config.ini.
        using (var window = new MainForm())
        {
            ((CheckBox)window.Controls.Find("checkBox_AutoRun", true)[0]).Checked = true;
        }
        Assert.Contains("PluggedInAndRun=T", File.ReadAllText(Module1.AppendCurrentPath("config.ini")));
        using (var window = new MainForm())
        {
            Assert.True(((CheckBox)window.Controls.Find("checkBox_AutoRun", true)[0]).Checked);
        }
    }

    [Fact]
    public void ResetItemWaitsForTheDeviceToLeaveAndComeBackThenFailsTheKeyCheck()
    {
        using (var rig = new Rig(false))
        using (var window = new MainForm())
        {
            rig.Device.m_HidTouch.detachUsbDevice();
            rig.Device.m_HidCustom.detachUsbDevice();
            window.Show();
            Click(window, "StartAlgo");
            // The window's own program is used, so the item runs on the device connection the
            // window opened.
            TestProgram program = Field<TestProgram>(window, "m_TestProgram");
            Assert.True(program.loadProgram(ProgramFile(Item("ConnepelreVan", "Reset Device", 2, ""))));
            program.DefProgress(m_Progress, m_Console);
            program.StartLot("");

            program.Execute(true);

            TestItem reset = program.getTestItem(0);
            // The reset itself completes and the device comes back, shown by the status line, but
            // the key check that follows fails with 1007.
            Assert.Equal(1007u, reset.Errorcode);
            Assert.Equal("Security Key Feedback Error", reset.ErrorMsg);
            Assert.Equal("DUT (VID=0xFFF0, PID=0x0001) is connected !", Box(window, "textBox_Status"));
        }
    }

    private static string Parameter(int p_Id, string p_Name, int p_Type, int p_Length, string p_Value)
    {
        // One XMLS parameter entry: id, name, type, byte length and value.
        return "<Parameter><Id>" + p_Id + "</Id><Name>" + p_Name + "</Name><Type>" + p_Type + "</Type><Length>" + p_Length + "</Length><Value>" + p_Value + "</Value></Parameter>";
    }

    [Fact]
    public void XmlsParametersLoadedAtConnectAreProgrammedThenCompared()
    {
        string xmls = Module1.AppendCurrentPath("panel.xml");
        // Three parameters: Touch threshold id 40 = 9 and Gain id 41 = 33, each 1 byte long, and
        // Rate id 42 = 500, 2 bytes long.
        File.WriteAllText(xmls, "<Xmls><Firmware><FirmwareName>S</FirmwareName></Firmware><Parameters>" + Parameter(40, "Touch threshold", 1, 1, "9")
            + Parameter(41, "Gain", 1, 1, "33") + Parameter(42, "Rate", 3, 2, "500") + "</Parameters></Xmls>");
        // The window loads the XMLS file named here when it connects, before the program runs.
        File.WriteAllText(Module1.AppendCurrentPath("config.ini"), "[Test]\r\nXMLFile=panel.xml\r\n");
        using (var rig = new Rig(false))
        using (var window = new MainForm())
        {
            rig.Device.m_HidTouch.detachUsbDevice();
            rig.Device.m_HidCustom.detachUsbDevice();
            window.Show();
            Click(window, "StartAlgo");
            TestProgram program = Field<TestProgram>(window, "m_TestProgram");
            Assert.True(program.loadProgram(ProgramFile(Item("SetupConfig", "Program Flash (XMLS)", 0, "0") + Item("SetupConfig", "Compare Flash (XMLS)", 1, "0;0;0"))));
            program.DefProgress(m_Progress, m_Console);
            program.StartLot("");

            program.Execute(true);

            Assert.Equal(tPState.PS_StatePass, program.getState());
            // Each record is 2, type, then id and length each as two big-endian bytes, then the
            // value big-endian; Rate gives 2,3,0,42,0,2 and 500 = 0x01F4, and the records take 7 +
            // 7 + 8 = 22 bytes.
            Assert.Equal(new byte[] { 2, 1, 0, 40, 0, 1, 9, 2, 1, 0, 41, 0, 1, 33, 2, 3, 0, 42, 0, 2, 1, 0xF4 }, new ArraySegment<byte>(rig.Controller.Flash, 0x3A000, 22));

            TestItem compare = program.getTestItem(1);
            // Offset 13 is the last byte of the second record, the Gain value, which is changed
            // from 33 to 34.
            rig.Controller.Flash[0x3A000 + 13] = 34;
            compare.Execute();

            Assert.Equal(1811u, compare.Errorcode);
            Assert.Contains("Gain (41) = 34, expected 33", compare.getConsole());
            // Only the mismatching parameter is reported; Rate still matches and is not mentioned.
            Assert.DoesNotContain("Rate", compare.getConsole());
        }
        File.Delete(xmls);
    }
}
