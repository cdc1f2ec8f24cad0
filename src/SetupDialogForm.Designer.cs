namespace ASCOM.GALDANIA
{
    partial class SetupDialogForm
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
            this.labelGain = new System.Windows.Forms.Label();
            this.trackBarGain = new System.Windows.Forms.TrackBar();
            this.labelGainNum = new System.Windows.Forms.Label();
            this.labelOffset = new System.Windows.Forms.Label();
            this.trackBarOffset = new System.Windows.Forms.TrackBar();
            this.labelOffsetNum = new System.Windows.Forms.Label();
            this.groupBoxSpeed = new System.Windows.Forms.GroupBox();
            this.radioButtonHighSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonNormalSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonSlowSpeed = new System.Windows.Forms.RadioButton();
            this.checkBoxTEC = new System.Windows.Forms.CheckBox();
            this.checkBoxClamp = new System.Windows.Forms.CheckBox();
            this.checkFocus = new System.Windows.Forms.CheckBox();
            this.checkBoxOnly = new System.Windows.Forms.CheckBox();
            this.checkShowBar = new System.Windows.Forms.CheckBox();
            this.checkLimitBIN = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).BeginInit();
            this.groupBoxSpeed.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelGain
            // 
            this.labelGain.AutoSize = true;
            this.labelGain.Location = new System.Drawing.Point(12, 18);
            this.labelGain.Name = "labelGain";
            this.labelGain.Size = new System.Drawing.Size(29, 13);
            this.labelGain.TabIndex = 0;
            this.labelGain.Text = "Gain";
            // 
            // trackBarGain
            // 
            this.trackBarGain.Location = new System.Drawing.Point(60, 12);
            this.trackBarGain.Maximum = 255;
            this.trackBarGain.Name = "trackBarGain";
            this.trackBarGain.Size = new System.Drawing.Size(210, 45);
            this.trackBarGain.TabIndex = 1;
            this.trackBarGain.TickFrequency = 16;
            this.trackBarGain.ValueChanged += new System.EventHandler(this.trackBarGain_ValueChanged);
            // 
            // labelGainNum
            // 
            this.labelGainNum.AutoSize = true;
            this.labelGainNum.Location = new System.Drawing.Point(276, 18);
            this.labelGainNum.Name = "labelGainNum";
            this.labelGainNum.Size = new System.Drawing.Size(13, 13);
            this.labelGainNum.TabIndex = 2;
            this.labelGainNum.Text = "0";
            // 
            // labelOffset
            // 
            this.labelOffset.AutoSize = true;
            this.labelOffset.Location = new System.Drawing.Point(12, 63);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(35, 13);
            this.labelOffset.TabIndex = 3;
            this.labelOffset.Text = "Offset";
            // 
            // trackBarOffset
            // 
            this.trackBarOffset.Location = new System.Drawing.Point(60, 57);
            this.trackBarOffset.Maximum = 255;
            this.trackBarOffset.Name = "trackBarOffset";
            this.trackBarOffset.Size = new System.Drawing.Size(210, 45);
            this.trackBarOffset.TabIndex = 4;
            this.trackBarOffset.TickFrequency = 16;
            this.trackBarOffset.ValueChanged += new System.EventHandler(this.trackBarOffset_ValueChanged);
            // 
            // labelOffsetNum
            // 
            this.labelOffsetNum.AutoSize = true;
            this.labelOffsetNum.Location = new System.Drawing.Point(276, 63);
            this.labelOffsetNum.Name = "labelOffsetNum";
            this.labelOffsetNum.Size = new System.Drawing.Size(13, 13);
            this.labelOffsetNum.TabIndex = 5;
            this.labelOffsetNum.Text = "0";
            // 
            // groupBoxSpeed
            // 
            this.groupBoxSpeed.Controls.Add(this.radioButtonHighSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonNormalSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonSlowSpeed);
            this.groupBoxSpeed.Location = new System.Drawing.Point(12, 105);
            this.groupBoxSpeed.Name = "groupBoxSpeed";
            this.groupBoxSpeed.Size = new System.Drawing.Size(300, 48);
            this.groupBoxSpeed.TabIndex = 6;
            this.groupBoxSpeed.TabStop = false;
            this.groupBoxSpeed.Text = "Readout speed";
            // 
            // radioButtonHighSpeed
            // 
            this.radioButtonHighSpeed.AutoSize = true;
            this.radioButtonHighSpeed.Location = new System.Drawing.Point(10, 20);
            this.radioButtonHighSpeed.Name = "radioButtonHighSpeed";
            this.radioButtonHighSpeed.Size = new System.Drawing.Size(47, 17);
            this.radioButtonHighSpeed.TabIndex = 0;
            this.radioButtonHighSpeed.Text = "High";
            // 
            // radioButtonNormalSpeed
            // 
            this.radioButtonNormalSpeed.AutoSize = true;
            this.radioButtonNormalSpeed.Location = new System.Drawing.Point(105, 20);
            this.radioButtonNormalSpeed.Name = "radioButtonNormalSpeed";
            this.radioButtonNormalSpeed.Size = new System.Drawing.Size(58, 17);
            this.radioButtonNormalSpeed.TabIndex = 1;
            this.radioButtonNormalSpeed.Text = "Normal";
            // 
            // radioButtonSlowSpeed
            // 
            this.radioButtonSlowSpeed.AutoSize = true;
            this.radioButtonSlowSpeed.Location = new System.Drawing.Point(200, 20);
            this.radioButtonSlowSpeed.Name = "radioButtonSlowSpeed";
            this.radioButtonSlowSpeed.Size = new System.Drawing.Size(48, 17);
            this.radioButtonSlowSpeed.TabIndex = 2;
            this.radioButtonSlowSpeed.Text = "Slow";
            // 
            // checkBoxTEC
            // 
            this.checkBoxTEC.AutoSize = true;
            this.checkBoxTEC.Location = new System.Drawing.Point(12, 165);
            this.checkBoxTEC.Name = "checkBoxTEC";
            this.checkBoxTEC.Size = new System.Drawing.Size(84, 17);
            this.checkBoxTEC.TabIndex = 7;
            this.checkBoxTEC.Text = "TEC protect";
            // 
            // checkBoxClamp
            // 
            this.checkBoxClamp.AutoSize = true;
            this.checkBoxClamp.Location = new System.Drawing.Point(165, 165);
            this.checkBoxClamp.Name = "checkBoxClamp";
            this.checkBoxClamp.Size = new System.Drawing.Size(55, 17);
            this.checkBoxClamp.TabIndex = 8;
            this.checkBoxClamp.Text = "Clamp";
            // 
            // checkFocus
            // 
            this.checkFocus.AutoSize = true;
            this.checkFocus.Location = new System.Drawing.Point(12, 190);
            this.checkFocus.Name = "checkFocus";
            this.checkFocus.Size = new System.Drawing.Size(82, 17);
            this.checkFocus.TabIndex = 9;
            this.checkFocus.Text = "Focus mode";
            // 
            // checkBoxOnly
            // 
            this.checkBoxOnly.AutoSize = true;
            this.checkBoxOnly.Location = new System.Drawing.Point(165, 190);
            this.checkBoxOnly.Name = "checkBoxOnly";
            this.checkBoxOnly.Size = new System.Drawing.Size(117, 17);
            this.checkBoxOnly.TabIndex = 10;
            this.checkBoxOnly.Text = "Effective area only";
            // 
            // checkShowBar
            // 
            this.checkShowBar.AutoSize = true;
            this.checkShowBar.Location = new System.Drawing.Point(12, 215);
            this.checkShowBar.Name = "checkShowBar";
            this.checkShowBar.Size = new System.Drawing.Size(114, 17);
            this.checkShowBar.TabIndex = 11;
            this.checkShowBar.Text = "Show progress bar";
            // 
            // checkLimitBIN
            // 
            this.checkLimitBIN.AutoSize = true;
            this.checkLimitBIN.Location = new System.Drawing.Point(165, 215);
            this.checkLimitBIN.Name = "checkLimitBIN";
            this.checkLimitBIN.Size = new System.Drawing.Size(124, 17);
            this.checkLimitBIN.TabIndex = 12;
            this.checkLimitBIN.Text = "Limit binning to 2x2";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 250);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 13;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(237, 245);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 14;
            this.buttonOK.Text = "OK";
            // 
            // SetupDialogForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 280);
            this.Controls.Add(this.labelGain);
            this.Controls.Add(this.trackBarGain);
            this.Controls.Add(this.labelGainNum);
            this.Controls.Add(this.labelOffset);
            this.Controls.Add(this.trackBarOffset);
            this.Controls.Add(this.labelOffsetNum);
            this.Controls.Add(this.groupBoxSpeed);
            this.Controls.Add(this.checkBoxTEC);
            this.Controls.Add(this.checkBoxClamp);
            this.Controls.Add(this.checkFocus);
            this.Controls.Add(this.checkBoxOnly);
            this.Controls.Add(this.checkShowBar);
            this.Controls.Add(this.checkLimitBIN);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GALDANIA Setup";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).EndInit();
            this.groupBoxSpeed.ResumeLayout(false);
            this.groupBoxSpeed.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelGain;
        public System.Windows.Forms.TrackBar trackBarGain;
        public System.Windows.Forms.Label labelGainNum;
        private System.Windows.Forms.Label labelOffset;
        public System.Windows.Forms.TrackBar trackBarOffset;
        public System.Windows.Forms.Label labelOffsetNum;
        private System.Windows.Forms.GroupBox groupBoxSpeed;
        public System.Windows.Forms.RadioButton radioButtonHighSpeed;
        public System.Windows.Forms.RadioButton radioButtonNormalSpeed;
        public System.Windows.Forms.RadioButton radioButtonSlowSpeed;
        public System.Windows.Forms.CheckBox checkBoxTEC;
        public System.Windows.Forms.CheckBox checkBoxClamp;
        public System.Windows.Forms.CheckBox checkFocus;
        public System.Windows.Forms.CheckBox checkBoxOnly;
        public System.Windows.Forms.CheckBox checkShowBar;
        public System.Windows.Forms.CheckBox checkLimitBIN;
        public System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonOK;
    }
}
