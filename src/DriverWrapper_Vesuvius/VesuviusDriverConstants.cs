/*
 * Holds the request-mode values and status codes for VesuviusDriverWrapper, with the same numbers
 * as the Krakatoa enums except that 15 has no name here.
 */
namespace DriverWrapper_Vesuvius
{
    public enum WD_Vesuvius_Request_Mode
    {
        REQUEST_REGISTER_RAM = 0xfe,
        REQUEST_ISR_MESSAGE = 0xfd,
        REQUEST_OTHER = 0xfc
    }
    /// <summary>
    /// define the return enum
    /// </summary>
    public enum WD_Vesuvius_RetType
    {
        /// <summary>
        /// Implicit numbering runs from 0 to 14, ending at WD_VESUVIUS_DEVICE_DRIVER_DISABLE.
        /// </summary>
        WD_VESUVIUS_STATUS_OK = 0,
        WD_VESUVIUS_NO_WD_HANDLE,
        WD_VESUVIUS_NO_LICENSE,
        WD_VESUVIUS_VERSION_ERR,
        WD_VESUVIUS_SCAN_CARDS_ERR,
        WD_VESUVIUS_FOUND_NO_CARDS,
        WD_VESUVIUS_NOT_ALLOCATE_MEM,
        WD_VESUVIUS_NOT_REG_CARD,
        WD_VESUVIUS_NOT_DETECT_CARD_ITEMS,
        WD_VESUVIUS_GET_DEV_INFO_ERR,
        WD_VESUVIUS_ACCESS_INTERRUPT_ERR,
        WD_VESUVIUS_READ_ERR,
        WD_VESUVIUS_WRITE_ERR,                                  
        WD_VESUVIUS_CARD_ALREADY_REGISTER,
        WD_VESUVIUS_DEVICE_DRIVER_DISABLE,
        /// <summary>
        /// Set to 200, so 15 to 199 have no member.
        /// </summary>
        VESUVIUS_STOP_MSG_RET_NUMBER            = 200
    }
}
