/*
 * Covers start-up and shutdown of DotNetDll: Init with and without the logo dialog, and
 * ReleaseDevice both with nothing attached and with every interface, streaming and the debug
 * interface open. It also times the AdvSleep2 wait. Each test that releases the device ends with
 * Init(0).
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using BriteFen;
using Xunit;

public class StartTests
{
    private static Form LogoDialog()
    {
        // The dialog is picked out of the open forms by a title starting with "BriteFen.DotNetDll
        // ".
        return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("BriteFen.DotNetDll "));
    }

    [Fact]
    public unsafe void InitShowsTheLogoDialogOnlyWhenAsked()
    {
        StandIn.Init();
        Assert.Null(LogoDialog());
        DotNetDll.ReleaseDevice();
        DotNetDll.Init(1);
        Form dialog = LogoDialog();
        Assert.NotNull(dialog);
        // The title is the ListVersion text, and a control inside the dialog shows the same text.
        Assert.Equal(new string(DotNetDll.ListVersion()), dialog.Text);
        Assert.Contains(dialog.Controls.Cast<Control>(), c => c.Text == dialog.Text);
        dialog.Close();
    }

    [Fact]
    public void ReleaseDeviceReleasesWithOrWithoutADevice()
    {
        StandIn.Set(StandIn.T1);
        StandIn.Init();
        // The VID has no device behind it, so the first ReleaseDevice runs with nothing attached.
        DotNetDll.setMyUsbVid(0x0BAD);
        DotNetDll.findDevice(0);
        DotNetDll.ReleaseDevice();
        DotNetDll.Init(0);
        Assert.Equal(0, StandIn.Open(StandIn.T1));
        DotNetDll.openRandomAccessParameters();
        DotNetDll.findDevice(2);
        DotNetDll.enableStreaming(1);
        DotNetDll.ControllerStartDebugInterface();
        DotNetDll.ReleaseDevice();
        Assert.False(DotNetDll.isDeviceAttached(1));
        Assert.False(DotNetDll.isDeviceAttached(2));
        Assert.False(DotNetDll.get_DebugInterfaceOpen());
        DotNetDll.Init(0);
    }

    [Fact]
    public void AdvSleepWaitsTheMillisecondsAsked()
    {
        DotNetDll.GetCpuSpeed2();
        Stopwatch watch = Stopwatch.StartNew();
        DotNetDll.AdvSleep2(30, 0);
        // Both calls wait about 30 ms in all, as 30 + 0 and 20 + 10. The 200 ms upper bound leaves
        // room for scheduling delays.
        Assert.InRange(watch.ElapsedMilliseconds, 30, 200);
        watch.Restart();
        DotNetDll.AdvSleep2(20, 10);
        Assert.InRange(watch.ElapsedMilliseconds, 30, 200);
    }
}
