/*
 * P/Invoke bindings to a native driver DLL that enumerates devices, registers them by a UInt32
 * index, and reads their info. They also move single bytes or whole buffers to and from a device
 * and install an interrupt callback. Every native call returns a WD_Vesuvius_RetType status code,
 * apart from the driver-version query. The two buffer methods are overloaded: public wrappers take
 * a managed array plus an offset, then pin it and call private pointer-based imports of the same
 * name.
 */
using System;
using System.Runtime.InteropServices;

namespace VesuviusDriverWrapper
{
    public static class VesuviusWrapper
    {
        /// <summary>
        /// Element count of each inline BAR array in the device-info struct, used as the marshaling
        /// SizeConst.
        /// </summary>
        public const int kMaxBaseAddreses = 6;
#region Structs and Enums

        /// <summary>
        /// Sequential layout with Pack = 4 makes the marshaled bytes follow field order, so
        /// reordering or retyping a field shifts every later value read from the driver.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct WD_Vesuvius_Device_Info
        {
            public UInt32 dwUniqueId;
            public UInt32 dwSerialNumber;
            public UInt32 dwGeographicalAddr;
            public UInt32 dwVendorId;
            public UInt32 dwSubsystemVendorId;
            public UInt32 dwDeviceId;
            public UInt32 dwSubsystemDeviceId;
            public UInt32 dw_PciVer;
            public UInt32 dwBus;
            public UInt32 dwSlot;
            public UInt32 dwFunction;
            public UInt32 dwMsiID;
            /// <summary>
            /// ByValArray stores the six values inline rather than as a pointer. With 24 scalar
            /// fields that gives 24 + 6 + 6 = 36 UInt32s, or 144 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = kMaxBaseAddreses)]
            public UInt32[] dwPciBarAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = kMaxBaseAddreses)]
            public UInt32[] dwPciBarSize;
            public UInt32 dwMaxTransferRate;
            public UInt32 dwTransferRate;
            public UInt32 dwMaxLinkWidth;
            public UInt32 dwLinkWidth;
            public UInt32 dwFirmwareRev;
            public UInt32 dwOldestCompatibleFwRev;
            public UInt32 dwFPGARev;
            public UInt32 dwOldestCompatibleFpgaRev;
            public UInt32 dwHardwareRev;
            public UInt32 dwOldestCompatibleHwRev;
            public UInt32 dwCalRev;
            public UInt32 dwOldestCompatibleCalRev;
        };

        /// <summary>
        /// Native code invokes this with StdCall. The delegate handed to the driver must stay
        /// referenced by the caller, or the garbage collector may free it while the driver still
        /// holds its pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void HandleDataCallback(UInt32 devIdx);

        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_EnumerateDevices(out Int32 NumDevices);

        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_UnRegisterDevice(UInt32 idx);

        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_RegisterDevice(UInt32 idx);
        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_GetDeviceInfo(UInt32 idx, out WD_Vesuvius_Device_Info DeviceInfo);

        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_Write_Byte(UInt32 idx, WD_Vesuvius_Request_Mode requestMode, UInt32 addr, ref Byte data);

        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_Read_Byte(UInt32 idx, WD_Vesuvius_Request_Mode requestMode, UInt32 addr, ref Byte data);

        [DllImport("Vesuvius_DLL_Driver.dll")]
        unsafe private static extern WD_Vesuvius_RetType WD_Vesuvius_Get_Data(UInt32 idx, Byte* data, ref Int32 numBytes, UInt32 isMeasuredData);
        /// <summary>
        /// numBytes is in/out and goes to the driver unchecked, so the caller must keep it within
        /// data.Length - offset.
        /// </summary>
        public unsafe static WD_Vesuvius_RetType WD_Vesuvius_Get_Data(UInt32 idx, Byte[] data, int offset, ref Int32 numBytes, UInt32 isMeasuredData)
        {
            WD_Vesuvius_RetType ret;
            // Taking &data[offset] throws IndexOutOfRangeException when offset is outside the
            // array, including for an empty array. fixed pins the array so the pointer stays valid
            // for the native call, and only inside this block.
            fixed (byte* pData = &data[offset])
            {
                ret = WD_Vesuvius_Get_Data(idx, pData, ref numBytes, isMeasuredData);
            }
            return ret;
        }

        [DllImport("Vesuvius_DLL_Driver.dll")]
        unsafe private static extern WD_Vesuvius_RetType WD_Vesuvius_Send_Data(UInt32 idx, Byte* data, UInt32 numBytes);
        /// <summary>
        /// Pins data from offset the same way as the read wrapper, and passes numBytes unchanged as
        /// a count of bytes to send.
        /// </summary>
        public unsafe static WD_Vesuvius_RetType WD_Vesuvius_Send_Data(UInt32 idx, Byte[] data, int offset, UInt32 numBytes)
        {
            WD_Vesuvius_RetType ret;
            fixed (byte* pData = &data[offset])
            {
                ret = WD_Vesuvius_Send_Data(idx, pData, numBytes);
            }
            return ret;
        }

        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_FinishEnumerateDevices();

        /// <summary>
        /// The handler receives the index of the device that raised the interrupt.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_Set_IRQ_CallBack(UInt32 idx, VesuviusWrapper.HandleDataCallback handler);

        /// <summary>
        /// Returns the version as a float rather than a status code.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll")]
        public static extern float WD_Vesuvius_Device_Driver_Version();
#endregion
    }

    /// <summary>
    /// Chooses which target a single-byte read or write addresses. The enum is int-backed, so it
    /// marshals as a 32-bit value.
    /// </summary>
    public enum WD_Vesuvius_Request_Mode
    {
        REQUEST_REGISTER_RAM = 0xFE,    /* 254 */
        REQUEST_ISR_MESSAGE = 0xFD,     /* 253 */
        REQUEST_OTHER = 0xFC            /* 252 */
    }

    /// <summary>
    /// Zero means success and every other value is an error; the 200 entry sits outside the 0 to 14
    /// sequence.
    /// </summary>
    public enum WD_Vesuvius_RetType
    {
        WD_VESUVIUS_STATUS_OK = 0,
        WD_VESUVIUS_NO_WD_HANDLE = 1,
        WD_VESUVIUS_NO_LICENSE = 2,
        WD_VESUVIUS_VERSION_ERR = 3,
        WD_VESUVIUS_SCAN_CARDS_ERR = 4,
        WD_VESUVIUS_FOUND_NO_CARDS = 5,
        WD_VESUVIUS_NOT_ALLOCATE_MEM = 6,
        WD_VESUVIUS_NOT_REG_CARD = 7,
        WD_VESUVIUS_NOT_DETECT_CARD_ITEMS = 8,
        WD_VESUVIUS_GET_DEV_INFO_ERR = 9,
        WD_VESUVIUS_ACCESS_INTERRUPT_ERR = 10,
        WD_VESUVIUS_READ_ERR = 11,
        WD_VESUVIUS_WRITE_ERR = 12,
        WD_VESUVIUS_CARD_ALREADY_REGISTER = 13,
        WD_VESUVIUS_DEVICE_DRIVER_DISABLE = 14,
        VESUVIUS_STOP_MSG_RET_NUMBER = 200
    }
}
