using System;
using System.Runtime.InteropServices;

namespace SkyController
{
    public class HID : API
    {
        public static Guid gs_HidGuid;

        // Handle of the device information set being enumerated
        private static IntPtr gs_DeviceInfo;
        private static SP_DEVICE_INTERFACE_DATA gs_InterfaceData;
        private static int gs_DeviceIndex = 0;
            
        static public void OpenFindHID()
        {
            // Get Guid for HID devices
            HidD_GetHidGuid(ref gs_HidGuid);

            // called before you start getting lots of devices
            gs_DeviceInfo = SetupDiGetClassDevs(ref gs_HidGuid , null, 0, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

            // Enumerate devices - start at index=0
            gs_DeviceIndex = 0;
        }


        static public SP_DEVICE_INTERFACE_DATA FindNextHID(out bool found)
        {
            // Data for device
            gs_InterfaceData = new SP_DEVICE_INTERFACE_DATA();
            // The 28 matches SP_DEVICE_INTERFACE_DATA in a 32-bit process (4 + 16-byte Guid + 4 +
            // 4-byte pointer); SetupDiEnumDeviceInterfaces checks this value against the structure
            // it expects.
            gs_InterfaceData.cbSize = 28;

            // Get next device
            if (SetupDiEnumDeviceInterfaces(gs_DeviceInfo, 0, ref gs_HidGuid, gs_DeviceIndex++, ref gs_InterfaceData) == 0)
            {
                found = false;
            }
            else
            {
                found = true;
            }
            return gs_InterfaceData;                

        }

        static public void CloseFindHID()
        {
            // call when done enumerating HIDS
            SetupDiDestroyDeviceInfoList(gs_DeviceInfo);
            // Clearing the handle marks the set as closed; FindNextHID and GetHIDDetail rely on a
            // set opened by OpenFindHID.
            gs_DeviceInfo = IntPtr.Zero;
        }


        static public SP_DEVICE_INTERFACE_DETAIL_DATA GetHIDDetail(SP_DEVICE_INTERFACE_DATA pInterfaceData)
        {
            // Get some data about the device from DevicePath (i.e vender/product ids)
            int dwDetailDataSize = 0;
 
            // get size of structure
            SetupDiGetDeviceInterfaceDetail(gs_DeviceInfo, ref pInterfaceData, IntPtr.Zero, 0, ref dwDetailDataSize, IntPtr.Zero);
 
            // get the details for real this time, initalise first
            SP_DEVICE_INTERFACE_DETAIL_DATA DetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();
            // This value goes only into the managed copy; the native call reads the cbSize written
            // into the buffer below.
            DetailData.cbSize = Marshal.SizeOf(pInterfaceData);
            // Unmanged C pointer to chunk of memory
            IntPtr pUnmanagedBytes = Marshal.AllocHGlobal(dwDetailDataSize);
            // set cbSize of the detail structure
            Marshal.WriteInt32(pUnmanagedBytes, 4 + Marshal.SystemDefaultCharSize);
            SetupDiGetDeviceInterfaceDetail(gs_DeviceInfo, ref pInterfaceData, pUnmanagedBytes, dwDetailDataSize, ref dwDetailDataSize, IntPtr.Zero);
            // The device path string starts right after the 4-byte cbSize field. ToInt64 holds a
            // pointer of either size.
            IntPtr pToStringAuto = new IntPtr(pUnmanagedBytes.ToInt64() + 4);
            DetailData.DevicePath = Marshal.PtrToStringAuto(pToStringAuto);
            // The path was already copied into a managed string, so the unmanaged buffer can be
            // freed here.
            Marshal.FreeHGlobal(pUnmanagedBytes);
            
            return DetailData;
        }


        static public void ReleaseHIDDetail(SP_DEVICE_INTERFACE_DETAIL_DATA pDetailData)
        {
        }


        /// <summary>
        /// Returns a write-only handle to the first present HID whose vendor and product IDs match,
        /// or -1 if none matches or the open fails.
        /// </summary>
        static public int OpenHID(short VendorID, short ProductID)
        {
            int HidHandle = -1;
            debug("calling OpenFindHID()");
            OpenFindHID();
            debug("Looping round found devices");
            // loop through all detected HIDs looking for ours
            while (true)
            {
                bool found;
                SP_DEVICE_INTERFACE_DATA InterfaceData = FindNextHID(out found);
                debug("Found device - " + found);
                debug("      ClassID- " + InterfaceData.InterfaceClassGuid);
                // Nothing found on that iteration
                if (!found)
                    break;
                
                SP_DEVICE_INTERFACE_DETAIL_DATA DetailData = GetHIDDetail(InterfaceData);
                debug("     devpath - " + DetailData.DevicePath);

                // setup security attributes structure
                SECURITY_ATTRIBUTES SecAttr = new SECURITY_ATTRIBUTES();
                SecAttr.lpSecurityDescriptor = 0;
                SecAttr.bInheritHandle = Convert.ToInt32(true);
                SecAttr.nLength = Marshal.SizeOf(SecAttr);

                if (DetailData.DevicePath != null)
                {
                    if (!DetailData.DevicePath.Equals(""))
                    {
                        // try to open HID
                        int hHub = CreateFile(DetailData.DevicePath, 0, FILE_SHARE_WRITE | FILE_SHARE_READ, ref SecAttr, OPEN_EXISTING, 0, 0);
                        if (hHub != -1)
                        {
                            // get HID attributes
                            HIDD_ATTRIBUTES HidAttributes = new HIDD_ATTRIBUTES();
                            HidAttributes.Size = Marshal.SizeOf(HidAttributes);
                            HidD_GetAttributes(hHub, ref HidAttributes);

                            debug("             - VendorID {0} ({1})", HidAttributes.VendorID, VendorID);
                            debug("             - ProductID {0} ({1})", HidAttributes.ProductID, ProductID);

                            // check HID
                            if (HidAttributes.VendorID == VendorID && HidAttributes.ProductID == ProductID)
                            {
                                // get preparsed data
                                IntPtr PreparsedData = new IntPtr();
                                // The preparsed data is freed right after the capabilities are
                                // read; HidCaps is not used after that.
                                HidD_GetPreparsedData(hHub, ref PreparsedData);
                                // get HID capabilities
                                HIDP_CAPS HidCaps = new HIDP_CAPS();
                                HidP_GetCaps(PreparsedData, ref HidCaps);
                                HidD_FreePreparsedData(ref PreparsedData);
            
                                // open communication to HID
                                HidHandle = CreateFile(DetailData.DevicePath, GENERIC_WRITE, FILE_SHARE_WRITE | FILE_SHARE_READ, ref SecAttr, OPEN_EXISTING, 0, 0);

                                // The query handle is closed either way; only the GENERIC_WRITE
                                // handle is returned to the caller.
                                CloseHandle(hHub);
                                break;
                            }
                            else
                            {
                                CloseHandle(hHub);
                            }
                        }
                        else
                            debug("Invalid handle");

                        ReleaseHIDDetail(DetailData);
                    }

                }
                
            }
            CloseFindHID();
            return HidHandle;
        }

        private static void debug(string format, params object[] args)
        {
            // A format string is used only when arguments are given, so a plain message containing
            // braces prints as written.
            if (args.Length > 0)
            {
                Console.WriteLine(format, args);
                return;
            }
            Console.WriteLine(format);
        }


    }
}
