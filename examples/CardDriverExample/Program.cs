/*
 * Example of the two wrappers: for each driver it finds the cards, registers each one, prints some
 * device details, writes and reads a byte in each request mode, installs the interrupt callback,
 * sends a message, reads it back, and releases the cards. Every call's status is printed.
 */
using System;
using DriverConstants;
using DriverWrapper_Krakatoa;
using DriverWrapper_Vesuvius;

namespace CardDriverExample
{
    /// <summary>
    /// Runs the Krakatoa steps and then the same steps for Vesuvius; the two halves share only the
    /// count variable and the two Show helpers.
    /// </summary>
    public static class Program
    {
        // The drivers keep only a native pointer to the callbacks, so the delegates stay referenced here.
        private static readonly KrakatoaDriverWrapper.HandleDataCallback krakatoaCallback =
            devIdx => Console.WriteLine($"  Krakatoa interrupt from card {devIdx}");
        private static readonly VesuviusDriverWrapper.HandleDataCallback vesuviusCallback =
            devIdx => Console.WriteLine($"  Vesuvius interrupt from card {devIdx}");

        /// <summary>
        /// The status is boxed and printed through ToString, so enum statuses show by member name.
        /// </summary>
        private static void Show(string call, object status)
        {
            Console.WriteLine($"  {call}: {status}");
        }

        /// <summary>
        /// Prints numBytes bytes from offset as hyphen-separated hex, such as 01-02-03;
        /// BitConverter throws if that range runs past the buffer, which a 64-byte buffer read from
        /// offset 4 with at most 60 bytes stays inside.
        /// </summary>
        private static void Show(string data, byte[] buffer, int offset, int numBytes)
        {
            Console.WriteLine($"  {data}: {numBytes} bytes: {BitConverter.ToString(buffer, offset, numBytes)}");
        }

        public static void Main()
        {
            Console.WriteLine("Krakatoa");
            // The status is only printed, so the loop below still runs on whatever count came
            // back.
            Show("EnumerateDevices", KrakatoaDriverWrapper.WD_Driver_EnumerateDevices(out int count));
            Console.WriteLine($"  {count} cards, driver version {KrakatoaDriverWrapper.WD_Driver_Device_Driver_Version()}");
            // uint and int are compared as long, so a negative count runs no iterations instead of
            // wrapping to a huge bound.
            for (uint idx = 0; idx < count; idx++)
            {
                Show($"RegisterDevice({idx})", KrakatoaDriverWrapper.WD_Driver_RegisterDevice(idx));
                Show("GetDeviceInfo", KrakatoaDriverWrapper.WD_Driver_GetDeviceInfo(idx, out var info));
                // The null-conditional index prints an empty field rather than throwing when the
                // BAR arrays in info are null.
                Console.WriteLine($"  serial {info.dwSerialNumber}, vendor 0x{info.dwVendorId:x}, device 0x{info.dwDeviceId:x}, " +
                                  $"BAR0 0x{info.dwPciBarAddr?[0]:x} size 0x{info.dwPciBarSize?[0]:x}");
                // Enum.GetValues walks every declared mode; each mode writes its own numeric
                // value, cut to a byte, to address 16 and then reads it back.
                foreach (WD_Driver_Request_Mode mode in Enum.GetValues<WD_Driver_Request_Mode>())
                {
                    byte data = (byte)mode;
                    Show($"Write_Byte({mode})", KrakatoaDriverWrapper.WD_Driver_Write_Byte(idx, mode, 16, ref data));
                    // Clearing data means a read that leaves it untouched shows 0x00 instead of
                    // echoing the written value.
                    data = 0;
                    // The status is kept first because the label is built from data; built inline
                    // as an argument, it would be evaluated before the read and show the cleared
                    // value.
                    var status = KrakatoaDriverWrapper.WD_Driver_Read_Byte(idx, mode, 16, ref data);
                    Show($"Read_Byte({mode}) = 0x{data:x2}", status);
                }
                Show("Set_IRQ_CallBack", KrakatoaDriverWrapper.WD_Driver_Set_IRQ_CallBack(idx, krakatoaCallback));
                Show("Send_MsgData", KrakatoaDriverWrapper.WD_Driver_Send_MsgData(1, 42, idx, new byte[] { 1, 2, 3 }, 0, 3));
                // Get_Data fills from offset 4; numBytes goes in as the 60 bytes of room after
                // that offset and comes back as the count that the next line prints.
                byte[] received = new byte[64];
                int numBytes = 60;
                Show("Get_Data", KrakatoaDriverWrapper.WD_Driver_Get_Data(idx, received, 4, ref numBytes, 0));
                Show("received", received, 4, numBytes);
                Show($"UnRegisterDevice({idx})", KrakatoaDriverWrapper.WD_Driver_UnRegisterDevice(idx));
            }
            // The driver is closed once, after every card it found has been released.
            Show("FinishEnumerateDevices", KrakatoaDriverWrapper.WD_Driver_FinishEnumerateDevices());

            // The Vesuvius steps mirror the Krakatoa ones, except that Send_Data takes only the
            // bytes, without the two leading numbers that Send_MsgData takes.
            Console.WriteLine("Vesuvius");
            // count is reused; this call overwrites it before the second loop reads it.
            Show("EnumerateDevices", VesuviusDriverWrapper.WD_Vesuvius_EnumerateDevices(out count));
            Console.WriteLine($"  {count} cards, driver version {VesuviusDriverWrapper.WD_Vesuvius_Device_Driver_Version()}");
            for (uint idx = 0; idx < count; idx++)
            {
                Show($"RegisterDevice({idx})", VesuviusDriverWrapper.WD_Vesuvius_RegisterDevice(idx));
                Show("GetDeviceInfo", VesuviusDriverWrapper.WD_Vesuvius_GetDeviceInfo(idx, out var info));
                Console.WriteLine($"  serial {info.dwSerialNumber}, vendor 0x{info.dwVendorId:x}, device 0x{info.dwDeviceId:x}, " +
                                  $"BAR0 0x{info.dwPciBarAddr?[0]:x} size 0x{info.dwPciBarSize?[0]:x}");
                foreach (WD_Vesuvius_Request_Mode mode in Enum.GetValues<WD_Vesuvius_Request_Mode>())
                {
                    byte data = (byte)mode;
                    Show($"Write_Byte({mode})", VesuviusDriverWrapper.WD_Vesuvius_Write_Byte(idx, mode, 16, ref data));
                    data = 0;
                    var status = VesuviusDriverWrapper.WD_Vesuvius_Read_Byte(idx, mode, 16, ref data);
                    Show($"Read_Byte({mode}) = 0x{data:x2}", status);
                }
                Show("Set_IRQ_CallBack", VesuviusDriverWrapper.WD_Vesuvius_Set_IRQ_CallBack(idx, vesuviusCallback));
                Show("Send_Data", VesuviusDriverWrapper.WD_Vesuvius_Send_Data(idx, new byte[] { 1, 2, 3 }, 0, 3));
                byte[] received = new byte[64];
                int numBytes = 60;
                Show("Get_Data", VesuviusDriverWrapper.WD_Vesuvius_Get_Data(idx, received, 4, ref numBytes, 0));
                Show("received", received, 4, numBytes);
                Show($"UnRegisterDevice({idx})", VesuviusDriverWrapper.WD_Vesuvius_UnRegisterDevice(idx));
            }
            Show("FinishEnumerateDevices", VesuviusDriverWrapper.WD_Vesuvius_FinishEnumerateDevices());
        }
    }
}
