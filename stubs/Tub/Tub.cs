// Stand-in for the vendor's Tub.dll and for an AR1100 controller on USB, neither of which can be
// had here. It holds only the members that ARCalibration calls. Behind them a simulated controller
// answers the packet layer of Communications.cs: [0x55, n, cmd, ...] goes in, and
// [0x55, n, 0x00, cmd, payload...] comes back in the read FIFO.
// The setting AR1100_USB_MODE (HID, Digitizer, Mouse; default Mouse) is the mode the controller is
// plugged in with; "none" means no controller on USB. When the setting changes, it is plugged anew.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Tub
{
    public class USBRead
    {
        public delegate void ReadFIFOUpdated(UInt32 byte_count);
        public static event ReadFIFOUpdated FIFOHasBeenUpdated;

        private static List<byte> m_fifo = new List<byte>();

        public static void Clear_Read_FIFO()
        {
            lock (m_fifo) m_fifo.Clear();
        }

        public static UInt32 Retrieve_Read_FIFO_Byte_Count()
        {
            lock (m_fifo) return (UInt32)m_fifo.Count;
        }

        /// <summary>
        /// Copies the first count bytes; the FIFO keeps them until it is cleared.
        /// </summary>
        public static bool Retrieve_FIFO_Data(ref byte[] data, UInt32 count)
        {
            lock (m_fifo)
            {
                if (count > m_fifo.Count || count > data.Length)
                {
                    return false;
                }
                m_fifo.CopyTo(0, data, 0, (int)count);
                return true;
            }
        }

        internal static void append(byte[] p_bytes)
        {
            UInt32 count;
            lock (m_fifo)
            {
                m_fifo.AddRange(p_bytes);
                count = (UInt32)m_fifo.Count;
            }
            ReadFIFOUpdated handler = FIFOHasBeenUpdated;
            if (handler != null)
            {
                handler(count);
            }
        }
    }

    public class USBWrite
    {
        public static bool write_N_bytes_to_device(ref byte[] data, byte count)
        {
            return Controller.receive(data, count);
        }

        public static bool switch_ar1100_to_HID()
        {
            return Controller.switch_mode(Controller.HID_PRODUCTID);
        }

        public static bool switch_ar1100_to_Digitizer()
        {
            return Controller.switch_mode(Controller.DIGITIZER_PRODUCTID);
        }

        public static bool switch_ar1100_to_Mouse()
        {
            return Controller.switch_mode(Controller.MOUSE_PRODUCTID);
        }
    }

    public class Device
    {
        public static bool Initialize_TUB(ushort vid, ushort pid, ref ushort version)
        {
            return Controller.open(vid, pid);
        }

        public static void Terminate_Comm_Threads()
        {
            Controller.close();
        }

        public static bool Check_For_USB_Device(ushort vid, ushort pid)
        {
            return Controller.is_on_usb(vid, pid);
        }
    }

    /// <summary>
    /// The simulated controller: a 5-wire AR1100 whose registers sit at a RAM offset and keep what
    /// is written. After the calibrate command it reports one calibration touch a second, in place
    /// of the person touching each target, until the mode's count is sent or touch is enabled.
    /// </summary>
    internal static class Controller
    {
        internal const ushort VENDORID = 0x04D8;
        internal const ushort HID_PRODUCTID = 0x0C01;
        internal const ushort MOUSE_PRODUCTID = 0x0C02;
        internal const ushort DIGITIZER_PRODUCTID = 0x0C03;

        private const byte SYNC = 0x55;
        private const byte SUCCESS = 0x00;
        private const byte RAM_OFFSET = 0x20;
        private const byte STATUS_ADDR = 0x14;
        private const byte STATUS_5_WIRE = 0x02;
        private static byte[] FW_VERSION = { 1, 0, 0, 0 };

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static Guid HID_CLASS_GUID = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

        private static object m_lock = new object();
        private static string m_plugged_as = null;
        private static ushort m_product_id = 0; // 0: not on USB.
        private static bool m_open = false;
        private static byte[] m_registers = new byte[256];
        private static int m_calibration_run = 0; // A new run, or enabling touch, stops the touch thread.

        static Controller()
        {
            m_registers[RAM_OFFSET + STATUS_ADDR] = STATUS_5_WIRE;
        }

        /// <summary>
        /// Called under m_lock on every entry, so the setting is read at start and whenever it
        /// changes.
        /// </summary>
        private static void plug()
        {
            string setting = Environment.GetEnvironmentVariable("AR1100_USB_MODE") ?? "Mouse";
            if (setting == m_plugged_as)
            {
                return;
            }
            m_plugged_as = setting;
            m_open = false;
            m_calibration_run++;
            if (setting == "none")
                m_product_id = 0;
            else if (setting == "HID")
                m_product_id = HID_PRODUCTID;
            else if (setting == "Digitizer")
                m_product_id = DIGITIZER_PRODUCTID;
            else
                m_product_id = MOUSE_PRODUCTID;
        }

        internal static bool is_on_usb(ushort p_vid, ushort p_pid)
        {
            lock (m_lock)
            {
                plug();
                return (m_product_id != 0) && (p_vid == VENDORID) && (p_pid == m_product_id);
            }
        }

        internal static bool open(ushort p_vid, ushort p_pid)
        {
            lock (m_lock)
            {
                bool found = is_on_usb(p_vid, p_pid);
                if (found)
                {
                    m_open = true;
                }
                return found;
            }
        }

        internal static void close()
        {
            lock (m_lock) m_open = false;
        }

        /// <summary>
        /// The controller drops off the bus and comes back under the new product ID.
        /// </summary>
        internal static bool switch_mode(ushort p_product_id)
        {
            ushort old_product_id;
            lock (m_lock)
            {
                plug();
                if (m_product_id == 0)
                {
                    return false;
                }
                old_product_id = m_product_id;
                m_product_id = p_product_id;
                m_open = false;
                m_calibration_run++;
            }
            broadcast_device_change(old_product_id, p_product_id);
            return true;
        }

        internal static bool receive(byte[] p_data, byte p_count)
        {
            byte[] payload = new byte[0];
            lock (m_lock)
            {
                plug();
                if (!m_open || p_count < 3 || p_data[0] != SYNC)
                {
                    return false;
                }
                switch (p_data[2])
                {
                    case 0x01: // Firmware version
                        payload = FW_VERSION;
                        break;
                    case 0x22: // Register start address
                        payload = new byte[] { RAM_OFFSET };
                        break;
                    case 0x20: // Read register [.., reserved, address, count]
                        payload = new byte[] { m_registers[p_data[4]] };
                        break;
                    case 0x21: // Write register [.., reserved, address, count, value]
                        m_registers[p_data[4]] = p_data[6];
                        break;
                    case 0x12: // Enable touch, which also ends calibration.
                        m_calibration_run++;
                        break;
                    case 0x13: // Disable touch
                    case 0x23: // Registers to EEPROM
                        break;
                    case 0x14: // Calibrate [.., mode]: 0x02 is 9 points, 0x03 is 25, 0x01 and 0x04 are 4.
                        int touches = (p_data[3] == 0x02) ? 9 : (p_data[3] == 0x03) ? 25 : 4;
                        int run = ++m_calibration_run;
                        Thread touch_thread = new Thread(delegate () { send_calibration_touches(run, touches); });
                        touch_thread.IsBackground = true;
                        touch_thread.Start();
                        break;
                    default:
                        return true; // Unknown commands get no reply.
                }
            }
            byte[] reply = new byte[4 + payload.Length];
            reply[0] = SYNC;
            reply[1] = (byte)(2 + payload.Length);
            reply[2] = SUCCESS;
            reply[3] = p_data[2];
            payload.CopyTo(reply, 4);
            USBRead.append(reply);
            return true;
        }

        private static void send_calibration_touches(int p_run, int p_touches)
        {
            for (int i = 0; i < p_touches; i++)
            {
                Thread.Sleep(1000);
                lock (m_lock)
                {
                    if (p_run != m_calibration_run)
                    {
                        return;
                    }
                }
                USBRead.append(new byte[] { SYNC, 0x02, SUCCESS, 0x14 });
            }
        }

        /// <summary>
        /// Mono has no RegisterDeviceNotification, so this plays the system's WM_DEVICECHANGE
        /// broadcast: removal of the old product ID, then arrival of the new one, on each open form's
        /// UI thread.
        /// </summary>
        private static void broadcast_device_change(ushort p_old_product_id, ushort p_new_product_id)
        {
            foreach (Form form in Application.OpenForms)
            {
                form.BeginInvoke(new MethodInvoker(delegate ()
                {
                    send_device_change(form, DBT_DEVICEREMOVECOMPLETE, p_old_product_id);
                    send_device_change(form, DBT_DEVICEARRIVAL, p_new_product_id);
                }));
            }
        }

        /// <summary>
        /// Builds a DEV_BROADCAST_DEVICEINTERFACE. Mono reads the program's char[] device name back
        /// at one byte per character, so the path is written that way.
        /// </summary>
        private static void send_device_change(Form p_form, int p_event, ushort p_product_id)
        {
            string path = string.Format(@"\\?\HID#VID_{0:X4}&PID_{1:X4}#{2:B}", VENDORID, p_product_id, HID_CLASS_GUID);
            int size = 28 + 512;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                for (int i = 0; i < size; i++)
                    Marshal.WriteByte(buffer, i, 0);
                Marshal.WriteInt32(buffer, 0, 32 + 2 * path.Length); // The program reads (size - 31) / 2 characters.
                Marshal.WriteInt32(buffer, 4, DBT_DEVTYP_DEVICEINTERFACE);
                Marshal.Copy(HID_CLASS_GUID.ToByteArray(), 0, buffer + 12, 16);
                for (int i = 0; i < path.Length; i++)
                    Marshal.WriteByte(buffer, 28 + i, (byte)path[i]);

                Message m = Message.Create(p_form.Handle, WM_DEVICECHANGE, (IntPtr)p_event, buffer);
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p_form, new object[] { m });
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
