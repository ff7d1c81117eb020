/*
 * Runs the raw-image items OpenShort, NoiseTest, ShortCheck and LineToLine against the rig's
 * panel, first clean and then with the controller set to give open, shorted, noisy or offset
 * lines. Run attaches the device, sets both limits and an optional StrValue, then executes the
 * item. Passes and Fails check state, error code and a fragment of the console. Cells are indexed
 * as row * 48 + column, with rows as CD lines and columns as CS lines, which matches the 32-row,
 * 48-column CSV.
 */
using System;
using System.IO;
using testprogram.testitem;
using Xunit;

/// <summary>The raw-image items over the stand-in's panel, clean and with the fault each item exists to catch.</summary>
public class RawItemTests : IDisposable
{
    private readonly Rig m_Rig = new Rig();

    public void Dispose()
    {
        m_Rig.Dispose();
    }

    private T Run<T>(T p_Item, double p_Low, double p_High, string p_StrValue = null) where T : TestItem
    {
        p_Item.m_SelsatiaDevice = m_Rig.Device;
        p_Item.setLowLimit(p_Low);
        p_Item.setHighLimit(p_High);
        if (p_StrValue != null) p_Item.setStrValue(p_StrValue);
        p_Item.Execute();
        return p_Item;
    }

    private static void Passes(TestItem p_Item)
    {
        // On failure the message shows the item's error text and console.
        Assert.True(p_Item.getState() == t_TState.TS_Pass, p_Item.ErrorMsg + " " + p_Item.getConsole());
    }

    private static void Fails(TestItem p_Item, uint p_Code, string p_Where)
    {
        Assert.Equal(t_TState.TS_Fail, p_Item.getState());
        Assert.Equal(p_Code, p_Item.Errorcode);
        // An empty p_Where matches any console text.
        Assert.Contains(p_Where, p_Item.getConsole());
    }

    [Fact]
    public void OpenShortLineAverageFindsAnOpenLineAndSavesTheRawCsv()
    {
        Passes(Run(new OpenShort(0, 0, "Open"), 1500, 2500));

        // Line CS5 reads about 150 instead of about 2000, which is below the 1500 low limit.
        m_Rig.Controller.OpenCs.Add(5);
        string[] before = Directory.GetFiles(".", "OpenShort_*.csv");
        OpenShort item = Run(new OpenShort(0, 0, "Open"), 1500, 2500, "4;0;0;1;0");
        Fails(item, 1101, "CS5 = 150");
        // The trailing space keeps CS40 to CS47 from matching; only the open line is reported.
        Assert.DoesNotContain("CS4 ", item.getConsole());

        // The new CSV is the one that was not in the working folder's list before the run.
        string csv = Assert.Single(Directory.GetFiles(".", "OpenShort_*.csv"), f => Array.IndexOf(before, f) < 0);
        string[] rows = File.ReadAllLines(csv);
        File.Delete(csv);
        Assert.Equal(32, rows.Length);
        Assert.Equal(48, rows[0].Split(',').Length);
        // Row 3, column 5 belongs to CS5 and holds about 150.
        Assert.InRange(double.Parse(rows[3].Split(',')[5], System.Globalization.CultureInfo.InvariantCulture), 140, 160);
    }

    [Fact]
    public void OpenShortShowsItsMatrixOnEveryRun()
    {
        using (var form = new System.Windows.Forms.Form())
        {
            var panel = new System.Windows.Forms.Panel { Width = 200, Height = 100 };
            form.Controls.Add(panel);
            form.Show();
            var item = new OpenShort(0, 0, "Open");
            item.m_SelsatiaDevice = m_Rig.Device;
            // Prepared once on a shown form, the same item must pass on two runs in a row.
            item.PrepareEnv(panel, form, null, 320, 240);
            Passes(Run(item, 1500, 2500, "4;0;1;0;0"));
            Passes(Run(item, 1500, 2500, "4;0;1;0;0"));
        }
    }

    [Fact]
    public void OpenShortGoldenMeasuresAverageAndDeviation()
    {
        var item = new OpenShort(0, 1, "", m_Rig.Device);
        // Row 2, column 3 gets 300 in NoisyCells; the golden run keeps that cell's average near
        // 2000 and its deviation between 50 and 300, while column 4 next to it stays under 5.
        m_Rig.Controller.NoisyCells[2 * 48 + 3] = 300;

        Assert.True(item.OpenShortGolden());

        Assert.InRange(item.get_Raw_Golden(0, 3, 2), 1900, 2100);
        Assert.InRange(item.get_Raw_Golden(1, 3, 2), 50, 300);
        Assert.InRange(item.get_Raw_Golden(1, 4, 2), 0, 5);
        Assert.InRange(item.get_CS_Golden(0, 10), 1900, 2100);
        Assert.InRange(item.get_CD_Golden(0, 31), 1900, 2100);
        // Index 48 is past the 48 CS lines and reads 0.
        Assert.Equal(0, item.get_CS_Golden(0, 48));
    }

    [Fact]
    public void OpenShortCellNeedsTheGoldenFile()
    {
        // Without the golden limit file beside the program, the cell subtype fails with 1003.
        File.Delete(Module1.AppendCurrentPath("ptool_golden_limit.ini"));

        Fails(Run(new OpenShort(20, 0, "Cell"), 80, 120), 1003, "");
    }

