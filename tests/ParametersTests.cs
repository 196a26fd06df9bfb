/*
 * Exercises three parameter stores of the device DotNetDll drives. The first is the numbered
 * table, sent and read with ControllerSetParams and ControllerGetParams. The second holds the
 * parameters loaded from an XMLS file, and the third the random-access parameters reached through
 * model 2. Device reaches the private static m_SelsatiaDevice by reflection so tests can read and
 * blank stored values directly. Random-access calls follow openRandomAccessParameters and then
 * findDevice(2).
 */
using System.IO;
using System.Reflection;
using BriteFen;
using Xunit;

/// <summary>
/// The parameter table, the loaded parameters and the random-access parameters.
/// </summary>
public class ParametersTests
{
    /// <summary>
    /// The path is resolved beside the test assembly, so data/sample.xmls must sit in the output
    /// directory.
    /// </summary>
    public static readonly string Sample = Path.Combine(Path.GetDirectoryName(typeof(ParametersTests).Assembly.Location), "data", "sample.xmls");

    /// <summary>
    /// The device that DotNetDll drives (its private m_SelsatiaDevice).
    /// </summary>
    public static ct_device.SelsatiaDevice Device()
    {
        // If the field is not found, GetField returns null and the GetValue call throws.
        return (ct_device.SelsatiaDevice)typeof(DotNetDll).GetField("m_SelsatiaDevice", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    public static string Table(int index)
    {
        return Device().m_HeadedParameters.m_Parameters[index].Value;
    }

    public static unsafe bool Load(string file, bool useDefault)
    {
        return DotNetDll.LoadXMLS_Conf(StandIn.Ansi(file), useDefault);
    }

    [Fact]
    public unsafe void ParameterTable_SentIsReadBack()
    {
        StandIn.Open(StandIn.T2);
        // Entries 20 to 22 are set with three widths: unsigned 16-bit, unsigned 32-bit and signed
        // 16-bit.
        Device().dll_MOD_SetUInt16(20, 0x1234);
        Device().dll_MOD_SetUInt32(21, 0xCAFE0001);
        Device().dll_MOD_SetInt16(22, -5);
        // The values are passed as UTF-16 text from fixed strings, while the names go through
        // StandIn.Ansi.
        fixed (char* serial = "5678", blob = "1234")
        {
            DotNetDll.set_Identify_Value(StandIn.Ansi("Serial Number"), serial);
            DotNetDll.set_Identify_Value(StandIn.Ansi("THQA_BLOB"), blob);
        }
        Assert.True(DotNetDll.ControllerSetParams());

        // Opening again leaves entry 20 empty, so whatever ControllerGetParams returns below comes
        // back from the device.
        StandIn.Open(StandIn.T2);
        Assert.Equal("", Table(20));
        Assert.True(DotNetDll.ControllerGetParams());
        // Serial Number lands in entry 200 and THQA_BLOB in entry 207, where it reads back as
        // 0x404A1234.
        Assert.Equal(new[] { "0x1234", "0xCAFE0001", "-5", "5678", "0x404A1234" },
                     new[] { Table(20), Table(21), Table(22), Table(200), Table(207) });
    }

    [Fact]
    public unsafe void LoadedParameters_EmptyUpdateClear()
    {
        StandIn.Open(StandIn.T2);
        Assert.True(DotNetDll.isParametersEmpty());
        Assert.True(Load(Sample, false));
        Assert.False(DotNetDll.isParametersEmpty());

        fixed (char* vid = "0x1234")
        {
            DotNetDll.set_Identify_Value(StandIn.Ansi("Vendor ID"), vid);
        }
        DotNetDll.UpdateConfiguration();
        // UpdateConfiguration applies the Vendor ID set just before it, while the PID stays
        // 0x0001.
        Assert.Equal(0x1234u, DotNetDll.getMyUsbVid());
        Assert.Equal(0x0001u, DotNetDll.getMyUsbPid());

        DotNetDll.clearParameters();
        Assert.True(DotNetDll.isParametersEmpty());
        // After clearParameters there are also no random-access parameters.
        Assert.False(DotNetDll.isRandomAccessParameters());
    }

    [Fact]
    public unsafe void RandomAccess_RoundTripsThroughDevice()
    {
        StandIn.Open(StandIn.T2);
        Load(Sample, false);
        DotNetDll.openRandomAccessParameters();
        DotNetDll.findDevice(2);
        Assert.True(DotNetDll.isRandomAccessParameters());
        // The sample gives two random-access entries, and entry 1 is named Asset Tag.
        Assert.Equal(2, DotNetDll.getRandomAccessCount());
        Assert.Equal("Asset Tag", StandIn.Text(DotNetDll.getRandomAccess_Name(1)));

        fixed (char* tag = "A-42")
        {
            Assert.True(DotNetDll.setRandomAccess_strValue(StandIn.Ansi("Asset Tag"), tag));
            Assert.False(DotNetDll.setRandomAccess_strValue(StandIn.Ansi("No Such Name"), tag));
        }
        Assert.Equal("A-42", new string(DotNetDll.getRandomAccess_strValue(StandIn.Ansi("Asset Tag"))));
        // An unknown name reads back as empty text.
        Assert.Equal("", new string(DotNetDll.getRandomAccess_strValue(StandIn.Ansi("No Such Name"))));

        // The serial-number setter accepts entry 0 and refuses entry 1.
        Assert.False(DotNetDll.setRandomAccess_snValue(1, StandIn.Ansi("777")));
        Assert.True(DotNetDll.setRandomAccess_snValue(0, StandIn.Ansi("777")));
        Assert.True(DotNetDll.writeRandomAccessParameter());
        // Blanking the local copy proves that the 777 below is read back from the device.
        Device().m_RandomAccessParameters[0].Value = "";
        Assert.True(DotNetDll.readRandomAccessParameter());
        Assert.Equal("777", Device().m_RandomAccessParameters[0].Value);

        Assert.True(DotNetDll.setRandomAccess_UpToDate(1, true));
        Assert.True(DotNetDll.getRandomAccess_UpToDate(1));
        Assert.True(DotNetDll.setRandomAccess_UpToDate(1, false));
        Assert.False(DotNetDll.getRandomAccess_UpToDate(1));

        DotNetDll.closeRandomAccessParameters();
        // Closing detaches model 2, and string reads then give empty text.
        Assert.False(DotNetDll.isDeviceAttached(2));
        Assert.Equal("", new string(DotNetDll.getRandomAccess_strValue(StandIn.Ansi("Asset Tag"))));
        // A later open keeps the closed interface, and findDevice attaches it again.
        DotNetDll.openRandomAccessParameters();
        DotNetDll.findDevice(2);
        Device().m_RandomAccessParameters[0].Value = "";
        Assert.True(DotNetDll.readRandomAccessParameter());
        Assert.Equal("777", Device().m_RandomAccessParameters[0].Value);

        // Disposing a device releases its random-access parameters interface too.
        ct_device.SelsatiaDevice own = new ct_device.SelsatiaDevice();
        // This device is separate from the one DotNetDll drives. Its parameters interface is found
        // with VID 0x0F0F and PID 0x0001.
        own.openRandomAccessParameters();
        Assert.True(own.m_HidParams.findDevice(0x0F0F, 0x0001));
        own.Dispose();
        Assert.False(own.m_HidParams.isDeviceAttached());
    }
}
