/*
 * Declares stdcall P/Invoke entry points into Vesuvius_DLL_Driver.dll for finding, registering and
 * releasing cards, reading device details, single-byte reads and writes, bulk data transfer and an
 * interrupt callback, returning WD_Vesuvius_RetType from the same namespace. Unlike the Krakatoa
 * wrapper, the device-info struct and its array-size constant are nested in this class. Outbound
 * data goes through WD_Vesuvius_Send_Data, which takes only a device index and a buffer, with no
 * command or message id. Get_Data and Send_Data hide their pointer-taking externs behind
 * array-plus-offset overloads that pin the buffer only during the call.
 */
using System;
using System.Runtime.InteropServices;


namespace DriverWrapper_Vesuvius
{
    public static class VesuviusDriverWrapper
    {
        /// <summary>
        /// Marshalled to a native stdcall function pointer; the caller must keep the delegate
        /// referenced for as long as it is installed, because the garbage collector does not track
        /// the native copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void HandleDataCallback(uint devIdx);

        /// <summary>
        /// Out parameter: only the value written by the native call reaches the caller.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_EnumerateDevices(out Int32 NumDevices);

        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_UnRegisterDevice(UInt32 idx);

        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_RegisterDevice(UInt32 idx);

        /// <summary>
        /// Used as SizeConst for both array fields below, so each unit adds 8 bytes to the struct,
        /// and the value 6 gives 48 bytes of array data; the native layout must agree.
        /// </summary>
        public const int kMaxBaseAddreses = 6;

        /// <summary>
        /// Sequential layout with Pack = 4 and all 4-byte fields, so the marshalled size is 12*4 +
        /// 6*4 + 6*4 + 12*4 = 144 bytes. Reordering, adding or removing a field shifts every value
        /// that follows it.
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
            /// ByValArray embeds exactly SizeConst elements inline, with no pointer, so
            /// dwPciBarAddr occupies bytes 48 to 71 and dwPciBarSize occupies bytes 72 to 95.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = kMaxBaseAddreses)]
            public UInt32[] dwPciBarAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = kMaxBaseAddreses)]
            public UInt32[] dwPciBarSize;
            /// <summary>
            /// These twelve fields start at byte offset 96, right after the two inline arrays.
            /// </summary>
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
        /// The struct, including new 6-element arrays, is built by unmarshalling on return; rely on
        /// it only when the status is OK.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_GetDeviceInfo(UInt32 idx,
                                                                           out WD_Vesuvius_Device_Info DeviceInfo);
        /// <summary>
        /// The native side receives the address of a single byte; requestMode and addr pass through
        /// unchanged.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_Write_Byte(UInt32 idx,
                                                                     WD_Vesuvius_Request_Mode requestMode,
                                                                     UInt32 addr,                                                                                   
                                                                     ref byte data);

        /// <summary>
        /// The byte that is read is written back through the ref parameter.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_Read_Byte(UInt32 idx,
                                                                    WD_Vesuvius_Request_Mode requestMode,
                                                                    UInt32 addr,                                                                                  
                                                                    ref byte data);

        /// <summary>
        /// Private raw entry point; the public byte[] overload binds here because it passes a
        /// byte*.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe WD_Vesuvius_RetType WD_Vesuvius_Get_Data(
                                                                                UInt32 idx,                                                                                                                                          
                                                                                byte* data,
                                                                                ref Int32 numBytes,
                                                                                uint isMeasuredData);

        /// <summary>
        /// Precondition: 0 &lt;= offset &lt; data.Length, or &amp;data[offset] throws before the
        /// native call, so an empty array always throws and a null array throws
        /// NullReferenceException. Keep numBytes &lt;= data.Length - offset; for example, 512 bytes
        /// at offset 500 leaves 12.
        /// </summary>
        public static unsafe WD_Vesuvius_RetType WD_Vesuvius_Get_Data(
                                                                                UInt32 idx,
                                                                                byte[] data,
                                                                                int offset,                                                                                
                                                                                ref Int32 numBytes,
                                                                                uint isMeasuredData)
        {
            WD_Vesuvius_RetType res;
            
            // Pins the array so native code can use pData without the garbage collector moving it;
            // pData is valid only inside this block.
            fixed (byte* pData = &data[offset])
            {
                // numBytes is passed by ref, so a count written back by the native side reaches
                // the caller.
                res = WD_Vesuvius_Get_Data(idx, pData, ref numBytes, isMeasuredData);
            }

            return res;
        }

        /// <summary>
        /// Private raw entry point; numBytes goes by value, so nothing comes back through it.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe WD_Vesuvius_RetType WD_Vesuvius_Send_Data(UInt32 idx,
                                                                                byte* data,
                                                                                UInt32 numBytes);

        /// <summary>
        /// Same preconditions as Get_Data: offset must index an element and numBytes must fit after
        /// it.
        /// </summary>
        public static unsafe WD_Vesuvius_RetType WD_Vesuvius_Send_Data(UInt32 idx,
                                                                                      byte[] data,
                                                                                      int offset,
                                                                                      UInt32 numBytes)
        {
            WD_Vesuvius_RetType res;

            // The array is pinned only while the native send runs.
            fixed (byte* pData = &data[offset])
            {
                res = WD_Vesuvius_Send_Data(idx, pData, numBytes);
            }

            return res;
        }

        /// <summary>
        /// Takes no arguments and reports only a status.
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_FinishEnumerateDevices();

        /// <summary>
        /// Set an interrupt service routine (ISR)
        /// </summary>
        /// <param name="handler">A delegate reference to an ISR</param>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern WD_Vesuvius_RetType WD_Vesuvius_Set_IRQ_CallBack(
                                                                            UInt32 idx,
                                                                            HandleDataCallback handler);
        
        /// <summary>
        /// Returns the software device driver version
        /// </summary>
        [DllImport("Vesuvius_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float WD_Vesuvius_Device_Driver_Version();
    }

}
