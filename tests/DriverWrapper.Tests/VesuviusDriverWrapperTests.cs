/*
 * Runs each job of DriverWrapper_Vesuvius.VesuviusDriverWrapper once through the stand-in driver
 * in stubs/, which finds two cards; every test opens the driver and closes it again.
 */
using System;
using System.Runtime.InteropServices;
using DriverWrapper_Vesuvius;
using Xunit;
using static DriverWrapper_Vesuvius.VesuviusDriverWrapper;

namespace DriverWrapper.Tests
{
    /// <summary>
    /// A new instance is built for each test, so each one runs between its own open and close;
    /// tests leave cards registered, and RegistersAndReleasesACard still expects to register card
    /// 1, so the suite depends on the close in Dispose clearing registrations.
    /// </summary>
    public class VesuviusDriverWrapperTests : IDisposable
    {
        private readonly int numDevices;

        public VesuviusDriverWrapperTests()
        {
            // The assert fails the test before its body runs if the driver cannot be opened;
            // numDevices is set only here.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_EnumerateDevices(out numDevices));
        }

        public void Dispose()
        {
            // The status is ignored because the first test has already closed the driver by the
            // time this runs.
            WD_Vesuvius_FinishEnumerateDevices();
        }

        [Fact]
        public void FindsTwoCardsAndNeedsTheDriverOpen()
        {
            Assert.Equal(2, numDevices);
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_FinishEnumerateDevices());
            // After the close there is no handle, so registering card 0 reports NO_WD_HANDLE.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_NO_WD_HANDLE, WD_Vesuvius_RegisterDevice(0));
        }

        [Fact]
        public void RegistersAndReleasesACard()
        {
            byte data = 0;
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_RegisterDevice(1));
            // A second registration of the same card is refused with CARD_ALREADY_REGISTER.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_CARD_ALREADY_REGISTER, WD_Vesuvius_RegisterDevice(1));
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_UnRegisterDevice(1));
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_NOT_REG_CARD,
                         WD_Vesuvius_Read_Byte(1, WD_Vesuvius_Request_Mode.REQUEST_OTHER, 0, ref data));
        }

        [Fact]
        public void DeviceInfoFieldsLandWhereTheNativeLayoutPutsThem()
        {
            // The same sizes and offsets as the Krakatoa structure: 36 words, with dwPciBarSize at
            // word 18 and dwMaxTransferRate at word 24.
            Assert.Equal(144, Marshal.SizeOf<WD_Vesuvius_Device_Info>());
            Assert.Equal(72, (int)Marshal.OffsetOf<WD_Vesuvius_Device_Info>(nameof(WD_Vesuvius_Device_Info.dwPciBarSize)));
            Assert.Equal(96, (int)Marshal.OffsetOf<WD_Vesuvius_Device_Info>(nameof(WD_Vesuvius_Device_Info.dwMaxTransferRate)));

            // The stand-in writes (card index + 1) * 0x100 + the word's position into each word.
            WD_Vesuvius_RegisterDevice(0);
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_GetDeviceInfo(0, out var info));
            // Card 0 gives a base of 0x100: dwMsiID is word 0xb, dwPciBarAddr[5] word 0x11,
            // dwPciBarSize[5] word 0x17 and dwOldestCompatibleCalRev word 0x23, the last one.
            Assert.Equal(0x10bu, info.dwMsiID);
            Assert.Equal(0x111u, info.dwPciBarAddr[5]);
            Assert.Equal(0x117u, info.dwPciBarSize[5]);
            Assert.Equal(0x123u, info.dwOldestCompatibleCalRev);
        }

        [Fact]
        public void ByteWrittenReadsBackInItsRequestMode()
        {
            byte data = 0xa5;
            WD_Vesuvius_RegisterDevice(1);
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK,
                         WD_Vesuvius_Write_Byte(1, WD_Vesuvius_Request_Mode.REQUEST_REGISTER_RAM, 255, ref data));
            data = 0;
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK,
                         WD_Vesuvius_Read_Byte(1, WD_Vesuvius_Request_Mode.REQUEST_REGISTER_RAM, 255, ref data));
            Assert.Equal(0xa5, data);
            // 255 is accepted and 256 comes back as READ_ERR, so addresses run from 0 to 255.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_READ_ERR,
                         WD_Vesuvius_Read_Byte(1, WD_Vesuvius_Request_Mode.REQUEST_REGISTER_RAM, 256, ref data));
        }

        [Fact]
        public void SentDataComesBackAtTheOffset()
        {
            byte[] received = new byte[16];
            int numBytes = 13;
            WD_Vesuvius_RegisterDevice(0);
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK,
                         WD_Vesuvius_Send_Data(0, new byte[] { 0xff, 1, 2, 3, 4 }, 1, 4));

            // numBytes goes in as 13, the room after offset 3, and comes back as 4; Send_Data
            // queues only the bytes, with no leading numbers.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_Get_Data(0, received, 3, ref numBytes, 0));
            Assert.Equal(4, numBytes);
            // Bytes 1 to 4 of the sent array land at indices 3 to 6; the skipped 0xff never
            // appears, and index 7 stays zero.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 2, 3, 4, 0 }, received[..8]);
        }

        [Fact]
        public void InterruptCallbackGetsTheCardIndex()
        {
            uint? calledWith = null;
            HandleDataCallback callback = devIdx => calledWith = devIdx;
            WD_Vesuvius_RegisterDevice(1);
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_STATUS_OK, WD_Vesuvius_Set_IRQ_CallBack(1, callback));
            WD_Vesuvius_Send_Data(1, new byte[] { 1 }, 0, 1);
            // The callback must have run by the time Send_Data returned, with the card index as
            // its argument.
            Assert.Equal(1u, calledWith);
            // Here a null callback is refused with ACCESS_INTERRUPT_ERR, not with the
            // NULL_FUNCTION_POINTER that the Krakatoa wrapper returns.
            Assert.Equal(WD_Vesuvius_RetType.WD_VESUVIUS_ACCESS_INTERRUPT_ERR, WD_Vesuvius_Set_IRQ_CallBack(1, null));
            GC.KeepAlive(callback);
        }

        [Fact]
        public void DriverVersionComesFromTheDriver()
        {
            Assert.Equal(1.5f, WD_Vesuvius_Device_Driver_Version());
        }

        [Fact]
        public void EmptyArrayThrowsBeforeTheDriverIsCalled()
        {
            int numBytes = -1;
            // Both calls throw for an empty array even though the length asked for is zero, and
            // card 0 is not even registered.
            Assert.Throws<IndexOutOfRangeException>(() => WD_Vesuvius_Send_Data(0, new byte[0], 0, 0));
            // With numBytes negative the driver would answer READ_ERR rather than throw.
            Assert.Throws<IndexOutOfRangeException>(() => WD_Vesuvius_Get_Data(0, new byte[0], 0, ref numBytes, 0));
        }
    }
}
