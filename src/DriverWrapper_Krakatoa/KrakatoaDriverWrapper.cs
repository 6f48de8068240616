/*
 * Declares stdcall P/Invoke entry points into Krakatoa_DLL_Driver.dll for finding cards,
 * registering and unregistering them by index, reading device details, single-byte reads and
 * writes, bulk data transfer in both directions, messages and an interrupt callback. Each
 * status-returning call hands back a DriverConstants.WD_Driver_RetType, where 0 is
 * WD_DRIVER_STATUS_OK, and a non-OK status comes back as a value rather than an exception, so
 * callers must check it. The two bulk-transfer calls keep their pointer-taking externs private and
 * expose array-plus-offset overloads that pin the managed buffer only while the native call runs.
 * No state is kept on the managed side and no call order is enforced here.
 */
using System;
using System.Runtime.InteropServices;

namespace DriverWrapper_Krakatoa
{
    public static class KrakatoaDriverWrapper
    {
        /// <summary>
        /// Marshalled to a native stdcall function pointer when passed to
        /// WD_Driver_Set_IRQ_CallBack, and it receives a uint device index. The garbage collector
        /// does not see the native copy of that pointer, so the caller must keep the delegate
        /// instance referenced, for example in a static field, for as long as the callback stays
        /// installed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void HandleDataCallback(uint devIdx);

        /// <summary>
        /// NumDevices is an out parameter, so the caller's incoming value is not passed in and only
        /// what the native call wrote comes back.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_EnumerateDevices(out Int32 NumDevices);

        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_UnRegisterDevice(UInt32 idx);

        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_RegisterDevice(UInt32 idx);

        /// <summary>
        /// On return the runtime unmarshals the native struct into a new WD_Driver_Device_Info,
        /// allocating its two 6-element arrays; rely on the fields only when the status is OK.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_GetDeviceInfo(UInt32 idx, 
                                                                                      out DriverConstants.WD_Driver_Device_Info DeviceInfo);
        /// <summary>
        /// data is passed by ref, so the native side receives the address of one byte; requestMode
        /// and addr are passed through unchanged.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_Write_Byte(UInt32 idx,
                                                                                     DriverConstants.WD_Driver_Request_Mode requestMode,
                                                                                     UInt32 addr,                                                                                   
                                                                                     ref byte data);

        /// <summary>
        /// Same shape as Write_Byte; the byte that is read comes back through the ref parameter and
        /// overwrites the caller's variable.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_Read_Byte(UInt32 idx,
                                                                                    DriverConstants.WD_Driver_Request_Mode requestMode,
                                                                                    UInt32 addr,                                                                                  
                                                                                    ref byte data);

        /// <summary>
        /// Private raw entry point reached only through the public byte[] overload of the same
        /// name, where passing pData (a byte*) makes overload resolution bind here.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe DriverConstants.WD_Driver_RetType WD_Driver_Get_Data(
                                                                                UInt32 idx,                                                                                                                                          
                                                                                byte* data,
                                                                                ref Int32 numBytes,
                                                                                uint isMeasuredData);

        /// <summary>
        /// Precondition: 0 &lt;= offset &lt; data.Length, or &amp;data[offset] throws
        /// IndexOutOfRangeException before any native call, so an empty array throws even at offset
        /// 0 and a null array throws NullReferenceException. numBytes must not exceed data.Length -
        /// offset; for example, a 4096-byte buffer at offset 4000 leaves room for 96 bytes.
        /// </summary>
        public static unsafe DriverConstants.WD_Driver_RetType WD_Driver_Get_Data(
                                                                                UInt32 idx,
                                                                                byte[] data,
                                                                                int offset,                                                                                
                                                                                ref Int32 numBytes,
                                                                                uint isMeasuredData)
        {
            DriverConstants.WD_Driver_RetType res;
            
            // Pinning keeps the garbage collector from moving the array while native code uses
            // pData; the pointer is valid only inside this block.
            fixed (byte* pData = &data[offset])
            {
                // numBytes is forwarded by ref, so any count the native side writes back is
                // visible to the caller after return.
                res = WD_Driver_Get_Data(idx, pData, ref numBytes, isMeasuredData);
            }

            // The status is returned unchanged, with no exception for a non-OK value.
            return res;
        }

        /// <summary>
        /// The device index comes last here, after Command and MsgId, unlike the calls above that
        /// take it first.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_Send_Msg(UInt32 Command,
                                                                                UInt32 MsgId,
                                                                                UInt32 idx);

        /// <summary>
        /// Private raw entry point behind the array overload below; numBytes goes by value, so no
        /// count comes back.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe DriverConstants.WD_Driver_RetType WD_Driver_Send_MsgData(UInt32 Command,
                                                                                UInt32 MsgId,
                                                                                UInt32 idx,
                                                                                byte* data,
                                                                                UInt32 numBytes);

        /// <summary>
        /// Same preconditions as the Get_Data overload: offset must index an existing element and
        /// numBytes must fit in data.Length - offset.
        /// </summary>
        public static unsafe DriverConstants.WD_Driver_RetType WD_Driver_Send_MsgData(UInt32 Command,
                                                                                      UInt32 MsgId,
                                                                                      UInt32 idx,
                                                                                      byte[] data,
                                                                                      int offset,
                                                                                      UInt32 numBytes)
        {
            DriverConstants.WD_Driver_RetType res;

            // The array is pinned only for the duration of the native send.
            fixed (byte* pData = &data[offset])
            {
                res = WD_Driver_Send_MsgData(Command, MsgId, idx, pData, numBytes);
            }

            return res;
        }

        /// <summary>
        /// Takes no arguments and reports only a status.
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_FinishEnumerateDevices();

        /// <summary>
        /// Set an interrupt service routine (ISR)
        /// </summary>
        /// <param name="handler">A delegate reference to an ISR</param>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern DriverConstants.WD_Driver_RetType WD_Driver_Set_IRQ_CallBack(
                                                                            UInt32 idx,
                                                                            HandleDataCallback handler);
        
        /// <summary>
        /// Returns the software device driver version
        /// </summary>
        [DllImport("Krakatoa_DLL_Driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float WD_Driver_Device_Driver_Version();
    }

}
