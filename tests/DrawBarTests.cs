/*
 * Drives DrawBar drawing items on an 800 by 600 canvas. Each test queues touch frames on the rig's
 * controller before Execute, then checks the item's state and error code. Item builds and prepares
 * the item on a shown form. At scales canvas pixels to controller units, and Stroke turns a
 * straight line into a run of frames that ends with the tip off. The escape test queues no frames
 * and instead clicks the cancel button from a Forms timer while Execute runs.
 */
using System;
using System.Windows.Forms;
using HidStandIn;
using testprogram.testitem;
using Xunit;

/// <summary>DrawBar on the full-screen canvas, driven by the stand-in's scripted touches.</summary>
public class DrawBarTests : IDisposable
{
    /// <summary>
    /// Canvas size in pixels; it is passed to PrepareEnv and is also the divisor in At, so touches
    /// and the prepared canvas share one scale.
    /// </summary>
    private const int Width = 800;
    private const int Height = 600;
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own rig, form and panel,
    /// and Dispose releases them.
    /// </summary>
    private readonly Rig m_Rig = new Rig();
    private readonly Form m_Form = new Form();
    private readonly Panel m_Panel = new Panel { Width = 400, Height = 300 };

    public DrawBarTests()
    {
        m_Form.Controls.Add(m_Panel);
        m_Form.Show();
    }

    public void Dispose()
    {
        // The form is released before the rig the items talk to.
        m_Form.Dispose();
        m_Rig.Dispose();
    }

    private DrawBar Item(uint p_SubType, double p_Low, double p_High, string p_StrValue)
    {
        var item = new DrawBar(p_SubType, 0, "Draw", m_Rig.Device);
        item.setLowLimit(p_Low);
        item.setHighLimit(p_High);
        // Null keeps the item's own default StrValue, which the independent-draw test relies on.
        if (p_StrValue != null) item.setStrValue(p_StrValue);
        item.PrepareEnv(m_Panel, m_Form, null, Width, Height);
        return item;
    }

    /// <summary>A touch at pixel (x, y) of the canvas, in the controller's 0..32767 units.</summary>
    private static TouchPoint At(byte p_Slot, int p_X, int p_Y, bool p_Tip = true)
    {
        // Integer division truncates: pixel (400, 300) gives 400 * 32767 / 800 = 16383 and 300 *
        // 32767 / 600 = 16383, and the far edge 800 gives exactly 32767.
        return new TouchPoint(p_Slot, (ushort)(p_X * 32767 / Width), (ushort)(p_Y * 32767 / Height), p_Tip);
    }

    [Fact]
    public void FreeDrawingPassesWhenItsFingersDrewTogether()
    {
        DrawBar item = Item(0, 2, 10, null);
        // Fifteen frames at x = 100, 120 … 380, with finger 1 at y = 100 and finger 2 at y = 300,
        // so both fingers move together; a last frame then sets both tips off.
        for (int x = 100; x < 400; x += 20)
            m_Rig.Controller.AddTouchFrame(At(1, x, 100), At(2, x, 300));
        m_Rig.Controller.AddTouchFrame(At(1, 400, 100, false), At(2, 400, 300, false));

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
        Assert.True(m_Rig.Device.m_FullScreen.IsDisposed);
    }

