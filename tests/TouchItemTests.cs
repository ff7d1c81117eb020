/*
 * Drives TouchPanel and PanelShift items against a fresh Rig for each test, with a shown form and
 * panel as their drawing surface. Items are run on a worker thread while the test thread pumps
 * messages, and an optional callback on the test thread can feed touches or press Cancel while the
 * item waits. Faults are injected through the controller's cell arrays and flash, and results are
 * checked through item state, error codes, console and log text, and flash contents.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using HidStandIn;
using testprogram.testitem;
using Xunit;

/// <summary>TouchPanel and PanelShift over the stand-in, run on a worker thread as the program runs items.</summary>
public class TouchItemTests : IDisposable
{
    private readonly Rig m_Rig = new Rig();
    private readonly Form m_Form = new Form();
    private readonly Panel m_Panel = new Panel { Width = 400, Height = 300 };

    public TouchItemTests()
    {
        m_Form.Controls.Add(m_Panel);
        m_Form.Show();
    }

    public void Dispose()
    {
        m_Form.Dispose();
        m_Rig.Dispose();
    }

    /// <summary>Runs the item on a worker thread while this thread pumps the window messages.</summary>
    private static void RunOnWorker(TestItem p_Item, Action p_WhileRunning = null)
    {
        // Execute runs off the test thread, so any UI work the item hands to this thread is
        // handled by the DoEvents loop below.
        var worker = new Thread(p_Item.Execute);
        worker.Start();
        while (worker.IsAlive)
        {
            Application.DoEvents();
            if (p_WhileRunning != null) p_WhileRunning();
            Thread.Sleep(10);
        }
    }

    private T Item<T>(T p_Item, double p_Low, double p_High, string p_StrValue) where T : TestItem
    {
        p_Item.m_SelsatiaDevice = m_Rig.Device;
        p_Item.setLowLimit(p_Low);
        p_Item.setHighLimit(p_High);
        if (p_StrValue != null) p_Item.setStrValue(p_StrValue);
        // The item gets the panel and form from this fixture and the sizes 640 and 480.
        p_Item.PrepareEnv(m_Panel, m_Form, null, 640, 480);
        return p_Item;
    }

    [Fact]
    public void FullScreenDrawsACrossAtTheEdgeAndEscClosesItWhenCancelIsHidden()
    {
        // One screen built with the five-argument constructor and one with three; each must be
        // disposed by its Cancel button after a cross is drawn at the corner.
        foreach (BriteFen.FullScreen screen in new[] { new BriteFen.FullScreen(200, 150, false, false, 3), new BriteFen.FullScreen(200, 150, false) })
        {
            screen.Show();
            screen.drawCross(new System.Drawing.Point(0, 0));
            screen.CancelButton.PerformClick();
            Assert.True(screen.IsDisposed);
        }
    }

    [Fact]
    public void CalibrationSavesTheReferenceImage()
    {
        TouchPanel item = Item(new TouchPanel(0, 0, "Calibration"), 1, 0, null);

        RunOnWorker(item);

        Assert.Equal(t_TState.TS_Pass, item.getState());
        // 0xFF is the erased flash value, so a different byte at 0x3F000 + 1 shows the reference
        // image was written.
        Assert.NotEqual(0xFF, m_Rig.Controller.Flash[0x3F000 + 1]);
    }

    [Fact]
    public void CalibrationCancelledByClosingTheCanvas()
    {
        // The low limit of 0, compared with 1 above, leaves the item waiting on the full-screen
        // canvas until the callback cancels it.
        TouchPanel item = Item(new TouchPanel(0, 0, "Calibration"), 0, 0, null);
        int started = Environment.TickCount;

        RunOnWorker(item, delegate
        {
            // The callback waits one second and until the canvas is visible before cancelling; the
            // cancelled item fails with 2712.
            if (Environment.TickCount - started > 1000 && m_Rig.Device.m_FullScreen.Visible)
                m_Rig.Device.m_FullScreen.CancelButton.PerformClick();
        });

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(2712u, item.Errorcode);
    }

    [Fact]
    public void GaussianStatisticsAgainstTheLimits()
    {
        // Same StrValue and limits for both runs, so only the injected noise differs; the clean
        // run logs an average of 20.
        TouchPanel clean = Item(new TouchPanel(3, 0, "Gaussian"), 15, 2, "1;2100;0;0;0");
        RunOnWorker(clean);
        Assert.Equal(t_TState.TS_Pass, clean.getState());
        Assert.Contains("Processing_Avg=20", clean.getLogContent());

        // Cells are indexed CD * 48 + CS, so 5 * 48 + 5 = 245 is CS5 CD5, made noisy with 900.
        m_Rig.Controller.NoisyCells[5 * 48 + 5] = 900;
        TouchPanel noisy = Item(new TouchPanel(3, 0, "Gaussian"), 15, 2, "1;2100;0;0;0");
        RunOnWorker(noisy);
        Assert.Equal(t_TState.TS_Fail, noisy.getState());
        Assert.Equal(2713u, noisy.Errorcode);
    }

    [Fact]
    public void RawDataFramesSavedToCsv()
    {
        // The files already present are recorded, so the new CSV is the one name missing from this
        // list.
        string[] before = Directory.GetFiles(".", "RawData_*.csv");
        TouchPanel item = Item(new TouchPanel(6, 0, "Save Raw Data"), 2, 0, "0;0");

        RunOnWorker(item);

        Assert.Equal(t_TState.TS_Pass, item.getState());
        string csv = Assert.Single(Directory.GetFiles(".", "RawData_*.csv"), f => Array.IndexOf(before, f) < 0);
        string[] rows = File.ReadAllLines(csv);
        // Deleted before the row count is checked, so a failing assert does not leave the file
        // behind.
        File.Delete(csv);
        Assert.Equal(64, rows.Length);
    }

    [Fact]
    public void LocalMinCheckWithReferenceAndMask()
    {
        // A reference is taken first, and the Local Min checks that follow compare against it.
        RunOnWorker(Item(new TouchPanel(11, 0, "Reference"), 4, 0, null));
        TouchPanel check = Item(new TouchPanel(7, 0, "Local Min"), 0, 0, "4;100");
        RunOnWorker(check);
        Assert.Equal(t_TState.TS_Pass, check.getState());

        // Index 6 * 48 + 9 = 297 is CS9 CD6, the cell named in the console.
        m_Rig.Controller.CellOffset[6 * 48 + 9] = -400;
        check = Item(new TouchPanel(7, 0, "Local Min"), 0, 0, "4;100");
        RunOnWorker(check);
        Assert.Equal(t_TState.TS_Fail, check.getState());
        Assert.Equal(2716u, check.Errorcode);
        Assert.Contains("Local min at CS9 CD6", check.getConsole());

        RunOnWorker(Item(new TouchPanel(9, 0, "Set Mask"), 0, 0, "4;100"));
        // Cell 297 lives in mask byte 297 / 8 = 37, at bit 297 % 8 = 1, so the masked byte is 0xFF
        // with bit 1 cleared (0xFD); the masked cell no longer fails the check.
        Assert.Equal(0xFF & ~(1 << ((6 * 48 + 9) % 8)), m_Rig.Controller.Flash[0x3E000 + (6 * 48 + 9) / 8]);
        check = Item(new TouchPanel(7, 0, "Local Min"), 0, 0, "4;100");
        RunOnWorker(check);
        Assert.Equal(t_TState.TS_Pass, check.getState());

        // Remove Mask sets the byte back to 0xFF, so the same cell fails the check again.
        RunOnWorker(Item(new TouchPanel(8, 0, "Remove Mask"), 0, 0, null));
        Assert.Equal(0xFF, m_Rig.Controller.Flash[0x3E000 + (6 * 48 + 9) / 8]);
        check = Item(new TouchPanel(7, 0, "Local Min"), 0, 0, "4;100");
        RunOnWorker(check);
        Assert.Equal(t_TState.TS_Fail, check.getState());
    }

    [Fact]
    public void PanelShiftFitsTheShiftOfTheSpotsAndInvertsIt()
    {
        PanelShift item = Item(new PanelShift(0, 0, "Measure Spots"), 0, 0, "0;0");
        // The callback gives 30 reports per spot, more than the 5 touches the item needs.
        item.m_NbOfTouchPerSpot = 5;
        // fed is the last spot that was given touches, seen is the spot being timed, and since is
        // the tick when seen first appeared.
        int fed = -1, seen = -1, since = 0;
        RunOnWorker(item, delegate
        {
            // Each cross gets its 30 reports once the spot has been shown for a moment.
            if (item.m_TargetedXY == null || item.m_SpotIndex >= item.m_TargetedXY.Length || fed == item.m_SpotIndex) return;
            if (seen != item.m_SpotIndex) { seen = item.m_SpotIndex; since = Environment.TickCount; }
            if (Environment.TickCount - since < 300) return;
            fed = item.m_SpotIndex;
            System.Drawing.Point target = item.m_TargetedXY[fed];
            // Every report is offset by +500 in X and -300 in Y, so the fit should find unit scale
            // and offsets of about -500 and +300, the inverse of that shift.
            for (int i = 0; i < 30; i++)
                m_Rig.Controller.AddTouchFrame(new TouchPoint(1, (ushort)(target.X + 500), (ushort)(target.Y - 300), true));
        });

        Assert.Equal(t_TState.TS_Pass, item.getState());
        Assert.Equal(1.0, item.m_A00, 2);
        Assert.Equal(0.0, item.m_A01, 2);
        Assert.InRange(item.m_B0, -503, -497);
        Assert.InRange(item.m_B1, 297, 303);
        Assert.True(m_Rig.Controller.CalibrationSet);

        PanelShift inverse = Item(new PanelShift(2, 0, "Inverse Edge Corner"), 0, 0, "0;0");
        RunOnWorker(inverse);
        Assert.Equal(t_TState.TS_Pass, inverse.getState());
        // (int)(640 / 3.779527559055) is 169, and 500 * 169 / 32768 = 2.5787, so the console must
        // show DX0=2.58.
        Assert.Contains("DX0=" + (500 * (640 / 3.779527559055 > 0 ? (int)(640 / 3.779527559055) : 0) / 32768.0).ToString("0.00"), inverse.getConsole());
    }

    [Fact]
    public void EdgeCornersFromTheDialogGiveTheShiftAndCancelAborts()
    {
        foreach (bool ok in new[] { true, false })
        {
            PanelShift item = Item(new PanelShift(1, 0, "Measure Edge Corner"), 0, 0, "0;0");
            // The timer runs on this thread and fires while the PSEdgeForm dialog is open, because
            // Execute is called directly here instead of on a worker.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!(form is PSEdgeForm)) continue;
                    timer.Stop();
                    // All four edge values are set to 1, then OK or Cancel is pressed; OK gives
                    // unit scale with offsets near -194 and 0, and Cancel fails with 2712.
                    foreach (string name in new[] { "DX0", "DX1", "DX2", "DX3" })
                        ((NumericUpDown)form.Controls.Find(name, true)[0]).Value = 1;
                    (ok ? form.AcceptButton : form.CancelButton).PerformClick();
                    return;
                }
            };
            timer.Start();

            item.Execute();

            if (ok)
            {
                Assert.Equal(t_TState.TS_Pass, item.getState());
                Assert.Equal(1.0, item.m_A00, 3);
                Assert.InRange(item.m_B0, -196, -192);
                Assert.InRange(item.m_B1, -1, 1);
            }
            else
            {
                Assert.Equal(t_TState.TS_Fail, item.getState());
                Assert.Equal(2712u, item.Errorcode);
            }
        }
    }

    [Fact]
    public void PanelShiftWithoutTouchesTimesOut()
    {
        PanelShift item = Item(new PanelShift(0, 0, "Measure Spots"), 0, 0, "0;0");

        // No touches are ever fed, so the item runs until it gives up and fails with 2720.
        RunOnWorker(item);

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(2720u, item.Errorcode);
    }
}
