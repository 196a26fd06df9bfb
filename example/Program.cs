/*
 * Exit code is 1 when interface 0 is not attached, and otherwise CheckModel's value. ReleaseDevice
 * runs on both paths; streaming is started, and later stopped, only on the attached path.
 */
using System;
using BriteFen;

/// <summary>
/// Does a host program's part: opens the controller through DotNetDll, identifies it, reads
/// touches for a moment and releases it. Run against the device stand-in, it prints what the
/// stand-in's settings (SELSATIA_DEVICE) describe.
/// </summary>
internal static class Program
{
    private static unsafe int Main()
    {
        DotNetDll.Init(0);
        DotNetDll.findDevice(0);
        DotNetDll.findDevice(1);
        // Only interface 0 decides whether to go on, although interface 1 was also searched.
        if (!DotNetDll.isDeviceAttached(0))
        {
            Console.WriteLine("No controller found (VID 0x{0:X4}, PID 0x{1:X4}).", DotNetDll.getMyUsbVid(), DotNetDll.getMyUsbPid());
            DotNetDll.ReleaseDevice();
            return 1;
        }
        DotNetDll.readFeatureReport();
        int check = DotNetDll.CheckModel();
        Console.WriteLine("Firmware ID:     0x{0:X8}", DotNetDll.get_firmwareId());
        Console.WriteLine("Controller type: {0}", new string(DotNetDll.get_ControllerType()));
        Console.WriteLine("Protocol:        {0}", DotNetDll.get_ProtocolVersion());
        Console.WriteLine("CheckModel:      {0}", check);
        DotNetDll.enableStreaming(0);
        DotNetDll.MOD_EnableTouch();
        // Five reads, each after a 100 ms pause, so the loop takes about half a second.
        for (int reads = 0; reads < 5; reads++)
        {
            System.Threading.Thread.Sleep(100);
            if (DotNetDll.ControllerGetTouches())
            {
                Console.Write("Touches: {0}", DotNetDll.GetTouchTotal(0));
                // Runs over every slot up to GetTouchMax, not GetTouchTotal, and skips slots whose
                // ID is 0, so active touches may sit in any slots.
                for (int i = 0; i < DotNetDll.GetTouchMax(0); i++)
                {
                    if (DotNetDll.GetTouch_PtID(0, i) != 0)
                    {
                        Console.Write("  #{0} ({1:F3}, {2:F3})", DotNetDll.GetTouch_PtID(0, i), DotNetDll.GetTouch_PtX(0, i), DotNetDll.GetTouch_PtY(0, i));
                    }
                }
                Console.WriteLine();
            }
        }
        // Stops streaming on interface 0 before the device is released.
        DotNetDll.AbordThread(0);
        DotNetDll.ReleaseDevice();
        return check;
    }
}
