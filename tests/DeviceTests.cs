/*
 * Exercises SelsatiaDevice and its Flash against a VirtualController held by a Rig, covering
 * identity reads, touch and raw image decoding, firmware programming with checksum checks, and
 * behaviour once the bus is unplugged. Each test gets a fresh Rig from the constructor and
 * disposes it afterwards. Parallel runs are switched off because HidBus.Unplug is static and would
 * detach the device under other tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using flash;
using HidStandIn;
using pelrevan;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>SelsatiaDevice and Flash as the program joins them, over the controller's stand-in.</summary>
public class DeviceTests : IDisposable
{
    private readonly Rig m_Rig = new Rig(false);
    private readonly VirtualController m_Controller;
    private readonly SelsatiaDevice m_Device;

    public DeviceTests()
    {
        m_Controller = m_Rig.Controller;
        m_Device = m_Rig.Device;
        // Both HID interfaces must be attached before any test runs, so a failure here points at
        // the rig and not the test.
        Assert.True(m_Device.m_HidTouch.isDeviceAttached());
        Assert.True(m_Device.m_HidCustom.isDeviceAttached());
    }

    public void Dispose()
    {
        m_Rig.Dispose();
    }

    [Fact]
    public void ConnectReadsTheIdentity()
    {
        m_Device.readDeviceID();

        Assert.Equal("S", m_Device.ControllerType);
        Assert.Equal("1.4.02", m_Device.FWVersion);
        Assert.Equal(1, m_Device.ProtocolVersion);
        Assert.Equal(384, m_Device.SVNRevision);
        Assert.Equal("S1.4.02 (r384)", m_Device.get_fwIdString());
        Assert.Equal(0x12345u, m_Device.serialNo);
        Assert.Equal(0x0304, m_Device.Command_XMLS_ID2);
        Assert.Equal("S", m_Device.m_Flash.ControllerType);
    }

    [Fact]
    public void WithoutDeviceTheIdentityIsNoAnswer()
    {
        // With the bus unplugged, readDeviceID gets no answer: firmwareId is left at uint.MaxValue
        // and ControllerType at null.
        HidBus.Unplug();

        m_Device.readDeviceID();

        Assert.Equal(uint.MaxValue, m_Device.firmwareId);
        Assert.Null(m_Device.ControllerType);
        Assert.False(m_Device.m_HidTouch.isDeviceAttached());
    }

    [Fact]
    public void TheStandInIsNeverGenuine()
    {
        Assert.Equal(0, m_Device.Vnd_Check_HashCode());
    }

    /// <summary>
    /// Polls about every 10 ms, for up to 200 tries (roughly two seconds), until one queued touch
    /// frame is decoded into the container.
    /// </summary>
    private bool WaitTouches(pelrevan.TouchesContainer touches)
    {
        for (int i = 0; i < 200; i++)
        {
            if (m_Device.ControllerGetTouches(touches)) return true;
            Thread.Sleep(10);
        }
        return false;
    }

    [Fact]
    public void TouchReportsAreDecodedIntoFrames()
    {
        m_Device.readDeviceID();
        // Command 0 with argument 255 starts scanning, the same call TestItem.MOD_EnableTouch
        // makes.
        m_Device.ControllerSendCommand(0, 255);
        var touches = new pelrevan.TouchesContainer(20);
        m_Controller.AddTouchFrame(new TouchPoint(2, 16384, 8192, true));
        var twelve = new List<TouchPoint>();
        for (byte s = 1; s <= 12; s++) twelve.Add(new TouchPoint(s, (ushort)(s * 1000), 300, true));
        m_Controller.AddTouchFrame(twelve.ToArray());

        Assert.True(WaitTouches(touches));
        // The contact with ID 2 lands in slot 1 and slot 0 stays empty, so slots are indexed by ID
        // minus one.
        Assert.True(touches.touches[1].tipsw);
        Assert.Equal(16384, touches.touches[1].xu);
        Assert.Equal(8192, touches.touches[1].yu);
        // An xu of 16384 is expected to become an x of 0.5.
        Assert.Equal(0.5f, touches.touches[1].x, 3);
        Assert.Equal(0, touches.touches[0].ID);

        Assert.True(WaitTouches(touches));
        // The second frame holds IDs 1 to 12 with xu equal to ID times 1000, so slot 11 carries
        // 12000.
        Assert.Equal(12, touches.nTotal);
        Assert.Equal(12000, touches.touches[11].xu);
        var five = new pelrevan.TouchesContainer(5);
        // Assign copies all 12 touches even though the target was created with 5.
        five.Assign(touches);
        Assert.Equal(12000, five.touches[11].xu);
    }

    [Fact]
    public void RawImageShowsTheBaselineAndAnOpenLine()
    {
        m_Device.readDeviceID();
        m_Controller.OpenCs.Add(5);
        m_Device.ControllerStartDebugInterface_WD();
        var image = new ushort[48 * 32];

        m_Device.ControllerGetImg(image);

        Assert.Equal(48, m_Device.FrameWidth);
        // Index y * 48 + x: CD 3 and CS 4 read near the baseline, while CS 5 falls to 100-200.
        Assert.InRange(image[3 * 48 + 4], 1900, 2100);
        Assert.InRange(image[3 * 48 + 5], 100, 200);
        ushort z = 0;
        Assert.True(m_Device.ControllerGetZ(4, 31, ref z));
        Assert.InRange(z, 1900, 2100);
    }

    /// <summary>
    /// Feeds the file into the flash buffer byte by byte, then returns ParseFlashBuffer's code, 0
    /// on success.
    /// </summary>
    private int Load(Flash flash, byte[] file)
    {
        for (uint i = 0; i < file.Length; i++) flash.FillFlashBuffer(i, file[i]);
        return flash.ParseFlashBuffer();
    }

    [Fact]
    public unsafe void FirmwareIsErasedProgrammedAndVerified()
    {
        m_Device.readDeviceID();
        Flash flash = m_Device.m_Flash;
        byte[] file = Rig.Firmware(6000, 2);
        Assert.Equal(0, Load(flash, file));
        Assert.Equal(6000u, flash.GetFirmwareSize());

        Assert.Equal(0, flash.EraseFlash(m_Device.m_HidCustom, m_Device.m_HidTouch, "S"));
        Assert.Equal(0, flash.WriteFlash(m_Device.m_HidCustom, m_Device.m_HidTouch, "S", false));
        // The image is written from 0x1000, the byte just past it stays erased, and the flash is
        // locked afterwards.
        for (int i = 0; i < 6000; i++) Assert.Equal(file[i], m_Controller.Flash[0x1000 + i]);
        Assert.Equal(0xFF, m_Controller.Flash[0x1000 + 6000]);
        Assert.True(m_Controller.FlashLocked);

        uint checksum = 0;
        Assert.Equal(0, flash.ChecksumFlashRequest(6000, &checksum, m_Device.m_HidCustom, m_Device.m_HidTouch, 0, "S"));
        Assert.Equal(flash.m_Sections[0].ChecksumFromFile, checksum);

        // Changing one programmed byte turns the checksum result from 0 into 9.
        m_Controller.Flash[0x1000 + 100] ^= 0x5A;
        Assert.Equal(9, flash.ChecksumFlashRequest(6000, &checksum, m_Device.m_HidCustom, m_Device.m_HidTouch, 0, "S"));
    }

    [Fact]
    public void FirmwareForAnotherFamilyIsRejected()
    {
        m_Device.readDeviceID();

        // A firmware file built with a different second argument is refused by the parser with
        // code 6.
        Assert.Equal(6, Load(m_Device.m_Flash, Rig.Firmware(100, 1)));
    }

    [Fact]
    public void FlashWithoutDeviceAndEmptyParameterArea()
    {
        m_Device.readDeviceID();
        Assert.Equal((int)ctlibrary2.flash.SetupConfigErrCode.SetupConfigErrCodeConfigNull,
            m_Device.PFlashOperation(ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashRead));
        // The read returns ConfigNull while the parameter area is erased, and 0 once a single byte
        // there is set.
        m_Controller.Flash[0x3A010] = 0x12;
        Assert.Equal(0, m_Device.PFlashOperation(ctlibrary2.flash.SetupConfigOpCode.SetupConfigOpCodePFlashRead));

        HidBus.Unplug();
        Assert.Equal(6, m_Device.m_Flash.EraseFlash(m_Device.m_HidCustom, m_Device.m_HidTouch, "S"));
    }
}
