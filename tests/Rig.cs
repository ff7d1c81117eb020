using System;
using HidStandIn;
using pelrevan;

/// <summary>A SelsatiaDevice attached to a freshly plugged stand-in controller, as OPEN leaves it.</summary>
public sealed class Rig : IDisposable
{
    public readonly VirtualController Controller = new VirtualController();
    public readonly SelsatiaDevice Device;

    public Rig(bool p_ReadIdentity = true)
    {
        HidBus.Plug(Controller);
        Device = new SelsatiaDevice();
        Device.m_HidTouch.attachUsbDevice(Controller.Vid, Controller.Pid);
        Device.m_HidCustom.attachUsbDevice(Controller.Vid, Controller.Pid);
        if (p_ReadIdentity)
        {
            Device.readDeviceID();
        }
    }

    public void Dispose()
    {
        Device.Dispose();
    }
}
