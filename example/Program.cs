using System;

namespace SkyController
{
    class Program
    {
        // Usage: Example VID PID, the IDs in hex
        static void Main(string[] args)
        {
            // list the present HIDs, one device path a line
            HID.OpenFindHID();
            while (true)
            {
                bool found;
                API.SP_DEVICE_INTERFACE_DATA InterfaceData = HID.FindNextHID(out found);
                if (!found)
                    break;
                API.SP_DEVICE_INTERFACE_DETAIL_DATA DetailData = HID.GetHIDDetail(InterfaceData);
                Console.WriteLine(DetailData.DevicePath);
                HID.ReleaseHIDDetail(DetailData);
            }
            HID.CloseFindHID();

            // open the HID with the given vendor and product IDs for writing
            int HidHandle = HID.OpenHID(Convert.ToInt16(args[0], 16), Convert.ToInt16(args[1], 16));
            if (HidHandle == -1)
                Console.WriteLine("No HID matched: -1");
            else
                Console.WriteLine("Opened HID, handle " + HidHandle);
        }
    }
}
