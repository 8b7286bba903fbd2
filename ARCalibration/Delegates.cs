/*
 * Declares delegate types with void returns; the first takes a string, a colour and two flags, the
 * same argument shape Communications passes to Form1.m_thread_update_trans_form.
 */
namespace ARCalibration
{
    /*  This delegate formats the transmition status messages. */
    public delegate void thread_update_trans_form(string s, System.Drawing.Color c, bool p_add_leader, bool p_add_follow);
    public delegate void thread_setup_serial_event();
    public delegate void thread_setup_usb1100(bool p_return_quick);
    public delegate void thread_toggle_panel_pics_state();
    public delegate void thread_clear();
    public delegate void thread_button_calibrate();
    public delegate void thread_return_ar1100_to_correct_mode(bool p_abort);
}
