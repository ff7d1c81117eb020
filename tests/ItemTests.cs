/*
 * Runs BarCodeInfo and DeviceInfo items against the rig's device and checks each item's state,
 * error code, error text and console or log output. AnswerBarcode answers the barcode dialog from
 * a 50 ms Forms timer that starts before Execute. For the answer to arrive, Execute must show that
 * dialog while pumping messages. The last test unplugs the bus first, so the item sees a device
 * that is not open.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BriteFen;
using HidStandIn;
using testprogram.testitem;
using Xunit;

/// <summary>The first items and the base rules they rest on, over the stand-in device.</summary>
public class ItemTests : IDisposable
{
    private readonly Rig m_Rig = new Rig();

    public void Dispose()
    {
        m_Rig.Dispose();
    }

    /// <summary>Types the barcode into the dialog and presses Enter; null closes it unanswered.</summary>
    private static void AnswerBarcode(string p_Barcode)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
            {
                if (!(form is BarCodeRead)) continue;
                timer.Stop();
                if (p_Barcode == null)
                {
                    form.Close();
                    return;
                }
                var box = (TextBox)form.Controls.Find("textBox_BarCode", true)[0];
                box.Text = p_Barcode;
                // OnKeyDown is protected, so reflection raises the Enter key on the box the way a
                // key press would.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
                return;
            }
        };
        timer.Start();
    }

    private BarCodeInfo Barcode()
    {
        // This constructor takes the device directly; the DeviceInfo tests set m_SelsatiaDevice
        // instead.
        return new BarCodeInfo(0, 0, "Barcode", m_Rig.Device);
    }

    [Fact]
    public void BarcodeGivenPasses()
    {
        BarCodeInfo item = Barcode();
        AnswerBarcode("SN12345678901234567");

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
        Assert.Equal("SN12345678901234567", item.m_BarCode);
        Assert.Equal(0u, item.Errorcode);
    }

    [Fact]
    public void BarcodeMissingFails1000()
    {
        BarCodeInfo item = Barcode();
        AnswerBarcode(null);

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1000u, item.Errorcode);
        Assert.Equal("Get Barcode Error", item.ErrorMsg);
    }

    [Fact]
    public void CheckFwidPassesOnTheDevicesIdAndFailsOnAnother()
    {
        var item = new DeviceInfo(15, 0, "Check FWID");
        item.m_SelsatiaDevice = m_Rig.Device;
        item.setStrValue("0x14028180");
        item.Execute();
        Assert.Equal(t_TState.TS_Pass, item.getState());

        // Reset returns the item to TS_Init and empties its console, so the same item can run
        // again.
        item.Reset();
        Assert.Equal(t_TState.TS_Init, item.getState());
        Assert.Equal("", item.getConsole());

        item.setStrValue("0x14028181");
        item.Execute();
        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1010u, item.Errorcode);
    }

    [Fact]
    public void GetHwSnFwWritesTheIdsForTheLog()
    {
        var item = new DeviceInfo(107, 0, "Get HW/SN/FW");
        item.m_SelsatiaDevice = m_Rig.Device;

        item.Execute();

        Assert.Equal(t_TState.TS_Pass, item.getState());
        // The log carries the ids the controller reports, written in the formats shown.
        Assert.Contains("HWID = 0x00001783", item.getLogContent());
        Assert.Contains("SN = 0x00012345", item.getLogContent());
        Assert.Contains("FWID = S1.4.02 (r384)", item.getLogContent());
    }

    [Fact]
    public void GetHwSnFwFailsWhenTheDeviceDoesNotAnswer()
    {
        var item = new DeviceInfo(107, 0, "Get HW/SN/FW");
        item.m_SelsatiaDevice = m_Rig.Device;
        // With the controller's firmware id set to 0, the item fails with 1011 and writes nothing
        // to the log.
        m_Rig.Controller.FirmwareId = 0;

        item.Execute();

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1011u, item.Errorcode);
        Assert.Equal("", item.getLogContent());
    }

    [Fact]
    public void CheckExternalLibraryLooksBesideTheProgram()
    {
        var item = new DeviceInfo(16, 0, "Check External Library");
        item.m_SelsatiaDevice = m_Rig.Device;
        item.setStrValue("testprogram.exe");
        item.Execute();
        Assert.Equal(t_TState.TS_Pass, item.getState());

        // The same item runs again without Reset and fails with 1012 for a name that does not
        // exist.
        item.setStrValue("missing.dll");
        item.Execute();
        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1012u, item.Errorcode);
    }

    [Fact]
    public void ItemsRefuseADeviceThatIsNotOpen()
    {
        HidBus.Unplug();
        var item = new DeviceInfo(15, 0, "Check FWID");
        item.m_SelsatiaDevice = m_Rig.Device;

        item.Execute();

        Assert.Equal(1001u, item.Errorcode);
        // The item gets 1001, yet its state stays TS_Init.
        Assert.Equal(t_TState.TS_Init, item.getState());
    }
}
