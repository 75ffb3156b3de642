using System;
using System.IO;
using SkyController;
using Xunit;

// One class: HID's state is static and both tests share hid-devices.txt
public class HIDTests
{
    const string Mouse = @"\\?\hid#vid_046d&pid_c52b&mi_00#7&1a2b3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
    const string Pad = @"\\?\hid#vid_8ab1&pid_0f3d#6&2c4d5e&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

    public HIDTests()
    {
        File.WriteAllLines("hid-devices.txt", new[] { Mouse, Pad });
    }

    [Fact]
    public void ListsThePresentDevicesAndTheirPaths()
    {
        HID.OpenFindHID();
        foreach (string path in new[] { Mouse, Pad })
        {
            bool found;
            API.SP_DEVICE_INTERFACE_DATA InterfaceData = HID.FindNextHID(out found);
            Assert.True(found);
            API.SP_DEVICE_INTERFACE_DETAIL_DATA DetailData = HID.GetHIDDetail(InterfaceData);
            Assert.Equal(path, DetailData.DevicePath);
            HID.ReleaseHIDDetail(DetailData);
        }
        bool more;
        HID.FindNextHID(out more);
        Assert.False(more);
        HID.CloseFindHID();
        HID.FindNextHID(out more);
        Assert.False(more);
    }

    [Fact]
    public void OpensTheDeviceWithTheGivenIDsAndTracesTheSearch()
    {
        TextWriter console = Console.Out;
        StringWriter trace = new StringWriter();
        Console.SetOut(trace);
        try
        {
            Assert.NotEqual(-1, HID.OpenHID(unchecked((short)0x8ab1), 0x0f3d));
            Assert.Equal(-1, HID.OpenHID(0x046d, 0x0001));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("devpath - " + Pad, trace.ToString());
    }
}
