/*
 * Tests for the AR1100_Cal_Setup preference editor, run in this process. Each test gets a fresh
 * working folder from FormTestBase and may write AR1100CalPreferences.txt there as "Name : value"
 * lines. It then shows the form and reads the form's controls by their designer names, or clicks
 * Save and reads back the file.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class CalSetupTests : FormTestBase
    {
        /// <summary>
        /// Show records the form, so Dispose closes it after the test.
        /// </summary>
        private AR1100_Cal_Setup.Form1 Start()
        {
            return Show(new AR1100_Cal_Setup.Form1());
        }

        [Fact]
        public void StartWithoutFileShowsDefaults()
        {
            AR1100_Cal_Setup.Form1 form = Start();

            Assert.Equal("No preference file found, default values displayed.", Find<Label>(form, "label_Status").Text);
            // With no file, the inset control holds 13; the failing-inset theory below expects
            // this same value to survive a bad file.
            Assert.Equal(13, Find<NumericUpDown>(form, "numericUpDown_Inset").Value);
            Assert.True(Find<RadioButton>(form, "radioButton_5").Checked);
            Assert.True(Find<RadioButton>(form, "radioButton_Mouse").Checked);
            Assert.True(Find<RadioButton>(form, "radioButton_Points_4_Interpreted").Checked);
            Assert.False(Find<CheckBox>(form, "checkBox_Cal_Points").Checked);
        }

        [Fact]
        public void StartWithFileShowsItsValues()
        {
            // Five lines in the same "Name : value" format that Save writes, so this test and the
            // save test cover both directions of one format.
            WritePreferences("Inset : 20", "NumWires : 8", "EndMode : Digitizer", "NumCalPoints : 25", "UserSelectCalPoints : True");

            AR1100_Cal_Setup.Form1 form = Start();

            Assert.Equal("Preference file read correctly.", Find<Label>(form, "label_Status").Text);
            Assert.Equal(20, Find<NumericUpDown>(form, "numericUpDown_Inset").Value);
            Assert.True(Find<RadioButton>(form, "radioButton_8").Checked);
            Assert.True(Find<RadioButton>(form, "radioButton_Digitizer").Checked);
            Assert.True(Find<RadioButton>(form, "radioButton_points_25").Checked);
            Assert.True(Find<CheckBox>(form, "checkBox_Cal_Points").Checked);
        }

        /// <summary>
        /// A value above the range and a non-number both produce the same "out of range" message,
        /// with the raw text quoted back.
        /// </summary>
        [Theory]
        [InlineData("30")]
        [InlineData("abc")]
        public void InsetOutOfRangeIsReportedAndDefaultKept(string p_inset)
        {
            WritePreferences("Inset : " + p_inset, "NumWires : 4");

            AR1100_Cal_Setup.Form1 form = Start();

            Assert.Equal("Error reading Inset value from preference file.\nValue of " + p_inset + " out of range", Find<Label>(form, "label_Status").Text);
            Assert.Equal(13, Find<NumericUpDown>(form, "numericUpDown_Inset").Value);
            // A bad Inset line does not stop the NumWires line after it from being applied.
            Assert.True(Find<RadioButton>(form, "radioButton_4").Checked);
        }

        [Fact]
        public void SaveWritesTheFiveSettings()
        {
            AR1100_Cal_Setup.Form1 form = Start();
            // Checking a radio button clears its siblings in the same container, so the earlier
            // defaults need no unchecking.
            Find<NumericUpDown>(form, "numericUpDown_Inset").Value = 7;
            Find<RadioButton>(form, "radioButton_8").Checked = true;
            Find<RadioButton>(form, "radioButton_Starting").Checked = true;
            Find<RadioButton>(form, "radioButton_points_9").Checked = true;
            Find<CheckBox>(form, "checkBox_Cal_Points").Checked = true;

            Find<Button>(form, "button_Save").PerformClick();

            Assert.Equal("Preference file successfully created.", Find<Label>(form, "label_Status").Text);
            // Save writes exactly five lines in this fixed order, so a new setting or a reordering
            // would fail this comparison.
            Assert.Equal(new[] { "Inset : 7", "NumWires : 8", "EndMode : Starting", "NumCalPoints : 9", "UserSelectCalPoints : True" },
                File.ReadAllLines("AR1100CalPreferences.txt"));
        }
    }
}
