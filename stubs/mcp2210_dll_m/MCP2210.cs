/* Stand-in for Microchip's managed MCP2210 library and for the hardware wired to the
 * module (MCP3201 ADC on the SPI bus, button on GP0, indicator on GP7), so that the
 * programs run without them. What the hardware does is read from environment variables:
 *   MCP2210_DEVICES  modules plugged in with VID 0x04D8, PID 0x00DE (1 when unset)
 *   MCP2210_ADC      hex words the ADC answers, one per SPI transfer, e.g. 8FFF,1000
 *   MCP2210_GPIO     hex pin levels, one per M_Mcp2210_GetGpioPinVal call (0 once used up)
 * Timings, chip-select and delays are not modelled. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace mcp2210_dll_m
{
    public static class MCP2210
    {
        public const int M_MCP2210_SPI_MODE0 = 0;
        public const int M_MCP2210_VM_CONFIG = 0;
        public const int M_MCP2210_REMOTE_WAKEUP_DISABLED = 0;
        public const int M_MCP2210_INT_MD_CNT_NONE = 0;
        public const int M_MCP2210_SPI_BUS_RELEASE_DISABLED = 0;

        private const ushort VendorId = 0x04D8;
        private const ushort ProductId = 0x00DE;
        private const int TransferFailed = -1;

        private static readonly Queue<uint> adcWords = HexList("MCP2210_ADC");
        private static readonly Queue<uint> gpioLevels = HexList("MCP2210_GPIO");
        private static uint gpioOutputs = 0;

        private static Queue<uint> HexList(string variable)
        {
            var values = new Queue<uint>();
            string text = Environment.GetEnvironmentVariable(variable);
            if (!string.IsNullOrWhiteSpace(text))
            {
                foreach (string item in text.Split(','))
                {
                    values.Enqueue(uint.Parse(item.Trim(), NumberStyles.HexNumber));
                }
            }
            return values;
        }

        private static int Devices()
        {
            string text = Environment.GetEnvironmentVariable("MCP2210_DEVICES");
            return string.IsNullOrWhiteSpace(text) ? 1 : int.Parse(text.Trim());
        }

        public static int M_Mcp2210_GetConnectedDevCount(ushort vid, ushort pid)
        {
            return vid == VendorId && pid == ProductId ? Devices() : 0;
        }

        public static IntPtr M_Mcp2210_OpenByIndex(ushort vid, ushort pid, uint index, StringBuilder devPath)
        {
            return index < M_Mcp2210_GetConnectedDevCount(vid, pid) ? new IntPtr(index + 1) : IntPtr.Zero;
        }

        public static int M_Mcp2210_SetGpioConfig(IntPtr handle, byte cfgSelector, byte[] gpioPinDesignation,
            uint defaultOutput, uint defaultDirection, byte remoteWakeup, byte interruptMode, byte spiBusRelease)
        {
            return 0;
        }

        public static int M_Mcp2210_SetSpiConfig(IntPtr handle, byte cfgSelector, ref uint bitRate,
            ref uint activeCsValue, ref uint idleCsValue, ref uint csToDataDelay, ref uint dataToDataDelay,
            ref uint dataToCsDelay, ref uint transferSize, ref byte spiMode)
        {
            return 0;
        }

        public static int M_Mcp2210_GetGpioPinVal(IntPtr handle, ref uint levels)
        {
            levels = gpioLevels.Count > 0 ? gpioLevels.Dequeue() : 0;
            return 0;
        }

        public static int M_Mcp2210_SetGpioPinVal(IntPtr handle, uint value, ref uint levels)
        {
            if (value != gpioOutputs)
            {
                gpioOutputs = value;
                Console.Error.WriteLine("MCP2210 GPIO outputs: 0x{0:X2}", gpioOutputs);
            }
            levels = gpioOutputs;
            return 0;
        }

        public static int M_Mcp2210_xferSpiData(IntPtr handle, byte[] txData, byte[] rxData,
            ref uint bitRate, ref uint transferSize, uint csMask)
        {
            if (adcWords.Count == 0)
            {
                return TransferFailed;
            }
            uint word = adcWords.Dequeue();
            rxData[0] = (byte)(word >> 8);
            rxData[1] = (byte)word;
            return 0;
        }

        public static int M_Mcp2210_xferSpiDataEx(IntPtr handle, byte[] txData, byte[] rxData,
            ref uint bitRate, ref uint transferSize, uint csMask, ref uint activeCsMask, ref uint csToDataDelay,
            ref uint dataToCsDelay, ref uint dataToDataDelay, ref uint processed, ref byte spiMode)
        {
            return M_Mcp2210_xferSpiData(handle, txData, rxData, ref bitRate, ref transferSize, csMask);
        }
    }
}
