/*
 * Runs ProgFlash and SetupConfig items against the rig's device and the controller's flash array,
 * which the tests read and change directly. Run attaches the device, sets StrValue and executes
 * the item. Rig.Firmware builds each firmware image, which is written to a unique temp file that
 * the item opens through its Windows-style path. ProgFlash is checked for program, compare, a
 * damaged image and the recovery image. SetupConfig is checked for programming and comparing the
 * parameter list in m_HeadedParameters, which LoadParameters fills.
 */
using System;
using System.IO;
using flash;
using parameters;
using testprogram.testitem;
using Xunit;

/// <summary>ProgFlash and SetupConfig over the stand-in's emulated flash.</summary>
public class FlashItemTests : IDisposable
{
    private readonly Rig m_Rig = new Rig();
    private readonly string m_File = Path.Combine(Path.GetTempPath(), "fw_" + Guid.NewGuid().ToString("N") + ".bin");

    /// <summary>The file as the program names it: a Windows path, mapped by MONO_IOMAP.</summary>
    private string WindowsPath
    {
        get { return m_File.Replace('/', '\\'); }
    }

    public void Dispose()
    {
        m_Rig.Dispose();
        // File.Delete does not throw for a missing file, so this also covers tests that never
        // wrote one.
        File.Delete(m_File);
    }

    private T Run<T>(T p_Item, string p_StrValue) where T : TestItem
    {
        // Items built with the three-argument constructor get the device only through this field.
        p_Item.m_SelsatiaDevice = m_Rig.Device;
        p_Item.setStrValue(p_StrValue);
        p_Item.Execute();
        return p_Item;
    }

    [Fact]
    public void FirmwareProgrammedThenCompared()
    {
        File.WriteAllBytes(m_File, Rig.Firmware(5000, 2));
        var program = new ProgFlash(0, 0, "Program Firmware");
        int resets = 0;
        // Counts monitor resets; one programming run must raise exactly one.
        program.EventMonitorReset += delegate { resets++; };

        Assert.Equal(t_TState.TS_Pass, Run(program, WindowsPath).getState());
        Assert.Equal(1, resets);
        // Byte 4999, the last byte of the 5000-byte file, must sit at flash offset 0x1000 + 4999.
        Assert.Equal(File.ReadAllBytes(m_File)[4999], m_Rig.Controller.Flash[0x1000 + 4999]);
        Assert.Equal(t_TState.TS_Pass, Run(new ProgFlash(1, 0, "Compare Firmware"), "0;0;" + WindowsPath).getState());

        // Flipping the low bit of one programmed byte must make the next compare fail with 1025.
        m_Rig.Controller.Flash[0x1000 + 77] ^= 0x01;
        ProgFlash compare = Run(new ProgFlash(1, 0, "Compare Firmware"), "0;0;" + WindowsPath);
        Assert.Equal(t_TState.TS_Fail, compare.getState());
        Assert.Equal(1025u, compare.Errorcode);
    }

    [Fact]
    public void FirmwareWithABadTrailerIsRejected()
    {
        byte[] file = Rig.Firmware(3000, 2);
        // Zeroing the fifth byte from the end must make the item refuse the image with 1021 and
        // leave flash offset 0x1000 at 0xFF.
        file[file.Length - 5] = 0;
        File.WriteAllBytes(m_File, file);

        ProgFlash item = Run(new ProgFlash(0, 0, "Program Firmware"), WindowsPath);

        Assert.Equal(t_TState.TS_Fail, item.getState());
        Assert.Equal(1021u, item.Errorcode);
        Assert.Equal(0xFF, m_Rig.Controller.Flash[0x1000]);
    }

    [Fact]
    public unsafe void RecoveryFirmwareMustBeThereWithItsChecksum()
    {
        ProgFlash missing = Run(new ProgFlash(3, 0, "Check Recovery Firmware Exist"), "0");
        Assert.Equal(t_TState.TS_Fail, missing.getState());
        Assert.Equal(1027u, missing.Errorcode);

        // The count 10 written below and the 280-byte length both come from 28 * 10; the checksum
        // is computed by the device's own CalChecksum over the whole image.
        byte[] image = Rig.Firmware(28 * 10, 2);
        uint checksum;
        fixed (byte* p = image) checksum = m_Rig.Device.m_Flash.CalChecksum(p, 280);
        // The count goes at 0x25004, the checksum at 0x25008 and the image from 0x25020.
        Array.Copy(BitConverter.GetBytes(10u), 0, m_Rig.Controller.Flash, 0x25004, 4);
        Array.Copy(BitConverter.GetBytes(checksum), 0, m_Rig.Controller.Flash, 0x25008, 4);
        Array.Copy(image, 0, m_Rig.Controller.Flash, 0x25020, 280);

        Assert.Equal(t_TState.TS_Pass, Run(new ProgFlash(3, 0, "Check Recovery Firmware Exist"), "0").getState());
    }

