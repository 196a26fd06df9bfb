using System;
using BriteFen;
using Xunit;

public class TransportTests
{
    [Fact]
    public void FindsEachInterfaceByTheConfiguredIds()
    {
        Assert.Equal(0, StandIn.Open(StandIn.T2));
        DotNetDll.openRandomAccessParameters();
        DotNetDll.findDevice(2);
        for (int model = 0; model < 3; model++)
        {
            Assert.True(DotNetDll.isDeviceAttached(model));
        }
        Assert.Equal(65, DotNetDll.get_InBufLen(0));
        Assert.Equal(0, DotNetDll.get_OutBufLen(0));
        Assert.Equal(65, DotNetDll.get_OutBufLen(1));
        Assert.Equal(0, DotNetDll.get_InBufLen(2));
        DotNetDll.detachUsbDevice(1);
        Assert.False(DotNetDll.isDeviceAttached(1));
        Assert.Equal(0, DotNetDll.get_InBufLen(1));
        DotNetDll.closeDevice();
        Assert.False(DotNetDll.isDeviceAttached(0));
        Assert.False(DotNetDll.isDeviceAttached(2));
        DotNetDll.setMyUsbPid(0x0BAD);
        DotNetDll.findDevice(0);
        Assert.False(DotNetDll.isDeviceAttached(0));
    }
}
