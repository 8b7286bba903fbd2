/*
 * Loads, edits and saves calibration preferences kept in a plain text file of "Key : value" lines.
 * On load the form first sets default control states and then reads the file. Any key the file
 * gives overrides its default, and any key it omits keeps it. Save rebuilds the whole file from
 * the current controls, and reading it back splits each line into a key and a value. A status
 * label reports the outcome of each read or save.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace AR1100_Cal_Setup
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// A relative name, so the file is created and looked for in the process's current working
        /// directory, which need not be the executable's folder.
        /// </summary>
        const string m_file_name = "AR1100CalPreferences.txt";
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These are the control states used when no file exists or when the file omits a key. The
        /// value 13 lies inside the spin box's 1 to 24 range; assigning a value outside that range
        /// throws.
        /// </summary>
        private void set_defaults()
        {
            radioButton_Points_4_Interpreted.Checked = true;
            radioButton_Mouse.Checked = true;
            radioButton_5.Checked = true;
            checkBox_Cal_Points.Checked = false;
            numericUpDown_Inset.Value = 13;
        }
        private void button_Save_Click(object sender, EventArgs e)
        {
            try
            {
                // CreateText replaces any existing file, so every save writes all five keys from
                // scratch. Each line has the form Key : value, for example "Inset : 13", which the
                // parser splits back into Inset and 13.
                using (StreamWriter out_file = File.CreateText(m_file_name))
                {

                     out_file.WriteLine("Inset : {0}", (int)numericUpDown_Inset.Value);
                     // Each setting starts from a fallback value that an if chain may replace. If
                     // no button in a group is checked, the fallback is written: 4 wires, Mouse,
                     // or 4 points.
                     string value = "4";
                     if (radioButton_8.Checked)
                     {
                         value = "8";
                     }
                     else if (radioButton_5.Checked)
                     {
                         value = "5";
                     }
                     out_file.WriteLine("NumWires : {0}", value);
                     value = "Mouse";
                     if (radioButton_Digitizer.Checked)
                     {
                         value = "Digitizer";
                     }
                     else if (radioButton_HID.Checked)
                     {
                         value = "HID";
                     }
                     else if (radioButton_Starting.Checked)
                     {
                         value = "Starting";
                     }

                     out_file.WriteLine("EndMode : {0}", value);

                     value = "4";
                     if (radioButton_points_25.Checked)
                     {
                         value = "25";
                     }
                     else if (radioButton_points_9.Checked)
                     {
                         value = "9";
                     }
                     else if (radioButton_Points_4_Interpreted.Checked)
                     {
                         value = "4";
                     }
                     out_file.WriteLine("NumCalPoints : {0}", value);

                     // Written as True or False, the exact spellings the parser compares against,
                     // case-sensitively.
                     value = "False";
                     if (checkBox_Cal_Points.Checked)
                     {
                         value = "True";
                     }
                     out_file.WriteLine("UserSelectCalPoints : {0}", value);

                     out_file.Flush();
                     out_file.Close();
                }
                 label_Status.Text = "Preference file successfully created.";

            }
            catch (Exception ex)
            {
                // Any exception from creating or writing the file lands here. The message includes
                // the full exception text, and the status label keeps its previous text.
                string msg = string.Format("Error '{0}' trying to open file '{1}'.", ex, m_file_name);
                MessageBox.Show(msg);
            }
        }

        private void Parse_Pref_File()
        {
            if (File.Exists(m_file_name))
            {
                // Colon, space, comma and tab all separate tokens. RemoveEmptyEntries drops the
                // empty pieces between adjacent separators, so "Inset : 13" and "Inset,13" both
                // give ["Inset", "13"].
                String delString = ": ,\t";
                char[] delimiters = delString.ToCharArray();

                using (StreamReader sr = File.OpenText(m_file_name))
                {
                    String[] split_str;
                    // Only an invalid Inset sets this flag, so the later success message does not
                    // overwrite the error already shown. The remaining lines are still parsed.
                    bool error_flag = false;

                    while (sr.Peek() >= 0)
                    {
                        string text_line = sr.ReadLine();
                        if (text_line != "")
                        {
                            split_str = text_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            // A line with only a key, or only whitespace, gives fewer than two
                            // tokens and is skipped. Keys are compared case-sensitively, unknown
                            // keys are ignored, and tokens after the second are never read.
                            if (split_str.Length > 1)
                            {
                                int inset;
                                if (split_str[0] == "Inset")
                                {
                                    // Same 1 to 24 range as the spin box, since assigning a Value
                                    // outside its Minimum and Maximum throws. An out-of-range value,
                                    // or one that is not a whole number, leaves the default in place.
                                    if (int.TryParse(split_str[1], out inset) && (inset > 0) && (inset<25))
                                    {
                                        numericUpDown_Inset.Value = inset;
                                    }
                                    else
                                    {
                                        string msg = string.Format("Error reading Inset value from preference file.\nValue of {0} out of range", split_str[1]);
                                        label_Status.Text = msg;
                                        error_flag = true;
                                    }
                                }
                                else if (split_str[0] == "NumWires")
                                {
                                    // Any value other than 8 or 5 selects 4 wires; it does not
                                    // keep the default.
                                    if (split_str[1] == "8")
                                    {
                                        radioButton_8.Checked = true;
                                    }
                                    else if (split_str[1] == "5")
                                    {
                                        radioButton_5.Checked = true;
                                    }
                                    else
                                    {
                                        radioButton_4.Checked = true;
                                    }
                                }
                                else if (split_str[0] == "EndMode")
                                {
                                    // Unrecognized end modes fall back to Mouse. HID checks a
                                    // button that the designer keeps hidden.
                                    if (split_str[1] == "Digitizer")
                                    {
                                        radioButton_Digitizer.Checked = true;
                                    }
                                    else if (split_str[1] == "Starting")
                                    {
                                        radioButton_Starting.Checked = true;
                                    }
                                    else if (split_str[1] == "HID")
                                    {
                                        radioButton_HID.Checked = true;
                                    }
                                    else
                                    {
                                        radioButton_Mouse.Checked = true;
                                    }
                                }
                                else if (split_str[0] == "NumCalPoints")
                                {
                                    // The values 25 and 9 select their own buttons. The value 4F,
                                    // the 4 that Save writes, and any unrecognized value all
                                    // select the same 4-point button.
                                    if (split_str[1] == "25")
                                    {
                                        radioButton_points_25.Checked = true;
                                    }
                                    else if (split_str[1] == "9")
                                    {
                                        radioButton_points_9.Checked = true;
                                    }
                                    else if (split_str[1] == "4F")
                                    {
                                        radioButton_Points_4_Interpreted.Checked = true;
                                    }
                                    else
                                    {
                                        radioButton_Points_4_Interpreted.Checked = true;
                                    }
                                }
                                else if (split_str[0] == "UserSelectCalPoints")
                                {
                                    // Only the exact text True enables the checkbox; anything
                                    // else, including lowercase true, clears it.
                                    if (split_str[1] == "True")
                                    {
                                        checkBox_Cal_Points.Checked = true;
                                    }
                                    else
                                    {
                                        checkBox_Cal_Points.Checked = false;
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                    if (!error_flag)
                    {
                        label_Status.Text = "Preference file read correctly.";
                    }
                }
            }
            else
            {
                // The controls keep the values set_defaults assigned.
                label_Status.Text = "No preference file found, default values displayed.";
            }
        }

        /// <summary>
        /// Runs before the form is shown. Calling Parse_Pref_File first would let set_defaults
        /// overwrite the values read from the file.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            set_defaults();
            Parse_Pref_File();
        }
    }
}
