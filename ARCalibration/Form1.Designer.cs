namespace ARCalibration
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
            this.button_calibrate = new System.Windows.Forms.Button();
            this.groupBox_Cal_Points = new System.Windows.Forms.GroupBox();
            this.radioButton_Points_4_Interpreted = new System.Windows.Forms.RadioButton();
            this.radioButton_points_25 = new System.Windows.Forms.RadioButton();
            this.radioButton_points_9 = new System.Windows.Forms.RadioButton();
            this.richTextBox_Transactions = new System.Windows.Forms.RichTextBox();
            this.panel_Pics = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox_Cal_Points.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button_calibrate
            // 
            this.button_calibrate.Location = new System.Drawing.Point(177, 294);
            this.button_calibrate.Name = "button_calibrate";
            this.button_calibrate.Size = new System.Drawing.Size(87, 23);
            this.button_calibrate.TabIndex = 3;
            this.button_calibrate.Text = "Calibrate";
            this.button_calibrate.UseVisualStyleBackColor = true;
            this.button_calibrate.Click += new System.EventHandler(this.button_calibrate_Click);
            // 
            // groupBox_Cal_Points
            // 
            this.groupBox_Cal_Points.Controls.Add(this.radioButton_Points_4_Interpreted);
            this.groupBox_Cal_Points.Controls.Add(this.radioButton_points_25);
            this.groupBox_Cal_Points.Controls.Add(this.radioButton_points_9);
            this.groupBox_Cal_Points.Location = new System.Drawing.Point(12, 12);
            this.groupBox_Cal_Points.Name = "groupBox_Cal_Points";
            this.groupBox_Cal_Points.Size = new System.Drawing.Size(178, 48);
            this.groupBox_Cal_Points.TabIndex = 3;
            this.groupBox_Cal_Points.TabStop = false;
            this.groupBox_Cal_Points.Text = "Num Calibration Points";
            // 
            // radioButton_Points_4_Interpreted
            // 
            this.radioButton_Points_4_Interpreted.AutoSize = true;
            this.radioButton_Points_4_Interpreted.Location = new System.Drawing.Point(22, 20);
            this.radioButton_Points_4_Interpreted.Name = "radioButton_Points_4_Interpreted";
            this.radioButton_Points_4_Interpreted.Size = new System.Drawing.Size(31, 17);
            this.radioButton_Points_4_Interpreted.TabIndex = 3;
            this.radioButton_Points_4_Interpreted.TabStop = true;
            this.radioButton_Points_4_Interpreted.Text = "4";
            this.radioButton_Points_4_Interpreted.UseVisualStyleBackColor = true;
            this.radioButton_Points_4_Interpreted.CheckedChanged += new System.EventHandler(this.radioButton_Points_4_Interpreted_CheckedChanged);
            // 
            // radioButton_points_25
            // 
            this.radioButton_points_25.AutoSize = true;
            this.radioButton_points_25.Location = new System.Drawing.Point(120, 20);
            this.radioButton_points_25.Name = "radioButton_points_25";
            this.radioButton_points_25.Size = new System.Drawing.Size(37, 17);
            this.radioButton_points_25.TabIndex = 2;
            this.radioButton_points_25.TabStop = true;
            this.radioButton_points_25.Text = "25";
            this.radioButton_points_25.UseVisualStyleBackColor = true;
            this.radioButton_points_25.CheckedChanged += new System.EventHandler(this.radioButton_points_25_CheckedChanged);
            // 
            // radioButton_points_9
            // 
            this.radioButton_points_9.AutoSize = true;
            this.radioButton_points_9.Location = new System.Drawing.Point(71, 20);
            this.radioButton_points_9.Name = "radioButton_points_9";
            this.radioButton_points_9.Size = new System.Drawing.Size(31, 17);
            this.radioButton_points_9.TabIndex = 1;
            this.radioButton_points_9.TabStop = true;
            this.radioButton_points_9.Text = "9";
            this.radioButton_points_9.UseVisualStyleBackColor = true;
            this.radioButton_points_9.CheckedChanged += new System.EventHandler(this.radioButton_points_9_CheckedChanged);
            // 
            // richTextBox_Transactions
            // 
            this.richTextBox_Transactions.BackColor = System.Drawing.SystemColors.Info;
            this.richTextBox_Transactions.Location = new System.Drawing.Point(12, 70);
            this.richTextBox_Transactions.Name = "richTextBox_Transactions";
            this.richTextBox_Transactions.Size = new System.Drawing.Size(417, 209);
            this.richTextBox_Transactions.TabIndex = 6;
            this.richTextBox_Transactions.Text = "";
            this.richTextBox_Transactions.Leave += new System.EventHandler(this.richTextBox_Transactions_Leave);
            this.richTextBox_Transactions.Click += new System.EventHandler(this.richTextBox_Transactions_Click);
            // 
            // panel_Pics
            // 
            this.panel_Pics.BackColor = System.Drawing.Color.MidnightBlue;
            this.panel_Pics.Location = new System.Drawing.Point(278, 23);
            this.panel_Pics.Name = "panel_Pics";
            this.panel_Pics.Size = new System.Drawing.Size(51, 41);
            this.panel_Pics.TabIndex = 7;
            this.panel_Pics.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Pics_Paint);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(365, 19);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 38);
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 335);
            this.Controls.Add(this.panel_Pics);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.button_calibrate);
            this.Controls.Add(this.richTextBox_Transactions);
            this.Controls.Add(this.groupBox_Cal_Points);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.Text = "AR1100 Calibration Utility";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.LocationChanged += new System.EventHandler(this.Form1_LocationChanged);
            this.groupBox_Cal_Points.ResumeLayout(false);
            this.groupBox_Cal_Points.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button button_calibrate;
        private System.Windows.Forms.GroupBox groupBox_Cal_Points;
        private System.Windows.Forms.RadioButton radioButton_points_25;
        private System.Windows.Forms.RadioButton radioButton_points_9;
        private System.Windows.Forms.RichTextBox richTextBox_Transactions;
        private System.Windows.Forms.Panel panel_Pics;
        private System.Windows.Forms.RadioButton radioButton_Points_4_Interpreted;
        private System.Windows.Forms.PictureBox pictureBox1;

    }
}
