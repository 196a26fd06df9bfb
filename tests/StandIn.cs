using System;
using System.IO;
using System.Runtime.InteropServices;
using BriteFen;

/// <summary>
/// Sets the device stand-in up for a test and opens it as a host program would.
/// </summary>
internal static class StandIn
{
    public const string T2 = "firmware=0x25211234\nserial=1234\nhardware=0x0A01\nboard=3\n";
    public const string T1 = "firmware=0x13211234\nserial=1234\nhardware=0x0A01\nboard=3\n";
    public const string S2 = "firmware=0x25222345\nserial=1234\nhardware=0x0A01\nboard=3\ninlen=62\n";

    /// <summary>
    /// Writes the stand-in's settings to a file and points SELSATIA_DEVICE at it.
    /// </summary>
    public static void Set(string settings)
    {
        string path = Path.Combine(Path.GetTempPath(), "selsatia_test_device.txt");
        File.WriteAllText(path, settings);
        Environment.SetEnvironmentVariable("SELSATIA_DEVICE", path);
    }

    /// <summary>
    /// Init(0), find the touch and custom interfaces, identify the device and CheckModel.
    /// </summary>
    public static int Open(string settings)
    {
        Set(settings);
        Init();
        DotNetDll.findDevice(0);
        DotNetDll.findDevice(1);
        DotNetDll.readFeatureReport();
        return DotNetDll.CheckModel();
    }

    private static bool s_Initialized;

    /// <summary>
    /// Init(0), releasing what an earlier test's Init left first.
    /// </summary>
    public static void Init()
    {
        if (s_Initialized)
        {
            DotNetDll.ReleaseDevice();
        }
        DotNetDll.Init(0);
        s_Initialized = true;
    }

    public static unsafe sbyte* Ansi(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
    }

    public static unsafe string Text(sbyte* text)
    {
        return new string(text);
    }
}
