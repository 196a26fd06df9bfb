/*
 * Drives the calibration routines of DotNetDll: building the target grid, catching touches into
 * the received list, averaging them per target, and fitting or inverting the panel shift. Each
 * test calls InitSequence before it reads or writes target or averaged points. The fit test builds
 * averaged points from a known rotation and offset and checks that PanelShift_Cal gives them back.
 * In its results, 16384 stands for 1.0 in the matrix terms.
 */
using System;
using System.Threading;
using BriteFen;
using Xunit;

public unsafe class CalibrationTests
{
    /// <summary>
    /// Three degrees in radians, about 0.05236. Its cosine and sine times 16384 are about 16361.5
    /// and 857.5, the matrix terms the shift tests expect.
    /// </summary>
    private const double Theta = 3 * Math.PI / 180;

    [Fact]
    public void InitSequencePreparesGridTargetsThatCanBeReplaced()
    {
        int x, y;
        StandIn.Init();
        DotNetDll.InitSequence(4);
        Assert.Equal(4, DotNetDll.get_TargetedXY_Length());
        DotNetDll.get_TargetedXY(1, &x, &y);
        // Target 1 of a four-point grid lies three quarters across and one quarter down the 0x7FFF
        // range. In integer division that is 32767 * 3 / 4 = 24575 and 32767 / 4 = 8191.
        Assert.Equal(new[] { 0x7FFF * 3 / 4, 0x7FFF / 4 }, new[] { x, y });
        DotNetDll.set_TargetedXY(1, 10, 20);
        DotNetDll.get_TargetedXY(1, &x, &y);
        Assert.Equal(new[] { 10, 20 }, new[] { x, y });
    }

    /// <summary>
    /// Each touch that a read reports is caught, whatever its tip switch: the 65-byte report
    /// carries one, the T 62-byte report has none.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("inlen=62\n")]
    public void CatchTouchTakesEachTouchTheHostReads(string layout)
    {
        int x, y;
        StandIn.Open(StandIn.T2 + layout + "touch=1 1000 2000 1\ntouch=2 5000 6000 0\n");
        DotNetDll.enableStreaming(0);
        DotNetDll.set_CatchTouch(true);
        // Polls for up to 200 rounds of about 10 ms each, and stops as soon as both touches are
        // caught.
        for (int k = 0; k < 200 && DotNetDll.get_TouchesReceived() < 2; k++)
        {
            DotNetDll.ControllerGetTouches();
            Thread.Sleep(10);
        }
        DotNetDll.set_CatchTouch(false);
        // The count is taken after catching is switched off, so the further ControllerGetTouches
        // call below must leave it unchanged.
        ushort received = DotNetDll.get_TouchesReceived();
        DotNetDll.ControllerGetTouches();
        Assert.Equal(2, received);
        Assert.Equal(received, DotNetDll.get_TouchesReceived());
        DotNetDll.get_ReceivedXY(0, &x, &y);
        Assert.Equal(new[] { 1000, 2000 }, new[] { x, y });
        DotNetDll.get_ReceivedXY(1, &x, &y);
        Assert.Equal(new[] { 5000, 6000 }, new[] { x, y });
    }

    [Fact]
    public void ComputeSequenceAveragesTheReceivedPoints()
    {
        double x, y;
        StandIn.Init();
        DotNetDll.InitSequence(2);
        DotNetDll.set_ReceivedXY(0, 100, 200);
        DotNetDll.set_ReceivedXY(1, 110, 190);
        DotNetDll.set_ReceivedXY(2, 120, 240);
        // Three received points are averaged into target 1: x = (100 + 110 + 120) / 3 = 110 and y
        // = (200 + 190 + 240) / 3 = 210.
        DotNetDll.set_TouchesReceived(3);
        DotNetDll.ComputeSequence(1);
        DotNetDll.get_AveragedXY(1, &x, &y);
        Assert.Equal(110, x, 9);
        Assert.Equal(210, y, 9);
    }

