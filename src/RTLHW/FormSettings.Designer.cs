namespace ExtIO_RTLSDR_u8.RTLHW
{
	partial class FormSettings
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label lblDevice;
		private System.Windows.Forms.ComboBox cbxDevice;
		private System.Windows.Forms.ComboBox cbxDirect;
		private System.Windows.Forms.Label lblDirect;
		private System.Windows.Forms.ComboBox cbxRate;
		private System.Windows.Forms.Label lblRate;
		private System.Windows.Forms.ComboBox cbxBuffer;
		private System.Windows.Forms.Label lblBuffer;
		private System.Windows.Forms.CheckBox chkTunerAGC;
		private System.Windows.Forms.CheckBox chkRTLAGC;
		private System.Windows.Forms.CheckBox chkOffset;
		private System.Windows.Forms.Label lblGain;
		private System.Windows.Forms.Label lblGainValue;
		private System.Windows.Forms.TrackBar trkGain;
		private System.Windows.Forms.Label lblCorrection;
		private System.Windows.Forms.NumericUpDown numCorrection;
		private System.Windows.Forms.Label lblCorrectionPPM;
		private System.Windows.Forms.CheckBox chkDC;
		private System.Windows.Forms.CheckBox chkLog;
		private System.Windows.Forms.CheckBox chkBiasT;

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
			this.lblDevice = new System.Windows.Forms.Label();
			this.cbxDevice = new System.Windows.Forms.ComboBox();
			this.cbxDirect = new System.Windows.Forms.ComboBox();
			this.lblDirect = new System.Windows.Forms.Label();
			this.cbxRate = new System.Windows.Forms.ComboBox();
			this.lblRate = new System.Windows.Forms.Label();
			this.cbxBuffer = new System.Windows.Forms.ComboBox();
			this.lblBuffer = new System.Windows.Forms.Label();
			this.chkTunerAGC = new System.Windows.Forms.CheckBox();
			this.chkRTLAGC = new System.Windows.Forms.CheckBox();
			this.chkOffset = new System.Windows.Forms.CheckBox();
			this.lblGain = new System.Windows.Forms.Label();
			this.lblGainValue = new System.Windows.Forms.Label();
			this.trkGain = new System.Windows.Forms.TrackBar();
			this.lblCorrection = new System.Windows.Forms.Label();
			this.numCorrection = new System.Windows.Forms.NumericUpDown();
			this.lblCorrectionPPM = new System.Windows.Forms.Label();
			this.chkDC = new System.Windows.Forms.CheckBox();
			this.chkLog = new System.Windows.Forms.CheckBox();
			this.chkBiasT = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.trkGain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numCorrection)).BeginInit();
			this.SuspendLayout();
			// 
			// lblDevice
			// 
			this.lblDevice.AutoSize = true;
			this.lblDevice.Location = new System.Drawing.Point(6, 12);
			this.lblDevice.Name = "lblDevice";
			this.lblDevice.Size = new System.Drawing.Size(44, 13);
			this.lblDevice.TabIndex = 0;
			this.lblDevice.Text = "Device:";
			// 
			// cbxDevice
			// 
			this.cbxDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDevice.FormattingEnabled = true;
			this.cbxDevice.Location = new System.Drawing.Point(11, 28);
			this.cbxDevice.Name = "cbxDevice";
			this.cbxDevice.Size = new System.Drawing.Size(156, 21);
			this.cbxDevice.TabIndex = 1;
			this.cbxDevice.SelectedIndexChanged += new System.EventHandler(this.cbxDevice_SelectedIndexChanged);
			// 
			// cbxDirect
			// 
			this.cbxDirect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDirect.FormattingEnabled = true;
			this.cbxDirect.Location = new System.Drawing.Point(11, 71);
			this.cbxDirect.Name = "cbxDirect";
			this.cbxDirect.Size = new System.Drawing.Size(156, 21);
			this.cbxDirect.TabIndex = 3;
			this.cbxDirect.SelectedIndexChanged += new System.EventHandler(this.cbxDirect_SelectedIndexChanged);
			// 
			// lblDirect
			// 
			this.lblDirect.AutoSize = true;
			this.lblDirect.Location = new System.Drawing.Point(6, 52);
			this.lblDirect.Name = "lblDirect";
			this.lblDirect.Size = new System.Drawing.Size(84, 13);
			this.lblDirect.TabIndex = 2;
			this.lblDirect.Text = "Direct Sampling:";
			// 
			// cbxRate
			// 
			this.cbxRate.FormattingEnabled = true;
			this.cbxRate.Location = new System.Drawing.Point(11, 116);
			this.cbxRate.Name = "cbxRate";
			this.cbxRate.Size = new System.Drawing.Size(156, 21);
			this.cbxRate.TabIndex = 5;
			this.cbxRate.SelectedIndexChanged += new System.EventHandler(this.cbxRate_SelectedIndexChanged);
			this.cbxRate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbxRate_KeyPress);
			this.cbxRate.Leave += new System.EventHandler(this.cbxRate_SelectedIndexChanged);
			// 
			// lblRate
			// 
			this.lblRate.AutoSize = true;
			this.lblRate.Location = new System.Drawing.Point(6, 97);
			this.lblRate.Name = "lblRate";
			this.lblRate.Size = new System.Drawing.Size(71, 13);
			this.lblRate.TabIndex = 4;
			this.lblRate.Text = "Sample Rate:";
			// 
			// cbxBuffer
			// 
			this.cbxBuffer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxBuffer.FormattingEnabled = true;
			this.cbxBuffer.Location = new System.Drawing.Point(11, 161);
			this.cbxBuffer.Name = "cbxBuffer";
			this.cbxBuffer.Size = new System.Drawing.Size(156, 21);
			this.cbxBuffer.TabIndex = 7;
			this.cbxBuffer.SelectedIndexChanged += new System.EventHandler(this.cbxBuffer_SelectedIndexChanged);
			// 
			// lblBuffer
			// 
			this.lblBuffer.AutoSize = true;
			this.lblBuffer.Location = new System.Drawing.Point(6, 142);
			this.lblBuffer.Name = "lblBuffer";
			this.lblBuffer.Size = new System.Drawing.Size(108, 13);
			this.lblBuffer.TabIndex = 6;
			this.lblBuffer.Text = "Buffer Size (samples):";
			// 
			// chkTunerAGC
			// 
			this.chkTunerAGC.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.chkTunerAGC.AutoSize = true;
			this.chkTunerAGC.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkTunerAGC.Location = new System.Drawing.Point(150, 245);
			this.chkTunerAGC.Name = "chkTunerAGC";
			this.chkTunerAGC.Size = new System.Drawing.Size(79, 17);
			this.chkTunerAGC.TabIndex = 8;
			this.chkTunerAGC.Text = "Tuner AGC";
			this.chkTunerAGC.UseVisualStyleBackColor = true;
			this.chkTunerAGC.CheckedChanged += new System.EventHandler(this.chkTunerAGC_CheckedChanged);
			// 
			// chkRTLAGC
			// 
			this.chkRTLAGC.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.chkRTLAGC.AutoSize = true;
			this.chkRTLAGC.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkRTLAGC.Location = new System.Drawing.Point(157, 264);
			this.chkRTLAGC.Name = "chkRTLAGC";
			this.chkRTLAGC.Size = new System.Drawing.Size(72, 17);
			this.chkRTLAGC.TabIndex = 9;
			this.chkRTLAGC.Text = "RTL AGC";
			this.chkRTLAGC.UseVisualStyleBackColor = true;
			this.chkRTLAGC.CheckedChanged += new System.EventHandler(this.chkRTLAGC_CheckedChanged);
			// 
			// chkOffset
			// 
			this.chkOffset.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.chkOffset.AutoSize = true;
			this.chkOffset.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkOffset.Location = new System.Drawing.Point(139, 283);
			this.chkOffset.Name = "chkOffset";
			this.chkOffset.Size = new System.Drawing.Size(90, 17);
			this.chkOffset.TabIndex = 10;
			this.chkOffset.Text = "Offset Tuning";
			this.chkOffset.UseVisualStyleBackColor = true;
			this.chkOffset.CheckedChanged += new System.EventHandler(this.chkOffset_CheckedChanged);
			// 
			// lblGain
			// 
			this.lblGain.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblGain.AutoSize = true;
			this.lblGain.Location = new System.Drawing.Point(169, 9);
			this.lblGain.Name = "lblGain";
			this.lblGain.Size = new System.Drawing.Size(60, 13);
			this.lblGain.TabIndex = 11;
			this.lblGain.Text = "Tuner Gain";
			this.lblGain.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblGainValue
			// 
			this.lblGainValue.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblGainValue.AutoSize = true;
			this.lblGainValue.Location = new System.Drawing.Point(185, 28);
			this.lblGainValue.Name = "lblGainValue";
			this.lblGainValue.Size = new System.Drawing.Size(44, 13);
			this.lblGainValue.TabIndex = 12;
			this.lblGainValue.Text = "00.0 dB";
			this.lblGainValue.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// trkGain
			// 
			this.trkGain.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.trkGain.Location = new System.Drawing.Point(184, 44);
			this.trkGain.Name = "trkGain";
			this.trkGain.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trkGain.Size = new System.Drawing.Size(45, 162);
			this.trkGain.TabIndex = 13;
			this.trkGain.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trkGain.Scroll += new System.EventHandler(this.trkGain_Scroll);
			// 
			// lblCorrection
			// 
			this.lblCorrection.AutoSize = true;
			this.lblCorrection.Location = new System.Drawing.Point(6, 264);
			this.lblCorrection.Name = "lblCorrection";
			this.lblCorrection.Size = new System.Drawing.Size(111, 13);
			this.lblCorrection.TabIndex = 14;
			this.lblCorrection.Text = "Frequency Correction:";
			// 
			// numCorrection
			// 
			this.numCorrection.Location = new System.Drawing.Point(11, 280);
			this.numCorrection.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numCorrection.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
			this.numCorrection.Name = "numCorrection";
			this.numCorrection.Size = new System.Drawing.Size(87, 20);
			this.numCorrection.TabIndex = 15;
			this.numCorrection.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numCorrection.ValueChanged += new System.EventHandler(this.numCorrection_ValueChanged);
			// 
			// lblCorrectionPPM
			// 
			this.lblCorrectionPPM.AutoSize = true;
			this.lblCorrectionPPM.Location = new System.Drawing.Point(104, 282);
			this.lblCorrectionPPM.Name = "lblCorrectionPPM";
			this.lblCorrectionPPM.Size = new System.Drawing.Size(27, 13);
			this.lblCorrectionPPM.TabIndex = 16;
			this.lblCorrectionPPM.Text = "ppm";
			// 
			// chkDC
			// 
			this.chkDC.AutoSize = true;
			this.chkDC.Location = new System.Drawing.Point(11, 189);
			this.chkDC.Name = "chkDC";
			this.chkDC.Size = new System.Drawing.Size(84, 17);
			this.chkDC.TabIndex = 17;
			this.chkDC.Text = "Remove DC";
			this.chkDC.UseVisualStyleBackColor = true;
			this.chkDC.CheckedChanged += new System.EventHandler(this.chkDC_CheckedChanged);
			// 
			// chkLog
			// 
			this.chkLog.AutoSize = true;
			this.chkLog.Location = new System.Drawing.Point(11, 235);
			this.chkLog.Name = "chkLog";
			this.chkLog.Size = new System.Drawing.Size(74, 17);
			this.chkLog.TabIndex = 18;
			this.chkLog.Text = "Show Log";
			this.chkLog.UseVisualStyleBackColor = true;
			this.chkLog.CheckedChanged += new System.EventHandler(this.chkLog_CheckedChanged);
			// 
			// chkBiasT
			// 
			this.chkBiasT.AutoSize = true;
			this.chkBiasT.Location = new System.Drawing.Point(11, 212);
			this.chkBiasT.Name = "chkBiasT";
			this.chkBiasT.Size = new System.Drawing.Size(68, 17);
			this.chkBiasT.TabIndex = 19;
			this.chkBiasT.Text = "Bias Tee";
			this.chkBiasT.UseVisualStyleBackColor = true;
			this.chkBiasT.CheckStateChanged += new System.EventHandler(this.chkBiasT_CheckStateChanged);
			// 
			// FormSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(239, 308);
			this.Controls.Add(this.chkBiasT);
			this.Controls.Add(this.chkLog);
			this.Controls.Add(this.chkDC);
			this.Controls.Add(this.lblCorrectionPPM);
			this.Controls.Add(this.numCorrection);
			this.Controls.Add(this.lblCorrection);
			this.Controls.Add(this.trkGain);
			this.Controls.Add(this.lblGainValue);
			this.Controls.Add(this.lblGain);
			this.Controls.Add(this.chkOffset);
			this.Controls.Add(this.chkRTLAGC);
			this.Controls.Add(this.chkTunerAGC);
			this.Controls.Add(this.cbxBuffer);
			this.Controls.Add(this.lblBuffer);
			this.Controls.Add(this.cbxRate);
			this.Controls.Add(this.lblRate);
			this.Controls.Add(this.cbxDirect);
			this.Controls.Add(this.lblDirect);
			this.Controls.Add(this.cbxDevice);
			this.Controls.Add(this.lblDevice);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSettings";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ExtIO_RTLSDR# by teldaro";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSettings_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.trkGain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numCorrection)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