    [Fact]
    public void FreeDrawingWithOneFingerTooFewTimesOut()
    {
        // Both limits are 2, but a single finger touches only once, so the test expects failure
        // with 1931.
        DrawBar item = Item(0, 2, 2, null);
        m_Rig.Controller.AddTouchFrame(At(1, 100, 100));
        m_Rig.Controller.AddTouchFrame(At(1, 100, 100, false));

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1931u, item.Errorcode);
    }

    [Fact]
    public void FourPointsInTurnPass()
    {
        DrawBar item = Item(3, 5, 10, "0;20;5;0;3");
        int r = 30;
        // One tap 30 pixels in from each corner, in the order top-left, top-right, bottom-right,
        // bottom-left, and each tap is followed by a tip-off frame.
        foreach (int[] corner in new[] { new[] { r, r }, new[] { Width - r, r }, new[] { Width - r, Height - r }, new[] { r, Height - r } })
        {
            m_Rig.Controller.AddTouchFrame(At(1, corner[0], corner[1]));
            m_Rig.Controller.AddTouchFrame(At(1, corner[0], corner[1], false));
        }

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
    }

    [Fact]
    public void TenFingersTogetherPass()
    {
        DrawBar item = Item(4, 5, 10, null);
        var touches = new TouchPoint[10];
        // Slots 1 to 10 at x = 60, 120 … 600 on the middle row, all in one frame, with no tip-off
        // frame after it.
        for (byte i = 0; i < 10; i++) touches[i] = At((byte)(i + 1), 60 + i * 60, 300);
        m_Rig.Controller.AddTouchFrame(touches);

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
    }

    private void Stroke(int p_X0, int p_Y0, int p_X1, int p_Y1)
    {
        // Gives 61 frames from start to end inclusive, then a tip-off at the end point; for x from
        // 36 to 764 each step adds 728 * i / 60, so i = 1 gives x = 48.
        for (int i = 0; i <= 60; i++)
            m_Rig.Controller.AddTouchFrame(At(1, p_X0 + (p_X1 - p_X0) * i / 60, p_Y0 + (p_Y1 - p_Y0) * i / 60));
        m_Rig.Controller.AddTouchFrame(At(1, p_X1, p_Y1, false));
    }

    [Fact]
    public void AdvancedFramePassesOnTheFourSidesDrawn()
    {
        DrawBar item = Item(1, 5, 20, "0;10;5;0;0");
        int a = 36, right = Width - 36, bottom = Height - 36;
        Stroke(a, a, right, a);
        Stroke(right, a, right, bottom);
        Stroke(a, a, a, bottom);
        Stroke(a, bottom, right, bottom);

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
    }

    [Fact]
    public void SimpleFramePassesOnTheFourSidesDrawn()
    {
        DrawBar item = Item(2, 5, 20, "0;10;5;0;0");
        int a = 36, right = Width - 36, bottom = Height - 36;
        Stroke(a, a, right, a);
        Stroke(right, a, right, bottom);
        Stroke(a, a, a, bottom);
        Stroke(a, bottom, right, bottom);
        // The simple frame gets the same four sides plus both diagonals.
        Stroke(a, a, right, bottom);
        Stroke(right, a, a, bottom);

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
    }

    [Fact]
    public void AdvancedFrameFailsOnAStrokeOffThePath()
    {
        DrawBar item = Item(1, 5, 20, "0;10;5;0;0");
        // Ten frames along the middle row at x = 300 to 480, with no tip-off frame; the expected
        // failure is 1933.
        for (int x = 300; x < 500; x += 20)
            m_Rig.Controller.AddTouchFrame(At(1, x, Height / 2));

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1933u, item.Errorcode);
    }

    [Fact]
    public void SimpleFrameFailsOnAStrokeOffTheCorners()
    {
        DrawBar item = Item(2, 5, 20, "0;10;5;0;0");
        Stroke(36, 300, Width - 36, 36);

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1933u, item.Errorcode);
    }

    [Fact]
    public void EscapeCancels()
    {
        DrawBar item = Item(0, 2, 10, null);
        // A Forms timer ticks through this thread's message queue, so the click lands only while
        // Execute pumps messages with the full-screen form up; the timer stops itself so it clicks
        // only once.
        var timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
            timer.Stop();
            m_Rig.Device.m_FullScreen.CancelButton.PerformClick();
        };
        timer.Start();

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1932u, item.Errorcode);
    }

    [Fact]
    public void IndependentDrawWithoutItsProgramFails1934()
    {
        DrawBar item = Item(5, 5, 5, "Missing.exe;2;30;30;60;3;3;3");

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1934u, item.Errorcode);
        Assert.Contains("File does not exists.", item.getLogContent());
    }

    [Fact]
    public void IndependentDrawTakesItsProgramsVerdict()
    {
        DrawBar item = Item(5, 5, 5, null);
        item.Execute();
        Assert.Equal(t_TState.TS_Pass, item.getState());

        // Uses the same fields as the missing-program case except for the program name and a fifth
        // field of 0 in place of 60; the verdict is then failure with 1933.
        DrawBar noTime = Item(5, 5, 5, "Draw.exe;2;30;30;0;3;3;3");
        noTime.Execute();
        Assert.Equal(t_TState.TS_Fail, noTime.getState());
        Assert.Equal(1933u, noTime.Errorcode);
    }
}
