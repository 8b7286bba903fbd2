/*
 * Talks to a touch controller over a serial port or a USB link using framed byte packets, and
 * reports each step as timestamped text on the main form. Every request is built as a sync byte, a
 * count of the bytes that follow and a command code; SendData writes it and ReadData polls for a
 * fixed-length reply whose sync, status and echoed command bytes are then checked. Register and
 * calibration methods mostly bracket their exchange between a touch-disable and a touch-enable
 * command. Register addresses are formed by adding a start offset that is fetched once and cached.
 * All state is static, so the cached offset, the calibration flag and Form1's listening flag are
 * shared by every caller.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ARCalibration
{
    /// <summary>
    /// Holds only static members, so callers use the methods directly without creating an instance.
    /// </summary>
    class Communications
    {
    #region members
        public static bool m_display_status_messages = true; // Flag for allowing the status messages to be displayed.
        public static bool m_display_error_messages = true; // Flag for allowing the error messages to be displayed.

        /// <summary>
        /// Start offset reported by the controller; ReadRegister, WriteRegister and
        /// UpdateNumWiresBit add it to a register offset to get the address they send, while
        /// WriteEEPROM sends its address without it.
        /// </summary>
        private static byte m_RAMOffset = 0;
        private static ushort m_AR1000_FW_VER = 0;

        private static byte m_SYNC = 0x55; // This is the first byte of every command.
        public static double m_pksa_voltage = 5.0; // This is the maximum PKSA voltage.
        /// <summary>
        /// The status byte at index 2 of every reply must hold this value for a command to count as
        /// successful; index 1 of replies is never checked in this file.
        /// </summary>
        private static byte m_SUCCESS = 0;

        private static byte m_I2CSlaveAddr = 154; //  (8-Bit Even I2C Address) 

        /// <summary>
        /// Set only by a successful GetRamOffset and cleared at the start of each attempt, so
        /// register methods fetch the offset again after any failed fetch and otherwise reuse the
        /// cached value.
        /// </summary>
        private static bool m_RAMOffset_Read = false;

                // variables used along with m_forced_syncs_attempts for failed syncs
        private static Int32 m_forced_syncs = 0;
        public static Int32 m_forced_syncs_attempts = 0;
        /// <summary>
        /// Set true only when EnterCalibrationMode sees a matching reply, and cleared by
        /// ExitCalibrationMode before it sends anything, whatever the outcome of that exchange.
        /// </summary>
        public static bool m_we_are_in_cal_mode = false; // Used to set a global flag when we are in cal mode.
        /// <summary>
        /// Groups bootloader-level command codes and buffers with the firmware-version query below.
        /// </summary>
        public class Bootloader
        {
            private const byte READ_AR1100_FW_CMD = 0x01;

            private const byte BLRESET = 0xF0;
            private const byte BLINIT = 0xF1;
            private const byte BLWRITE = 0xF2;
            private const byte BLREAD = 0xF3;
            private const byte BLFLUSH = 0xF4;
            private const byte BLWRITE_MODE = 0xF5;

            public static byte m_addr_upper_byte = 0;
            private static byte[] m_read_data = new byte[128];
            private static UInt32 m_listen_byte_count = 0; // Byte count to listen for. staring point. The number should decrement as responses come in.       
            private static UInt32 m_expected_byte_count = 0; // Byte count to listen for. staring point. The number should decrement as responses come in.
            public static bool m_OK_to_display_data = true;
            private static System.Threading.AutoResetEvent m_data_is_ready = new System.Threading.AutoResetEvent(false);

            /// <summary>
            /// Asks the controller for its firmware version with a three-byte request and an
            /// eight-byte reply, with touch disabled around the exchange. Returns true only when
            /// the reply's sync, status and echoed command bytes match; otherwise p_version and
            /// p_mode are left as the caller passed them.
            /// </summary>
            public static bool Read_AR1100_FW_Version(ref string p_version, ref byte p_mode)
            {
                bool status = false;

                byte[] byte_array = new byte[48]; // Array used to hold the receive data.
                string return_string = "";
                string disregard = "";
                byte[] data = new byte[8];  // A smaller array for the command packet.

                data[0] = m_SYNC;
                data[1] = 0x01; // Only 1 byte of data following this one.  
                data[2] = READ_AR1100_FW_CMD; // Read Fw cmd.

                // The result of the disable is not checked; the version request is sent either
                // way.
                EnableDisableTouch(false);

                if (SendData(3, ref data, ref return_string))
                {
                    /* We expect to read 8 bytes back */
                    Array.Clear(byte_array, 0, byte_array.Length);
                    // Reply layout: index 0 sync, index 1 unchecked, index 2 status, index 3
                    // echoed command, indexes 4 to 7 the four version parts.
                    if (ReadData(8, ref byte_array, ref disregard, true))
                    {
                        if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == READ_AR1100_FW_CMD)
                        {
                            status = true;
                            p_version = String.Format("{0}.{1}.{2}.{3}", byte_array[4], byte_array[5], byte_array[6], byte_array[7]);
                            // p_mode receives the same byte as the fourth version part, so in the
                            // example above it is 4.
                            p_mode = byte_array[7];
                        }
                    }
                }

                // Touch is re-enabled on every path, including when sending or reading failed.
                EnableDisableTouch(true);

                return status;
            }
        }
        /// <summary>
        /// Transport selector; only RS232USART and USB have transport code in SendData and
        /// ReadData, so the other three modes make both return false without touching any port.
        /// </summary>
        public enum COMM_MODE
        {
            USART,
            I2C,
            SPI,
            USB,
            RS232USART,
        };
        /// <summary>
        /// As a static enum field it starts at USART, the first member, so every send and read
        /// returns false until it is set to a supported mode.
        /// </summary>
        public static COMM_MODE m_CommMode;
        public const string SCRIPT_PATH = "CommScripts.txt";
        public const double m_SPI_bit_rate = 39.06; // Note, this is the programmed SPI rate.  Still looking for actual measurements.
        public static int m_SPI_counter = 10; // Initializing value.

        /// <summary>
        /// Command codes placed at packet index 2; the controller echoes the same code at reply
        /// index 3, which is how each method confirms which request was answered.
        /// </summary>
        private const byte WRITE_REG_TO_EEPROM_REQ = 0x23;
        private const byte EEPROM_START_ADDR_REQ = 0x2A;
        private const byte EEPROM_WRITE_REQ = 0x29;
        private const byte EEPROM_READ_REQ = 0x28;
        private const byte REG_READ_REQ = 0x20;
        private const byte REG_WRITE_REQ = 0x21;
        private const byte REG_START_ADDR_REQ = 0x22;

        /// <summary>
        /// Touch and calibration command codes; ENABLE_TOUCH_CMD also serves as the exit command in
        /// ExitCalibrationMode.
        /// </summary>
        private const byte ENABLE_TOUCH_CMD = 0x12;
        private const byte DISABLE_TOUCH_CMD = 0x13;
        private const byte CALIBRATION_CMD = 0x14;
        private const byte READ_FW_CMD = 0x10;
    #endregion

    #region functions
        /// <summary>
        /// Writes the current local time in the long time format followed by two spaces, so
        /// messages read as the time, a gap, then the text.
        /// </summary>
        public static void format_time(ref string p_time_str)
        {
            DateTime time = DateTime.Now;
            p_time_str = time.ToLongTimeString();
            p_time_str = p_time_str + "  ";
        }

        /// <summary>
        /// Prefixes the message with the time and sends it in red to the form through
        /// Form1.m_thread_update_trans_form, with the two flags passed as true then false, as for
        /// status messages.
        /// </summary>
        public static void display_error_string(string p_err_str)
        {
            string time_str = "";
            Communications.format_time(ref time_str);
            p_err_str = time_str + p_err_str;
            Form1.m_thread_update_trans_form(p_err_str, System.Drawing.Color.Red, true, false);
        }

        /// <summary>
        /// Same as display_error_string with a caller-chosen colour; this file uses blue for
        /// progress, maroon for received data and red for failed reads.
        /// </summary>
        public static void display_status_string(System.Drawing.Color p_color, string p_status_str)
        {
            string time_str = "";
            Communications.format_time(ref time_str);
            p_status_str = time_str + p_status_str;
            Form1.m_thread_update_trans_form(p_status_str, p_color, true, false);
        }

        /* Returns "true" if send was successful */
        public static bool SendData(byte p_byte_count, ref byte[] p_data, ref string p_str)
        {
            // Writes the first p_byte_count bytes of p_data to the active transport and returns
            // true once the write is accepted. For RS232USART and USB, p_str receives a hex trace
            // of the bytes sent; for the other modes p_str stays unchanged and the result stays
            // false.
            bool status = false;
            try
            {
                switch (m_CommMode)
                {
                    case COMM_MODE.RS232USART:
                        p_str = " ";
                        for (int i = 0; i < p_byte_count; i++)
                        {
                            // Each byte becomes two upper-case hex digits in brackets plus a
                            // space, so 0x55 becomes "[55] ".
                            string byte_str = String.Format("[{0:X2}] ", p_data[i]);
                            p_str = p_str + byte_str;
                        }
                        // Clearing stale received bytes before writing means a following ReadData
                        // counts only bytes that arrive after this request.
                        Form1.ClearCommPortDataArray(true);
                        Form1.m_serialPort.Write(p_data, 0, p_byte_count);
                        status = true;
                        break;
                    case COMM_MODE.USB:
                        p_str = " ";
                        for (int i = 0; i < p_byte_count; i++)
                        {
                            string byte_str = String.Format("[{0:X2}] ", p_data[i]);
                            p_str = p_str + byte_str;
                        }
                        // Same reason as the serial case: bytes already in the FIFO would
                        // otherwise be taken as part of this command's reply.
                        Tub.USBRead.Clear_Read_FIFO();
                        // A failed USB write is reported here and leaves the result false.
                        if (Tub.USBWrite.write_N_bytes_to_device(ref p_data, p_byte_count))
                        {
                            status = true;
                        }
                        else
                        {
                            display_error_string("Error C-103-2, sending USB data in SendData");
                        }
                        break;
                    case COMM_MODE.USART:
                        break;
                    case COMM_MODE.I2C:
                        break;
                    case COMM_MODE.SPI:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the port or USB layer is reported and turns into a false
                // return rather than propagating to the caller.
                display_error_string(String.Format("Error '{0}' in SendData", ex.Message));
            }
            return status;
        }

        /* Returns "true" if read was successful */
        public static bool ReadData(byte p_byte_count, ref byte[] p_data, ref string p_data_str, bool p_display_data)
        {
            // Waits for p_byte_count reply bytes, copies them into p_data from index 0 and builds
            // a hex string of them in p_data_str, for example " 55 13" for the bytes 0x55 and
            // 0x13. A failed read is shown in red; a good read is shown in maroon only when
            // p_display_data is true. p_data must hold at least p_byte_count bytes.
            bool status = false;
            UInt32 byte_count = 0;
            int timeout = 0;
            try
            {
                switch (m_CommMode)
                {
                    case COMM_MODE.RS232USART:
                        byte_count = (UInt32)Form1.m_serialPort.BytesToRead;
                        // Polls every 50 ms for at most 20 rounds, so a reply has roughly one
                        // second after the first check to arrive before the wait gives up.
                        while ((byte_count < p_byte_count) && (timeout < 20))
                        {
                            System.Threading.Thread.Sleep(50);
                            timeout++;
                            byte_count = (UInt32)Form1.m_serialPort.BytesToRead;
                        }
                        // Any bytes at all lead to a read of p_byte_count bytes; success then
                        // depends on the count seen at the end of the wait.
                        if (byte_count != 0)
                        {
                            p_data_str = "";
                            // The hex string built below always covers p_byte_count entries of
                            // p_data.
                            Form1.m_serialPort.Read(p_data, 0, p_byte_count);

                            string byte_str = "";
                            for (int i = 0; i < p_byte_count; i++)
                            {
                                byte_str = String.Format(" {0:X2}", p_data[i]);
                                p_data_str = p_data_str + byte_str;
                            }

                            // Success needs the count to equal p_byte_count exactly: with 4
                            // expected and 6 waiting, the first 4 bytes are copied but the read is
                            // marked failed and p_data_str is replaced by the mismatch message.
                            if (byte_count == p_byte_count)
                            {
                                status = true;
                            }
                            else
                            {
                                p_data_str = String.Format("Error C-101-1, serial port byte count mismatch: expected {0}, received {1} in ReadData.", p_byte_count, byte_count);
                                status = false;
                            }
                        }
                        else
                        {
                            // No bytes after the wait: p_data keeps its contents and the mismatch
                            // text reports 0 received.
                            p_data_str = String.Format("Error C-101-1, serial port byte count mismatch: expected {0}, received {1} in ReadData.", p_byte_count, byte_count);
                        }
                        break;
                    case COMM_MODE.USB:
                        byte_count = Tub.USBRead.Retrieve_Read_FIFO_Byte_Count();
                        while ((byte_count < p_byte_count) && (timeout < 20))
                        {
                            System.Threading.Thread.Sleep(50);
                            timeout++;
                            byte_count = Tub.USBRead.Retrieve_Read_FIFO_Byte_Count();
                        }
                        // Unlike the serial case, more bytes than requested still count as
                        // success; with 4 expected and 6 in the FIFO the first 4 are taken.
                        if ((byte_count != 0) && (byte_count >= p_byte_count))
                        {
                            p_data_str = "";
                            if (Tub.USBRead.Retrieve_FIFO_Data(ref p_data, p_byte_count))
                            {
                                string byte_str = "";
                                for (uint i = 0; i < p_byte_count; i++)
                                {
                                    byte_str = String.Format(" {0:X2}", p_data[i]);
                                    p_data_str = p_data_str + byte_str;
                                }
                                status = true;
                            }
                            else
                            {
                                display_error_string("Error C-100-2, retrieving USB data in ReadData");
                            }                           
                        }
                        else
                        {
                            p_data_str = String.Format("Error C-101-2, USB byte count mismatch: expected {0}, received {1} in ReadData.", p_byte_count, byte_count);
                        }
                        // The FIFO is cleared on every path, so reply bytes beyond p_byte_count
                        // are discarded rather than left for the next read.
                        Tub.USBRead.Clear_Read_FIFO();
                        break;
                    case COMM_MODE.USART:
                        break;
                    case COMM_MODE.I2C:
                        break;
                    case COMM_MODE.SPI:
                        break;
                }
                // Failures are always shown in red with whatever p_data_str holds at that point,
                // which is the caller's own string when an unsupported mode left it untouched.
                if (!status)
                {
                    display_status_string(System.Drawing.Color.Red, p_data_str);
                }
                else if (p_display_data)
                {
                    display_status_string(System.Drawing.Color.Maroon, p_data_str);
                }
            }
            catch (Exception ex)
            {
                display_error_string(String.Format("Error '{0}' in ReadData", ex.Message));
            }
            return status;
        }

        /// <summary>
        /// Fetches the start offset that register addresses are built on and caches it in
        /// m_RAMOffset. The request is the start-address command alone, and a five-byte reply
        /// carries the offset at index 4. Touch is disabled for the exchange and re-enabled on
        /// every path; the method returns true only for a matching reply.
        /// </summary>
        public static bool GetRamOffset()
        {
            // Clearing the flag first means a failed attempt makes later register calls retry
            // instead of using an older offset.
            m_RAMOffset_Read = false;
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            // Turn off sync verification, touch driver might not be running.
            if (EnableDisableTouch(false))
            {
                display_status_string(System.Drawing.Color.Blue, "Start Address cmd sent");
                data[0] = m_SYNC;
                data[1] = 0x01; // Only 1 byte of data following this one.  
                data[2] = REG_START_ADDR_REQ; // Read Register cmd.
                if (SendData(3, ref data, ref return_string))
                {
                    // The reply is the usual four header bytes followed by the offset byte.
                    if (ReadData(5, ref byte_array, ref disregard, true))
                    {
                        if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == REG_START_ADDR_REQ)
                        {
                            m_RAMOffset = byte_array[4];
                            m_RAMOffset_Read = true;
                            status = true;
                            string return_str = String.Format("Start Address of 0x{0:X2} read.", m_RAMOffset);
                            display_status_string(System.Drawing.Color.Blue, return_str);
                        }
                        else
                        {
                            display_error_string("Error C-105, data mismatch in GetStartAddress");
                        }
                    }
                    else
                    {
                        display_error_string("Error C-106, reading data in GetStartAddress");
                    }
                }
                else
                {
                    display_error_string("Error C-107, sending data in GetStartAddress");
                }
            }
            else
            {
                display_error_string("Error C-115, disabling touch in GetStartAddress");
            }

            // Runs even when disabling failed, so the controller is always asked to resume touch
            // before returning.
            EnableDisableTouch(true); // Turn on sync verification, touch driver should be running.

            return status;
        } // GetRamOffset()


        /// <summary>
        /// Sends the command that stores register values in EEPROM and expects a four-byte reply
        /// echoing that command with a success status. Touch is disabled around the exchange and
        /// re-enabled on every path.
        /// </summary>
        public static bool WriteRegToEEPROM()
        {
            // Assume the worse.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            // Turn off sync verification, touch driver might not be running.
            if (EnableDisableTouch(false))
            {
                // Send a Write to EEPROM command
                data[0] = m_SYNC;
                data[1] = 0x01; // Only 1 byte of data following this one.  
                data[2] = WRITE_REG_TO_EEPROM_REQ; // Writer Register to EEPROM cmd.

                if (SendData(3, ref data, ref return_string))
                {
                    // This command's reply has no payload, only the four header bytes.
                    if (ReadData(4, ref byte_array, ref disregard, true))
                    {
                        if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == WRITE_REG_TO_EEPROM_REQ)
                        {
                            status = true;
                            display_status_string(System.Drawing.Color.Blue, "Cal values written to EEPROM");
                        }
                        else
                        {
                            display_error_string("Error C-157, data mismatch in WriteRegToEEPROM");
                        }
                    }
                    else
                    {
                        display_error_string("Error C-158, reading data in WriteRegToEEPROM");
                    }
                }
                else
                {
                    display_error_string("Error C-159, sending data in WriteRegToEEPROM");
                }
            }
            else
            {
                display_error_string("Error C-160, disabling touch in WriteRegToEEPROM");
            }

            EnableDisableTouch(true); // Turn on sync verification, touch driver should be running.

            return status;
        }

        /* Parameters:
         *  p_register: which register to write?
         *  p_value: value of register
         * Returns:
         *  Status: true=worked, false=failed
         */
        public static bool WriteRegister(byte p_register, byte p_value)
        {
            // Assume the worse.
            bool status = false;

            // Flow: fetch the offset if needed, disable touch, send one single-byte write, check
            // the four-byte reply, then re-enable touch. Returns true only for a matching reply.
            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            // The offset is fetched lazily; GetRamOffset toggles touch itself, so on a first call
            // touch is disabled and enabled once there and then again below.
            if (!m_RAMOffset_Read)
            {
                // Try to get it.
                if (!GetRamOffset())
                {
                    display_error_string("Error C-125, Could not read Start Address in WriteRegister");
                    return false;
                }
            }

            // Turn off sync verification, touch driver might not be running.
            if (EnableDisableTouch(false))
            {
                // name_of_register returns an empty name for addresses it does not know, which
                // only affects the status text.
                string register_name = name_of_register(p_register);
                string sending_string = String.Format("WriteRegister cmd sent to {0} with a value of {1}",
                    register_name, p_value);
                display_status_string(System.Drawing.Color.Blue, sending_string);
                data[0] = m_SYNC;
                data[1] = 0x05; // Only 5 bytes of data following this one.  
                data[2] = REG_WRITE_REQ; // Write Register cmd.
                data[3] = 0; // Reserved
                // The sum is truncated to a byte: offset 0x20 with register 0x05 gives 0x25, while
                // offset 0xF0 with register 0x20 gives 0x110, sent as 0x10.
                data[4] = (byte)(m_RAMOffset + p_register);  // EEPROM address to write.
                data[5] = 1; // Number of bytes to write.
                data[6] = p_value; // value to write.
                if (SendData(7, ref data, ref return_string))
                {
                    Array.Clear(byte_array, 0, byte_array.Length);
                    if (ReadData(4, ref byte_array, ref disregard, true))
                    {
                        if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == REG_WRITE_REQ)
                        {
                            status = true;
                        }
                        else
                        {
                            display_error_string("Error C-121, data mismatch in WriteRegister");
                        }
                    }
                    else
                    {
                        display_error_string("Error C-122, ReadData error in WriteRegister");
                    }
                }
                else
                {
                    display_error_string("Error C-123, SendData error in WriteRegister");
                }
            }
            else
            {
                display_error_string("Error C-124, Disable Touch cmd error in WriteRegister");
            }

            // Re-enabling runs on every path past the offset check, including when disabling touch
            // failed.
            EnableDisableTouch(true); // Turn on sync verification, touch driver should be running.

            return status;
        } // WriteRegister

        /// <summary>
        /// Same packet and reply checks as WriteRegister but leaves the touch state alone;
        /// UpdateNumWiresBit uses it between its own disable and enable.
        /// </summary>
        public static bool WriteRegisterNoEnableDisable(byte p_register, byte p_value)
        {
            // Assume the worse.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            // If the offset is not cached, GetRamOffset runs here and re-enables touch when it
            // finishes, even inside a caller's disabled section.
            if (!m_RAMOffset_Read)
            {
                // Try to get it.
                if (!GetRamOffset())
                {
                    display_error_string("Error C-172, Could not read Start Address in WriteRegisterNoEnableDisable");
                    return false;
                }
            }
            string register_name = name_of_register(p_register);
            string sending_string = String.Format("WriteRegister cmd sent to {0} with a value of {1}",
                register_name, p_value);
            display_status_string(System.Drawing.Color.Blue, sending_string);
            data[0] = m_SYNC;
            data[1] = 0x05; // Only 5 bytes of data following this one.  
            data[2] = REG_WRITE_REQ; // Write Register cmd.
            data[3] = 0; // Reserved
            data[4] = (byte)(m_RAMOffset + p_register);  // EEPROM address to write.
            data[5] = 1; // Number of bytes to write.
            data[6] = p_value; // value to write.
            if (SendData(7, ref data, ref return_string))
            {
                Array.Clear(byte_array, 0, byte_array.Length);
                if (ReadData(4, ref byte_array, ref disregard, true))
                {
                    if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == REG_WRITE_REQ)
                    {
                        status = true;
                    }
                    else
                    {
                        display_error_string("Error C-173, data mismatch in WriteRegisterNoEnableDisable");
                    }
                }
                else
                {
                    display_error_string("Error C-174, ReadData error in WriteRegisterNoEnableDisable");
                }
            }
            else
            {
                display_error_string("Error C-175, SendData error in WriteRegisterNoEnableDisable");
            }

            return status;
        } // WriteRegisterNoEnableDisable

        /* Parameters:
         *  p_register: which register to write?
         *  p_num_bytes: max is 8 bytes
         *  p_value_array: the values to be written to the Unit EEPROM
         * Returns:
         *  Status: true=worked, false=failed
         */
        public static bool WriteEEPROM(byte p_register, byte p_num_bytes, ref byte[] p_value_array)
        {
            // Assume the worse.
            bool status = false;

            // Writes up to eight bytes directly to EEPROM at p_register, with no start offset
            // added and no touch toggling; p_value_array must hold at least p_num_bytes elements.
            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[48];  // A smaller array for the command packet.

            // Counts above 8 are refused before anything is sent; a count of 0 still sends a
            // six-byte packet with no value bytes.
            if (p_num_bytes > 8)
            {
                display_error_string("Error C-149, Cannot write more than 8 bytes at a time.");
                return false;
            }

            display_status_string(System.Drawing.Color.Blue, "WriteEEPROM cmd sent.");
            data[0] = m_SYNC;
            // The length counts the four fixed bytes after it plus the values: for 3 values it is
            // 7, and the packet sent is 9 bytes, at most 14 for 8 values.
            data[1] = (byte)(0x04 + p_num_bytes); // Number of bytes to follow.
            data[2] = EEPROM_WRITE_REQ; // Write EEPROM cmd.
            data[3] = 0; // Reserved
            data[4] = p_register;  // EEPROM address to write.
            data[5] = p_num_bytes; // Number of bytes to write.
            for (int i = 0; i < p_num_bytes; i++)
                data[6 + i] = p_value_array[i];
            if (SendData((byte)(6 + p_num_bytes), ref data, ref return_string))
            {
                Array.Clear(byte_array, 0, byte_array.Length);
                // The reply is awaited only after a 75 ms pause, on top of ReadData's own polling.
                System.Threading.Thread.Sleep(75);
                if (ReadData(4, ref byte_array, ref disregard, true))
                {
                    if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == EEPROM_WRITE_REQ)
                    {
                        status = true;
                    }
                    else
                    {
                        display_error_string("Error C-151, data mismatch in WriteEEPROM");
                    }
                }
                else
                {
                    display_error_string("Error C-152, ReadData error in WriteEEPROM");
                }
            }
            else
            {
                display_error_string("Error C-153, SendData error in WriteEEPROM");
            }

            return status;
        } // WriteEEPROM

        /// <summary>
        /// Leaves calibration mode by sending the enable-touch command and accepting any reply
        /// whose first byte is the sync byte. The calibration flag and Form1's touch count are
        /// reset before anything is sent, so they are cleared even if the exchange fails.
        /// </summary>
        public static bool ExitCalibrationMode()
        {
            // Listening stays off during the exchange; the closing EnableDisableTouch(true) turns
            // it back on.
            Form1.m_listen_for_event_driven_data = false; // Don't let Form1 look for asynchronous data.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            data[0] = m_SYNC;
            data[1] = 0x01; // Only 1 byte of data following this one.  
            data[2] = ENABLE_TOUCH_CMD; // enable touch. 

            display_status_string(System.Drawing.Color.Blue, "Calibration aborted . . .");

            m_we_are_in_cal_mode = false;


            Form1.m_num_calibration_touches = 0;
            display_status_string(System.Drawing.Color.Blue, "Sending command to exit calibration mode" );
            // The error display flag is off for the exchange and set back to true just before the
            // single return.
            m_display_error_messages = false;

            if (SendData(3, ref data, ref return_string))
            {
                if (ReadData(4, ref byte_array, ref disregard, true))
                {
                    // Only the sync byte is checked here, so any status or echoed command in the
                    // reply is accepted.
                    if (byte_array[0] == m_SYNC)
                    {
                        status = true;
                        display_status_string(System.Drawing.Color.Blue, "Calibration mode successfully exited.");
                    }
                    else
                    {
                        display_error_string("Error C-176, data mismatch in ExitCalibrationMode");
                    }
                }
                else
                {
                    display_error_string("Error C-177, reading data in ExitCalibrationMode");
                }
            }
            else
            {
                display_error_string("Error C-178, sending data in ExitCalibrationMode");
            }

            // A second enable-touch exchange follows regardless of the first result; it is also
            // what sets Form1's listening flag back to true.
            EnableDisableTouch(true);

            m_display_error_messages = true;
            return status;
        } // ExitCalibrationMode()

        /// <summary>
        /// Sets up calibration and sends the calibration command with a point code. Unlike most
        /// commands here, touch is enabled rather than disabled before sending, and it stays
        /// enabled on return.
        /// </summary>
        public static bool EnterCalibrationMode(byte p_num_cal_points)
        {
            // Assume the worse.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            // Nine bytes are awaited in verbose mode instead of four; only the first four are
            // checked below.
            byte expected_byte_count = 4; // Assume normal mode.
            if (Form1.m_verbose_cal_mode)
                expected_byte_count = 9; // Expect all the calibration values too.

            /* Set up the number of calibration points. */
            data[0] = m_SYNC;
            data[1] = 0x02; // Only 2 bytes of data following this one.  
            data[2] = CALIBRATION_CMD; // Calibration Mode.
            data[3] = p_num_cal_points; // Number of calibration points.

            // For the serial and USB transports the point count becomes a mode code: 4 becomes 1
            // when the interpreted four-point setting is on and 4 otherwise, 9 becomes 2 and 25
            // becomes 3; any other count is sent unchanged, as it is for other transports.
            if (m_CommMode == COMM_MODE.RS232USART || m_CommMode == COMM_MODE.USB)
            {
                if (Properties.Settings.Default.UseInterpreted4PointCal && p_num_cal_points == 4)
                    data[3] = 0x01; // cal pts and 4 touches per corner in all.
                else if (p_num_cal_points == 4)
                    data[3] = 0x04; // Mandatory 4 pt calibration.
                else if (p_num_cal_points == 9)
                    data[3] = 0x02; // 9 pts mode.
                else if (p_num_cal_points == 25)
                    data[3] = 0x03; // 25 pts mode.

                // WriteRegister toggles touch itself, so this runs before the enable below.
                WriteRegister(Form1.DEBUG_ADDR, 0); // Force Register 0x15 to 0 to help launch the cal mode properly.
            }

            Form1.m_listen_for_event_driven_data = false; // Don't let Form1 look for asynchronous data.
            if (EnableDisableTouch(true))
            {
                // Repeated because EnableDisableTouch(true) has just set the listening flag to
                // true; without this the flag would stay true during the calibration exchange.
                Form1.m_listen_for_event_driven_data = false; // Don't let Form1 look for asynchronous data.
                display_status_string(System.Drawing.Color.Blue, "Enter Calibration Mode cmd sent");

                if (SendData(4, ref data, ref return_string))
                {
                    Array.Clear(byte_array, 0, byte_array.Length);
                    // The return value of ReadData is not used; success is decided from
                    // byte_array, which was zeroed just before, so a missing reply fails the sync
                    // check.
                    ReadData(expected_byte_count, ref byte_array, ref disregard, true);
                    if ((byte_array[0] == m_SYNC) && (byte_array[2] == m_SUCCESS) && (byte_array[3] == CALIBRATION_CMD))
                    {
                        status = true;
                        m_we_are_in_cal_mode = true;
                        display_status_string(System.Drawing.Color.Blue, "Calibration Mode Successfully Entered.");
                    }
                    else
                    {
                        display_error_string("Error C-134, data mismatch in EnterCalibrationMode");
                    }
                }
                else
                {
                    display_error_string("Error C-136, sending data in EnterCalibrationMode");
                }
            }
            else
            {
                display_error_string("Error C-137, enabling touch in EnterCalibrationMode");
            }

            return status;
        } // EnterCalibrationMode()

        /// <summary>
        /// WriteRegister applies the offset and toggles touch.
        /// </summary>
        public static bool WriteCalibrationInsetValue(byte p_value)
        {
            if (WriteRegister(Form1.CALIBRATIONINSET_ADDR, p_value))
            {
                return true;
            }

            // Any failure inside WriteRegister has already been reported there; this adds a second
            // message naming the inset write.
            display_error_string("Error C-179, writing calibration inset");
            return false;
        } // WriteCalibrationInsetValue(byte p_value)

        /// <summary>
        /// Reads the TouchOptions register, sets or clears bit 1 according to the wire count and
        /// writes it back, with touch disabled around the whole read-modify-write. Returns true
        /// with no communication when p_num_wires is 5.
        /// </summary>
        public static bool UpdateNumWiresBit(int p_num_wires)
        {
            // Assume the worse.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            if (p_num_wires == 5)
                return true; // Only 8 wire models have this option.  Value default is 0.

            if (!m_RAMOffset_Read)
            {
                // Try to get it.
                if (!GetRamOffset())
                {
                    display_error_string("Error C-167, Could not read Start Address in UpdateNumWiresBit");
                    return false;
                }
            }

            // Turn off sync verification, touch driver might not be running.
            if (EnableDisableTouch(false))
            {
                data[0] = m_SYNC;
                data[1] = 0x04; // 4 bytes of data following this one.  
                data[2] = REG_READ_REQ; // Read Register cmd.
                data[3] = 0; // Reserved
                // The read packet matches a write without the value byte: length 4, the address
                // with offset added, and a count of 1.
                data[4] = (byte)(m_RAMOffset + Form1.TOUCHOPTIONS_ADDR); // TouchOptions register address to read.
                data[5] = 1; // Number of bytes to read.
                if (SendData(6, ref data, ref return_string))
                {
                    Array.Clear(byte_array, 0, byte_array.Length);
                    // A five-byte reply carries the current register value at index 4.
                    if (ReadData(5, ref byte_array, ref disregard, true))
                    {
                        if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == REG_READ_REQ)
                        {
                            byte touch_options = byte_array[4];
                            // Only 8 sets the bit; any other value except 5 clears it. With 0x05
                            // read, 8 wires gives 0x07 and 4 wires leaves 0x05; with 0x07 read, 4
                            // wires gives 0x05.
                            if (p_num_wires == 8)
                                touch_options = (byte)(touch_options | 0x02); // Set bit 1.
                            else
                                touch_options = (byte)(touch_options & 0xFD); // Clear bit 1.
                            // The no-toggle write is used because touch is already disabled here;
                            // the final EnableDisableTouch(true) re-enables it once for both
                            // steps.
                            if (WriteRegisterNoEnableDisable(Form1.TOUCHOPTIONS_ADDR, touch_options))
                            {
                                status = true;
                            }
                            else
                            {
                                display_error_string("Error C-168, writing register in UpdateNumWiresBit");
                            } 
                        }
                        else
                        {
                            display_error_string("Error C-169, data mismatch in UpdateNumWiresBit");
                        }
                    }
                    else
                    {
                        display_error_string("Error C-170, reading data in UpdateNumWiresBit");
                    }
                }
                else
                {
                    display_error_string("Error C-171, sending data in UpdateNumWiresBit");
                }
            }
            else
            {
                display_error_string("Error C-114, disabling touch in UpdateNumWiresBit");
            }

            EnableDisableTouch(true); // Turn on sync verification, touch driver should be running.

            return status;
        } // UpdateNumWiresBit()

        /// <summary>
        /// Reads one byte from p_offset plus the cached start offset into p_value, with touch
        /// disabled around the exchange and re-enabled afterwards. p_value is written only on a
        /// matching reply, so on failure it keeps the caller's value.
        /// </summary>
        public static bool ReadRegister(byte p_offset, ref byte p_value)
        {
            // Assume the worse.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            if (!m_RAMOffset_Read)
            {
                // Try to get it.
                if (!GetRamOffset())
                {
                    display_error_string("Error C-116, Could not read Start Address in ReadRamRegisters");
                    return false;
                }
            }
            // Turn off sync verification, touch driver might not be running.
            if (EnableDisableTouch(false))
            {
                display_status_string(System.Drawing.Color.Blue, "ReadRegister cmd sent");
                data[0] = m_SYNC;
                data[1] = 0x04; // 4 bytes of data following this one.  
                data[2] = REG_READ_REQ; // Read Register cmd.
                data[3] = 0; // Reserved
                // Same byte-wide truncation as WriteRegister: the offset and register offset wrap
                // modulo 256.
                data[4] = (byte)(m_RAMOffset + p_offset); // Register address to read.
                data[5] = 1; // Number of bytes to read.
                if (SendData(6, ref data, ref return_string))
                {
                    Array.Clear(byte_array, 0, byte_array.Length);
                    if (ReadData(5, ref byte_array, ref disregard, true))
                    {
                        if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == REG_READ_REQ)
                        {
                            p_value = byte_array[4];
                            status = true;
                            string return_str = String.Format("Register offset {0:X2} read.", p_offset);
                            display_status_string(System.Drawing.Color.Blue, return_str);
                        }
                        else
                        {
                            display_error_string("Error C-132-1, data mismatch in ReadRegister");
                        }
                    }
                    else
                    {
                        display_error_string("Error C-129-1, reading data in ReadRegister");
                    }
                }
                else
                {
                    display_error_string("Error C-131, sending data in ReadRegister");
                }
            }
            else
            {
                display_error_string("Error C-131, disabling touch in ReadRegister");
            }

            // Re-enabled on every path past the offset check.
            EnableDisableTouch(true); // Turn on sync verification, touch driver should be running.

            return status;
        }   // ReadRegister

        /// <summary>
        /// Same request and checks as ReadRegister but leaves the touch state to the caller;
        /// p_value is written only on a matching reply.
        /// </summary>
        public static bool ReadRegisterNoEnableDisable(byte p_offset, ref byte p_value)
        {
            // Assume the worse.
            bool status = false;

            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            if (!m_RAMOffset_Read)
            {
                // Try to get it.
                if (!GetRamOffset())
                {
                    display_error_string("Error C-116-2, Could not read Start Address in ReadRamRegisters");
                    return false;
                }
            }

            display_status_string(System.Drawing.Color.Blue, "ReadRegister cmd sent");
            data[0] = m_SYNC;
            data[1] = 0x04; // 4 bytes of data following this one.  
            data[2] = REG_READ_REQ; // Read Register cmd.
            data[3] = 0; // Reserved
            data[4] = (byte)(m_RAMOffset + p_offset); // Register address to read.
            data[5] = 1; // Number of bytes to read.
            if (SendData(6, ref data, ref return_string))
            {
                Array.Clear(byte_array, 0, byte_array.Length);
                if (ReadData(5, ref byte_array, ref disregard, true))
                {
                    if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == REG_READ_REQ)
                    {
                        p_value = byte_array[4];
                        status = true;
                        string return_str = String.Format("Register offset {0:X2} read.", p_offset);
                        display_status_string(System.Drawing.Color.Blue, return_str);
                    }
                    else
                    {
                        display_error_string("Error C-132-2, data mismatch in ReadRegisterNoEnableDisable");
                    }
                }
                else
                {
                    display_error_string("Error C-129-3, reading data in ReadRegisterNoEnableDisable");
                }
            }
            else
            {
                display_error_string("Error C-131-2, sending data in ReadRegisterNoEnableDisable");
            }

            return status;
        }   // ReadRegisterNoEnableDisable()

        /// <summary>
        /// Sends the enable or disable command and checks that the four-byte reply echoes the same
        /// command with a success status. Listening for asynchronous data is turned off first;
        /// after an enable it is turned back on whether or not the exchange succeeded, while after
        /// a disable the method pauses 200 ms and leaves listening off.
        /// </summary>
        public static bool EnableDisableTouch(bool p_enable)
        {
            // Assume the worst.
            bool status = false;
            byte[] byte_array = new byte[48]; // Array used to hold the receive data.
            string return_string = "";
            string disregard = "";
            byte[] data = new byte[8];  // A smaller array for the command packet.

            Form1.m_listen_for_event_driven_data = false; // Don't let Form1 look for asynchronous data.
            data[0] = m_SYNC;
            data[1] = 0x01; // Only 1 byte of data following this one.  
            if (p_enable)
            {
                data[2] = ENABLE_TOUCH_CMD; // enable touch.
                display_status_string(System.Drawing.Color.Blue, "Touch Enable cmd sent");
            }
            else
            {
                data[2] = DISABLE_TOUCH_CMD; // disable touch.
                display_status_string(System.Drawing.Color.Blue, "Touch Disable cmd sent");
            }
            if (SendData(3, ref data, ref return_string))
            {
                if (ReadData(4, ref byte_array, ref disregard, true))
                {
                    // Comparing with data[2] checks the echo against whichever command was
                    // actually sent.
                    if (byte_array[0] == m_SYNC && byte_array[2] == m_SUCCESS && byte_array[3] == data[2])
                    {
                        status = true;
                    }
                    else
                    {
                        display_error_string("Error C-111, data mismatch in EnableDisableTouch");
                    }
                }
                else
                {
                    display_error_string("Error C-112, reading data in EnableDisableTouch");
                }
            }
            else
            {
                display_error_string("Error C-113, sending data in EnableDisableTouch");
            }

            // Listening is decided from the command sent, not from the status, so a failed enable
            // still turns it back on.
            if (data[2] == ENABLE_TOUCH_CMD)
            {
                Form1.m_listen_for_event_driven_data = true; // Okay for Form1 to look for asynchronous report data.
            }
            else
            {
                // Give the platform a little time to go quiet before talking to it.
                System.Threading.Thread.Sleep(200);
            }
            return status;
        }   // EnableDisableTouch

        /// <summary>
        /// Maps a register offset to a display name through Form1's address constants. Case labels
        /// must be distinct compile-time constants, so each address has one name; unknown addresses
        /// return an empty string.
        /// </summary>
        public static string name_of_register(byte p_address)
        {
            string return_string = "";
            switch (p_address)
            {
                case Form1.ACCURACYFILTERFAST_ADDR:
                    {
                        return_string = "AccuracyFilterFast";
                        break;
                    }
                case Form1.ACCURACYFILTERSLOW_ADDR:
                    {
                        return_string = "AccuracyFilterSlow";
                        break;
                    }
                case Form1.CALIBRATIONINSET_ADDR:
                    {
                        return_string = "CalibrationInset";
                        break;
                    }
                case Form1.PENSTATEREPORTDELAY_ADDR:
                    {
                        return_string = "PenStateReportDelay";
                        break;
                    }
                case Form1.PENUPDELAY_ADDR:
                    {
                        return_string = "PenUpDelay";
                        break;
                    }
                case Form1.SAMPLINGFAST_ADDR:
                    {
                        return_string = "SamplingFast";
                        break;
                    }
                case Form1.SAMPLINGSLOW_ADDR:
                    {
                        return_string = "SamplingSlow";
                        break;
                    }
                case Form1.SENSITIVITYFILTER_ADDR:
                    {
                        return_string = "SensitivityFilter";
                        break;
                    }
                case Form1.SLEEPDELAY_ADDR:
                    {
                        return_string = "SleepDelay";
                        break;
                    }
                case Form1.SPEEDTHRESHOLD_ADDR:
                    {
                        return_string = "SpeedThreshold";
                        break;
                    }
                case Form1.TOUCHMODE_ADDR:
                    {
                        return_string = "TouchMode";
                        break;
                    }
                case Form1.TOUCHOPTIONS_ADDR:
                    {
                        return_string = "TouchOptions";
                        break;
                    }
                case Form1.TOUCHREPORTDELAY_ADDR:
                    {
                        return_string = "TouchReportDelay";
                        break;
                    }
                case Form1.TOUCHTHRESHOLD_ADDR:
                    {
                        return_string = "TouchThreshold";
                        break;
                    }
                case Form1.QUICKCHARGERISETIME_ADDR:
                    {
                        return_string = "QuickChargeRiseTime";
                        break;
                    }
                case Form1.RISETIME_CORRECTION_ADDR:
                    {
                        return_string = "RiseTimeModify";
                        break;
                    }
                case Form1.RISETIME_DEFAULT_ADDR:
                    {
                        return_string = "RiseTimeDefault";
                        break;
                    }
                case Form1.DITHER_ADDR:
                    {
                        return_string = "Dither";
                        break;
                    }
                case Form1.STATUS_ADDR:
                    {
                        return_string = "Status";
                        break;
                    }
                case Form1.DEBUG_ADDR:
                    {
                        return_string = "Debug";
                        break;
                    }
            }
            return return_string;
        }

        /// <summary>
        /// Looks for Tub.dll in the application's startup folder and returns its file version
        /// string and version info. When the file is missing, both ref parameters are left
        /// unchanged and the result is false.
        /// </summary>
        public static bool get_TUBDll_info(ref string p_version, ref FileVersionInfo p_fversioninfo)
        {
            bool status = false;
            try
            {
                FileVersionInfo fvi;
                string location = System.Windows.Forms.Application.StartupPath;
                // The path is the startup folder with a backslash and the file name appended.
                location = location + "\\Tub.dll";
                // Status turns true as soon as the file is found, before its version is read.
                if (File.Exists(location))
                {
                    status = true;
                    fvi = FileVersionInfo.GetVersionInfo(location);
                    p_fversioninfo = fvi;
                    p_version = fvi.FileVersion;
                }
            }
            catch
            {
                display_error_string("Error trying to read Tub.dll information.");
            }
            return status;
        } // end get_TUBDll_info

        /// <summary>
        /// Same lookup as get_TUBDll_info for ARCalibration.exe, returning only the file version
        /// string.
        /// </summary>
        public static bool get_GUI_info(ref string p_version)
        {
            bool status = false;
            try
            {
                FileVersionInfo fvi;
                string location = System.Windows.Forms.Application.StartupPath;
                location = location + "\\ARCalibration.exe";
                if (File.Exists(location))
                {
                    status = true;
                    fvi = FileVersionInfo.GetVersionInfo(location);
                    p_version = fvi.FileVersion;
                }
            }
            catch
            {
                display_error_string("Error trying to read AR1000 information.");
            }
            return status;
        } // end get_GUI_info
    #endregion
    }
}
