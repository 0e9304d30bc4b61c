/*
 * Opens the first matching MCP2210 USB-to-SPI device, sets its GPIO and SPI settings once, then
 * polls it every 100 ms in an endless loop. On each poll it reads the GPIO pins, and a new press
 * on pin 0 toggles measuring. While measuring it reads a 2-byte SPI word, turns it into a scaled
 * number and prints it. The flags work and svetik always hold opposite values, and they also set
 * GPIO bit 7.
 */
using System;
using mcp2210_dll_m;

namespace Video
{
    class Program
    {
        /// <summary>
        /// Flips both flags together, so they always stay opposite: work 0 and svetik 1 become work
        /// 1 and svetik 0, and the reverse.
        /// </summary>
        private static void Change(ref uint work, ref uint svetik)
        {
            if (work == 0)
            {
                work = 1;
                svetik = 0;
            }
            else
            {
                work = 0;
                svetik = 1;
            }
        }
        static void Main(string[] args)
        {
            int numDevices = 0;
            ushort data = 0;
            double result = 0;
            uint work = 0;
            // If the count is zero, the program exits before any handle is opened.
            numDevices = MCP2210.M_Mcp2210_GetConnectedDevCount(1240, 222);
            if (numDevices == 0)
            {
                Console.WriteLine("Error! Not connected module!");
                Console.ReadKey();
                return;
            }
            else
            {
                Console.WriteLine("Module connected! Let's open!");
            }
            // Index 0 opens the first device found by the count above.
            IntPtr handle = MCP2210.M_Mcp2210_OpenByIndex(1240, 222, 0, null);
            uint bitRate = 10000;
            uint activeCsVal = 0x00FFFF10;
            uint idleCsVal = 0x00FFFFEF;
            uint csToDataDelay = 0;
            uint dataToCsDelay = 0;
            uint dataToDataDelay = 0;
            uint transferSize = 2;
            byte spiMode = (byte)MCP2210.M_MCP2210_SPI_MODE0;

            byte[] txData = new byte[2];
            byte[] rxData = new byte[2];
            uint svetik = 1;
            uint state = 0;
            uint pressed = 0;

            byte[] gpioSetting = { 0, 0, 0, 0, 1, 0, 0, 0, 0 };
            MCP2210.M_Mcp2210_SetGpioConfig(handle,
                        (byte)MCP2210.M_MCP2210_VM_CONFIG, gpioSetting, 0, 0,
                        (byte)MCP2210.M_MCP2210_REMOTE_WAKEUP_DISABLED,
                        (byte)MCP2210.M_MCP2210_INT_MD_CNT_NONE,
                        (byte)MCP2210.M_MCP2210_SPI_BUS_RELEASE_DISABLED);
            MCP2210.M_Mcp2210_SetSpiConfig(handle,
                (byte)MCP2210.M_MCP2210_VM_CONFIG,
                ref bitRate, ref activeCsVal, ref idleCsVal, ref csToDataDelay,
                ref dataToDataDelay, ref dataToCsDelay, ref transferSize, ref spiMode);

            while (true)
            {
                MCP2210.M_Mcp2210_GetGpioPinVal(handle, ref state);
                // The toggle runs only on the poll where bit 0 becomes set, so holding the button
                // flips measuring once.
                if ((state & 1u) == 1u && pressed == 0u)
                {
                    Change(ref work, ref svetik);
                }
                // Keeps the bit 0 value from this poll, so the next poll can tell a new press from
                // a held one.
                pressed = state & 1u;
                if (work == 1)
                {
                    // numDevices is reused here to hold the transfer's return code, and any
                    // nonzero value is treated as a failure.
                    numDevices = MCP2210.M_Mcp2210_xferSpiData(handle, txData, rxData, ref bitRate, ref transferSize, 16);
                    if (numDevices != 0) 
                    {
                        Console.WriteLine("Error! Not reseved data!");
                    }
                    else
                    {
                        // On a little-endian machine, reversing puts the first received byte in
                        // the high half. Shifting left 1 and then right 4 keeps bits 14 to 3. For
                        // example, 0x7F,0xF8 gives 0x7FF8, then 0xFFF0, then 4095, and 4095 ×
                        // 0.00061 prints 2.49795.
                        Array.Reverse(rxData);
                        data = BitConverter.ToChar(rxData, 0);
                        data <<= 1;
                        data >>= 4;
                        result = data * 0.00061;
                        Console.WriteLine(result);
                    }
                }
                // Measuring makes svetik 0, so bit 7 (value 128) is set while readings run and
                // cleared when they stop.
                if (svetik == 0)
                {
                    //high
                    MCP2210.M_Mcp2210_SetGpioPinVal(handle, 128, ref state);
                }
                else
                {
                    MCP2210.M_Mcp2210_SetGpioPinVal(handle, 0b00000000, ref state);
                }
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
