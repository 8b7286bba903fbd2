namespace AR1100_Cal_Setup
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.radioButton_HID = new System.Windows.Forms.RadioButton();
            this.radioButton_Digitizer = new System.Windows.Forms.RadioButton();
            this.radioButton_Starting = new System.Windows.Forms.RadioButton();
            this.radioButton_Mouse = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButton_5 = new System.Windows.Forms.RadioButton();
            this.radioButton_4 = new System.Windows.Forms.RadioButton();
            this.radioButton_8 = new System.Windows.Forms.RadioButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.numericUpDown_Inset = new System.Windows.Forms.NumericUpDown();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBox_Cal_Points = new System.Windows.Forms.CheckBox();
            this.radioButton_Points_4_Interpreted = new System.Windows.Forms.RadioButton();
            this.radioButton_points_25 = new System.Windows.Forms.RadioButton();
            this.radioButton_points_9 = new System.Windows.Forms.RadioButton();
            this.button_Save = new System.Windows.Forms.Button();
            this.label_Status = new System.Windows.Forms.Label();
            this.groupBox5.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Inset)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.radioButton_Digitizer);
            this.groupBox5.Controls.Add(this.radioButton_Starting);
            this.groupBox5.Controls.Add(this.radioButton_Mouse);
            this.groupBox5.Location = new System.Drawing.Point(12, 232);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(259, 48);
            this.groupBox5.TabIndex = 14;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Ending USB Mode";
            // 
            // radioButton_HID
            // 
            this.radioButton_HID.AutoSize = true;
            this.radioButton_HID.Location = new System.Drawing.Point(27, 302);
            this.radioButton_HID.Name = "radioButton_HID";
            this.radioButton_HID.Size = new System.Drawing.Size(44, 17);
            this.radioButton_HID.TabIndex = 3;
            this.radioButton_HID.Text = "HID";
            this.radioButton_HID.UseVisualStyleBackColor = true;
            this.radioButton_HID.Visible = false;
            // 
            // radioButton_Digitizer
            // 
            this.radioButton_Digitizer.AutoSize = true;
            this.radioButton_Digitizer.Location = new System.Drawing.Point(171, 18);
            this.radioButton_Digitizer.Name = "radioButton_Digitizer";
            this.radioButton_Digitizer.Size = new System.Drawing.Size(62, 17);
            this.radioButton_Digitizer.TabIndex = 2;
            this.radioButton_Digitizer.Text = "Digitizer";
            this.radioButton_Digitizer.UseVisualStyleBackColor = true;
            // 
            // radioButton_Starting
            // 
            this.radioButton_Starting.AutoSize = true;
            this.radioButton_Starting.Checked = true;
            this.radioButton_Starting.Location = new System.Drawing.Point(25, 18);
            this.radioButton_Starting.Name = "radioButton_Starting";
            this.radioButton_Starting.Size = new System.Drawing.Size(61, 17);
            this.radioButton_Starting.TabIndex = 0;
            this.radioButton_Starting.TabStop = true;
            this.radioButton_Starting.Text = "Starting";
            this.radioButton_Starting.UseVisualStyleBackColor = true;
            // 
            // radioButton_Mouse
            // 
            this.radioButton_Mouse.AutoSize = true;
            this.radioButton_Mouse.Location = new System.Drawing.Point(100, 18);
            this.radioButton_Mouse.Name = "radioButton_Mouse";
            this.radioButton_Mouse.Size = new System.Drawing.Size(57, 17);
            this.radioButton_Mouse.TabIndex = 1;
            this.radioButton_Mouse.Text = "Mouse";
            this.radioButton_Mouse.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radioButton_5);
            this.groupBox4.Controls.Add(this.radioButton_4);
            this.groupBox4.Controls.Add(this.radioButton_8);
            this.groupBox4.Location = new System.Drawing.Point(12, 71);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(129, 48);
            this.groupBox4.TabIndex = 12;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Num Wires";
            // 
            // radioButton_5
            // 
            this.radioButton_5.AutoSize = true;
            this.radioButton_5.Location = new System.Drawing.Point(50, 18);
            this.radioButton_5.Name = "radioButton_5";
            this.radioButton_5.Size = new System.Drawing.Size(31, 17);
            this.radioButton_5.TabIndex = 2;
            this.radioButton_5.TabStop = true;
            this.radioButton_5.Text = "5";
            this.radioButton_5.UseVisualStyleBackColor = true;
            // 
            // radioButton_4
            // 
            this.radioButton_4.AutoSize = true;
            this.radioButton_4.Location = new System.Drawing.Point(15, 18);
            this.radioButton_4.Name = "radioButton_4";
            this.radioButton_4.Size = new System.Drawing.Size(31, 17);
            this.radioButton_4.TabIndex = 0;
            this.radioButton_4.TabStop = true;
            this.radioButton_4.Text = "4";
            this.radioButton_4.UseVisualStyleBackColor = true;
            // 
            // radioButton_8
            // 
            this.radioButton_8.AutoSize = true;
            this.radioButton_8.Location = new System.Drawing.Point(85, 18);
            this.radioButton_8.Name = "radioButton_8";
            this.radioButton_8.Size = new System.Drawing.Size(31, 17);
            this.radioButton_8.TabIndex = 1;
            this.radioButton_8.TabStop = true;
            this.radioButton_8.Text = "8";
            this.radioButton_8.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(207, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 38);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.numericUpDown_Inset);
            this.groupBox3.Location = new System.Drawing.Point(147, 71);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(124, 48);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Calibration Inset (%)";
            // 
            // numericUpDown_Inset
            // 
            this.numericUpDown_Inset.Location = new System.Drawing.Point(27, 19);
            this.numericUpDown_Inset.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.numericUpDown_Inset.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_Inset.Name = "numericUpDown_Inset";
            this.numericUpDown_Inset.Size = new System.Drawing.Size(49, 20);
            this.numericUpDown_Inset.TabIndex = 0;
            this.numericUpDown_Inset.Value = new decimal(new int[] {
            13,
            0,
            0,
            0});
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBox_Cal_Points);
            this.groupBox2.Controls.Add(this.radioButton_Points_4_Interpreted);
            this.groupBox2.Controls.Add(this.radioButton_points_25);
            this.groupBox2.Controls.Add(this.radioButton_points_9);
            this.groupBox2.Location = new System.Drawing.Point(12, 135);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(259, 82);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Num Calibration Points";
            // 
            // checkBox_Cal_Points
            // 
            this.checkBox_Cal_Points.AutoSize = true;
            this.checkBox_Cal_Points.Location = new System.Drawing.Point(32, 57);
            this.checkBox_Cal_Points.Name = "checkBox_Cal_Points";
            this.checkBox_Cal_Points.Size = new System.Drawing.Size(131, 17);
            this.checkBox_Cal_Points.TabIndex = 17;
            this.checkBox_Cal_Points.Text = "Allow User To Choose";
            this.checkBox_Cal_Points.UseVisualStyleBackColor = true;
            // 
            // radioButton_Points_4_Interpreted
            // 
            this.radioButton_Points_4_Interpreted.AutoSize = true;
            this.radioButton_Points_4_Interpreted.Location = new System.Drawing.Point(52, 27);
            this.radioButton_Points_4_Interpreted.Name = "radioButton_Points_4_Interpreted";
            this.radioButton_Points_4_Interpreted.Size = new System.Drawing.Size(31, 17);
            this.radioButton_Points_4_Interpreted.TabIndex = 3;
            this.radioButton_Points_4_Interpreted.TabStop = true;
            this.radioButton_Points_4_Interpreted.Text = "4";
            this.radioButton_Points_4_Interpreted.UseVisualStyleBackColor = true;
            // 
            // radioButton_points_25
            // 
            this.radioButton_points_25.AutoSize = true;
            this.radioButton_points_25.Location = new System.Drawing.Point(170, 27);
            this.radioButton_points_25.Name = "radioButton_points_25";
            this.radioButton_points_25.Size = new System.Drawing.Size(37, 17);
            this.radioButton_points_25.TabIndex = 2;
            this.radioButton_points_25.TabStop = true;
            this.radioButton_points_25.Text = "25";
            this.radioButton_points_25.UseVisualStyleBackColor = true;
            // 
            // radioButton_points_9
            // 
            this.radioButton_points_9.AutoSize = true;
            this.radioButton_points_9.Location = new System.Drawing.Point(111, 27);
            this.radioButton_points_9.Name = "radioButton_points_9";
            this.radioButton_points_9.Size = new System.Drawing.Size(31, 17);
            this.radioButton_points_9.TabIndex = 1;
            this.radioButton_points_9.TabStop = true;
            this.radioButton_points_9.Text = "9";
            this.radioButton_points_9.UseVisualStyleBackColor = true;
            // 
            // button_Save
            // 
            this.button_Save.Location = new System.Drawing.Point(104, 302);
            this.button_Save.Name = "button_Save";
            this.button_Save.Size = new System.Drawing.Size(75, 23);
            this.button_Save.TabIndex = 16;
            this.button_Save.Text = "Save";
            this.button_Save.UseVisualStyleBackColor = true;
            this.button_Save.Click += new System.EventHandler(this.button_Save_Click);
            // 
            // label_Status
            // 
            this.label_Status.Location = new System.Drawing.Point(21, 10);
            this.label_Status.Name = "label_Status";
            this.label_Status.Size = new System.Drawing.Size(141, 47);
            this.label_Status.TabIndex = 17;
            this.label_Status.Text = "label1";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(282, 340);
            this.Controls.Add(this.radioButton_HID);
            this.Controls.Add(this.label_Status);
            this.Controls.Add(this.button_Save);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.Text = "AR1100 Calibration Preferences";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Inset)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.RadioButton radioButton_HID;
        private System.Windows.Forms.RadioButton radioButton_Digitizer;
        private System.Windows.Forms.RadioButton radioButton_Starting;
        private System.Windows.Forms.RadioButton radioButton_Mouse;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButton_4;
        private System.Windows.Forms.RadioButton radioButton_8;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.NumericUpDown numericUpDown_Inset;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButton_Points_4_Interpreted;
        private System.Windows.Forms.RadioButton radioButton_points_25;
        private System.Windows.Forms.RadioButton radioButton_points_9;
        private System.Windows.Forms.Button button_Save;
        private System.Windows.Forms.CheckBox checkBox_Cal_Points;
        private System.Windows.Forms.Label label_Status;
        private System.Windows.Forms.RadioButton radioButton_5;
    }
}
