using System;
using System.Collections.Generic;
using HidStandIn;
using pelrevan;

/// <summary>A SelsatiaDevice attached to a freshly plugged stand-in controller, as OPEN leaves it.</summary>
public sealed class Rig : IDisposable
{
    public readonly VirtualController Controller = new VirtualController();
    public readonly SelsatiaDevice Device;

    public Rig(bool p_ReadIdentity = true)
    {
        // Plugged in first, then the device is built and both interfaces attached, in the same
        // order the program follows when it opens a device.
        HidBus.Plug(Controller);
        Device = new SelsatiaDevice();
        Device.m_HidTouch.attachUsbDevice(Controller.Vid, Controller.Pid);
        Device.m_HidCustom.attachUsbDevice(Controller.Vid, Controller.Pid);
        // The window tests pass false, because they detach both interfaces and let the window
        // connect and read the identity itself.
        if (p_ReadIdentity)
        {
            Device.readDeviceID();
        }
    }

    /// <summary>A firmware file: bytes, then one section [end][start][type], then [n][family][10 56 19 26].</summary>
    public static byte[] Firmware(int p_Size, byte p_Family)
    {
        var bytes = new List<byte>();
        // The fixed seed gives the same payload bytes on every run, so a test can compare any
        // payload byte against the flash.
        var random = new Random(7);
        for (int i = 0; i < p_Size; i++) bytes.Add((byte)random.Next(256));
        // The section's end offset is the last payload byte, written in the machine's byte order;
        // for p_Size 3000 this is 2999, and the whole image is 3000 + 4 + 4 + 1 + 6 = 3015 bytes.
        bytes.AddRange(BitConverter.GetBytes((uint)(p_Size - 1)));
        bytes.AddRange(BitConverter.GetBytes(0u));
        // Type byte of the single section; the next group begins with its section count of 1, then
        // the family byte.
        bytes.Add(1);
        bytes.AddRange(new byte[] { 1, p_Family, 0x10, 0x56, 0x19, 0x26 });
        return bytes.ToArray();
    }

    public void Dispose()
    {
        Device.Dispose();
    }
}