    [Fact]
    public void BadStrValueFieldFailsTheItem()
    {
        // The x in the second field cannot be parsed, so the item fails with 1004.
        OpenShort item = Run(new OpenShort(0, 0, "Open"), 1500, 2500, "8;x;0;0;0");

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1004u, item.Errorcode);
    }

    [Fact]
    public void NoiseMinAndMaxCatchANoisyCell()
    {
        Passes(Run(new NoiseTest(0, 0, "Min"), 1900, 2100, "8;0"));
        Passes(Run(new NoiseTest(1, 0, "Max"), 1900, 2100, "8;0"));

        // Row 10, column 7 is made noisy, so both min and max report CS7.
        m_Rig.Controller.NoisyCells[10 * 48 + 7] = 900;
        Fails(Run(new NoiseTest(0, 0, "Min"), 1900, 2100, "8;0"), 1201, "CS7 = ");
        Fails(Run(new NoiseTest(1, 0, "Max"), 1900, 2100, "8;0"), 1201, "CS7 = ");
    }

    [Fact]
    public void NoiseGoldenKeepsLowestAndHighestPerLine()
    {
        var item = new NoiseTest(0, 0, "", m_Rig.Device);
        // An open CS2 gives a lowest value near 145 and a highest near 155, while CS3 stays just
        // over 2000; index 100 reads 0.
        m_Rig.Controller.OpenCs.Add(2);

        Assert.True(item.NoiseGolden());

        Assert.InRange(item.get_CS_Golden(0, 2), 140, 150);
        Assert.InRange(item.get_CS_Golden(1, 2), 150, 160);
        Assert.InRange(item.get_CS_Golden(1, 3), 2000, 2050);
        Assert.Equal(0, item.get_CS_Golden(1, 100));
    }

    [Fact]
    public void ShortCheckStdFindsShortedCsLines()
    {
        Passes(Run(new ShortCheck(0, 0, "Std"), 0, 0));

        m_Rig.Controller.ShortedCs.Add(new[] { 8, 9 });
        ShortCheck item = Run(new ShortCheck(0, 0, "Std"), 0, 0);
        Fails(item, 1301, "CS8 std");
        Assert.Contains("CS9 std", item.getConsole());
    }

    [Fact]
    public void ShortCheckCdAverageFindsShortedCdLines()
    {
        Passes(Run(new ShortCheck(1, 0, "CD"), 0, 3000));

        m_Rig.Controller.ShortedCd.Add(new[] { 10, 11 });
        ShortCheck item = Run(new ShortCheck(1, 0, "CD"), 0, 3000);
        Fails(item, 1301, "CD10/11 Diff = ");
        // Only the shorted pair's difference is reported, not the pair before it.
        Assert.DoesNotContain("CD9/10", item.getConsole());
    }

    [Fact]
    public void ShortCheckCdDisablePinFindsShortedCdLines()
    {
        Passes(Run(new ShortCheck(2, 0, "CD Disable"), 130, 65500));
        // A passing run leaves CdSelect[0] at 0xFFFF; the failing run below leaves CdSelect[5] at
        // 0xFFFF too.
        Assert.Equal(0xFFFF, m_Rig.Controller.CdSelect[0]);

        m_Rig.Controller.ShortedCd.Add(new[] { 4, 5 });
        ShortCheck item = Run(new ShortCheck(2, 0, "CD Disable"), 130, 65500);
        // The shorted lines CD4 and CD5 read 60, which is under the 130 low limit.
        Fails(item, 1301, "CD4 = 60");
        Assert.Contains("CD5 = 60", item.getConsole());
        Assert.Equal(0xFFFF, m_Rig.Controller.CdSelect[5]);
    }

    [Fact]
    public void ShortCheckCsRatioFindsShortedCsLines()
    {
        Passes(Run(new ShortCheck(3, 0, "CS Ratio"), 1.5, 130));

        m_Rig.Controller.ShortedCs.Add(new[] { 20, 21 });
        ShortCheck item = Run(new ShortCheck(3, 0, "CS Ratio"), 1.5, 130);
        Fails(item, 1301, "CS20 ratio");
        Assert.Equal(0xFFFF, m_Rig.Controller.CsSelect[1]);
    }

    [Fact]
    public void ShortCheckMergeFindsShortedCdLines()
    {
        Passes(Run(new ShortCheck(5, 0, "Merge"), 0, 0, "2;0;0;0"));

        m_Rig.Controller.ShortedCd.Add(new[] { 20, 21 });
        Fails(Run(new ShortCheck(5, 0, "Merge"), 0, 0, "2;0;0;0"), 1301, "CD20 merged = 60");
    }

    [Fact]
    public void ShortCheckTotemMarksCdLinesOfDiagonalHotCells()
    {
        Passes(Run(new ShortCheck(6, 0, "Totem"), 0, 0));

        m_Rig.Controller.CellOffset[7 * 48 + 10] = 4000;
        m_Rig.Controller.CellOffset[8 * 48 + 13] = 4000;
        // The passing run uses subtype 6 and this one subtype 8; offsets at CD7/CS10 and CD8/CS13
        // mark CD7 and CD8 but not CD9.
        ShortCheck item = Run(new ShortCheck(8, 0, "Totem"), 0, 0);
        Fails(item, 1301, "CD7 totem short");
        Assert.Contains("CD8 totem short", item.getConsole());
        Assert.DoesNotContain("CD9 ", item.getConsole());
    }

    [Fact]
    public void LineToLineFindsAStepBetweenCdLines()
    {
        Passes(Run(new LineToLine(0, 0, "L2L"), 3000, 0));

        // Adding 3500 to every cell of CD12 makes the steps into it and out of it both exceed the
        // 3000 limit.
        for (int x = 0; x < 48; x++) m_Rig.Controller.CellOffset[12 * 48 + x] = 3500;
        LineToLine item = Run(new LineToLine(0, 0, "L2L"), 3000, 0);
        Fails(item, 1401, "CD11-CD12 = ");
        Assert.Contains("CD12-CD13 = ", item.getConsole());
    }
}
