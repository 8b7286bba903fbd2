/*
 * Drives the ARCalibration form against the Tub controller. Each test body runs again in a child
 * mono process through InProgramFolder. The test shows the form, clicks Calibrate, and pumps the
 * message loop until an expected line reaches the transaction transcript. It then checks the order
 * of transcript lines and which product ID the controller is left on. The controller reads
 * AR1100_USB_MODE on each call, and after the calibrate command it reports one touch a second, so
 * the timeouts leave room for all touches plus the mode switches.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ARCalibration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The calibration utility with the Tub stand-in as its controller, which starts each test on
    /// USB in Mouse mode unless a test says otherwise.
    /// </summary>
    public class CalibrationTests : FormTestBase
    {
        /// <summary>
        /// The program looks for Tub.dll and its own version in the folder it was started from,
        /// which under dotnet test is the test host's. So each test runs again in a child process
        /// started from the program's folder, where this assembly lies beside ARCalibration.exe, with
        /// fresh settings.
        /// </summary>
        private void InProgramFolder(Action p_test, [CallerMemberName] string p_name = null)
        {
            // The folder of this assembly, which is where Tests.exe and ARCalibration.exe lie side
            // by side.
            string folder = Path.GetDirectoryName(new Uri(typeof(CalibrationTests).Assembly.CodeBase).LocalPath);
            // Only the child, started as Tests.exe from that folder, has this folder as its
            // startup path, so there the body runs directly instead of spawning again.
            if (Application.StartupPath == folder)
            {
                p_test();
                return;
            }
            // CallerMemberName supplies the calling test's name, which the child's Main looks up
            // with GetMethod, so the test method must stay public.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Path.Combine(folder, "Tests.exe"), p_name));
            start.UseShellExecute = false;
            // The child prints the failing exception to standard output, which becomes the message
            // of the exit-code assertion.
            start.RedirectStandardOutput = true;
            // Mono keeps user settings under these folders: this test's own, so runs do not leak.
            start.EnvironmentVariables["XDG_DATA_HOME"] = Environment.CurrentDirectory;
            // Both point to this parent test's own fresh folder; the child changes its working
            // folder again in its own constructor, so settings and preference files stay apart.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Environment.CurrentDirectory;
            // Starts the controller in Mouse mode whatever this process's environment holds; a
            // test may still override it inside the child before showing the form.
            start.EnvironmentVariables["AR1100_USB_MODE"] = "Mouse";
            using (Process child = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe buffer from blocking the
                // child while the parent waits.
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                // A nonzero exit code from the child's Main means the body threw.
                Assert.True(child.ExitCode == 0, output);
            }
        }

        /// <summary>
        /// The child process's entry: runs the test named in p_args[0].
        /// </summary>
        public static int Main(string[] p_args)
        {
            CalibrationTests tests = new CalibrationTests();
            try
            {
                // Invoke wraps whatever the test throws in TargetInvocationException, so an
                // assertion failure lands in the catch and yields exit code 1.
                typeof(CalibrationTests).GetMethod(p_args[0]).Invoke(tests, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 1;
            }
            finally
            {
                // Closes the forms shown by the test, as the base class does after an in-process
                // test.
                tests.Dispose();
            }
        }

        private Form1 Start()
        {
            return Show(new Form1());
        }

        private static string Transcript(Form1 p_form)
        {
            return Find<RichTextBox>(p_form, "richTextBox_Transactions").Text;
        }

        /// <summary>
        /// Polls the transcript while pumping messages, so replies and device-change messages
        /// posted to the UI thread are delivered during the wait.
        /// </summary>
        private static bool WaitFor(Form1 p_form, string p_text, int p_seconds)
        {
            return PumpUntil(() => Transcript(p_form).Contains(p_text), p_seconds);
        }

        private static void AssertInOrder(string p_transcript, params string[] p_lines)
        {
            // Each search starts just past the previous match, so the lines must appear in the
            // given order without overlapping. For example, in "A B A" the lines "B", "A" match at
            // 2 and then at 4.
            int at = 0;
            foreach (string line in p_lines)
            {
                int found = p_transcript.IndexOf(line, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "Missing, or out of order: " + line + "\n" + p_transcript);
                at = found + line.Length;
            }
        }

        private static bool PanelIsFullScreen(Form1 p_form)
        {
            // Full screen here means the picture panel is shown and the form has lost its border.
            return Find<Panel>(p_form, "panel_Pics").Visible && p_form.FormBorderStyle == FormBorderStyle.None;
        }
        private static Form1 CalibrateFrom(Form1 p_form)
        {
            // PerformClick runs the click handler and returns; anything done later through posted
            // messages needs PumpUntil.
            Find<Button>(p_form, "button_calibrate").PerformClick();
            return p_form;
        }

        [Fact]
        public void StartListsThePreferenceFile()
        {
            InProgramFolder(() =>
            {
                WritePreferences("Inset : 20", "NumWires : 8", "EndMode : Digitizer", "NumCalPoints : 25", "UserSelectCalPoints : True");

                Form1 form = Start();

                // The parameter lines are column-aligned, so the expected strings carry the exact
                // padding.
                AssertInOrder(Transcript(form), "Welcome to the Microchip AR1100 Calibration Utility version 1.0.0.0",
                    "Preference file read correctly.", "The following parameters will be used for calibration:",
                    "Cal Inset:               20", "Num Cal Points:          25", "Num Wires:               8",
                    "Ending Mode:             DIGITIZER", "Enable Num Cal points:   True");
                // The points group is enabled because the file sets UserSelectCalPoints to True.
                Assert.True(Find<GroupBox>(form, "groupBox_Cal_Points").Enabled);
                Assert.True(Find<RadioButton>(form, "radioButton_points_25").Checked);
            });
        }

        [Fact]
        public void PointsStayFixedUnlessTheUserMayChooseAndBadInsetIsReported()
        {
            InProgramFolder(() =>
            {
                // Both Inset lines are parsed and both rejected, so each must be reported
                // separately.
                WritePreferences("Inset : abc", "Inset : 50", "UserSelectCalPoints : False");

                Form1 form = Start();

                Assert.Contains("Error reading Inset value from preference file.\nValue of abc out of range", Transcript(form));
                Assert.Contains("Error reading Inset value from preference file.\nValue of 50 out of range", Transcript(form));
                Assert.DoesNotContain("Preference file read correctly.", Transcript(form));
                Assert.Contains("Cal Inset:               64", Transcript(form));
                // With UserSelectCalPoints False the points group stays disabled.
                Assert.False(Find<GroupBox>(form, "groupBox_Cal_Points").Enabled);
            });
        }

        [Fact]
        public void ChosenPointsAreSavedForTheNextStart()
        {
            InProgramFolder(() =>
            {
                WritePreferences("UserSelectCalPoints : True");
                Form1 first = Start();
                Find<RadioButton>(first, "radioButton_points_9").Checked = true;
                first.Close();
                // Deleting the file leaves only the settings that closing the first form saved as
                // the source of the point count.
                File.Delete("AR1100CalPreferences.txt");
                // Forget what this process holds, so the next start reads what closing saved.
                Type settings = typeof(Form1).Assembly.GetType("ARCalibration.Properties.Settings");
                ((ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null)).Reload();

                Form1 second = Start();

                // The message differs from the editor's "default values displayed" wording.
                Assert.Contains("No preference file found.", Transcript(second));
                Assert.Contains("Num Cal Points:          9", Transcript(second));
                Assert.True(Find<RadioButton>(second, "radioButton_points_9").Checked);
            });
        }

        [Fact]
        public void CalibrateWithDefaultPreferences()
        {
            InProgramFolder(() =>
            {
                Form1 form = CalibrateFrom(Start());

                // Reaching full screen takes the Mouse-to-HID switch, whose removal and arrival
                // messages are posted to the form and only delivered while pumping.
                Assert.True(PumpUntil(() => PanelIsFullScreen(form), 30), Transcript(form));
                Assert.True(WaitFor(form, "Calibration completed.", 40), Transcript(form));

                AssertInOrder(Transcript(form), "Found AR1100 in Mouse mode.", "Waiting for AR1100 to re-enumerate . . .",
                    "USB AR1100 Detected.  Enumerating", "Found AR1100 in HID mode.", "AR1100 - FW Ver: 1.0.0.0",
                    "Number of sensor wires correctly set to 5", "WriteRegister cmd sent to CalibrationInset with a value of 71",
                    "Register offset 0E read.", "Calibration Mode Successfully Entered.", "Calibration touch 1 received.",
                    "Calibration touch 4 received.", "Cal values written to EEPROM", "Ar1100 returned to Mouse mode.",
                    "Calibration completed.");
                // The Tub controller sends four touches for any mode byte other than 0x02 or 0x03,
                // and the test expects exactly four.
                Assert.DoesNotContain("Calibration touch 5 received.", Transcript(form));
                Assert.False(Find<Panel>(form, "panel_Pics").Visible);
                // Once calibration ends, the controller must answer under the Mouse product ID
                // again.
                Assert.True(Tub.Device.Check_For_USB_Device(Form1.OUR_USB_VENDORID, 0x0C02));
            });
        }

        [Fact]
        public void CalibrateNinePointsEndingInDigitizerMode()
        {
            InProgramFolder(() =>
            {
                WritePreferences("NumCalPoints : 9", "EndMode : Digitizer");
                Form1 form = CalibrateFrom(Start());

                // Nine touches at one a second plus the mode switches fit within fifty seconds.
                Assert.True(WaitFor(form, "Calibration completed.", 50), Transcript(form));

                AssertInOrder(Transcript(form), "Calibration touch 9 received.", "Cal values written to EEPROM",
                    "Ar1100 returned to Digitizer mode.", "Calibration completed.");
                Assert.DoesNotContain("Calibration touch 10 received.", Transcript(form));
                // 0x0C03 is the Digitizer product ID, the ending mode chosen in the preferences.
                Assert.True(Tub.Device.Check_For_USB_Device(Form1.OUR_USB_VENDORID, 0x0C03));
            });
        }

        [Fact]
        public void WrongNumberOfWiresAbortsBeforeCalibrationMode()
        {
            InProgramFolder(() =>
            {
                WritePreferences("NumWires : 8");
                Form1 form = CalibrateFrom(Start());

                // The controller's status register reports five wires, which conflicts with the
                // eight in the preferences.
                Assert.True(WaitFor(form, "Calibration successfully aborted.", 30), Transcript(form));

                AssertInOrder(Transcript(form), "Error F-106, Desired number of sensor wires: 8, AR1100 expecting: 5",
                    "Calibration aborted.", "Ar1100 returned to Mouse mode.", "Calibration successfully aborted.");
                // The abort happens before the calibrate command, so no touch thread is started.
                Assert.DoesNotContain("Enter Calibration Mode cmd sent", Transcript(form));
                Assert.False(Find<Panel>(form, "panel_Pics").Visible);
            });
        }

        [Fact]
        public void EscAbortsCalibration()
        {
            InProgramFolder(() =>
            {
                Form1 form = CalibrateFrom(Start());
                Assert.True(WaitFor(form, "Calibration touch 1 received.", 30), Transcript(form));

                // The key handler is called directly, without going through the form's key events.
                form.Form1_KeyUp(form, new KeyEventArgs(Keys.Escape));
                Assert.True(WaitFor(form, "Calibration successfully aborted.", 20), Transcript(form));
                AssertInOrder(Transcript(form), "Calibration touch 1 received.", "Calibration mode successfully exited.",
                    "Ar1100 returned to Mouse mode.", "Calibration successfully aborted.");

                // A second Esc after the abort changes nothing, and no further touch is counted.
                form.Form1_KeyUp(form, new KeyEventArgs(Keys.Escape));
                // Pumps for two seconds to let any second touch arrive; the Tub touch thread sends
                // one each second unless a new run, a mode switch or enabling touch has stopped
                // it.
                PumpUntil(() => false, 2);
                Assert.False(Find<Panel>(form, "panel_Pics").Visible);
                Assert.Equal(FormBorderStyle.FixedDialog, form.FormBorderStyle);
                Assert.DoesNotContain("Calibration touch 2 received.", Transcript(form));
                // Exactly one exit line confirms that the second Esc sent no further exit command.
                Assert.Single(Transcript(form).Split('\n'), line => line.Contains("Calibration mode successfully exited."));
            });
        }

        [Fact]
        public void WithoutUsbControllerFallsBackToSerialPorts()
        {
            InProgramFolder(() =>
            {
                // Set inside the child, so the controller's next call unplugs it and USB detection
                // fails.
                Environment.SetEnvironmentVariable("AR1100_USB_MODE", "none");
                Form1 form = CalibrateFrom(Start());

                // Read right after the click with no pumping, so the serial search and its failure
                // message must be written within the click handler.
                string transcript = Transcript(form);
                Assert.Contains("Looping through existing Comm ports looking for AR1100 . . .", transcript);
                // One line per port the machine lists; with no ports, only the final error line is
                // checked.
                foreach (string port in SerialPort.GetPortNames())
                {
                    Assert.Contains("Did not find AR1100 on Comm port " + port + ".", transcript);
                }
                // TrimEnd drops any trailing newline so the error line counts as the transcript's
                // last text.
                Assert.EndsWith("Error - AR1100 not attached.  Check your connections.", transcript.TrimEnd());
                Assert.DoesNotContain("Waiting for AR1100 to re-enumerate", transcript);
            });
        }
    }
}
