/*
 * Defines the types that KrakatoaDriverWrapper uses: the array-size constant, the sequential
 * device-info struct filled by WD_Driver_GetDeviceInfo, the request-mode values passed to the byte
 * read and write calls, and the status enum returned by each status-returning call.
 */
using System;

namespace DriverConstants
{
    /// <summary>
    /// Used through an (int) cast as SizeConst for both array fields of WD_Driver_Device_Info.
    /// </summary>
    public enum MaxBaseAddresses
    {
        kMaxBaseAddreses = 6
    }

    /// <summary>
    /// Sequential layout with Pack = 4 gives 144 bytes, from 12 fields, two 6-element arrays and 12
    /// more fields of 4 bytes each; field order must match the native struct.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    public struct WD_Driver_Device_Info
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
        /// Six entries are embedded inline, covering bytes 48 to 71, with dwPciBarSize following at
        /// bytes 72 to 95.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = (int)MaxBaseAddresses.kMaxBaseAddreses)]
        public UInt32[] dwPciBarAddr;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = (int)MaxBaseAddresses.kMaxBaseAddreses)]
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
    public enum WD_Driver_Request_Mode
    {
        /// <summary>
        /// These are the numbers 254, 253 and 252, passed to native code as the enum's underlying
        /// int.
        /// </summary>
        REQUEST_REGISTER_RAM = 0xfe,
        REQUEST_ISR_MESSAGE = 0xfd,
        REQUEST_OTHER = 0xfc
    }
    /// <summary>
    /// define the return enum
    /// </summary>
    public enum WD_Driver_RetType
    {
        /// <summary>
        /// Unvalued members count up from the one before, so WD_DRIVER_NO_WD_HANDLE is 1,
        /// WD_DRIVER_DEVICE_DRIVER_DISABLE is 14 and WD_DRIVER_NULL_FUNCTION_POINTER is 15;
        /// inserting a member renumbers everything after it.
        /// </summary>
        WD_DRIVER_STATUS_OK = 0,
        WD_DRIVER_NO_WD_HANDLE,
        WD_DRIVER_NO_LICENSE,
        WD_DRIVER_VERSION_ERR,
        WD_DRIVER_SCAN_CARDS_ERR,
        WD_DRIVER_FOUND_NO_CARDS,
        WD_DRIVER_NOT_ALLOCATE_MEM,
        WD_DRIVER_NOT_REG_CARD,
        WD_DRIVER_NOT_DETECT_CARD_ITEMS,
        WD_DRIVER_GET_DEV_INFO_ERR,
        WD_DRIVER_ACCESS_INTERRUPT_ERR,
        WD_DRIVER_READ_ERR,
        WD_DRIVER_WRITE_ERR,                                  
        WD_DRIVER_CARD_ALREADY_REGISTER,
        WD_DRIVER_DEVICE_DRIVER_DISABLE,
        WD_DRIVER_NULL_FUNCTION_POINTER,
        /// <summary>
        /// Set to 200, which leaves 16 to 199 unnamed; a returned number without a member still
        /// converts to this enum, and ToString shows the bare number.
        /// </summary>
        WD_DRIVER_STOP_MSG_RET_NUMBER           = 200
    }
}