    [Fact]
    public void PanelShiftCalRecoversRotationAndOffset()
    {
        short a00, a01, a10, a11, b0, b1;
        float angle;
        int x, y;
        StandIn.Init();
        DotNetDll.InitSequence(4);
        for (int i = 0; i < 4; i++)
        {
            // The averaged point that the shift (rotation Theta about the centre, then 120, -80)
            // moves onto target i.
            DotNetDll.get_TargetedXY(i, &x, &y);
            // The offset is taken off first, then the point is rotated by minus Theta about
            // 0x4000. Rotating back by Theta and adding (120, -80) therefore lands exactly on the
            // target.
            double dx = x - 0x4000 - 120, dy = y - 0x4000 + 80;
            DotNetDll.set_AveragedXY(i, 0x4000 + Math.Cos(Theta) * dx + Math.Sin(Theta) * dy,
                0x4000 - Math.Sin(Theta) * dx + Math.Cos(Theta) * dy);
        }
        Assert.True(DotNetDll.PanelShift_Cal(4, 0x8000, 0x8000));
        DotNetDll.PanelShift_CalResult(&a00, &a01, &a10, &a11, &b0, &b1, &angle);
        // A tolerance of 1 on each term allows for the fit rounding its results to short.
        double c = Math.Cos(Theta) * 16384, s = Math.Sin(Theta) * 16384;
        double[] expected = { c, -s, s, c, 120, -80 }, actual = { a00, a01, a10, a11, b0, b1 };
        for (int i = 0; i < 6; i++)
        {
            Assert.InRange(actual[i], expected[i] - 1, expected[i] + 1);
        }
        // The angle comes back in degrees, matching Theta's 3 degrees to three decimals.
        Assert.Equal(3, angle, 3);
    }

    [Fact]
    public void PanelShiftInverseGivesTheInverseOffsetOverThePanel()
    {
        float ox, oy;
        StandIn.Init();
        // The same scaled rotation that the fit gives, rounded to short: about 16362 and 857.
        short c = (short)Math.Round(Math.Cos(Theta) * 16384), s = (short)Math.Round(Math.Sin(Theta) * 16384);
        Assert.True(DotNetDll.PanelShift_Inverse(c, (short)-s, s, c, 120, -80, 1000, 2000));
        DotNetDll.PanelShift_InvResult(&ox, &oy);
        // The inverse offset is minus the transposed rotation applied to (120, -80), divided by
        // the panel size. That gives -(119.836 - 4.187) / 1000 ≈ -0.1156 and (6.280 + 79.890) /
        // 2000 ≈ 0.0431.
        Assert.Equal(-(Math.Cos(Theta) * 120 - Math.Sin(Theta) * 80) / 1000, ox, 4);
        Assert.Equal(-(-Math.Sin(Theta) * 120 - Math.Cos(Theta) * 80) / 2000, oy, 4);
    }

    [Fact]
    public void PanelShiftRefusesTooFewPointsAndSingularSets()
    {
        StandIn.Init();
        DotNetDll.InitSequence(3);
        for (int i = 0; i < 3; i++)
        {
            // The points (0, 0), (1000, 500) and (2000, 1000) lie on one line, so no
            // two-dimensional fit exists.
            DotNetDll.set_AveragedXY(i, 1000 * i, 500 * i);
        }
        // Two points are refused outright, and three collinear points are refused as singular.
        Assert.False(DotNetDll.PanelShift_Cal(2, 0x8000, 0x8000));
        Assert.False(DotNetDll.PanelShift_Cal(3, 0x8000, 0x8000));
        // Matrix rows (16384, 8192) and (16384, 8192) have determinant 16384 * 8192 - 8192 * 16384
        // = 0, so there is no inverse.
        Assert.False(DotNetDll.PanelShift_Inverse(16384, 8192, 16384, 8192, 10, 10, 1000, 1000));
    }
}
