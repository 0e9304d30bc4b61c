using System;
using System.Linq;
using mcp2210_dll_m;

namespace test
{
    class Program
    {
        /// <summary>
        /// Polls the ADC every 100 ms until the process is killed. The loop never exits.
        /// </summary>
        static void Main(string[] args)
        {
            int result = 0;
            UInt16 data = 0;
            double temp_data = 0;
            
            /* Connect USB-SPI MCP2210 module to ADC - MCP3201 */

            /* Init MCP2210 library */
            result = MCP2210.M_Mcp2210_GetConnectedDevCount(0x04D8, 
                                                            0x00DE);
            // A count of zero means no device with this vendor and product ID is attached, so
            // nothing is opened.
            if (result == 0) 
            {
                Console.WriteLine("Error! Not connected module!");
                Console.ReadKey();
            }
            else 
            {
                Console.WriteLine("Module connected! Let's open!");
                
                /* Open USB-SPI module */
                IntPtr fd = MCP2210.M_Mcp2210_OpenByIndex(0x04D8, 0x00DE, 0, null);

                /* Set SPI settings */
                
                /* Set value for baud rate */
                uint spi_baudrate = 0x2710; /* 10 KHz */

                /* Reset processed bytes count */
                uint processed = 0;

                /* Set spi mode */
                Byte spi_mode = (Byte)MCP2210.M_MCP2210_SPI_MODE0;

                /* Set SPI transfer settings */
                uint active_cs_mask = 0x00ffffff;
                uint cs_to_data_delay = 0x00ffffef;
                uint data_to_cs_delay = 0;
                uint data_to_data_delay = 0;
                uint tx_bytes_count = 0x02;

                /* Set array for transfer data */
                Byte[] tx_arr = new Byte[tx_bytes_count];
                // The receive buffer must have the same length as the transmit buffer, because
                // each clocked byte returns one byte.
                Byte[] rx_arr = new Byte[tx_bytes_count];
                
                while (true)
                {
                    // The two zero bytes of tx_arr only clock 16 bits out of the ADC. Because SPI
                    // is full duplex, rx_arr gets the same two bytes back.
                    result = MCP2210.M_Mcp2210_xferSpiDataEx(fd,
                                                            tx_arr,                     // Data to transfer
                                                            rx_arr,                     // Data for reserv
                                                            ref spi_baudrate,
                                                            ref tx_bytes_count,         // Data size
                                                            16,
                                                            ref active_cs_mask,
                                                            ref cs_to_data_delay,
                                                            ref data_to_cs_delay,
                                                            ref data_to_data_delay,
                                                            ref processed,
                                                            ref spi_mode);
                    // A nonzero result means the transfer failed. The reading is skipped and
                    // polling goes on.
                    if (result != 0)
                    {
                        Console.WriteLine("Error! Not reseved data!");
                    }
                    else 
                    {
                        /* reset data value */
                        data = 0;

                        /* 1. Revert bytes in array */
                        Array.Reverse(rx_arr);

                        /* 2. Convert byte array to one 16-bit dec number */
                        
                        /* Covert Byte array rx_arr to UInt16 data */
                        data = BitConverter.ToChar(rx_arr, 0);

                        /* Clear data and get valuable 12 bits measured from ADC */
                        data <<= 1;
                        // Shifting left by one drops bit 15, since UInt16 truncates the result.
                        // Shifting right by four then drops the low three bits and leaves bits
                        // 14..3 as a 12-bit value from 0 to 4095.
                        data >>= 4;

                        /* 3. Calculation of answer: Vout = (D/2^12) * 2.5V */
                        temp_data = data * 0.00061;

                        /* Display result */
                        Console.WriteLine(temp_data);

                    }
                    // Each cycle takes 100 ms plus the time the transfer itself needs.
                    System.Threading.Thread.Sleep(100);
                }
                
            }
        }
    }
}
