/*
 * Drives the PTool_Params editor over a TestProgram the way a user would. Insert answers the item
 * picker through a polling Forms timer, and Describe flattens every item into one string that can
 * be compared. The first test builds a program, edits it, saves it and reopens it in both plain
 * and password-locked form. The second test checks an insert with nothing picked and an insert at
 * a position past the end. The temp folder and the shown editor belong to one test and are removed
 * in Dispose.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BriteFen;
using testprogram;
using testprogram.testitem;
using Xunit;

/// <summary>The test-program editor behind Configuration, as a user drives it.</summary>
public class EditorTests : IDisposable
{
    private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "editor_" + Guid.NewGuid().ToString("N"));
    private readonly TestProgram m_Program = new TestProgram();
    private readonly byte[] m_Password = Encoding.ASCII.GetBytes("pw123456");
    private readonly PTool_Params m_Editor;

    public EditorTests()
    {
        Directory.CreateDirectory(m_Folder);
        m_Editor = new PTool_Params(m_Program, m_Password);
        m_Editor.Show();
    }

    public void Dispose()
    {
        m_Editor.Dispose();
        Directory.Delete(m_Folder, true);
    }

    /// <summary>Picks entry p_Index in the item list and presses Insert; -1 first clears the selection, presses Insert, then Cancel.</summary>
    private void Insert(int p_Index)
    {
        // The timer starts before m_Editor.Insert because the picker only exists once that call
        // has opened it; the timer polls every 50 ms and stops at the first PTool_ItemList it
        // finds.
        var timer = new Timer { Interval = 50 };
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
            {
                if (!(form is PTool_ItemList)) continue;
                timer.Stop();
                var list = (ListBox)form.Controls.Find("listBox1", true)[0];
                // For -1 the list first selects entry 0 and then clears the selection, so Add is
                // pressed with nothing picked.
                list.SelectedIndex = Math.Max(p_Index, 0);
                if (p_Index < 0) list.SelectedIndex = -1;
                ((Button)form.Controls.Find("button_add", true)[0]).PerformClick();
                // Cancel is pressed only if Add left the picker open, so the picker is closed
                // either way.
                if (!form.IsDisposed) ((Button)form.Controls.Find("button_cancel", true)[0]).PerformClick();
                return;
            }
        };
        timer.Start();
        m_Editor.Insert();
    }

    private string Describe(TestProgram p_Program)
    {
        var text = new StringBuilder();
        // Each item becomes Position:Type/SubType/Name/Low/StrValue/Console; for example
        // 0:OpenShort/0/Open lines/1500.5/4;0;0;0;0/False; as asserted below.
        foreach (TestItem item in p_Program.getTestList())
            text.Append(item.Position + ":" + item.GetType().Name + "/" + item.SubType + "/" + item.getTestName() + "/" + item.getLowLimit() + "/" + item.getStrValue() + "/" + item.enConsole + ";");
        return text.ToString();
    }

    [Fact]
    public void ProgramBuiltEditedSavedAndOpenedAgain()
    {
        Insert(39);
        m_Editor.Select(0);
        Insert(1);
        m_Editor.Select(0);
        Insert(12);
        // By this assert, the three inserts leave OpenShort, DeviceInfo and BarCodeInfo at
        // positions 0, 1 and 2.
        Assert.Equal("0:OpenShort;1:DeviceInfo;2:BarCodeInfo;", string.Concat(Array.ConvertAll(new[] { 0, 1, 2 }, i => i + ":" + m_Program.getTestItem(i).GetType().Name + ";")));

        m_Editor.Select(2);
        // By the later assert, moving entry 2 with true brings BarCodeInfo to position 1, so
        // deleting entry 2 then removes DeviceInfo.
        m_Editor.Move(true);
        m_Editor.Select(2);
        m_Editor.Delete();
        m_Editor.Select(0);
        m_Editor.SetEdits("Open lines", "1500.5", "2500", "4;0;0;0;0", true, false);
        m_Editor.ApplyEdits();
        string built = Describe(m_Program);
        // The inserted BarCodeInfo keeps its defaults: name Get BarCode, low limit 0, StrValue
        // 19;0 and console True.
        Assert.Equal("0:OpenShort/0/Open lines/1500.5/4;0;0;0;0/False;1:BarCodeInfo/0/Get BarCode/0/19;0/True;", built);

        string plain = Path.Combine(m_Folder, "line.clth");
        m_Editor.SaveTo(plain);
        var reopened = new TestProgram();
        Assert.True(reopened.loadProgram(plain));
        Assert.Equal(built, Describe(reopened));

        string locked = Path.Combine(m_Folder, "line.encp");
        m_Editor.SaveTo(locked);
        // The .encp save must not show item type names as plain text.
        Assert.DoesNotContain("OpenShort", File.ReadAllText(locked));
        byte[] password;
        string temporary;
        // Opening the locked file yields the password and a temporary decrypted copy, which is
        // deleted here; the password must be the one the editor was built with.
        Assert.NotNull(BriteFen.Program.OpenProgramFile(locked, out password, out temporary));
        File.Delete(temporary);
        Assert.Equal(m_Password, password);
        // The list is cleared first, so only OpenFrom can restore the description.
        m_Program.clearTestList();
        Assert.True(m_Editor.OpenFrom(locked));
        Assert.Equal(built, Describe(m_Program));
    }

    [Fact]
    public void InsertWithNothingPickedAddsNothingAndAPositionPastTheListGoesFirst()
    {
        Insert(-1);
        Assert.Equal(0, m_Program.getItemCount());

        Insert(39);
        using (var picker = new PTool_ItemList(m_Program))
        {
            // Position 150 is past the one-item list, yet entry 1 still lands at 0 and pushes the
            // earlier item to 1.
            picker.setPosition(150);
            picker.Show();
            var list = (ListBox)picker.Controls.Find("listBox1", true)[0];
            list.SelectedIndex = 1;
            ((Button)picker.Controls.Find("button_add", true)[0]).PerformClick();
        }
        Assert.IsType<DeviceInfo>(m_Program.getTestItem(0));
        Assert.IsType<BarCodeInfo>(m_Program.getTestItem(1));

        m_Program.removeTestItem(0);
        // The list already holds a BarCodeInfo, and adding a second one leaves the count at 1.
        m_Program.addAfterTestItem(0, new BarCodeInfo(0, 0, "Get BarCode"));
        Assert.Equal(1, m_Program.getItemCount());
    }
}
