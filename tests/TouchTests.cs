using System;
using System.Reflection;
using System.Threading;
using BriteFen;
using ct_device;
using Xunit;

/// <summary>
/// Touch reports, images and palm reports, computed by the stand-in from its touches.
/// </summary>
public class TouchTests
{
    // Touch 3 at frame cell (12, 16), tip on; touch 5 at cell (36, 4), tip off.
    private const string Touches = "touch=3 8192 16384 1\ntouch=5 24576 4096 0\n";

    private static SelsatiaDevice Device()
    {
        return (SelsatiaDevice)typeof(DotNetDll).GetField("m_SelsatiaDevice", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    private static bool Poll(Func<bool> read)
    {
        // Tries for up to 5 seconds of TickCount milliseconds, checking about every 5 ms.
        int end = Environment.TickCount + 5000;
        while (!read())
        {
            if (Environment.TickCount > end)
            {
                return false;
            }
            Thread.Sleep(5);
        }
        return true;
    }

    private static void OpenAndEnableTouch(string settings)
    {
        Assert.Equal(0, StandIn.Open(settings + Touches));
        Assert.Equal(0, DotNetDll.MOD_EnableTouch());
        DotNetDll.enableStreaming(0);
        Assert.True(Poll(DotNetDll.ControllerGetTouches));
    }

    [Fact]
    public void GetTouchesGivesTheTouchesOfTheGenericReport()
    {
        OpenAndEnableTouch(StandIn.T2);
        Assert.Equal(2, DotNetDll.GetTouchTotal(0));
        Assert.Equal(10, DotNetDll.GetTouchMax(0));
        Assert.Equal(0, DotNetDll.GetTouch_PtID(0, 0));
        // Slots are indexed by touch ID minus one: touch 3 is in slot 2, touch 5 in slot 4, and
        // slot 0 is empty.
        Assert.Equal(3, DotNetDll.GetTouch_PtID(0, 2));
        // Coordinates come out divided by 0x7FFF, so 8192 gives about 0.25.
        Assert.Equal(8192f / 0x7FFF, DotNetDll.GetTouch_PtX(0, 2));
        Assert.Equal(16384f / 0x7FFF, DotNetDll.GetTouch_PtY(0, 2));
        Assert.True(DotNetDll.GetTouch_PtTipsw(0, 2));
        Assert.Equal(5, DotNetDll.GetTouch_PtID(0, 4));
        Assert.Equal(24576f / 0x7FFF, DotNetDll.GetTouch_PtX(0, 4));
        Assert.Equal(4096f / 0x7FFF, DotNetDll.GetTouch_PtY(0, 4));
        Assert.False(DotNetDll.GetTouch_PtTipsw(0, 4));
        int stamp = DotNetDll.GetTouch_PtTStamp(0, 2);
        // Both touches of one report carry the same time stamp.
        Assert.Equal(stamp, DotNetDll.GetTouch_PtTStamp(0, 4));

        DotNetDll.GetTouch_Assign();
        // After GetTouch_Assign, buffer 1 holds the same total, IDs, positions and stamps.
        Assert.Equal(2, DotNetDll.GetTouchTotal(1));
        Assert.Equal(5, DotNetDll.GetTouch_PtID(1, 4));
        Assert.Equal(24576f / 0x7FFF, DotNetDll.GetTouch_PtX(1, 4));
        Assert.Equal(stamp, DotNetDll.GetTouch_PtTStamp(1, 4));

        // The next report is a later one: its time stamp has moved on.
        Assert.True(Poll(DotNetDll.ControllerGetTouches));
        Assert.NotEqual(stamp, DotNetDll.GetTouch_PtTStamp(0, 2));

        // An index out of range gives 0; a detached device gives no touches.
        Assert.Equal(0, DotNetDll.GetTouch_PtID(0, 10));
        Assert.Equal(0f, DotNetDll.GetTouch_PtX(1, -1));
        DotNetDll.detachUsbDevice(0);
        Assert.False(DotNetDll.ControllerGetTouches());
    }

    [Theory]
    [InlineData(StandIn.T2 + "inlen=82\n", false)]
    [InlineData(StandIn.T2 + "inlen=62\n", false)]
    [InlineData(StandIn.S2, true)]
    [InlineData(StandIn.S2 + "inlen=65\n", true)]
    public void EachReportLayoutGivesTheTouchesByID(string settings, bool tipSwitchRead)
    {
        OpenAndEnableTouch(settings);
        Assert.Equal(2, DotNetDll.GetTouchTotal(0));
        DotNetDll.GetTouch_Assign();
        Assert.Equal(3, DotNetDll.GetTouch_PtID(1, 2));
        Assert.Equal(8192f / 0x7FFF, DotNetDll.GetTouch_PtX(1, 2));
        Assert.Equal(16384f / 0x7FFF, DotNetDll.GetTouch_PtY(1, 2));
        Assert.Equal(5, DotNetDll.GetTouch_PtID(1, 4));
        Assert.Equal(24576f / 0x7FFF, DotNetDll.GetTouch_PtX(1, 4));
        Assert.Equal(4096f / 0x7FFF, DotNetDll.GetTouch_PtY(1, 4));
        // The tip switch of touch 3 reads as on only with the S2 layouts. Touch 5 reads as off in
        // every layout.
        Assert.Equal(tipSwitchRead, DotNetDll.GetTouch_PtTipsw(1, 2));
        Assert.False(DotNetDll.GetTouch_PtTipsw(1, 4));
    }

    [Theory]
    [InlineData(StandIn.T2)]
    [InlineData(StandIn.T1)]
    public unsafe void GetImgGivesTheImageAroundTheTouches(string settings)
    {
        Assert.Equal(0, StandIn.Open(settings + Touches));
        DotNetDll.ControllerStartDebugInterface();
        SelsatiaDevice device = Device();
        // Before ResizeArrays there is no image: reads leave the target as it is.
        ushort[] part = new ushort[10];
        fixed (ushort* p = part)
        {
            DotNetDll.ControllerGetImg(p, true);
        }
        device.ControllerGetImg(part, true);
        device.ControllerGetImg(part);
        ushort z = 0;
        // ControllerGetZ returns false while there is no image.
        Assert.False(device.ControllerGetZ(0, 0, ref z));
        Assert.Equal(new ushort[10], part);
        // After ResizeArrays, image reads fill the whole FrameWidth * FrameHeight target.
        DotNetDll.ResizeArrays();
        int newImages = 0;
        device.EventNewImage += (sender, e) => newImages++;
        ushort[] image = new ushort[device.FrameWidth * device.FrameHeight];
        fixed (ushort* p = image)
        {
            IntPtr buffer = (IntPtr)p;
            // A read that finds no whole image gives zeros.
            Assert.True(Poll(() =>
            {
                // The buffer pointer is captured as an IntPtr because a lambda cannot capture the
                // fixed pointer itself. Polling stops once no cell is 0.
                DotNetDll.ControllerGetImg((ushort*)buffer, true);
                return Array.IndexOf(image, (ushort)0) < 0;
            }));
        }
        Assert.True(newImages > 0);
        // Background cells read 100, and each touch peaks at 500 and falls by 100 per cell. Cell
        // (13, 16) is one cell from touch 3 and reads 400, and cell (38, 4) is two cells from
        // touch 5 and reads 300.
        Assert.Equal(100, image[0]);
        Assert.Equal(500, image[16 * 48 + 12]);
        Assert.Equal(400, image[16 * 48 + 13]);
        Assert.Equal(300, image[4 * 48 + 38]);

        ushort[] again = new ushort[image.Length];
        Assert.True(Poll(() =>
        {
            device.ControllerGetImg(again);
            return again[0] != 0;
        }));
        Assert.Equal(image, again);
        // Z at touch 5's cell (36, 4) is its peak of 500.
        Assert.True(device.ControllerGetZ(36, 4, ref z));
        Assert.Equal(500, z);
        // A shorter target takes the image's first cells.
        device.ControllerGetImg(part, false);
        Assert.Equal(image[9], part[9]);
    }

    [Fact]
    public void PalmReportsGiveABoxAroundEachTouch()
    {
        // Waters need an SVN revision of 776 or more.
        Assert.Equal(0, StandIn.Open(StandIn.T2 + "firmware=0x25211321\n" + Touches));
        SelsatiaDevice device = Device();

        Assert.True(device.ControllerGetClusters());
        // Clusters come in ID order, 3 then 5, with ID 0 after them. The box of touch 5 at (36, 4)
        // spans one cell each way: columns 35 to 37 and rows 3 to 5.
        PalmCluster c = device.m_PalmClusters[1];
        Assert.Equal(new byte[] { 3, 5, 0 }, new[] { device.m_PalmClusters[0].ID, c.ID, device.m_PalmClusters[2].ID });
        Assert.Equal(new ushort[] { 35, 3, 37, 5 }, new[] { c.C0, c.R0, c.C1, c.R1 });

        Assert.True(device.ControllerGetRegions());
        PalmRegion_v2 r = device.m_PalmRegions[0];
        Assert.Equal(new byte[] { 3, 5, 0 }, new[] { r.ID, device.m_PalmRegions[1].ID, device.m_PalmRegions[2].ID });
        // The region of touch 3 at (12, 16) spans two cells each way: columns 10 to 14 and rows 14
        // to 18, an area of 5 * 5 = 25.
        Assert.Equal(new ushort[] { 10, 14, 14, 18, 25 }, new[] { r.C0, r.R0, r.C1, r.R1, r.Area });

        // Only touch 5 has its tip switch off.
        Assert.True(device.ControllerGetWaters());
        // The waters hold only touch 5, with the same one-cell box as its cluster.
        PalmWater w = device.m_PalmWaters[0];
        Assert.Equal(new byte[] { 5, 0 }, new[] { w.ID, device.m_PalmWaters[1].ID });
        Assert.Equal(new ushort[] { 35, 3, 37, 5 }, new[] { w.C0, w.R0, w.C1, w.R1 });
    }
}
