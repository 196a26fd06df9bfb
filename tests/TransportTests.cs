/*
 * Checks how DotNetDll and SelsatiaDevice find, identify and talk to the device. This covers
 * models 0, 1 and 2 in findDevice and isDeviceAttached, report lengths, raw feature reads, and the
 * model check that gates the MOD_ routines. It also covers input read by a thread or through raw
 * input. Tests that build their own SelsatiaDevice find interfaces with VID 0x0F0F and PID 0x0001
 * and dispose the device at the end.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BriteFen;
using ct_device;
using Xunit;

public class TransportTests
{
    [Fact]
    public void FindsEachInterfaceByTheConfiguredIds()
    {
        Assert.Equal(0, StandIn.Open(StandIn.T2));
        DotNetDll.openRandomAccessParameters();
        // Model 2 is looked for only after openRandomAccessParameters, and then all three models
        // report attached.
        DotNetDll.findDevice(2);
        for (int model = 0; model < 3; model++)
        {
            Assert.True(DotNetDll.isDeviceAttached(model));
        }
        DotNetDll.detachUsbDevice(1);
        Assert.False(DotNetDll.isDeviceAttached(1));
        // closeDevice detaches models 0 and 2, on top of model 1 detached just before.
        DotNetDll.closeDevice();
        Assert.False(DotNetDll.isDeviceAttached(0));
        Assert.False(DotNetDll.isDeviceAttached(2));
        DotNetDll.setMyUsbPid(0x0BAD);
        // With a PID that no interface answers to, findDevice(0) leaves model 0 detached.
        DotNetDll.findDevice(0);
        Assert.False(DotNetDll.isDeviceAttached(0));
        DotNetDll.setMyUsbPid_DBG(0x1234);
        Assert.Equal(0x1234u, DotNetDll.getMyUsbPid_DBG());
    }

    [Fact]
    public void ReportLengthsAreTheInterfacesAndZeroWhileDetached()
    {
        StandIn.Open(StandIn.T2 + "inlen=82\n");
        Assert.Equal(82, DotNetDll.get_InBufLen(0));
        // Model 0 has no output report, while model 1 takes 65 bytes.
        Assert.Equal(0, DotNetDll.get_OutBufLen(0));
        Assert.Equal(65, DotNetDll.get_OutBufLen(1));
        DotNetDll.detachUsbDevice(0);
        // A detached model reports an input length of 0.
        Assert.Equal(0, DotNetDll.get_InBufLen(0));
        DotNetDll.set_threadPeriod(1, 5);
        Assert.Equal(5, DotNetDll.get_threadPeriod(1));
    }

    [Fact]
    public unsafe void IdentifiesTheDeviceForEitherProtocol()
    {
        StandIn.Open("firmware=0x25211234\nserial=77\nhardware=0x0A02\n");
        Assert.Equal(0x25211234u, DotNetDll.get_firmwareId());
        Assert.Equal(77u, DotNetDll.get_serialNo());
        Assert.Equal(0x0A02u, DotNetDll.get_hardwareId());
        Assert.Equal("T", StandIn.Text(DotNetDll.get_ControllerType()));
        Assert.Equal(2, DotNetDll.get_ProtocolVersion());
        StandIn.Open(StandIn.T1);
        Assert.Equal(0x13211234u, DotNetDll.get_firmwareId());
        Assert.Equal(1, DotNetDll.get_ProtocolVersion());
        // set_ControllerType replaces the type read from the device: 0xFFFF2000 gives R and
        // 0x13212000 gives S.
        DotNetDll.set_ControllerType(0xFFFF2000);
        Assert.Equal("R", StandIn.Text(DotNetDll.get_ControllerType()));
        DotNetDll.set_ControllerType(0x13212000);
        Assert.Equal("S", StandIn.Text(DotNetDll.get_ControllerType()));
    }

    [Fact]
    public unsafe void GivesRawFeatureReportsAndFailsOnUnknownIds()
    {
        StandIn.Open(StandIn.T2);
        bool ok = false;
        byte* report = DotNetDll.get_hid_feature(0x03, &ok);
        Assert.True(ok);
        // Bytes 1 to 4 of report 0x03 hold the firmware ID, read here through a uint pointer.
        Assert.Equal(0x25211234u, *(uint*)(report + 1));
        Marshal.FreeHGlobal((IntPtr)report);
        report = DotNetDll.get_hid_feature(0x77, &ok);
        // An unknown report ID sets ok to false, and the returned buffer is still freed.
        Assert.False(ok);
        Marshal.FreeHGlobal((IntPtr)report);
    }

    [Fact]
    public void CheckModelUnlocksOnlyAKnownAttachedDevice()
    {
        StandIn.Set(StandIn.T2);
        StandIn.Init();
        // Before any model check passes, the MOD_ routines give 99.
        Assert.Equal(99, DotNetDll.MOD_EnableTouch());
        DotNetDll.setMyUsbVid(0x0BAD);
        DotNetDll.findDevice(0);
        DotNetDll.findDevice(1);
        DotNetDll.readFeatureReport();
        // With a VID that has no device behind it, CheckModel gives 1.
        Assert.Equal(1, DotNetDll.CheckModel());
        // StandIn.Open gives 5 for this firmware ID and 0 for StandIn.T2, after which
        // MOD_EnableTouch succeeds.
        Assert.Equal(5, StandIn.Open("firmware=0x25219234\n"));
        Assert.Equal(0, StandIn.Open(StandIn.T2));
        Assert.Equal(0, DotNetDll.MOD_EnableTouch());
        // A fresh findDevice(0) makes MOD_EnableTouch give 99 again and tx_usb fail.
        DotNetDll.findDevice(0);
        Assert.Equal(99, DotNetDll.MOD_EnableTouch());
        Assert.False(DotNetDll.tx_usb());
    }

    [Fact]
    public unsafe void ReadsInputReportsThroughTheThreadOrRawInput()
    {
        StandIn.Open(StandIn.T2);
        DotNetDll.ResizeArrays();
        DotNetDll.enableStreaming(1);
        Assert.True(DotNetDll.tx_usb());
        // With streaming on model 1, the reply arrives within about a second.
        Assert.True(Eventually(() => DotNetDll.rx_usb()));
        DotNetDll.AbordThread(1);
        Assert.True(DotNetDll.tx_usb());
        System.Threading.Thread.Sleep(100);
        // After AbordThread(1), rx_usb stays false 100 ms after a send.
        Assert.False(DotNetDll.rx_usb());
        using (Form window = new Form())
        {
            // With raw input registered on a window handle, GetIF0Data(1, 1) is followed by a
            // successful rx_usb.
            Assert.True(DotNetDll.RegisterIF0(1, window.Handle.ToPointer()));
            DotNetDll.GetIF0Data(1, 1);
            Assert.True(DotNetDll.rx_usb());
        }
    }

    [Fact]
    public void SelsatiaDeviceStartsAndStopsTheCustomThread()
    {
        StandIn.Set(StandIn.T2);
        using (SelsatiaDevice device = new SelsatiaDevice())
        {
            device.m_HidCustom.findDevice(0x0F0F, 0x0001);
            device.openThread();
            Assert.True(device.m_HidCustom.threadRunning);
            device.closeThread();
            Assert.False(device.m_HidCustom.threadRunning);
        }
    }

    [Fact]
    public void WakeUpRaisesEachEventOnce()
    {
        int started = 0;
        int stopped = 0;
        StandIn.Set(StandIn.T2);
        using (SelsatiaDevice device = new SelsatiaDevice())
        {
            device.EventStartWakingUp += delegate { started++; };
            device.EventStopWakingUp += delegate { stopped++; };
            device.m_HidTouch.findDevice(0x0F0F, 0x0001);
            // One WakeUp_Device call fires each wake-up event once.
            Assert.True(device.m_HidTouch.WakeUp_Device());
            Assert.Equal(1, started);
            Assert.Equal(1, stopped);
        }
    }

    [Fact]
    public void ReadDeviceIdAgreesWithTheFeatureReport()
    {
        StandIn.Set(StandIn.S2);
        using (SelsatiaDevice device = new SelsatiaDevice())
        {
            device.m_HidTouch.findDevice(0x0F0F, 0x0001);
            device.readDeviceID();
            Assert.Equal("S", device.ControllerType);
            Assert.Equal(2, device.ProtocolVersion);
            Assert.Equal("S2.5.22 (r837)", device.get_fwIdString());
        }
    }

    public static bool Eventually(Func<bool> condition)
    {
        // Up to 100 tries about 10 ms apart, so roughly one second in all.
        for (int i = 0; i < 100; i++)
        {
            if (condition())
            {
                return true;
            }
            System.Threading.Thread.Sleep(10);
        }
        return false;
    }
}
