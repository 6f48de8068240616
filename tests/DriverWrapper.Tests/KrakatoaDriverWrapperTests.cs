/*
 * Runs each job of DriverWrapper_Krakatoa.KrakatoaDriverWrapper once through the stand-in driver
 * in stubs/, which finds two cards; every test opens the driver and closes it again.
 */
using System;
using System.Runtime.InteropServices;
using DriverConstants;
using Xunit;
using static DriverWrapper_Krakatoa.KrakatoaDriverWrapper;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverWrapper.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test runs between its own
    /// EnumerateDevices and FinishEnumerateDevices; tests leave cards registered, yet
    /// RegistersAndReleasesACard expects a fresh registration of card 1 to succeed, so the suite
    /// depends on that close clearing registrations.
    /// </summary>
    public class KrakatoaDriverWrapperTests : IDisposable
    {
        private readonly int numDevices;

        public KrakatoaDriverWrapperTests()
        {
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_EnumerateDevices(out numDevices));
        }

        public void Dispose()
        {
            // The status is not checked, so a test that has already closed the driver, as the
            // first test does, is not failed by this second close.
            WD_Driver_FinishEnumerateDevices();
        }

        [Fact]
        public void FindsTwoCardsAndNeedsTheDriverOpen()
        {
            Assert.Equal(2, numDevices);
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_FinishEnumerateDevices());
            // With the handle gone, registering reports NO_WD_HANDLE instead of registering card
            // 0.
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_NO_WD_HANDLE, WD_Driver_RegisterDevice(0));
        }

        [Fact]
        public void RegistersAndReleasesACard()
        {
            byte data = 0;
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_RegisterDevice(1));
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_CARD_ALREADY_REGISTER, WD_Driver_RegisterDevice(1));
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_UnRegisterDevice(1));
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_NOT_REG_CARD,
                         WD_Driver_Read_Byte(1, WD_Driver_Request_Mode.REQUEST_OTHER, 0, ref data));
        }

        [Fact]
        public void DeviceInfoFieldsLandWhereTheNativeLayoutPutsThem()
        {
            // 144 bytes is 36 four-byte words; offset 72 is word 18 and offset 96 is word 24.
            Assert.Equal(144, Marshal.SizeOf<WD_Driver_Device_Info>());
            Assert.Equal(72, (int)Marshal.OffsetOf<WD_Driver_Device_Info>(nameof(WD_Driver_Device_Info.dwPciBarSize)));
            Assert.Equal(96, (int)Marshal.OffsetOf<WD_Driver_Device_Info>(nameof(WD_Driver_Device_Info.dwMaxTransferRate)));

            // The stand-in writes (card index + 1) * 0x100 + the word's position into each word.
            WD_Driver_RegisterDevice(1);
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_GetDeviceInfo(1, out var info));
            // Card 1 gives a base of 0x200: dwMsiID is word 0xb, dwPciBarAddr[5] is word 0x11 so
            // that array starts at word 12, and dwPciBarSize[5] is word 0x17 so its array starts
            // at word 18, the offset 72 checked above.
            Assert.Equal(0x20bu, info.dwMsiID);
            Assert.Equal(0x211u, info.dwPciBarAddr[5]);
            Assert.Equal(0x217u, info.dwPciBarSize[5]);
            // 0x23 is word 35, the last of the 36, so the whole structure came back.
            Assert.Equal(0x223u, info.dwOldestCompatibleCalRev);
        }

        [Fact]
        public void ByteWrittenReadsBackInItsRequestMode()
        {
            byte data = 0x5a;
            WD_Driver_RegisterDevice(0);
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK,
                         WD_Driver_Write_Byte(0, WD_Driver_Request_Mode.REQUEST_ISR_MESSAGE, 7, ref data));
            data = 0;
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK,
                         WD_Driver_Read_Byte(0, WD_Driver_Request_Mode.REQUEST_ISR_MESSAGE, 7, ref data));
            Assert.Equal(0x5a, data);
            // Address 256 is out of range and comes back as READ_ERR, a status rather than an
            // exception.
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_READ_ERR,
                         WD_Driver_Read_Byte(0, WD_Driver_Request_Mode.REQUEST_ISR_MESSAGE, 256, ref data));
        }

        [Fact]
        public void SentMessagesComeBackAtTheOffset()
        {
            byte[] received = new byte[32];
            int numBytes = 30;
            WD_Driver_RegisterDevice(0);
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_Send_Msg(0x11223344, 5, 0));
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK,
                         WD_Driver_Send_MsgData(1, 2, 0, new byte[] { 0xff, 9, 8, 7 }, 1, 3));

            // numBytes goes in as 30, the room after offset 2, and comes back as 19: 8 bytes from
            // Send_Msg, then 4 + 4 + 3 from Send_MsgData.
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_Get_Data(0, received, 2, ref numBytes, 0));
            Assert.Equal(19, numBytes);
            // Each number arrives as four little-endian bytes, 0x11223344 as 44 33 22 11; the data
            // is taken from offset 1, so 0xff is skipped, and bytes 0, 1 and 21 stay zero.
            Assert.Equal(new byte[] { 0, 0, 0x44, 0x33, 0x22, 0x11, 5, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 9, 8, 7, 0 },
                         received[..22]);
        }

        [Fact]
        public void InterruptCallbackGetsTheCardIndex()
        {
            uint? calledWith = null;
            HandleDataCallback callback = devIdx => calledWith = devIdx;
            WD_Driver_RegisterDevice(1);
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_STATUS_OK, WD_Driver_Set_IRQ_CallBack(1, callback));
            WD_Driver_Send_Msg(1, 1, 1);
            // The callback must already have run when Send_Msg returned, with card index 1 as its
            // argument.
            Assert.Equal(1u, calledWith);
            // A null callback is refused with NULL_FUNCTION_POINTER.
            Assert.Equal(WD_Driver_RetType.WD_DRIVER_NULL_FUNCTION_POINTER, WD_Driver_Set_IRQ_CallBack(1, null));
            // KeepAlive keeps the delegate reachable up to here, while the driver may still call
            // it.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void DriverVersionComesFromTheDriver()
        {
            Assert.Equal(1.5f, WD_Driver_Device_Driver_Version());
        }

        [Fact]
        public void EmptyArrayThrowsBeforeTheDriverIsCalled()
        {
            int numBytes = 0;
            WD_Driver_RegisterDevice(0);
            Assert.Throws<IndexOutOfRangeException>(() => WD_Driver_Send_MsgData(1, 1, 0, new byte[0], 0, 0));
            Assert.Throws<IndexOutOfRangeException>(() => WD_Driver_Get_Data(0, new byte[0], 0, ref numBytes, 0));

            // Had the send reached the driver, its 8-byte header would be queued.
            numBytes = 8;
            WD_Driver_Get_Data(0, new byte[8], 0, ref numBytes, 0);
            // Zero bytes back shows the queue is empty, so the send that threw queued nothing.
            Assert.Equal(0, numBytes);
        }
    }
}
