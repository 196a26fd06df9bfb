using System;
using System.Runtime.InteropServices;
using BriteFen;
using ct_device;
using Xunit;

public class CommandTests
{
    /// <summary>
    /// The stand-in's status buffer (standin.h, buffer 6), read as a host can.
    /// </summary>
    private static unsafe byte[] Status()
    {
        bool ok = false;
        byte[] status = new byte[11];
        // Buffer 6 is selected through a command on model 0 before the feature read.
        DotNetDll.ControllerSendCommand(0, 0x9f, 6);
        byte* report = DotNetDll.get_hid_feature(0xC3, &ok);
        Assert.True(ok);
        // The status starts 3 bytes into the report. As the tests below read its 11 bytes: 1 is
        // flash mode, 2 touch, 3 the report or debug state, 4 to 5 the image source, 6 a restart
        // count, 7 the last command, 8 to 9 its 16-bit value, and 10 the interface it came
        // through.
        Marshal.Copy((IntPtr)(report + 3), status, 0, status.Length);
        // The report buffer from get_hid_feature is released by the caller with FreeHGlobal.
        Marshal.FreeHGlobal((IntPtr)report);
        return status;
    }

    [Theory]
    [InlineData("firmware=0x25211234\n")]
    [InlineData("firmware=0x13211234\n")]
    [InlineData("firmware=0x13011234\n")]
    public void SendCommandReachesTheNamedInterfaceWithAll16Bits(string settings)
    {
        StandIn.Open(settings);
        DotNetDll.openRandomAccessParameters();
        DotNetDll.findDevice(2);
        // Model 0 arrives on interface 0, model 1 on interface 2 and model 2 on interface 1.
        int[] stateInterface = { 0, 2, 1 };
        for (int model = 0; model < 3; model++)
        {
            // The values 0xA501, 0xA502 and 0xA503 set both bytes, so the check sees the high byte
            // as well as the low one.
            DotNetDll.ControllerSendCommand(model, 0x10, (ushort)(0xA501 + model));
            byte[] status = Status();
            Assert.Equal(0x10, status[7]);
            Assert.Equal(0xA501 + model, BitConverter.ToUInt16(status, 8));
            Assert.Equal(stateInterface[model], status[10]);
        }
    }

    [Fact]
    public void DebugInterfaceOpensAndClosesOnProtocol2()
    {
        StandIn.Open(StandIn.T2);
        DotNetDll.ControllerStartDebugInterface();
        Assert.True(DotNetDll.get_DebugInterfaceOpen());
        // Byte 3 of the status is 1 while the debug interface is open and 0 once it is closed.
        Assert.Equal(1, Status()[3]);
        DotNetDll.ControllerStopDebugInterface();
        Assert.False(DotNetDll.get_DebugInterfaceOpen());
        Assert.Equal(0, Status()[3]);
    }

    [Fact]
    public void DebugInterfaceWaitsForTheCustomStreamOnProtocol1()
    {
        int opening = 0;
        int opened = 0;
        StandIn.Set(StandIn.T1);
        using (SelsatiaDevice device = new SelsatiaDevice())
        {
            device.EventDbgIFOpening += delegate { opening++; };
            device.EventDbgIFOpened += delegate { opened++; };
            device.m_HidTouch.findDevice(0x0F0F, 0x0001);
            device.m_HidCustom.findDevice(0x0F0F, 0x0001);
            // Only the touch and custom interfaces are found, and readDeviceID runs before the
            // debug interface is started.
            device.readDeviceID();
            device.ControllerStartDebugInterface();
            Assert.True(device.DebugInterfaceOpen);
            // On this path the opening and opened events each fire exactly once.
            Assert.Equal(1, opening);
            Assert.Equal(1, opened);
            device.ControllerStopDebugInterface();
            Assert.False(device.DebugInterfaceOpen);
        }
    }

