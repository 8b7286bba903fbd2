using System.Diagnostics;
using System.Resources;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using Tub;


namespace ARCalibration
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// WM_DEVICECHANGE and WM_DISPLAYCHANGE are the Windows message IDs that WndProc watches.
        /// The DBT_ values are the WParam event codes that OnDeviceChange compares against.
        /// DBT_DEVTYP_DEVICEINTERFACE is the header type used both in the registration filter and
        /// in the check inside DeviceNameMatch.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int WM_DISPLAYCHANGE = 0x007E;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        /// <summary>
        /// Passed as the Flags argument of RegisterDeviceNotification so the recipient handle is
        /// taken as a window handle; device notifications then arrive as WM_DEVICECHANGE messages
        /// in WndProc.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

        // registered devices
        public const UInt16 OUR_USB_VENDORID = 0x04D8;         //   <- Microchip's USB VID
        /// <summary>
        /// DeviceNameMatch formats these two IDs as four upper-case hex digits and looks for both
        /// inside the device path. A path holding this vendor and this product ID is reported with
        /// p_pksa set. OnDeviceChange ignores such an arrival and only prints a message on its
        /// removal.
        /// </summary>
        public const UInt16 OUR_USB_PICKIT_PRODUCTID = 0x0036; //   <- PICkit Serial product ID

        // Registers we'll read/write
        public const byte CAPTHRESHOLD_ADDR = 0x00;
        public const byte QUICKCHARGERISETIME_ADDR = 0x01;
        public const byte TOUCHTHRESHOLD_ADDR = 0x02;
        public const byte SENSITIVITYFILTER_ADDR = 0x03;
        public const byte SAMPLINGFAST_ADDR = 0x04;
        public const byte SAMPLINGSLOW_ADDR = 0x05;
        public const byte ACCURACYFILTERFAST_ADDR = 0x06;
        public const byte ACCURACYFILTERSLOW_ADDR = 0x07;
        public const byte SPEEDTHRESHOLD_ADDR = 0x08;
        public const byte DITHER_ADDR = 0x09;
        public const byte SLEEPDELAY_ADDR = 0x0A;
        public const byte PENUPDELAY_ADDR = 0x0B;
        public const byte TOUCHMODE_ADDR = 0x0C;
        public const byte TOUCHOPTIONS_ADDR = 0x0D;
        /// <summary>
        /// start_calibration reads this register back right after writing the inset and aborts if
        /// the byte differs. The read also overwrites m_calibration_inset_value, which
        /// panel_Pics_Paint uses to place the targets.
        /// </summary>
        public const byte CALIBRATIONINSET_ADDR = 0x0E;
        public const byte PENSTATEREPORTDELAY_ADDR = 0x0F;
        public const byte TOUCHREPORTDELAY_ADDR = 0x11;
        public const byte RISETIME_DEFAULT_ADDR = 0x12;
        public const byte RISETIME_CORRECTION_ADDR = 0x13;
        /// <summary>
        /// start_calibration reads this register and keeps only its low three bits to learn which
        /// sensor type the controller is set for.
        /// </summary>
        public const byte STATUS_ADDR = 0x14;
        public const byte DEBUG_ADDR = 0x15;

        /// <summary>
        /// 0x19 is 25, the value m_calibration_inset_value starts with.
        /// </summary>
        public const byte DEFAULT_CALIBRATION_INSET_VALUE = 0x19;

        // Rich text box scrolling
        public const int WM_VSCROLL = 0x0115;
        /// <summary>
        /// update_form sends WM_VSCROLL with SB_BOTTOM to the transaction box after every insert,
        /// so the box scrolls to its last line whatever the caret position.
        /// </summary>
        public const int SB_BOTTOM = 7;
        public const int EM_SETSEL = 0x00B1;

        // Minimum versions
        public const int MIN_TUB_DLL_MAJOR_VER = 1;
        /// <summary>
        /// setup_USB1100 checks the Tub library file version against these two values. A major part
        /// below 1 aborts, and so does major 1 with a minor part below 5. Example: 1.4 is refused,
        /// while 1.5 and 2.0 pass. The build and revision parts are not checked.
        /// </summary>
        public const int MIN_TUB_DLL_MINOR_VER = 5;
        public const UInt16 MIN_PKSA_FW_VER = 0x0305;
        public const int MIN_DLL_MAJOR_VER = 2;
        public const int MIN_DLL_MINOR_VER = 6;

        /// <summary>
        /// Inset in register units, not preference-file units. It starts at the default, is
        /// replaced by the register read-back in start_calibration, and panel_Pics_Paint turns it
        /// into the pixel offset of the outer targets.
        /// </summary>
        public byte m_calibration_inset_value = DEFAULT_CALIBRATION_INSET_VALUE;

        /// <summary>
        /// Set in setup_USB1100 once the firmware version reads back over USB. start_up_comms
        /// resets it before switching to HID, and respond_to_cal_touches resets it before the save
        /// thread starts.
        /// </summary>
        private static AutoResetEvent m_OK_to_continue = new AutoResetEvent(false);
        /// <summary>
        /// Held by update_form around each insert, so two inserts cannot interleave their changes
        /// to the selection of the transaction box.
        /// </summary>
        private static object m_RichTextBox_lock = new object();

        /// <summary>
        /// Counts accepted calibration touch packets. start_calibration zeroes it, and each gather
        /// method adds one per packet. respond_to_cal_touches ends calibration once it reaches
        /// NumCalPoints, and panel_Pics_Paint draws target N while it equals N. Example with 9
        /// points: targets 0 to 8 are drawn, and the ninth packet ends the session.
        /// </summary>
        public static int m_num_calibration_touches = 0;
        /// <summary>
        /// Set by the transaction box's Click and Leave handlers. update_form reads and clears it,
        /// and when set it moves the caret to the end before inserting.
        /// </summary>
        private volatile bool m_need_to_scroll_to_bottom_next_time = false;
        /// <summary>
        /// True while the Tub library reports an initialised USB connection. start_up_comms also
        /// sets it from the result of the switch-to-HID call, and OnDeviceChange clears it when the
        /// controller is removed. When it is already set, setup_USB1100 first terminates the Tub
        /// communication threads.
        /// </summary>
        private static bool m_USB1100_attached = false;
        /// <summary>
        /// Set only when EnterCalibrationMode succeeds and cleared by Escape or by the last touch.
        /// The gather methods use it to decide whether an incoming packet counts as a calibration
        /// touch.
        /// </summary>
        private bool m_we_are_in_cal_mode = false;
        private bool m_we_are_in_test_mode = false;
        /// <summary>
        /// Set by the first calibration packet when verbose mode is on. It stays set after the last
        /// touch clears m_we_are_in_cal_mode, so the next packet is printed as the final
        /// calibration report, and that branch then clears it.
        /// </summary>
        private bool m_performing_verbose_cal = false;
        /// <summary>
        /// When true, a calibration packet must hold at least 9 bytes instead of 4, and its X and Y
        /// words are decoded and printed next to the hex dump.
        /// </summary>
        public static bool m_verbose_cal_mode = false;
        /// <summary>
        /// Cleared at the start of each USB or serial setup. It is set when a USB product ID
        /// initialises or when the firmware version reads back. start_calibration refuses to run
        /// unless it is true.
        /// </summary>
        private bool m_ar1100_attached = false;
        /// <summary>
        /// Set by the Calibrate button. On the USB path calibration cannot start until after
        /// re-enumeration, so setup_USB1100 checks this flag there; it is cleared once used so a
        /// later enumeration does not start calibration again.
        /// </summary>
        private bool m_we_should_start_calibrating = false;

        /// <summary>
        /// Window state saved just before the form goes full screen, and put back when the panel is
        /// docked again.
        /// </summary>
        private FormWindowState m_last_window_state = new FormWindowState();

        //GLOBAL
        public static SerialPort m_serialPort;

        private int m_line_number = 1;
        /// <summary>
        /// Off-screen rich text boxes that are never added to the form. update_form builds each
        /// coloured insert in them as RTF, and Transactions_Setup gives both a fixed-width font.
        /// </summary>
        private RichTextBox m_RTB_Middle_Temp = new System.Windows.Forms.RichTextBox();
        private RichTextBox m_RTB_Temp = new RichTextBox();

        //  Internal definitions
        public static volatile bool m_listen_for_event_driven_data = true;
        private UInt32 m_listen_byte_count = 0;
        private string m_listen_data_str = "";
        private byte[] m_touch_data = new byte[500];

        // Screen size
        private int m_screen_width;
        private int m_screen_height;

        // Screen x and y offsets (if multi-monitors)
        private int m_monitor_x_offset;
        private int m_monitor_y_offset;

        // USB Mode
        private enum USB_MODE
        {
            /// <summary>
            /// HID, DIGITIZER and MOUSE match the three product IDs tried in setup_USB1100.
            /// STARTING is used only as an ending mode and means "restore the mode seen at start".
            /// UNKNOWN is the value before any device is found.
            /// </summary>
            UNKNOWN, HID, DIGITIZER, MOUSE, STARTING
        }

        /// <summary>
        /// Set by setup_USB1100 to the mode of the product ID that initialised, and left unchanged
        /// when none does.
        /// </summary>
        private USB_MODE m_usb_mode = USB_MODE.UNKNOWN;
        /// <summary>
        /// Copied from m_usb_mode in start_up_comms before the switch to HID, so
        /// return_ar1100_to_correct_mode can restore it when the ending mode is STARTING.
        /// </summary>
        private USB_MODE m_starting_usb_mode;
        /// <summary>
        /// Left at STARTING unless the preference file has an EndMode line.
        /// return_ar1100_to_correct_mode switches the controller to this mode once calibration ends
        /// or is aborted.
        /// </summary>
        private USB_MODE m_ending_usb_mode = USB_MODE.STARTING;

        /// <summary>
        /// While true, OnDeviceChange ignores the controller's arrival and hides its removal
        /// message, so the re-enumeration caused by the final mode switch does not start another
        /// setup. It is set before every return_ar1100_to_correct_mode call and cleared in
        /// start_up_comms and finishTheEnumeration.
        /// </summary>
        private bool m_we_are_cleaning_up = false;
        /// <summary>
        /// Set when the first matching arrival arms the enumeration timer. Further arrivals before
        /// the timer fires only print a "still waiting" line, and finishTheEnumeration clears it.
        /// </summary>
        private bool m_we_are_timing_this_enumeration = false;
        /// <summary>
        /// One-shot timer created disabled in Form1_Load and armed for 6000 ms by OnDeviceChange.
        /// Its callback, finishTheEnumeration, runs on a thread-pool thread.
        /// </summary>
        internal static System.Threading.Timer m_FinishEnumerationTimer;

        /// <summary>
        /// Handle returned by RegisterDeviceNotification. StopReceivingDeviceNotifications releases
        /// it when the form closes.
        /// </summary>
        public static IntPtr DeviceNotificationHandle;

        /// <summary>
        /// Thread that asks for the registers to be saved once the last calibration touch arrives;
        /// kick_off_save_cal_data_to_ee_thread creates a new one for each session.
        /// </summary>
        private static Thread m_save_cal_data_to_ee_thread = null;

        // Panel pics delegate
        public static thread_update_trans_form m_thread_update_trans_form;
        public static thread_clear m_thread_clear;
        public static thread_button_calibrate m_thread_button_calibrate;
        /// <summary>
        /// DOCKED means the panel is hidden and the dialog looks normal; FULL means the form is
        /// borderless and maximised with the panel covering it.
        /// </summary>
        private enum PANEL_PICS_MODE
        {
            DOCKED, FULL
        }
        private PANEL_PICS_MODE m_panel_mode = PANEL_PICS_MODE.DOCKED;

        /// <summary>
        /// Chooses which target set panel_Pics_Paint draws; in NORMAL only the help text is drawn.
        /// </summary>
        private enum DISPLAY_MODE
        {
            NORMAL, CAL, TEST
        }
        private DISPLAY_MODE m_display_mode = DISPLAY_MODE.NORMAL;
        public static thread_toggle_panel_pics_state m_thread_toggle_panel_pics_state;
        public static thread_return_ar1100_to_correct_mode m_thread_return_ar1100_to_correct_mode;
        public static thread_setup_usb1100 m_thread_setup_usb1100;

        /// <summary>
        /// Used by update_form to send the scroll message straight to the transaction box's window
        /// handle, waiting until the box has handled it.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// The designer sets KeyPreview, so this KeyUp handler sees Escape even when a child
        /// control has focus.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(Form1_KeyUp);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            string caption = "";
            // The timer is created before notifications are registered, so any arrival message
            // handled later can arm it with Change.
            m_FinishEnumerationTimer = new System.Threading.Timer(finishTheEnumeration, null, Timeout.Infinite, Timeout.Infinite);

            // Asks Windows to send WM_DEVICECHANGE for interfaces of the class in hidGuid; the
            // result is not checked here.
            RegisterForDeviceNotifications();

            update_screen_parameters();

            // The panel stays hidden until toggle_panel_pics_window_state shows it full screen for
            // calibration.
            panel_Pics.Visible = false;

            // Set delegate
            m_thread_update_trans_form = update_form;
            m_thread_clear = clear;
            m_thread_button_calibrate = start_calibration;
            m_thread_toggle_panel_pics_state = toggle_panel_pics_window_state;
            m_thread_return_ar1100_to_correct_mode = return_ar1100_to_correct_mode;
            m_thread_setup_usb1100 = setup_USB1100;

            // Fonts are set before any text goes through the temporary boxes, so every inserted
            // line is fixed-width.
            Transactions_Setup();

            // get_GUI_info fills caption, which is shown in the welcome line as the utility's
            // version.
            Communications.get_GUI_info(ref caption);

            string string_to_display = string.Format("Welcome to the Microchip AR1100 Calibration Utility version {0}", caption);
            Communications.display_status_string(Color.Blue, string_to_display);

            // USB mode requires we link to the Tub.dll
            try
            {
                Tub.USBRead.FIFOHasBeenUpdated += new Tub.USBRead.ReadFIFOUpdated(USBRead_FIFOHasBeenUpdated);
            }
            catch 
            {
                // The delegate's BeginInvoke writes the error asynchronously and loading carries
                // on. Without this subscription, USB touch data never reaches
                // gather_USB_touch_data.
                m_thread_update_trans_form.BeginInvoke("Error linking to TUB dll.  Verify both UB.dll is in your working directory.", Color.Red, true, false, null, null);
            }

            // Runs after the saved settings are loaded, so any key in the file overrides the saved
            // value for this run. Because Form1_FormClosing saves the settings, the override is
            // also kept.
            Parse_Pref_File();

            // Values other than 4, 9 and 25 leave all three buttons unchecked. Checking a button
            // also raises its CheckedChanged handler, which writes the same value back to the
            // settings.
            if (Properties.Settings.Default.NumCalPoints == 4)
            {
                radioButton_Points_4_Interpreted.Checked = true;
            }
            else if (Properties.Settings.Default.NumCalPoints == 9)
            {
                radioButton_points_9.Checked = true;
            }
            else if (Properties.Settings.Default.NumCalPoints == 25)
            {
                radioButton_points_25.Checked = true;
            }

            // When the preference file or saved settings disable user selection, the point count
            // can only come from them.
            if (Properties.Settings.Default.EnableCalPoints)
            {
                groupBox_Cal_Points.Enabled = true;
            }
            else
            {
                groupBox_Cal_Points.Enabled = false;
            }

            // Prints the values that start_calibration will use, after both the saved settings and
            // the file have been applied.
            display_preferences();
        }

        /// <summary>
        /// Multiplies the preference-file inset by 5.12 and truncates, giving the register byte.
        /// Example: 10 gives 10 * 2.0 * 2.56 = 51.2, so 51. Parse_Pref_File uses the same
        /// conversion to range-check the file value.
        /// </summary>
        private int convert_pref_file_inset_to_reg_value(int p_pref_file_inset)
        {
            return (int)(p_pref_file_inset * 2.0 * 2.56);
        }

        /// <summary>
        /// Reads key/value lines from the preference file in the working directory. Recognised keys
        /// set Properties.Settings and, for two of them, the radio buttons and group box;
        /// m_ending_usb_mode is set from EndMode. Unknown keys, lines with one token and blank
        /// lines are skipped.
        /// </summary>
        private void Parse_Pref_File()
        {
            if (File.Exists("AR1100CalPreferences.txt"))
            {
                // Colon, space, comma and tab all separate tokens, and empty entries are dropped.
                // Example: "Inset: 10" and "Inset,10" both split into ["Inset", "10"]; only the
                // first two tokens are used.
                string delimStr = ": ,\t";
                char[] delimiter = delimStr.ToCharArray();

                // A relative name, so the file is looked up in the process's current directory.
                StreamReader myReader = File.OpenText("AR1100CalPreferences.txt");
                bool error_return = false;

                while (myReader.Peek() >= 0)
                {
                    string line = myReader.ReadLine();

                    if (line != "")
                    {
                        string[] split = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                        if (split.Length > 1)
                        {
                            // Keys are compared case-sensitively, so a line starting "inset" is
                            // skipped.
                            if (split[0] == "Inset")
                            { 
                                int cal_inset_from_pref_file;

                                // An out-of-range inset, or one that is not a whole number, leaves
                                // CalInset at its previous value and suppresses the "read
                                // correctly" message; reading continues with the next line. An inset
                                // whose register value would not fit in a byte (above 49) is out
                                // of range too.
                                if (!int.TryParse(split[1], out cal_inset_from_pref_file) || (cal_inset_from_pref_file < 0) || (convert_pref_file_inset_to_reg_value(cal_inset_from_pref_file) > 255))
                                { 
                                    string error_str = string.Format("Error reading Inset value from preference file.\nValue of {0} out of range", split[1]);
                                    
                                    Communications.display_error_string(error_str);
                                    error_return = true;
                                }
                                else
                                {
                                    // Stored in preference-file units; start_calibration converts
                                    // it to register units when writing. The range check above
                                    // ensures the value fits in a byte.
                                    Properties.Settings.Default.CalInset = (byte)cal_inset_from_pref_file;
                                }
                            }
                            else if (split[0] == "NumWires")
                            {
                                // Only "8" and "5" are recognised; any other value, for example
                                // "6", sets 4 wires.
                                if (split[1] == "8")
                                {
                                    Properties.Settings.Default.NumWires = 8;
                                }
                                else if (split[1] == "5")
                                {
                                    Properties.Settings.Default.NumWires = 5;
                                }
                                else
                                {
                                    Properties.Settings.Default.NumWires = 4;
                                }
                            }
                            else if (split[0] == "EndMode")
                            { 
                                // Values are case-sensitive; anything other than the three listed
                                // names, "mouse" included, gives MOUSE.
                                if (split[1] == "Digitizer")
                                {
                                   m_ending_usb_mode = USB_MODE.DIGITIZER;
                                }
                                else if (split[1] == "Starting")
                                {
                                    m_ending_usb_mode = USB_MODE.STARTING;
                                }
                                else if (split[1] == "HID")
                                {
                                    m_ending_usb_mode = USB_MODE.HID;
                                }
                                else 
                                {
                                    m_ending_usb_mode = USB_MODE.MOUSE;
                                }
                            }
                            else if (split[0] == "NumCalPoints")
                            {
                                // Setting Checked raises the button's CheckedChanged handler. "4F"
                                // and any unrecognised value both select 4 points and set
                                // UseInterpreted4PointCal; choosing 9 or 25 does not clear that
                                // flag.
                                if (split[1] == "25")
                                {
                                    Properties.Settings.Default.NumCalPoints = 25;
                                    radioButton_points_25.Checked = true;
                                }
                                else if (split[1] == "9")
                                {
                                    Properties.Settings.Default.NumCalPoints = 9;
                                    radioButton_points_9.Checked = true;
                                }
                                    else if (split[1] == "4F")
                                {
                                    Properties.Settings.Default.NumCalPoints = 4;
                                    Properties.Settings.Default.UseInterpreted4PointCal = true;
                                    radioButton_Points_4_Interpreted.Checked = true;
                                }
                                else
                                {
                                    Properties.Settings.Default.NumCalPoints = 4;
                                    Properties.Settings.Default.UseInterpreted4PointCal = true;
                                    radioButton_Points_4_Interpreted.Checked = true;
                                }
                            }
                            else if (split[0] == "UserSelectCalPoints")
                            {
                                // Only the exact text "True" enables user selection; "true" or "1"
                                // disable it.
                                if (split[1] == "True")
                                {
                                    Properties.Settings.Default.EnableCalPoints = true;
                                    groupBox_Cal_Points.Enabled = true;
                                }
                                else
                                {
                                    Properties.Settings.Default.EnableCalPoints = false;
                                    groupBox_Cal_Points.Enabled = false;
                                }
                            }
                        }
                    }
                }

                // The reader is closed only after the loop, once every line has been handled.
                myReader.Close();

                // Only a bad Inset line sets error_return; unknown values for other keys fall back
                // to a default silently.
                if (!error_return)
                { 
                    Communications.display_status_string(Color.Blue, "Preference file read correctly.");
                }
            }
            else
            {
                Communications.display_status_string(Color.Blue, "No preference file found.");
            }

        }

        /// <summary>
        /// Lists the effective calibration parameters in the transaction box. The ending mode is
        /// printed by its enum name, for example "STARTING".
        /// </summary>
        private void display_preferences()
        {
            Communications.display_status_string(Color.Blue, "The following parameters will be used for calibration:");
            
            string temp_string = string.Format("Cal Inset:               {0}", Properties.Settings.Default.CalInset);
            Communications.display_status_string(Color.Blue, temp_string);
            
            temp_string = string.Format("Num Cal Points:          {0}", Properties.Settings.Default.NumCalPoints);
            Communications.display_status_string(Color.Blue, temp_string);
            
            temp_string = string.Format("Num Wires:               {0}", Properties.Settings.Default.NumWires);
            Communications.display_status_string(Color.Blue, temp_string);
            
            temp_string = string.Format("Ending Mode:             {0}", m_ending_usb_mode);
            Communications.display_status_string(Color.Blue, temp_string);
            
            string cal_point_string = "False";

            if (Properties.Settings.Default.EnableCalPoints)
            {
                cal_point_string = "True";
            }

            temp_string = string.Format("Enable Num Cal points:   {0}", cal_point_string);
            Communications.display_status_string(Color.Blue, temp_string);
        }

        /// <summary>
        /// A move can put the form on another monitor, so the screen size and origin used for the
        /// targets are refreshed.
        /// </summary>
        private void Form1_LocationChanged(object sender, EventArgs e)
        {
            update_screen_parameters();
        }

        /// <summary>
        /// Screen.FromControl picks the monitor holding the largest part of the form. It is called
        /// on load, on every move and on WM_DISPLAYCHANGE, so the targets follow the monitor the
        /// dialog is on.
        /// </summary>
        private void update_screen_parameters()
        {
            Screen curr_monitor = Screen.FromControl(this);

            m_screen_width = curr_monitor.Bounds.Width;
            m_screen_height = curr_monitor.Bounds.Height;
            m_monitor_x_offset = curr_monitor.Bounds.X;
            m_monitor_y_offset = curr_monitor.Bounds.Y;
        }

        /// <summary>
        /// Escape during calibration aborts: the panel is docked again, the controller leaves
        /// calibration mode, and the ending USB mode is restored. Escape during test mode only
        /// docks the panel. Other keys, or Escape when neither mode is on, do nothing.
        /// </summary>
        public void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Escape) && (m_we_are_in_cal_mode))
            {
                m_we_are_in_cal_mode = false;
                m_display_mode = DISPLAY_MODE.NORMAL;
                // Called synchronously from the form's thread, so the window is already restored
                // when DoEvents lets it repaint, before ExitCalibrationMode runs.
                m_thread_toggle_panel_pics_state.Invoke();
                Application.DoEvents();
                Communications.ExitCalibrationMode();
                // Set before the mode switch so the controller's re-enumeration it causes is
                // ignored by OnDeviceChange.
                m_we_are_cleaning_up = true;
                return_ar1100_to_correct_mode(true); // param true = we are aborting calibration
            }
            else if ((e.KeyCode == Keys.Escape) && (m_we_are_in_test_mode))
            {
                m_we_are_in_test_mode = false;
                m_display_mode = DISPLAY_MODE.NORMAL;
                // Posted asynchronously; toggle_panel_pics_window_state then marshals itself onto
                // the form's thread.
                m_thread_toggle_panel_pics_state.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Flips between full-screen calibration view and the normal dialog. Each call reverses the
        /// previous one, so callers must pair them; calling it twice in a row shows the panel and
        /// hides it again.
        /// </summary>
        private void toggle_panel_pics_window_state()
        {
            // If we're accessing from a thread that is not the owner, Invoke onto the form's thread
            // to toggle the flag there.
            if (this.InvokeRequired)
            {
                // BeginInvoke returns at once, so a worker caller continues before the window
                // actually changes.
                this.BeginInvoke(new thread_toggle_panel_pics_state(toggle_panel_pics_window_state));
                return;
            }
            if (m_panel_mode == PANEL_PICS_MODE.DOCKED)
            {
                panel_Pics.Visible = true;
                // The state is saved before maximising, otherwise the restore would bring back
                // Maximized.
                m_last_window_state = this.WindowState;
                m_panel_mode = PANEL_PICS_MODE.FULL;
                // The border is removed and the form maximised so the panel can cover the whole
                // monitor whose size panel_Pics_Paint uses.
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
                // Docking is turned off so the explicit size and location take effect; the panel
                // then covers the form from its top-left corner.
                panel_Pics.Dock = DockStyle.None;
                panel_Pics.Size = this.Size;
                panel_Pics.Location = new Point(0, 0);
            }
            else 
            {
                panel_Pics.Visible = false;
                m_panel_mode = PANEL_PICS_MODE.DOCKED;
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
                this.WindowState = m_last_window_state;
                // The panel is hidden here, so filling the form has no visible effect until it is
                // shown again.
                panel_Pics.Dock = DockStyle.Fill;
            }
        }

        /************************FUNCTION TO SET UP USB************************/
        private void setup_USB1100(bool p_return_quick)
        {
            // If we're accessing from a thread that is not the owner, Invoke onto the form's thread
            // to access its calibration state.
            if (this.InvokeRequired)
            {
                // Control.Invoke is synchronous: a worker caller such as finishTheEnumeration
                // waits until the whole setup, including the firmware read, has finished on the
                // form's thread.
                this.Invoke(new thread_setup_usb1100(setup_USB1100), new object[] { p_return_quick });
                return;
            }
            // Cleared first, so every early return below leaves the form treating the controller
            // as unattached until a product ID initialises.
            m_ar1100_attached = false;
            string temp_string = "";
            byte device_read_return = 0;

            string DLLVersion = "";

            if (m_USB1100_attached)
            {
                // When a connection already exists, the Tub communication threads are stopped
                // before it is initialised again.
                Tub.Device.Terminate_Comm_Threads();
            }

            // Find Tub.dll and its version number
            FileVersionInfo TubDLLInfo = null;
            ushort version = 0;
            // Fills DLLVersion with the version text and TubDLLInfo with the file version; on
            // failure every USB operation is abandoned.
            bool success = Communications.get_TUBDll_info(ref DLLVersion, ref TubDLLInfo);

            if (success)
            {
                temp_string = string.Format("Found Tub.dll - Ver: {0}", DLLVersion);
                Communications.display_status_string(Color.Blue, temp_string);

                // Version 1.4 fails the second test; 0.x fails this one. Either case returns
                // without touching the device.
                if (TubDLLInfo.FileMajorPart < MIN_TUB_DLL_MAJOR_VER)
                {
                    temp_string = string.Format("Warning: TUB DLL version {0} is less than minimum required version of {1}.{2}.0.0", DLLVersion, MIN_TUB_DLL_MAJOR_VER, MIN_TUB_DLL_MINOR_VER);
                    temp_string += "\n\nPlease get the latest DLL (Tub.dll) from the Microchip Touch Screen Controller Group and copy it into the Microchip AR1100 working directory.\n\nAll operations aborted.";

                    Communications.display_error_string(temp_string);
                    return;
                }
                else if ((TubDLLInfo.FileMajorPart == MIN_TUB_DLL_MAJOR_VER) && (TubDLLInfo.FileMinorPart < MIN_TUB_DLL_MINOR_VER))
                {
                    temp_string = string.Format("Warning: TUB DLL version {0} is less than minimum required version of {1}.{2}.0.0", DLLVersion, MIN_TUB_DLL_MAJOR_VER, MIN_TUB_DLL_MINOR_VER);
                    temp_string += "\n\nPlease get the latest DLL (Tub.dll) from the Microchip Touch Screen Controller Group and copy it into the Microchip AR1100 working directory.\n\nAll operations aborted.";

                    Communications.display_error_string(temp_string);
                    return;
                }
            }
            else
            {
                Communications.display_error_string("Could not find file: Tub.dll.  All operations aborted.");
                return;
            }

            // The three product IDs are tried in order HID, Digitizer, Mouse, and the first one
            // Initialize_TUB accepts sets the mode. If none does, both flags stay false and
            // m_usb_mode keeps its previous value.
            if (Tub.Device.Initialize_TUB(OUR_USB_VENDORID, 0x0C01, ref version))   // HID product ID
            {
                m_USB1100_attached = true;  // This boolean tracks actual enumeration status...so when first launching the GUI
                m_ar1100_attached = true;   // until we enumerate, the responding AR output text won't display yet.
                m_usb_mode = USB_MODE.HID;
                Communications.display_status_string(Color.Blue, "Found AR1100 in HID mode.");
            }
            else if (Tub.Device.Initialize_TUB(OUR_USB_VENDORID, 0x0C03, ref version))   // Digitizer product ID
            {
                m_USB1100_attached = true;  // This boolean tracks actual enumeration status...so when first launching the GUI
                m_ar1100_attached = true;   // until we enumerate, the responding AR output text won't display yet.
                m_usb_mode = USB_MODE.DIGITIZER;
                Communications.display_status_string(Color.Blue, "Found AR1100 in Digitizer mode.");
            }
            else if (Tub.Device.Initialize_TUB(OUR_USB_VENDORID, 0x0C02, ref version))   // Mouse product ID
            {
                m_USB1100_attached = true;
                m_ar1100_attached = true;
                m_usb_mode = USB_MODE.MOUSE;
                Communications.display_status_string(Color.Blue, "Found AR1100 in Mouse mode.");
            }

            //  We might want to exit without actual enumeration, but search to see if a device is attached and list FW version.
            //  This is useful when testing the application.
            if (p_return_quick)
            {
                // start_up_comms uses the quick return only to learn m_usb_mode before switching
                // the controller to HID; no firmware read or calibration start happens.
                return;
            }

            if (m_USB1100_attached)
            {
                // Stale bytes are dropped from the read FIFO before the firmware query, so the
                // reply is not mixed with older data.
                Tub.USBRead.Clear_Read_FIFO();
                Communications.m_CommMode = Communications.COMM_MODE.USB;

                // Search for the AR1100 on USB version
                string temp_str = "";
                string AR1100_FWVersion = "";
                // The firmware version read doubles as the check that the controller answers over
                // USB; a failure clears both attached flags.
                bool return_val = Communications.Bootloader.Read_AR1100_FW_Version(ref AR1100_FWVersion, ref device_read_return);

                if (return_val)
                {
                    temp_str = string.Format("AR1100 - FW Ver: {0}", AR1100_FWVersion);
                    Communications.display_status_string(Color.Blue, temp_str);
                    Communications.display_status_string(Color.Blue, "AR1100 responding and ready for calibration\n");
                    m_ar1100_attached = true;
                    m_OK_to_continue.Set();

                    if (m_we_should_start_calibrating)
                    {
                        // The delegate's BeginInvoke runs start_calibration asynchronously, and
                        // start_calibration posts itself onto the form's thread. It therefore runs
                        // after this setup has returned.
                        m_thread_button_calibrate.BeginInvoke(null, null);
                    }
                    // Cleared whether or not calibration was started, so a later re-enumeration
                    // does not start a second session.
                    m_we_should_start_calibrating = false;
                }
                else
                {
                    m_USB1100_attached = false;
                    m_ar1100_attached = false;
                    Communications.display_error_string("USB AR1100 could not be found.\n\nPlease check your connections.");
                }
            }
            else
            {
                Communications.display_error_string("Error initializing AR1100.\n\nPlease check your connections.");

            }
        }


        /************************FUNCTION TO SET UP COMMPORT************************/
        private void setup_comPort()
        {
            // Each port is tried at 9600 baud, no parity, 8 data bits and one stop bit; there is
            // no other rate.
            int baud_rate = 9600;
            bool advance_boot = false;
            // Cleared before the scan, so it is true afterwards only if some port returned the
            // firmware version.
            m_ar1100_attached = false;

            try
            {
                if (!advance_boot)
                {
                    // Search for the AR1100 on COMM port version
                    string temp_str = "";
                    Communications.display_status_string(Color.Blue, "Looping through existing Comm ports looking for AR1100 . . .\n");


                    string[] port_names = SerialPort.GetPortNames();

                    foreach (string port_name in port_names)
                    {
                        // The previous port is closed and its handler removed before a new
                        // SerialPort replaces it, so only the current port raises
                        // Handle_Serial_Event_Data.
                        if (m_serialPort != null)
                        {
                            m_serialPort.Close();
                            m_serialPort.DataReceived -= Handle_Serial_Event_Data;
                        }

                        m_serialPort = new SerialPort(port_name, baud_rate, Parity.None, 8, StopBits.One);

                        if (!m_serialPort.IsOpen)
                        {
                            m_serialPort.Open();
                        }

                        if ((m_serialPort != null) && (m_serialPort.IsOpen))
                        {
                            // The handler is attached before probing, so replies that raise
                            // DataReceived during the probe also reach gather_serial_touch_data,
                            // which ignores them outside calibration.
                            m_serialPort.DataReceived += new SerialDataReceivedEventHandler(Handle_Serial_Event_Data);
                            temp_str = string.Format("Serial Comm port {0} correctly operating at {1} baud . . . Looking for AR1100 . . .", port_name, baud_rate);
                            Communications.display_status_string(Color.Blue, temp_str);

                            // check_if_ar1100_attached succeeds when Communications.GetRamOffset
                            // does on this port.
                            if (check_if_ar1100_attached())
                            {
                                temp_str = "";
                                string AR1100_FWVersion = "";
                                byte device_read_return = 0;
                                bool return_val = Communications.Bootloader.Read_AR1100_FW_Version(ref AR1100_FWVersion, ref device_read_return);
                                if (return_val)
                                {
                                    temp_str = string.Format("AR1100 - FW Ver: {0}", AR1100_FWVersion);
                                    Communications.display_status_string(Color.Blue, temp_str);
                                    Communications.display_status_string(Color.Blue, "AR1100 responding and ready for calibration\n");
                                    m_ar1100_attached = true;

                                }
                                else
                                {
                                    temp_str = "Could not read AR1100 FW Version.";
                                    Communications.display_status_string(Color.Blue, temp_str);
                                    Communications.display_error_string("Error reading F/W version:  try verifying communications again/");
                                    m_ar1100_attached= false;
                                }
                                // The scan stops at the first port where the probe succeeds, even
                                // if the firmware read then fails. That port stays open with its
                                // handler attached, and later ports are not tried.
                                break;
                            }

                            else
                            {
                                temp_str = string.Format("Did not find AR1100 on Comm port {0}.", port_name);
                                Communications.display_status_string(Color.Blue, temp_str);
                            }
                        }

                        else
                        {
                            temp_str = string.Format("Error opening com port {0} at {1} baud.", port_name, baud_rate);
                            Communications.display_error_string(temp_str);

                        }
                    }
                }
            }
            catch
            {
                // Any exception, for example one raised by opening a port that is in use, ends the
                // whole scan with this single message.
                Communications.display_error_string("Error opening com port.");
            }
        }

        /// <summary>
        /// Discards unsent and unread bytes on the shared serial port. It does nothing when
        /// p_clear_commport is false or the port is closed.
        /// </summary>
        public static void ClearCommPortDataArray(bool p_clear_commport)
        {
            // Clear serial port if it is open
            if (p_clear_commport && m_serialPort.IsOpen)
            {
                m_serialPort.DiscardOutBuffer();
                m_serialPort.DiscardInBuffer();
            }
        }

        /// <summary>
        /// The byte count passed in is not used; gather_USB_touch_data asks the FIFO for its own
        /// count.
        /// </summary>
        private void USBRead_FIFOHasBeenUpdated(UInt32 byte_count)
        {
            if (m_listen_for_event_driven_data)
            {
                gather_USB_touch_data();
            }
        }

        /// <summary>
        /// Handles data from the Tub read FIFO. After calibration in verbose mode, the packet is
        /// printed as the final report. During calibration, a packet long enough is dumped, counted
        /// and passed to respond_to_cal_touches. In any other state, the FIFO is cleared. Fewer
        /// than 3 bytes are left for the next event.
        /// </summary>
        private void gather_USB_touch_data()
        { 
            string temp_str = "";
            byte[] touch_data = new byte[500];
            Array.Clear(touch_data, 0, touch_data.Length);
            UInt32 byte_count = Tub.USBRead.Retrieve_Read_FIFO_Byte_Count();

            if (byte_count >= 3)
            {
                // This branch is reached only after the last verbose touch has ended calibration,
                // so the next packet, whatever its length of 3 bytes or more, is printed as the
                // final report.
                if ((m_performing_verbose_cal) && (!m_we_are_in_cal_mode))
                {
                    Tub.USBRead.Retrieve_FIFO_Data(ref touch_data, byte_count);

                    // Byte 1 is read as a length to which 2 is added, capped at 9 bytes for
                    // display. Example: byte 1 = 0x07 gives 9 bytes; byte 1 = 0x10 gives 18,
                    // capped to 9. Values 254 and 255 wrap to 0 and 1 in the byte cast.
                    byte packet_size = (byte)(touch_data[1] + 2);
                    if(packet_size > 9)
                    {
                        packet_size = 9;
                    }

                    for (int i = 0; i < packet_size; i++)
                    {
                        temp_str = string.Format("{0:X2} ", touch_data[i]);
                        m_listen_data_str += temp_str;
                    }

                    Communications.display_status_string(Color.Maroon, "Final Cal Report: " + m_listen_data_str + "\n\n");
                    m_listen_data_str = "";
                    Tub.USBRead.Clear_Read_FIFO();
                    m_listen_byte_count = 0;
                    m_performing_verbose_cal = false;
                }
                else if (m_we_are_in_cal_mode)
                {
                    // A normal touch needs 4 bytes. In verbose mode it needs 9, so that bytes 5 to
                    // 8 hold the coordinates decoded below.
                    int byte_count_for_threshold = 4;

                    if (m_verbose_cal_mode)
                    {
                        m_performing_verbose_cal = true;
                        byte_count_for_threshold = 9;
                    }

                    // Below the threshold nothing is read and the bytes stay in the FIFO; the next
                    // FIFO event checks the larger count again.
                    if (byte_count >= byte_count_for_threshold)
                    {
                        Tub.USBRead.Retrieve_FIFO_Data(ref touch_data, byte_count);

                        byte packet_size = (byte)(touch_data[1] + 2);
                        if(packet_size > 9)
                        {
                            packet_size = 9;
                        }

                        for (int i = 0; i < packet_size; i++)
                        {
                            temp_str = string.Format("{0:X2} ", touch_data[i]);
                            m_listen_data_str += temp_str;
                        }

                        string verbose_touch_str = "";
                        if (m_performing_verbose_cal)
                        {
                            // Coordinates are little-endian 16-bit words: low byte first. Example:
                            // byte 5 = 0x34 and byte 6 = 0x12 give x = 0x1234 = 4660.
                            UInt16 x = (UInt16)((touch_data[6] << 8) + touch_data[5]);
                            UInt16 y = (UInt16)((touch_data[8] << 8) + touch_data[7]);

                            verbose_touch_str = string.Format(" x: {0}, y: {1}", x, y);
                        }

                        Communications.display_status_string(Color.Maroon, "Cal: " + m_listen_data_str + verbose_touch_str);

                        m_listen_data_str = "";

                        // One count per packet handled, however many bytes arrived; the FIFO clear
                        // below drops any extra bytes.
                        m_num_calibration_touches++;

                        temp_str = string.Format("Calibration touch {0} received.", m_num_calibration_touches);
                        Communications.display_status_string(Color.Blue, temp_str);
                        Tub.USBRead.Clear_Read_FIFO();
                        // Decides whether this was the last touch or whether the panel should
                        // repaint with the next target.
                        respond_to_cal_touches();
                    }
                }
                else
                {
                    // Outside calibration, and not waiting for a final report, USB data is
                    // discarded.
                    Tub.USBRead.Clear_Read_FIFO();
                }
            }

        }

        private void calculate_mouse_mode(int p_x, int p_y)
        { 
        
        }
        
        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, so gather_serial_touch_data and
        /// respond_to_cal_touches run off the form's thread.
        /// </summary>
        private void Handle_Serial_Event_Data(object s, SerialDataReceivedEventArgs e)
        {
            if (m_listen_for_event_driven_data)
            {
                gather_serial_touch_data();
            }

        }

        /// <summary>
        /// Serial counterpart of gather_USB_touch_data, using the same branches, thresholds and
        /// packet decoding, and reading from m_serialPort. Outside calibration and the final
        /// report, bytes are left in the serial buffer rather than cleared.
        /// </summary>
        private void gather_serial_touch_data()
        {
            string temp_str = "";
            byte[] touch_data = new byte[500];
            Array.Clear(touch_data, 0, touch_data.Length);

            // The handler can fire while setup_comPort is swapping ports, so a missing or closed
            // port ends the call quietly.
            if (m_serialPort == null || m_serialPort.IsOpen == false)
            {
                return;
            }

            int byte_count = m_serialPort.BytesToRead;

            if (m_serialPort == null) 
            {
                return;
            }

            if (byte_count != 0)
            {
                if ((m_performing_verbose_cal) && (!m_we_are_in_cal_mode))
                {
                    m_serialPort.Read(touch_data, 0, byte_count);
                    byte packet_size = (byte)(touch_data[1] + 2);
                    if(packet_size > 9)
                    {
                        packet_size = 9;
                    }

                    for (int i = 0; i < packet_size; i++)
                    {
                        temp_str = string.Format("{0:X2} ", touch_data[i]);
                        m_listen_data_str += temp_str;
                    }

                    Communications.display_status_string(Color.Maroon, "Final Cal Report: " + m_listen_data_str + "\n\n");
                    m_listen_data_str = "";
                    Tub.USBRead.Clear_Read_FIFO();
                    m_listen_byte_count = 0;
                    m_performing_verbose_cal = false;
                }
                else if (m_we_are_in_cal_mode)
                {
                    int byte_count_for_threshold = 4;

                    if (m_verbose_cal_mode)
                    {
                        m_performing_verbose_cal = true;
                        byte_count_for_threshold = 9;
                    }

                    // Below the threshold nothing is read, and the next DataReceived event sees
                    // the larger BytesToRead.
                    if (byte_count >= byte_count_for_threshold)
                    {
                        m_serialPort.Read(touch_data, 0, byte_count);
                        byte packet_size = (byte)(touch_data[1] + 2);
                        if(packet_size > 9)
                        {
                            packet_size = 9;
                        }

                        for (int i = 0; i < packet_size; i++)
                        {
                            temp_str = string.Format("{0:X2} ", touch_data[i]);
                            m_listen_data_str += temp_str;
                        }

                        string verbose_touch_str = "";
                        if (m_performing_verbose_cal)
                        {
                            UInt16 x = (UInt16)((touch_data[6] << 8) + touch_data[5]);
                            UInt16 y = (UInt16)((touch_data[8] << 8) + touch_data[7]);

                            verbose_touch_str = string.Format(" x: {0}, y: {1}", x, y);
                        }

                        Communications.display_status_string(Color.Maroon, "Cal: " + m_listen_data_str + verbose_touch_str);

                        m_listen_data_str = "";

                        m_num_calibration_touches++;

                        temp_str = string.Format("Calibration touch {0} received.", m_num_calibration_touches);
                        Communications.display_status_string(Color.Blue, temp_str);
                        // Both serial buffers are discarded after a touch, so extra bytes that
                        // arrived with the packet are not counted as another touch.
                        ClearCommPortDataArray(true);
                        respond_to_cal_touches();
                    }
                }
            }
        }

        /// <summary>
        /// In USB mode it first prints a version line. The result is true only when
        /// Communications.GetRamOffset succeeds.
        /// </summary>
        private bool check_if_ar1100_attached()
        {
            bool return_val = false;
            if(Communications.m_CommMode == Communications.COMM_MODE.USB)
            {
                Communications.display_status_string(System.Drawing.Color.Blue, "TUB DLL version is up to date.");
            }

            if (Communications.GetRamOffset())
            {
               return_val = true;
            }

            return return_val;
        }


        /// <summary>
        /// Runs after every counted calibration packet. It either ends calibration when the target
        /// count is reached or repaints the panel with the next crosshair.
        /// </summary>
        private void respond_to_cal_touches()
        { 
            if(m_we_are_in_cal_mode)
            { 
                // Example for 9 points: the ninth packet brings the count to 9, which ends
                // calibration; the eighth only repaints to draw target 8.
                if((m_num_calibration_touches >= Properties.Settings.Default.NumCalPoints) && (m_display_mode == DISPLAY_MODE.CAL))
                { 
                    m_we_are_in_cal_mode = false;
                    // The panel is docked again asynchronously; DoEvents and the 200 ms pause give
                    // the form time to restore before the save starts.
                    m_thread_toggle_panel_pics_state.BeginInvoke(null, null);
                    Application.DoEvents();
                    Thread.Sleep(200);

                    m_display_mode = DISPLAY_MODE.NORMAL;

                    // Reset before the save thread starts, so the event is unsignalled until
                    // setup_USB1100 sets it again.
                    m_OK_to_continue.Reset();
                    kick_off_save_cal_data_to_ee_thread();
                }
                else
                { 
                    // Invalidate makes panel_Pics_Paint run again, and it now draws the target
                    // that matches the new count.
                    panel_Pics.Invalidate();
                }
            }
        }

        private void kick_off_save_cal_data_to_ee_thread()
        {
            m_save_cal_data_to_ee_thread = new Thread(new ThreadStart(save_ee_thread));
            // Marked as a background thread, so it does not keep the process alive if the dialog
            // closes first.
            m_save_cal_data_to_ee_thread.IsBackground = true;
            m_save_cal_data_to_ee_thread.Start();
        }

        /// <summary>
        /// Waits 500 ms, asks Communications to write the registers to EEPROM, then restores the
        /// ending USB mode. The restore runs on the form's thread through the InvokeRequired check
        /// in return_ar1100_to_correct_mode.
        /// </summary>
        private void save_ee_thread()
        {
            Thread.Sleep(500);

            Communications.WriteRegToEEPROM();

            // Set before the mode switch so the controller's re-enumeration is ignored by
            // OnDeviceChange.
            m_we_are_cleaning_up = true;
            return_ar1100_to_correct_mode(false); // param false = normal mode (not aborting cal)
        }

        /// <summary>
        /// Switches the controller to the ending USB mode and reports completion or abort according
        /// to p_abort. On the serial path no switch is made, and only the message is shown.
        /// </summary>
        private void return_ar1100_to_correct_mode(bool p_abort)
        {
            if (this.InvokeRequired)
            {
                // Posted asynchronously, so a worker caller such as save_ee_thread ends without
                // waiting for the switch.
                this.BeginInvoke(new thread_return_ar1100_to_correct_mode(return_ar1100_to_correct_mode), new object[] { p_abort });
                return;
            }

            if (Communications.m_CommMode != Communications.COMM_MODE.RS232USART)
            {
                this.Cursor = Cursors.WaitCursor;

                // HID and DIGITIZER switch directly. STARTING restores m_starting_usb_mode. MOUSE
                // falls to the default. If the starting mode is UNKNOWN, no switch is made, but
                // the 4-second wait below still happens.
                switch (m_ending_usb_mode)
                {
                    case USB_MODE.HID:  // HID
                        Tub.USBWrite.switch_ar1100_to_HID();
                        Communications.display_status_string(Color.Blue, "Ar1100 returned to HID mode.");
                        break;
                    case USB_MODE.DIGITIZER:  // Digitizer
                        Tub.USBWrite.switch_ar1100_to_Digitizer(); 
                        Communications.display_status_string(Color.Blue, "Ar1100 returned to Digitizer mode.");
                        break;
                    case USB_MODE.STARTING:
                        switch (m_starting_usb_mode)
                        {
                            case USB_MODE.DIGITIZER:  // Digitizer
                                Tub.USBWrite.switch_ar1100_to_Digitizer();
                                Communications.display_status_string(Color.Blue, "Ar1100 returned to Digitizer mode.");
                                break;
                            case USB_MODE.HID:  // HID
                                Tub.USBWrite.switch_ar1100_to_HID();
                                Communications.display_status_string(Color.Blue, "Ar1100 returned to HID mode.");
                                break;
                            case USB_MODE.MOUSE:  // Mouse
                                Tub.USBWrite.switch_ar1100_to_Mouse();
                                Communications.display_status_string(Color.Blue, "Ar1100 returned to Mouse mode.");
                                break;
                        }
                        break;
                    default:
                        Tub.USBWrite.switch_ar1100_to_Mouse();
                        Communications.display_status_string(Color.Blue, "Ar1100 in Mouse mode.");
                        break;
                }

                // Sleeps on the form's thread, so the window does not respond for 4 seconds after
                // the switch.
                Thread.Sleep(4000);
            }

            if (p_abort == true)
            {
                Communications.display_status_string(Color.Blue, "Calibration successfully aborted.");
            }
            else
            {
                Communications.display_status_string(Color.Blue, "Calibration completed.");
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Test-mode counterpart of respond_to_cal_touches with a fixed count of 4 targets and a
        /// 500 ms pause after docking the panel.
        /// </summary>
        private void respond_to_test_touches()
        {
            if (m_we_are_in_test_mode)
            {
                if ((m_num_calibration_touches >= 4) && (m_display_mode == DISPLAY_MODE.TEST))
                {
                    m_we_are_in_test_mode = false;
                    m_thread_toggle_panel_pics_state.BeginInvoke(null, null);
                    Thread.Sleep(500);
                    m_display_mode = DISPLAY_MODE.NORMAL;
                }
                else
                {
                    panel_Pics.Invalidate();
                }
            }
        }

        /// <summary>
        /// Both temporary boxes get the same 9-point Lucida Console font, so RTF copied through
        /// them keeps that font in the transaction box.
        /// </summary>
        private void Transactions_Setup()
        {
            m_RTB_Temp.Font = new System.Drawing.Font("Lucida Console", 9, System.Drawing.FontStyle.Regular);
            m_RTB_Middle_Temp.Font = new System.Drawing.Font("Lucida Console", 9, System.Drawing.FontStyle.Regular);
        }

        /// <summary>
        /// Appends a coloured line to the transaction box, with optional blank lines before and
        /// after. Calls from other threads are marshalled synchronously, so the caller waits until
        /// the text is in place. Any exception during the insert is swallowed and the lock is still
        /// released.
        /// </summary>
        public void update_form(string p_str, Color p_col, bool p_add_leading_cr, bool p_add_trailing_cr)
        {
            // If we're accessing from a thread that is not the owner, Invoke onto the form's thread
            // to access its state.
            if (this.InvokeRequired)
            {
                this.Invoke(new thread_update_trans_form(update_form), new object[] { p_str, p_col, p_add_leading_cr, p_add_trailing_cr });
                return;
            }

            // Lock this out so updates don't come in at different times stomping on each other
            System.Threading.Monitor.Enter(m_RichTextBox_lock);

            try
            {                                 
                if (richTextBox_Transactions != null)
                {
                    m_line_number++;
                    // The new text is coloured in m_RTB_Temp and copied in as RTF through
                    // m_RTB_Middle_Temp, which keeps the colour. SelectedRtf replaces the current
                    // selection, so the insert goes wherever the selection is.
                    m_RTB_Temp.Text = "";
                    if(p_add_leading_cr)
                    {
                        // Two newlines are placed ahead of the text, giving a blank line before it
                        // when the insert lands at the end.
                        m_RTB_Temp.Text = "\n\n";
                    }
                    m_RTB_Temp.Text += p_str;
                    if(p_add_trailing_cr)
                    {
                        m_RTB_Temp.Text += "\n\n";
                    }
                    // The whole temporary text is selected and coloured, so SelectedRtf below
                    // carries one colour for the entire insert.
                    m_RTB_Temp.SelectAll();
                    m_RTB_Temp.SelectionColor = p_col;

                    // Only check to jump to the end if we haven't already been instructed to go there manually
                    if (m_need_to_scroll_to_bottom_next_time)
                    {
                        m_need_to_scroll_to_bottom_next_time = false;

                        // After SelectAll, SelectionLength equals the text length; using it as
                        // SelectionStart puts the caret at the end with nothing selected.
                        richTextBox_Transactions.SelectAll();
                        richTextBox_Transactions.SelectionStart = this.richTextBox_Transactions.SelectionLength;
                    }

                    // Routing through the middle box turns the coloured selection into a complete
                    // RTF document before it replaces the selection in the transaction box.
                    m_RTB_Middle_Temp.SelectedRtf = m_RTB_Temp.SelectedRtf;
                    m_RTB_Middle_Temp.SelectAll();
                    this.richTextBox_Transactions.SelectedRtf = m_RTB_Middle_Temp.SelectedRtf;

                    // The box scrolls to its end even when the insert went elsewhere.
                    SendMessage(this.richTextBox_Transactions.Handle, WM_VSCROLL, SB_BOTTOM, 0);


                }
            }
            catch { }

            finally
            {
                System.Threading.Monitor.Exit(m_RichTextBox_lock);
            }
        }

        public void clear()
        {
            // If we're accessing from a thread that is not the owner, Invoke onto the form's thread
            // to access its state.
            if (this.InvokeRequired)
            {
                // Posted asynchronously; a worker caller continues before the box is actually
                // cleared.
                this.BeginInvoke(new thread_clear(clear));
                return;
            }

            richTextBox_Transactions.Clear();
        }
        
        /// <summary>
        /// Once the user has clicked in the box or left it, the caret may be anywhere, so the next
        /// update moves it to the end first.
        /// </summary>
        private void richTextBox_Transactions_Leave(object sender, EventArgs e)
        {
            m_need_to_scroll_to_bottom_next_time = true;
        }

        private void richTextBox_Transactions_Click(object sender, EventArgs e)
        {
            m_need_to_scroll_to_bottom_next_time = true;
        }

        /// <summary>
        /// Starts a session. It probes USB quickly to record the starting mode, then asks the
        /// controller to switch to HID. When the switch succeeds, setup continues after
        /// re-enumeration through OnDeviceChange and finishTheEnumeration. When it fails, the
        /// serial ports are scanned and calibration starts at once.
        /// </summary>
        private void start_up_comms()
        {
            m_we_are_cleaning_up = false;

            // USB is assumed first; the mode changes to RS232USART only if the switch to HID
            // fails.
            Communications.m_CommMode = Communications.COMM_MODE.USB;
            setup_USB1100(true);   // Exit without enumerating
 
            // Captured after the quick probe but before the switch, so it holds the mode the
            // controller had when the button was pressed.
            m_starting_usb_mode = m_usb_mode;

            // We need to reset this here since we might be coming from a RS232 USART setup, which by default has auto set.
            m_OK_to_continue.Reset();

            // Always try to reset the AR1100 back to HID to avoid a hardware "put to sleep" type of response
            m_USB1100_attached = Tub.USBWrite.switch_ar1100_to_HID();

            // Nothing more happens here; the arrival message and the 6-second timer drive the rest
            // of the USB setup.
            if (m_USB1100_attached)
            {
                Communications.display_status_string(Color.Blue, "Waiting for AR1100 to re-enumerate . . .");
                Application.DoEvents();
            }
            else
            {  // We have a 8/4 wire on the AR1100, so we must use RS232/UART or SPI/I2C mode.
                m_USB1100_attached = false;
                Communications.m_CommMode = Communications.COMM_MODE.RS232USART;
                // setup_comPort leaves m_ar1100_attached false if no port answers, so
                // start_calibration then only prints the "not attached" error.
                setup_comPort();
                start_calibration();
                // Cleared because calibration was started directly on this path and must not be
                // started again by a later USB enumeration.
                m_we_should_start_calibrating = false;
            }
        }

        private void button_calibrate_Click(object sender, EventArgs e)
        {
            // Set before start_up_comms so that setup_USB1100, called after re-enumeration, starts
            // calibration itself.
            m_we_should_start_calibrating = true;
            start_up_comms();
        }


        /// <summary>
        /// Checks the wire setting against the controller's status register, writes and verifies
        /// the inset, then enters calibration mode and shows the full-screen panel. Each failure
        /// prints an F-1xx error and restores the ending USB mode as an abort.
        /// </summary>
        private void start_calibration()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new thread_button_calibrate(start_calibration));
                return;
            }

            if (m_ar1100_attached)
            {
                // Asks Communications to set the wire count from the settings before the status
                // register is read back below.
                bool success = Communications.UpdateNumWiresBit(Properties.Settings.Default.NumWires);

                if (success)
                {
                    int num_touch_wires = 0;
                    byte status_reg = 0;

                                      Communications.ReadRegister(STATUS_ADDR, ref status_reg);

                    // Only the low three bits are used. Example: a status byte of 0xFA masks to
                    // 0x02, which is read as 5 wires.
                    status_reg &= 0x07;  // Mask for 3 bits

                    // Values 1, 2, 3 and 5 map to 4, 5, 8 and 8 wires; any other value leaves 0,
                    // which never matches a setting.
                    switch (status_reg)
                    {
                        case 0x01:
                            num_touch_wires = 4;
                            break;
                        case 0x02:
                            num_touch_wires = 5;
                            break;
                        case 0x03:
                        case 0x05:
                            num_touch_wires = 8;
                            break;
                    }


                    // The error code depends on the mismatch. F-106 applies when the controller
                    // reports 5 wires and F-107 when 5 are wanted but not reported. F-108 covers
                    // every other mismatch, including an unknown status of 0.
                    if (num_touch_wires != Properties.Settings.Default.NumWires)
                    {
                        string temp_string;

                        if (num_touch_wires == 5)
                        {
                            temp_string = string.Format("Error F-106, Desired number of sensor wires: {0}, AR1100 expecting: {1} - controller is configured for 5-wire.\n\nCalibration aborted.", Properties.Settings.Default.NumWires, num_touch_wires);
                            Communications.display_error_string(temp_string);
                            m_we_are_cleaning_up = true;
                            return_ar1100_to_correct_mode(true); // param true = abort cal

                            return;
                        }
                        else if (Properties.Settings.Default.NumWires == 5)
                        {
                            temp_string = string.Format("Error F-107, Desired number of sensor wires: {0}, AR1100 expecting: {1} - controller is not configured for 5-wire.\n\nCalibration aborted.", Properties.Settings.Default.NumWires, num_touch_wires);
                            Communications.display_error_string(temp_string);
                            m_we_are_cleaning_up = true;
                            return_ar1100_to_correct_mode(true); // param true = abort cal

                            return;
                        }
                        else if (Properties.Settings.Default.NumWires != num_touch_wires)
                        {
                            temp_string = string.Format("Error F-108, Desired number of sensor wires: {0}, AR1100 expecting: {1} - Verify connections.\n\nCalibration aborted.", Properties.Settings.Default.NumWires, num_touch_wires);
                            Communications.display_error_string(temp_string);
                            m_we_are_cleaning_up = true;
                            return_ar1100_to_correct_mode(true); // param true = abort cal

                            return;
                        }
                    }
                    else
                    {
                        string temp_string;
                        temp_string = string.Format("Number of sensor wires correctly set to {0}", Properties.Settings.Default.NumWires);
                        Communications.display_status_string(Color.Blue, temp_string);
                    }


                    // Converted from preference units to the register byte. Example: a CalInset of
                    // 10 writes 51.
                    byte write_val = (byte)convert_pref_file_inset_to_reg_value(Properties.Settings.Default.CalInset);

                    bool write_return = Communications.WriteCalibrationInsetValue(write_val);

                    if (write_return)
                    {
                        // The read-back replaces m_calibration_inset_value, so the targets are
                        // drawn from what the controller holds, not from the settings.
                        if (Communications.ReadRegister(CALIBRATIONINSET_ADDR, ref m_calibration_inset_value))
                        {
                            if (m_calibration_inset_value != write_val)
                            {
                                string error_str = "Error F-103, Calibration Inset Register value does not match displayed value.\n\nCalibration aborted.";

                                Communications.display_error_string(error_str);
                                m_we_are_cleaning_up = true;
                                return_ar1100_to_correct_mode(true); // param true = abort cal

                                return;
                            }

                            // The point count is passed as a byte, so only 4, 9 or 25 come from
                            // the radio buttons, or another value from the saved settings.
                            if (Communications.EnterCalibrationMode((byte)Properties.Settings.Default.NumCalPoints))
                            {
                                m_we_are_in_cal_mode = true;
                                m_display_mode = DISPLAY_MODE.CAL;
                                // The counter is zeroed before the panel appears, so the first
                                // paint draws target 0.
                                m_num_calibration_touches = 0;

                                // Called directly because this method is already on the form's
                                // thread.
                                toggle_panel_pics_window_state();

                                // Data gathering is enabled only now that the counter and mode
                                // flags are ready for incoming touches.
                                m_listen_for_event_driven_data = true;
                            }
                            else
                            {
                                Communications.display_error_string("Error F-105, Could not enter calibration mode.\n\nCalibration aborted.");
                                m_we_are_cleaning_up = true;
                                return_ar1100_to_correct_mode(true); // param true = abort cal

                            }
                        }
                        else
                        {
                            Communications.display_error_string("Error F-102, Could not read Calibration Inset Register.\n\nCalibration aborted.");
                            m_we_are_cleaning_up = true;
                            return_ar1100_to_correct_mode(true); // param true = abort cal

                        }
                    }
                    else
                    {
                        Communications.display_error_string("Error F-101, Could not write Calibration Inset Register.\n\nCalibration aborted.");
                        m_we_are_cleaning_up = true;
                        return_ar1100_to_correct_mode(true); // param true = abort cal
                        
                    }
                }
                else
                {
                    Communications.display_error_string("Error F-104, Could not Update NumWires Bit.\n\nCalibration aborted.");
                    m_we_are_cleaning_up = true; 
                    return_ar1100_to_correct_mode(true); // param true = abort cal
                    
                }
            }
            else
            {
                Communications.display_error_string("Error - AR1100 not attached.  Check your connections.");
            }

        }

        /// <summary>
        /// Draws the help text and the single crosshair for the current touch count. The outer
        /// targets sit inset from each screen edge by x_with_disp and y_with_disp, and the inner
        /// ones are spaced evenly between them. Coordinates come from the monitor size, not the
        /// panel's client size.
        /// </summary>
        private void panel_Pics_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The pen is created on every paint and disposed at the end.
            Pen my_pen = new Pen(Color.Azure);

            int x_with_disp = 0;
            int y_with_disp = 0;

            // In I2C, SPI and USART modes the inset value is taken as twice a percentage of the
            // screen. Example: 20 on a 1000-pixel width gives 20 / 2 * 1000 * 0.01 = 100 pixels.
            if((Communications.m_CommMode == Communications.COMM_MODE.I2C) ||
                (Communications.m_CommMode == Communications.COMM_MODE.SPI) ||
                (Communications.m_CommMode == Communications.COMM_MODE.USART))
            {
                // Full calibration
                x_with_disp = (int)((m_calibration_inset_value / 2.0) * m_screen_width * 0.01);
                y_with_disp = (int)((m_calibration_inset_value / 2.0) * m_screen_height * 0.01);
            }
            else
            {
                // In the other modes the value is also divided by 2.56, undoing the
                // preference-to-register scale. Example: 51 on a 1920-pixel width gives 51 / 2 /
                // 2.56 * 1920 * 0.01 = 191.25, truncated to 191.
                x_with_disp = (int)((m_calibration_inset_value / 2.0 / 2.56) * m_screen_width * 0.01);
                y_with_disp = (int)((m_calibration_inset_value / 2.0 / 2.56) * m_screen_height * 0.01);
            }

            // Each crosshair is two 40-pixel lines crossing at the target point.
            int line_length = 20;

            if (m_display_mode == DISPLAY_MODE.TEST)
            {
                // Test targets are pushed further in than calibration targets: 1.5 times the
                // horizontal inset and 1.6 times the vertical one.
                x_with_disp = (int)(x_with_disp * 1.5);
                y_with_disp = (int)(y_with_disp * 1.6);
            }

            string test_string = "Press 'Esc' to exit calibration mode";
            Font drawFont = new Font("Arial", 18);
            StringFormat drawFormat = new StringFormat();
            drawFormat.Alignment = StringAlignment.Center;
            drawFormat.LineAlignment = StringAlignment.Center;

            // The text box spans the full width with its top at half the screen height, so the
            // centred text sits just below the middle.
            Rectangle drawRect = new Rectangle(0, m_screen_height / 2, m_screen_width, drawFont.Height);

            g.DrawString(test_string, drawFont, Brushes.Azure, drawRect, drawFormat);
            drawFont.Dispose();
            drawFormat.Dispose();

            if (m_display_mode == DISPLAY_MODE.CAL)
            {
                // Four targets in the order top-left, top-right, bottom-left, bottom-right; a
                // count of 4 or more draws none.
                if (Properties.Settings.Default.NumCalPoints == 4)
                {
                    if (m_num_calibration_touches == 0)
                    {
                        Point pt_11 = new Point(x_with_disp, y_with_disp - line_length);
                        Point pt_12 = new Point(x_with_disp, y_with_disp + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, y_with_disp);
                        Point pt_22 = new Point(x_with_disp + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 1)
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, y_with_disp + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, y_with_disp);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 2)
                    {
                        Point pt_11 = new Point(x_with_disp, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(x_with_disp, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point(x_with_disp + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 3)
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                }
                else if (Properties.Settings.Default.NumCalPoints == 9)
                {
                    // A 3 by 3 grid read row by row from the top-left; the middle row and column
                    // sit at exactly half the screen size.
                    if(m_num_calibration_touches == 0) // Upper left
                    {
                        Point pt_11 = new Point(x_with_disp, y_with_disp - line_length);
                        Point pt_12 = new Point(x_with_disp, y_with_disp + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, y_with_disp);
                        Point pt_22 = new Point(x_with_disp + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 1) // Upper center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, y_with_disp);
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 2) // Upper Right
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, y_with_disp + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, y_with_disp);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 3) // Left center
                    {
                        Point pt_11 = new Point(x_with_disp, (m_screen_height/2) - line_length);
                        Point pt_12 = new Point(x_with_disp, (m_screen_height/2) + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, m_screen_height/2);
                        Point pt_22 = new Point(x_with_disp + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 4) // Center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, (m_screen_height /2) - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, (m_screen_height / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, m_screen_height/2);
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 5) // Right center
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, (m_screen_height/2) - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, (m_screen_height / 2) + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, (m_screen_height / 2));
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, (m_screen_height / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 6) // Lower left
                    {
                        Point pt_11 = new Point(x_with_disp, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(x_with_disp, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point(x_with_disp + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 7) // Lower center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 8) // Lower right
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                }
                else if (Properties.Settings.Default.NumCalPoints == 25)
                {
                    // A 5 by 5 grid read row by row. The outer lines are inset, and the inner ones
                    // sit at quarter steps between them: w / 4 + x / 2 equals x + (w - 2x) / 4.
                    // Example with w = 1920 and x = 191: columns at 191, 575, 960, 1345 and 1729.
                    if (m_num_calibration_touches == 0) // Upper left
                    {
                        Point pt_11 = new Point(x_with_disp, y_with_disp - line_length);
                        Point pt_12 = new Point(x_with_disp, y_with_disp + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, y_with_disp);
                        Point pt_22 = new Point(x_with_disp + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 1) // Upper Low Middle
                    {
                        Point pt_11 = new Point((m_screen_width / 4) + (x_with_disp/2), y_with_disp - line_length);
                        Point pt_12 = new Point((m_screen_width / 4) + (x_with_disp/2), y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width / 4) + (x_with_disp/2) - line_length, y_with_disp);
                        Point pt_22 = new Point((m_screen_width / 4) + (x_with_disp/2) + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 2) // Upper center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, y_with_disp);
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 3) // Upper High Middle
                    {
                        Point pt_11 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), y_with_disp - line_length);
                        Point pt_12 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) - line_length, y_with_disp);
                        Point pt_22 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 4) // Upper right
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, y_with_disp + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, y_with_disp);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 5) // High-left middle
                    {
                        Point pt_11 = new Point(x_with_disp, (m_screen_height / 4) + (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point(x_with_disp, (m_screen_height / 4) + (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, (m_screen_height / 4) + (y_with_disp / 2));
                        Point pt_22 = new Point(x_with_disp + line_length, (m_screen_height / 4) + (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 6) // High-low middle
                    {
                        Point pt_11 = new Point((m_screen_width / 4) + (x_with_disp / 2), (m_screen_height / 4) + (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point((m_screen_width / 4) + (x_with_disp / 2), (m_screen_height / 4) + (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width / 4) + (x_with_disp / 2) - line_length, (m_screen_height / 4) + (y_with_disp / 2));
                        Point pt_22 = new Point((m_screen_width / 4) + (x_with_disp / 2) + line_length, (m_screen_height / 4) + (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 7) // High center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, (m_screen_height / 4) + (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, (m_screen_height / 4) + (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, (m_screen_height / 4) + (y_with_disp / 2));
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, (m_screen_height / 4) + (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 8) // High-high middle
                    {
                        Point pt_11 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), (m_screen_height / 4) + (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), (m_screen_height / 4) + (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) - line_length, (m_screen_height / 4) + (y_with_disp / 2));
                        Point pt_22 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) + line_length, (m_screen_height / 4) + (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 9) // High-right middle
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, (m_screen_height / 4) + (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, (m_screen_height / 4) + (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, (m_screen_height / 4) + (y_with_disp / 2));
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, (m_screen_height / 4) + (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 10) // Left center
                    {
                        Point pt_11 = new Point(x_with_disp, m_screen_height/2 - line_length);
                        Point pt_12 = new Point(x_with_disp, m_screen_height/2 + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, m_screen_height/2);
                        Point pt_22 = new Point(x_with_disp + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 11) // Center-Low middle
                    {
                        Point pt_11 = new Point((m_screen_width / 4) + (x_with_disp/2), m_screen_height/2 - line_length);
                        Point pt_12 = new Point((m_screen_width / 4) + (x_with_disp/2), m_screen_height/2 + line_length);
                        Point pt_21 = new Point((m_screen_width / 4) + (x_with_disp/2) - line_length, m_screen_height/2);
                        Point pt_22 = new Point((m_screen_width / 4) + (x_with_disp/2) + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 12) // Center-center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, m_screen_height/2 - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, m_screen_height/2 + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, m_screen_height/2);
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 13) // Center-high middle
                    {
                        Point pt_11 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), m_screen_height/2 - line_length);
                        Point pt_12 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), m_screen_height/2 + line_length);
                        Point pt_21 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) - line_length, m_screen_height/2);
                        Point pt_22 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 14) // Center-right
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, m_screen_height/2 - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, m_screen_height/2 + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, m_screen_height/2);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, m_screen_height/2);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 15) // Low-left middle
                    {
                        Point pt_11 = new Point(x_with_disp, m_screen_height * 3 / 4 - (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point(x_with_disp, m_screen_height * 3 / 4 - (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));
                        Point pt_22 = new Point(x_with_disp + line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 16) // Low-low middle
                    {
                        Point pt_11 = new Point((m_screen_width / 4) + (x_with_disp/2), m_screen_height * 3 / 4 - (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point((m_screen_width / 4) + (x_with_disp/2), m_screen_height * 3 / 4 - (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width / 4) + (x_with_disp/2) - line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));
                        Point pt_22 = new Point((m_screen_width / 4) + (x_with_disp/2) + line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 17) // Low-center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, m_screen_height * 3 / 4 - (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, m_screen_height * 3 / 4 - (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 18) // Low-high middle
                    {
                        Point pt_11 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), m_screen_height * 3 / 4 - (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), m_screen_height * 3 / 4 - (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) - line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));
                        Point pt_22 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) + line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 19) // Low-right 
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, m_screen_height * 3 / 4 - (y_with_disp / 2) - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, m_screen_height * 3 / 4 - (y_with_disp / 2) + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, m_screen_height * 3 / 4 - (y_with_disp / 2));

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }

                    else if (m_num_calibration_touches == 20) // Very Low - left
                    {
                        Point pt_11 = new Point(x_with_disp, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(x_with_disp, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point(x_with_disp - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point(x_with_disp + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 21) // Very Low - Low middle
                    {
                        Point pt_11 = new Point((m_screen_width / 4) + (x_with_disp / 2), m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point((m_screen_width / 4) + (x_with_disp / 2), m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width / 4) + (x_with_disp / 2) - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point((m_screen_width / 4) + (x_with_disp / 2) + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 22) // Very Low - center
                    {
                        Point pt_11 = new Point(m_screen_width / 2, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width / 2, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width / 2) - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point((m_screen_width / 2) + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 23) // Very Low-High middle
                    {
                        Point pt_11 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2), m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point((m_screen_width * 3 / 4) - (x_with_disp / 2) + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                    else if (m_num_calibration_touches == 24) // Very Low-Right
                    {
                        Point pt_11 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp - line_length);
                        Point pt_12 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp + line_length);
                        Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, m_screen_height - y_with_disp);
                        Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, m_screen_height - y_with_disp);

                        g.DrawLine(my_pen, pt_11, pt_12);
                        g.DrawLine(my_pen, pt_21, pt_22);
                    }
                }

            }
            else if (m_display_mode == DISPLAY_MODE.TEST)
            {
                // Test mode uses the four-corner layout with the larger test insets.
                if (m_num_calibration_touches == 0)
                {
                    Point pt_11 = new Point(x_with_disp, y_with_disp - line_length);
                    Point pt_12 = new Point(x_with_disp, y_with_disp + line_length);
                    Point pt_21 = new Point(x_with_disp - line_length, y_with_disp);
                    Point pt_22 = new Point(x_with_disp + line_length, y_with_disp);

                    g.DrawLine(my_pen, pt_11, pt_12);
                    g.DrawLine(my_pen, pt_21, pt_22);
                }
                else if (m_num_calibration_touches == 1)
                {
                    Point pt_11 = new Point(m_screen_width - x_with_disp, y_with_disp - line_length);
                    Point pt_12 = new Point(m_screen_width - x_with_disp, y_with_disp + line_length);
                    Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, y_with_disp);
                    Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, y_with_disp);

                    g.DrawLine(my_pen, pt_11, pt_12);
                    g.DrawLine(my_pen, pt_21, pt_22);
                }
                else if (m_num_calibration_touches == 2)
                {
                    Point pt_11 = new Point(x_with_disp, m_screen_height - y_with_disp - line_length);
                    Point pt_12 = new Point(x_with_disp, m_screen_height - y_with_disp + line_length);
                    Point pt_21 = new Point(x_with_disp - line_length, m_screen_height - y_with_disp);
                    Point pt_22 = new Point(x_with_disp + line_length, m_screen_height - y_with_disp);

                    g.DrawLine(my_pen, pt_11, pt_12);
                    g.DrawLine(my_pen, pt_21, pt_22);
                }
                else if (m_num_calibration_touches == 3)
                {
                    Point pt_11 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp - line_length);
                    Point pt_12 = new Point(m_screen_width - x_with_disp, m_screen_height - y_with_disp + line_length);
                    Point pt_21 = new Point(m_screen_width - x_with_disp - line_length, m_screen_height - y_with_disp);
                    Point pt_22 = new Point(m_screen_width - x_with_disp + line_length, m_screen_height - y_with_disp);

                    g.DrawLine(my_pen, pt_11, pt_12);
                    g.DrawLine(my_pen, pt_21, pt_22);
                }

            }
            my_pen.Dispose();
        }


        /// <summary>
        /// Stops device notifications, detaches the USB and serial data handlers, and saves the
        /// settings. Values read from the preference file during this run are therefore kept as the
        /// new saved settings.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopReceivingDeviceNotifications();

            // Remove our USB handler
            Tub.USBRead.FIFOHasBeenUpdated -= USBRead_FIFOHasBeenUpdated;

            if (m_serialPort != null)
            {
                m_serialPort.DataReceived -= Handle_Serial_Event_Data;
            }

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Filter layout passed to RegisterDeviceNotification. The trailing Int16 only reserves
        /// room for the name field, which the filter does not fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public Int16 dbcc_name;
        }

        /// <summary>
        /// Layout used to read an arrival or removal message, with room for a device path of up to
        /// 255 UTF-16 characters after the header fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DEV_BROADCAST_DEVICEINTERFACE_1
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            public byte[] dbcc_classguid;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] dbcc_name;
        }

        /// <summary>
        /// Common header of every device broadcast; DeviceNameMatch reads it first to learn the
        /// message's type and total size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_HDR
        {
            public Int32 dbch_size;
            public Int32 dbch_devicetype;
            public Int32 dbch_reserved;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
                            public static extern IntPtr RegisterDeviceNotification(
                                IntPtr hRecipient,
                                IntPtr NotificationFilter,
                                Int32 Flags);

        [DllImport("user32.dll")]
        public static extern bool UnregisterDeviceNotification(IntPtr Handle);

        /// <summary>
        /// Builds the interface-class filter in unmanaged memory, registers the form's window for
        /// it and frees the buffer. It returns whether a handle came back, and true if an exception
        /// was swallowed.
        /// </summary>
        internal bool RegisterForDeviceNotifications()
        {
            // A window handle, handle or service handle for notification of events that can occur 
            // on the device. Depending on the Flags value, this parameter should be a window handle, 
            // a handle, or a service handle.

            // A DEV_BROADCAST_DEVICEINTERFACE  structure that contains information that identifies the device class.

            // Flag that indicates whether the hRecipient parameter is a window handle or a service handle. 

            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            IntPtr devBroadcastDeviceInterfaceBuffer;
            // Notifications are limited to device interfaces of the class identified by this GUID.
            Guid hidGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

            int size;

            try
            {
                // The size written into dbcc_size is the marshalled size of the class, which
                // RegisterDeviceNotification uses to read the filter.
                size = Marshal.SizeOf(devBroadcastDeviceInterface);
                devBroadcastDeviceInterface.dbcc_size = size;
                devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                devBroadcastDeviceInterface.dbcc_reserved = 0;
                devBroadcastDeviceInterface.dbcc_classguid = hidGuid;

                // Allocate memory for the buffer that stores the marshaled information
                devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);

                // Copy the DEV_BROADCAST_DEVICEINTERFACE structure to the buffer.
                // Set fDeleteOld True to prevent memory leaks.
                Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

                // Make the call.
                DeviceNotificationHandle = RegisterDeviceNotification(this.Handle, devBroadcastDeviceInterfaceBuffer, DEVICE_NOTIFY_WINDOW_HANDLE);

                // The buffer is copied back and freed right after the call, so the unmanaged copy
                // is not kept past registration.
                Marshal.PtrToStructure(devBroadcastDeviceInterfaceBuffer, devBroadcastDeviceInterface);
                Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);

                // A zero handle means registration failed; the comparison is done on the 32-bit
                // values of both pointers.
                if (DeviceNotificationHandle.ToInt32() != IntPtr.Zero.ToInt32())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Releases the notification handle; any exception is swallowed so closing continues.
        /// </summary>
        public static void StopReceivingDeviceNotifications()
        {
            try
            {
                UnregisterDeviceNotification(DeviceNotificationHandle);
            }
            catch { }
        }

        /// <summary>
        /// Handles device and display changes before passing every message on to the base window
        /// procedure. Exceptions raised anywhere in this chain are swallowed.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                // WM_DEVICECHANGE allows us to receive notifications when USB devices in the system change states.
                if (m.Msg == WM_DEVICECHANGE)
                {
                    OnDeviceChange(m);
                }
                else if (m.Msg == WM_DISPLAYCHANGE)
                {
                    // A display change can alter the monitor size, so the target coordinates are
                    // refreshed.
                    update_screen_parameters();
                }

                // Continue processing the message
                base.WndProc(ref m);
            }
            catch { }
        }

        /// <summary>
        /// On arrival of a matching controller while no cleanup is running, it arms the enumeration
        /// timer once. On removal, it reports the device, clears the USB flag and stops the Tub
        /// threads. Other event types are ignored.
        /// </summary>
        internal void OnDeviceChange(Message m)
        {
            try
            {
                bool pksa = false;

                // WParam contains the event type
                if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
                {
                    if (DeviceNameMatch(m, ref pksa))
                    {
                        // Arrivals are ignored for the serial adapter ID and while the final mode
                        // switch is running, which triggers its own re-enumeration.
                        if ((pksa == false) && (m_we_are_cleaning_up == false))
                        {
                            // Only the HID product ID is checked, because start_up_comms switches
                            // the controller to HID before waiting.
                            if (Tub.Device.Check_For_USB_Device(OUR_USB_VENDORID, 0x0C01))   // HID product ID
                            {
                                if (!m_we_are_timing_this_enumeration)
                                {
                                    Communications.display_status_string(Color.Blue, "USB AR1100 Detected.  Enumerating - waiting 5 seconds . . . ");
                                    Application.DoEvents();
                                    m_we_are_timing_this_enumeration = true;
                                    // One-shot: the due time is 6000 ms and the period is
                                    // infinite, so finishTheEnumeration runs once per armed wait.
                                    m_FinishEnumerationTimer.Change(6000, Timeout.Infinite); // give it 6 seconds
                                }
                                else
                                {
                                    Communications.display_status_string(Color.Blue, "USB AR1100 Detected, still waiting . . . ");
                                    Application.DoEvents();
                                }
                            }

                        }
                    }
                }
                else if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                {
                    if (DeviceNameMatch(m, ref pksa))
                    {
                        if (pksa)
                        {
                            Communications.display_status_string(Color.Blue, "PICkit Serial Removed . . ");
                        }
                        else
                        {
                            if (m_we_are_cleaning_up == false)
                            {
                                Communications.display_status_string(Color.Blue, "USB AR1100 Removed . . ");
                            }
                            // The flag is cleared even during cleanup, so the next setup_USB1100
                            // call does not stop threads for a connection that has gone.
                            m_USB1100_attached = false;
                            Tub.Device.Terminate_Comm_Threads();
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It completes the USB setup that start_up_comms
        /// began, then re-enables arrival handling for the next session.
        /// </summary>
        private void finishTheEnumeration(Object state)
        {
            Communications.display_status_string(Color.Blue, "Finishing USB AR1100 enumeration . . ");
            Application.DoEvents();
            // The delegate is called synchronously, and setup_USB1100 then marshals onto the
            // form's thread and blocks until it finishes, so the flags below are cleared only
            // after setup is done.
            m_thread_setup_usb1100.Invoke(false);
            m_we_are_cleaning_up = false;
            m_we_are_timing_this_enumeration = false;
        }

        /// <summary>
        /// Decides whether a WM_DEVICECHANGE message concerns one of the known devices by searching
        /// the upper-cased device path for the vendor ID and one product ID. The serial adapter ID
        /// is checked first and sets p_pksa; the three controller IDs clear it. Anything else, or
        /// an exception, returns false.
        /// </summary>
        internal bool DeviceNameMatch(Message m, ref bool p_pksa)
        {
            // Compares the device path name of a device that has just been 
            // connected or removed with our vendor and product ids.

            try
            {
                // The dbcc_name parameter of msg contains the device path of a device that has just been 
                // connected or removed.

                DEV_BROADCAST_DEVICEINTERFACE_1 devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE_1();

                DEV_BROADCAST_HDR devBroadcastHeader = new DEV_BROADCAST_HDR();
                // Only the header is read first, so the type can be checked before the larger
                // interface layout is read.
                Marshal.PtrToStructure(m.LParam, devBroadcastHeader);

                if (devBroadcastHeader.dbch_devicetype == DBT_DEVTYP_DEVICEINTERFACE)
                {
                    // The path length in characters is derived from the message's total size.
                    // Example: a dbch_size of 131 gives (131 - 31) / 2 = 50 characters.
                    Int32 strSize = (devBroadcastHeader.dbch_size - 31) / 2;

                    // Allocate memory to hold the device path.
                    devBroadcastDeviceInterface.dbcc_name = new char[strSize + 1];

                    // Copy the information in the LParam portion of the message to the 
                    // devBroadcastDeviceInterface structure. 
                    Marshal.PtrToStructure(m.LParam, devBroadcastDeviceInterface);

                    // Build a System.String containing the device name.
                    string deviceNameString = new string(devBroadcastDeviceInterface.dbcc_name, 0, strSize);

                    // Get this app's vendor and product ids.
                    string ourVendorIDString = string.Format("{0:X04}", OUR_USB_VENDORID);
                    // Both IDs are formatted as four upper-case hex digits; the vendor becomes
                    // "04D8" and this product ID "0036".
                    string ourProductIDString = string.Format("{0:X04}", OUR_USB_PICKIT_PRODUCTID);

                    // Compare the device name with our device identification strings.
                    deviceNameString = deviceNameString.ToUpper();

                    // Matching is by substring anywhere in the path, so both IDs just have to
                    // appear somewhere in it.
                    if (deviceNameString.Contains(ourVendorIDString) && (deviceNameString.Contains(ourProductIDString)))
                    {
                        p_pksa = true;
                        return true;
                    }
                    else
                    {
                        // The controller IDs are tried in the order HID, Digitizer, Mouse; the
                        // first match wins.
                        string AR1100ProductIDString = string.Format("{0:X04}", 0x0C01);   // HID product ID
                        deviceNameString = deviceNameString.ToUpper();

                        if (deviceNameString.Contains(ourVendorIDString) && (deviceNameString.Contains(AR1100ProductIDString)))
                        {
                            p_pksa = false;
                            return true;
                        }
                        else
                        {
                            AR1100ProductIDString = string.Format("{0:X04}", 0x0C03);   // Digitizer product ID
                            deviceNameString = deviceNameString.ToUpper();

                            if (deviceNameString.Contains(ourVendorIDString) && (deviceNameString.Contains(AR1100ProductIDString)))
                            {
                                p_pksa = false;
                                return true;
                            }
                            else
                            {
                                AR1100ProductIDString = string.Format("{0:X04}", 0x0C02);   // Mouse product ID
                                deviceNameString = deviceNameString.ToUpper();

                                if (deviceNameString.Contains(ourVendorIDString) && (deviceNameString.Contains(AR1100ProductIDString)))
                                {
                                    p_pksa = false;
                                    return true;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The module text combines the form's name with the current method, and a message
                // box shows the details.
                HandleException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }

            return false;
        }

        /// <summary>
        /// Shows a message box with the exception text, module name and failing method. If building
        /// that message throws, for example when TargetSite is null, a shorter box with the second
        /// exception's message is shown instead.
        /// </summary>
        public static void HandleException(string moduleName, Exception e)
        {
            try
            {
                string errorMsg = "Exception: " + e.Message + Environment.NewLine +
                                            "Module: " + moduleName + Environment.NewLine +
                                            "Method: " + e.TargetSite.Name;
                string errorTitle = "Unexpected Exception";
                MessageBox.Show(errorMsg, errorTitle,
                            MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                MessageBox.Show("HandleException: " + ex.Message);
            }
        }

        /// <summary>
        /// CheckedChanged fires for both the button being checked and the one being unchecked; the
        /// Checked test lets only the newly selected button write the setting.
        /// </summary>
        private void radioButton_Points_4_Interpreted_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton_Points_4_Interpreted.Checked)
            {
                Properties.Settings.Default.NumCalPoints = 4;
                Properties.Settings.Default.UseInterpreted4PointCal = true;
            }
        }

        /// <summary>
        /// Leaves UseInterpreted4PointCal as it was; only the point count changes.
        /// </summary>
        private void radioButton_points_9_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton_points_9.Checked)
            {
                Properties.Settings.Default.NumCalPoints = 9;
            }
        }

        /// <summary>
        /// Same pattern as the 9-point handler: only the newly checked button writes NumCalPoints.
        /// </summary>
        private void radioButton_points_25_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton_points_25.Checked)
            {
                Properties.Settings.Default.NumCalPoints = 25;
            }
        }

        }  // End of class
}