    private void LoadParameters()
    {
        HeadedParameters list = m_Rig.Device.m_HeadedParameters;
        // Parses a raw record buffer into entries 16, 17 and 18, which are then given names.
        list.ParseBuffer(new byte[] { 2, 3, 0, 16, 0, 2, 1, 0xF4, 2, 1, 0, 17, 0, 1, 7, 2, 3, 0, 18, 0, 2, 0, 5 });
        list.m_Parameters[16].Name = "Threshold";
        list.m_Parameters[17].Name = "Gain";
        list.m_Parameters[18].Name = "Config ID";
    }

    [Fact]
    public void ConfigProgramWithoutParametersFails1808()
    {
        // With an empty parameter list, programming fails with 1808.
        Assert.Equal(1808u, Run(new SetupConfig(0, 0, "Program Flash (XMLS)"), "0").Errorcode);
    }

    [Fact]
    public void CompareIgnoresTheConfigIdWhenAsked()
    {
        LoadParameters();
        Run(new SetupConfig(0, 0, "Program Flash (XMLS)"), "0");
        // After programming, only entry 18, named Config ID, is changed; a compare with first
        // field 0 then fails, and one with first field 1 passes.
        m_Rig.Device.m_HeadedParameters.m_Parameters[18].Value = "6";

        Assert.Equal(t_TState.TS_Fail, Run(new SetupConfig(1, 0, "Compare"), "0;0;0").getState());
        Assert.Equal(t_TState.TS_Pass, Run(new SetupConfig(1, 0, "Compare"), "1;0;0").getState());
    }

    [Fact]
    public void RecordsThatDoNotSuitTheirTypeAreSkippedOrRefused()
    {
        HeadedParameters list = m_Rig.Device.m_HeadedParameters;
        list.m_Parameters.Add(20, new HeadedParameter { ParamType = 9, Length = 2, Value = "0x0001" });
        list.ParseBuffer(new byte[] { 2, 1, 0, 16, 0, 2, 0, 5, 2, 1, 0, 17, 0, 1, 7, 2, 9, 0, 20, 0, 2, 0, 0 });
        // By these asserts, parsing drops entry 16, stores 17 as 0x07, and PacketizeOne returns
        // for entry 20 the last eight bytes of the parsed buffer.
        Assert.False(list.m_Parameters.ContainsKey(16));
        Assert.Equal("0x07", list.m_Parameters[17].Value);
        bool ok = true;
        Assert.Equal(new byte[] { 2, 9, 0, 20, 0, 2, 0, 0 }, list.PacketizeOne(20, ref ok));

        foreach (HeadedParameter bad in new[] {
            new HeadedParameter { ParamType = 26, Length = 6, Value = "ABC" },
            new HeadedParameter { ParamType = 1, Length = 1, Value = "0xZZ" },
            new HeadedParameter { ParamType = 10, Length = 2, Value = "0xAB" } })
        {
            list.m_Parameters[21] = bad;
            // PacketizeOne is only expected to clear ok, so ok is set back to true before each bad
            // record.
            ok = true;
            list.PacketizeOne(21, ref ok);
            Assert.False(ok);
        }
        // Entry 21 still holds the last bad record, so programming fails with 1809.
        Assert.Equal(1809u, Run(new SetupConfig(0, 0, "Program Flash (XMLS)"), "0").Errorcode);
    }

    [Fact]
    public void CompareOfAnEmptyParameterAreaFails1806()
    {
        LoadParameters();

        // Entries are loaded but nothing was programmed, so the compare fails with 1806.
        Assert.Equal(1806u, Run(new SetupConfig(1, 0, "Compare"), "0;0;0").Errorcode);
    }
}