    [Theory]
    [InlineData("firmware=0x25211234\n")]
    [InlineData("firmware=0x13211234\n")]
    public void ModRoutinesChangeTheDevicesState(string settings)
    {
        StandIn.Open(settings);
        Assert.Equal(0, DotNetDll.MOD_DisableTouch());
        Assert.Equal(0, Status()[2]);
        Assert.Equal(0, DotNetDll.MOD_EnableTouch());
        Assert.Equal(1, Status()[2]);
        Assert.Equal(0, DotNetDll.MOD_EnableReport());
        Assert.Equal(1, Status()[3]);
        Assert.Equal(0, DotNetDll.MOD_SetImageSrc(3, true));
        Assert.Equal(3, BitConverter.ToUInt16(Status(), 4));
        // The restart count is read before the resets, so the check counts the two restarts from
        // SoftReset and RestartDevice: restarts + 2.
        int restarts = Status()[6];
        Assert.Equal(0, DotNetDll.MOD_SoftReset());
        Assert.Equal(0, DotNetDll.MOD_RestartDevice());
        Assert.Equal(restarts + 2, Status()[6]);
        Assert.Equal(0, DotNetDll.MOD_EnableFlash());
        Assert.Equal(1, Status()[1]);
        Assert.Equal(0, DotNetDll.MOD_DisableFlash());
        Assert.Equal(0, Status()[1]);
    }

    [Fact]
    public unsafe void GetPhyParamsAndBoardTypeComeFromTheDevice()
    {
        StandIn.Open(StandIn.T2 + "geometry=3 26 2 17 24 16\n");
        ushort[] values = new ushort[6];
        fixed (ushort* v = values)
        {
            DotNetDll.MOD_GetPhyParams(v, v + 1, v + 2, v + 3, v + 4, v + 5);
        }
        Assert.Equal(new ushort[] { 3, 26, 2, 17, 24, 16 }, values);
        // The board type read here is 3, the same as the first geometry value.
        Assert.Equal(3, DotNetDll.getBoardType());
    }

    [Fact]
    public void Setup5ParamsSetsDebugValuesThenRestoresTheKeptOnes()
    {
        byte[] registers = { 0, 1, 10, 14, 15 };
        StandIn.Open(StandIn.T2);
        using (SelsatiaDevice device = new SelsatiaDevice())
        {
            device.m_HidTouch.findDevice(0x0F0F, 0x0001);
            Assert.True(device.Setup5Params(true));
            // With debug values, registers 0 and 1 hold 0 and 1, and registers 10, 14 and 15 hold
            // 0.
            Assert.Equal(new[] { 0, 1, 0, 0, 0 }, Array.ConvertAll(registers, r => Register(device, r)));
            Assert.True(device.Setup5Params(false));
            // Setup5Params(false) puts back 0x100 plus the register number, for example 0x10A for
            // register 10.
            Assert.Equal(new[] { 0x100, 0x101, 0x10A, 0x10E, 0x10F }, Array.ConvertAll(registers, r => Register(device, r)));
        }
    }

    /// <summary>
    /// Reads one 32-bit register. A 65-byte feature report 0xC6 with byte 1 = 1 and byte 2 = the
    /// register number selects it, and the next 0xC6 read carries the value from byte 2 on.
    /// </summary>
    private static unsafe int Register(SelsatiaDevice device, byte register)
    {
        bool ok = false;
        byte[] select = new byte[65];
        select[0] = 0xC6;
        select[1] = 1;
        select[2] = register;
        device.m_HidTouch.hid_set_feature(select);
        return BitConverter.ToInt32(device.m_HidTouch.hid_get_feature(0xC6, &ok), 2);
    }

    [Fact]
    public unsafe void VendorHashCheckNeedsAPswAndDoesNotMatchTheStandIn()
    {
        StandIn.Open(StandIn.T2);
        // Without a defined PSW the check gives -1. Once a PSW is set it gives 1, which the test
        // treats as a hash that does not match.
        Assert.Equal(-1, DotNetDll.Vnd_Check_HashCode());
        byte* psw = stackalloc byte[8];
        DotNetDll.set_DefinedPSW(psw);
        Assert.Equal(1, DotNetDll.Vnd_Check_HashCode());
    }
}
