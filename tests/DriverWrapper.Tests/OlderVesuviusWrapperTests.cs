/*
 * Runs the calls of the older VesuviusDriverWrapper.VesuviusWrapper once, end to end, through the
 * stand-in driver in stubs/.
 */
using VesuviusDriverWrapper;
using Xunit;
using static VesuviusDriverWrapper.VesuviusWrapper;

namespace DriverWrapper.Tests
{
    /// <summary>
    /// Runs as a single test from opening the driver to closing it, with no constructor or Dispose
    /// around it.
    /// </summary>
    public class OlderVesuviusWrapperTests
    {
        [Fact]
        public void RunsEveryCallOnce()
        {
            uint? calledWith = null;
            HandleDataCallback callback = devIdx => calledWith = devIdx;
            byte data = 0x3c;
            byte[] received = new byte[4];
            int numBytes = 3;

            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_EnumerateDevices(out int count));
            Assert.Equal(2, count);
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_RegisterDevice(1));
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_GetDeviceInfo(1, out var info));
            // Card 1 gives the same value as through the newer wrapper: base 0x200 plus word 0x23.
            Assert.Equal(0x223u, info.dwOldestCompatibleCalRev);
            // The write's status is not asserted; the read-back of 0x3c is what checks it.
            WD_Vesuvius_Write_Byte(1, WD_Vesuvius_Request_Mode.REQUEST_OTHER, 0, ref data);
            data = 0;
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK,
                         WD_Vesuvius_Read_Byte(1, WD_Vesuvius_Request_Mode.REQUEST_OTHER, 0, ref data));
            Assert.Equal(0x3c, data);

            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_Set_IRQ_CallBack(1, callback));
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_Send_Data(1, new byte[] { 6, 7 }, 0, 2));
            // The callback must have run before Send_Data returned.
            Assert.Equal(1u, calledWith);
            // numBytes 3 is the room after offset 1; 2 bytes come back, so bytes 0 and 3 stay
            // zero.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_Get_Data(1, received, 1, ref numBytes, 0));
            Assert.Equal(2, numBytes);
            Assert.Equal(new byte[] { 0, 6, 7, 0 }, received);

            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_UnRegisterDevice(1));
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_FinishEnumerateDevices());
            // Keeps the delegate reachable until the driver is closed.
            System.GC.KeepAlive(callback);
        }
    }
}
