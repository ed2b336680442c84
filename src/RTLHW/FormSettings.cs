/*
 * Settings window that shows the state of ExtIO_Proxy.ViewModel in its controls and writes user
 * edits back to it. Init fills every list and control from the view model while _isInit is set, so
 * the change handlers it triggers return early instead of writing values back. After that, each
 * handler writes one setting to the view model, and several read the value back so the control
 * shows what the model kept. UpdateGain keeps the AGC box, gain slider and gain label consistent
 * with the direct-sampling choice and the gain table. A close by the user only hides the form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ExtIO_RTLSDR_u8.RTLHW
{
	/// <summary>
	/// Pairs a numeric value with its display text; combo boxes show Text through ToString, and
	/// handlers read Value from the selected item.
	/// </summary>
	public class TextValue
	{
		public string Text { get; private set; }
		public int Value { get; private set; }

		public TextValue(int value, string text)
		{
			this.Text = text;
			this.Value = value;
		}

		public override string ToString()
		{
			return this.Text;
		}

	}

	public partial class FormSettings : Form
	{
		/// <summary>
		/// Order matches DirectSamplingMode: the selected index of cbxDirect is stored as the mode,
		/// and only index 0 allows tuner gain control.
		/// </summary>
		public static string[] directS = { "Disabled", "I input", "Q input" };
		/// <summary>
		/// Twelve preset sample counts offered in cbxBuffer, powers of two from 512 to 1048576.
		/// </summary>
		public static int[] buffer_sizes = { 512, 1024, 2048, 4096, 8192, 16384, 32768, 65536, 131072, 262144, 524288, 1048576 };

		/// <summary>
		/// Gain table from the view model; each slider position is an index into it.
		/// </summary>
		private float[] _gains;
		/// <summary>
		/// True while Init fills the controls, so the change handlers skip writing to the view
		/// model.
		/// </summary>
		private bool _isInit;

		public FormSettings()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Device and buffer size are locked while streaming; the other settings stay editable.
		/// </summary>
		public void NotifyIsRunning(bool isRunning)
		{
			cbxBuffer.Enabled = !isRunning;
			cbxDevice.Enabled = !isRunning;
		}

		/// <summary>
		/// The finally block clears _isInit even if a view model read throws, so later user edits
		/// are not silently ignored.
		/// </summary>
		public void Init()
		{
			_isInit = true;
			try
			{
				cbxDirect.Items.Clear();
				cbxDirect.Items.AddRange(directS);
				cbxDirect.SelectedIndex = ExtIO_Proxy.ViewModel.DirectSamplingMode;

				chkTunerAGC.Checked = ExtIO_Proxy.ViewModel.IsTunerAGC;
				chkRTLAGC.Checked = ExtIO_Proxy.ViewModel.IsRTLAGC;
				chkOffset.Checked = ExtIO_Proxy.ViewModel.IsOffset;
				chkOffset.Enabled = ExtIO_Proxy.ViewModel.IsOffsetTuningSupported;
				numCorrection.Value = ExtIO_Proxy.ViewModel.FreqCorrection;

				cbxDevice.Items.Clear();
				{
					foreach (var device in ExtIO_Proxy.EnumDevices())
					{
						// Shown numbers start at 1, so device index 0 reads as "1: name".
						var text = string.Format("{0}: {1}", device.Index + 1, device.Name);
						cbxDevice.Items.Add(text);
					}

					// With no devices the selection is cleared rather than pointing at a missing
					// item.
					cbxDevice.SelectedIndex = cbxDevice.Items.Count > 0 ? ExtIO_Proxy.DeviceIndex : -1;
				}

				var samplet = ExtIO_Proxy.ViewModel.SampleRateValues.Select(arg => new TextValue(arg, arg.ToString())).ToArray();
				cbxRate.Items.Clear();
				cbxRate.Items.AddRange(samplet);
				cbxRate.SelectedIndex = ExtIO_Proxy.ViewModel.SampleRateIndex;
				// A rate that is not in the preset list is shown as free text.
				if (cbxRate.SelectedIndex < 0)
				{
					cbxRate.Text = ExtIO_Proxy.ViewModel.SR.ToString();
				}

				var buffert = buffer_sizes.Select(arg => new TextValue(arg, arg.ToString())).ToArray();
				cbxBuffer.Items.Clear();
				cbxBuffer.Items.AddRange(buffert);
				int bi = -1;
				{
					var val = ExtIO_Proxy.ViewModel.BufferLength;
					// Looks for the preset equal to the current buffer length; bi stays -1 when
					// none matches.
					for (int i = 0; i < buffert.Length; i++)
						if (buffert[i].Value == val)
						{
							bi = i;
							break;
						}
				}
				
				if (bi >= 0)
				{
					cbxBuffer.SelectedIndex = bi;
				}
				else
				{
					cbxBuffer.Text = ExtIO_Proxy.ViewModel.BufferLength.ToString();
				}

				_gains = ExtIO_Proxy.ViewModel.GainValues;

				// One slider step per entry in _gains; a gain that is none of them (index -1), as
				// after a switch to a device with fewer steps, puts the slider on the first step.
				trkGain.SetRange(0, _gains.Length-1);
				trkGain.Value = Math.Max(ExtIO_Proxy.ViewModel.GainIndex, 0);

				UpdateGain();
				chkDC.Checked = ExtIO_Proxy.ViewModel.IsDcRemove;

				var biasT = ExtIO_Proxy.ViewModel.IsBiasT;
				if (biasT == null)
				{
					chkBiasT.CheckState = CheckState.Indeterminate;
				}
				else
				{
					chkBiasT.CheckState = biasT.Value ? CheckState.Checked : CheckState.Unchecked;
				}

				chkLog.Checked = Logger.IsVisible;
			}
			finally
			{
				_isInit = false;
			}
		}

		/// <summary>
		/// Tuner AGC is offered only with direct sampling off (index 0), and the slider only while
		/// AGC is unchecked. The label shows -?- without a usable gain index, AGC when AGC is on,
		/// or the gain to one decimal, so 49.6 reads "49.6 dB".
		/// </summary>
		private void UpdateGain()
		{
			chkTunerAGC.Enabled = cbxDirect.SelectedIndex == 0;
			trkGain.Enabled = chkTunerAGC.Enabled && !chkTunerAGC.Checked;

			if (chkTunerAGC.Enabled)
			{
				if (_gains == null || trkGain.Value < 0 || trkGain.Value >= _gains.Length)
				{
					lblGainValue.Text = "-?-";
				}
				else
				{
					lblGainValue.Text = chkTunerAGC.Checked ? "AGC" : string.Format("{0:F1} dB", _gains[trkGain.Value]);
				}
			}
			else
			{
				lblGainValue.Text = "0.0 dB";
			}
		}

		private void trkGain_Scroll(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			// While AGC is on, the slider position is not written as a gain.
			if (!chkTunerAGC.Checked)
			{
				ExtIO_Proxy.ViewModel.GainIndex = trkGain.Value;
			}

			UpdateGain();
			Invalidate();
		}

		private void numCorrection_ValueChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			// Reading the value back makes the box show the correction the model actually holds.
			ExtIO_Proxy.ViewModel.FreqCorrection = (int)numCorrection.Value;
			numCorrection.Value = ExtIO_Proxy.ViewModel.FreqCorrection;
		}

		private void chkRTLAGC_CheckedChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			// The read-back keeps the box in step with what the model accepted; chkOffset below
			// works the same way.
			ExtIO_Proxy.ViewModel.IsRTLAGC = chkRTLAGC.Checked;
			chkRTLAGC.Checked = ExtIO_Proxy.ViewModel.IsRTLAGC;
		}

		private void chkOffset_CheckedChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			ExtIO_Proxy.ViewModel.IsOffset = chkOffset.Checked;
			chkOffset.Checked = ExtIO_Proxy.ViewModel.IsOffset;
		}

		private void chkTunerAGC_CheckedChanged(object sender, EventArgs e)
		{
			if (_isInit) 
				return;

			ExtIO_Proxy.ViewModel.IsTunerAGC = chkTunerAGC.Checked;
			UpdateGain();
		}

		/// <summary>
		/// Runs on a selection change, on leaving the box and on Enter. A preset item sets its
		/// value directly. Typed text is split into leading digits and a suffix whose first letter,
		/// K or M, multiplies by 1024 or 1048576, so "2M" gives 2097152.
		/// </summary>
		private void cbxRate_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			var val = cbxRate.SelectedItem as TextValue;
			if (val != null)
			{
				ExtIO_Proxy.ViewModel.SR = (uint)val.Value;
			}
			else
			{
				var text = (cbxRate.Text ?? string.Empty).Trim();
				int i = 0;
				for (; i < text.Length && Char.IsDigit(text[i]); i++)
				{ }

				var snumb = text.Substring(0, i);
				var scoe = text.Substring(i).Trim().ToUpperInvariant();

				uint mul = 1;
				if (scoe.Length > 0)
				{
					switch (scoe[0])
					{
						case 'K':
							mul = 1024;
							break;
						case 'M':
							mul = 1024*1024;
							break;
					}
				}

				if (snumb.Length > 0)
				{
					// A rate past the uint range is dropped, and the box goes back to the current rate.
					uint x;
					if (uint.TryParse(snumb, out x) && x <= uint.MaxValue / mul)
					{
						ExtIO_Proxy.ViewModel.SR = x * mul;
					}
				}
				else if (ExtIO_Proxy.ExtIoGetActualSrateIdx() >= 0)
				{
					cbxRate.SelectedIndex = ExtIO_Proxy.ExtIoGetActualSrateIdx();
				}
				else
				{
					cbxRate.Text = ExtIO_Proxy.ViewModel.SR.ToString(CultureInfo.InvariantCulture);
				}

			}

			// Whichever path ran, the box is resynced to the model's rate, as a preset item when
			// one matches.
			cbxRate.SelectedIndex = ExtIO_Proxy.ViewModel.SampleRateIndex;
			if (cbxRate.SelectedIndex < 0)
			{
				cbxRate.Text = ExtIO_Proxy.ViewModel.SR.ToString(CultureInfo.InvariantCulture);
			}
		}

		private void cbxBuffer_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			// Typed text or no selection changes nothing.
			var vat = cbxBuffer.SelectedItem as TextValue;
			if (vat == null)
				return;

			var val = vat.Value;
			ExtIO_Proxy.ViewModel.BufferLength = (uint) val;

			// The model may keep a different length, so the box is pointed at whatever length it
			// holds.
			int bi = -1;
			{
				var cval = ExtIO_Proxy.ViewModel.BufferLength;
				for (int i = 0; i < cbxBuffer.Items.Count; i++)
				{

					vat = cbxBuffer.Items[i] as TextValue;
					if (vat.Value == cval)
					{
						bi = i;
						break;
					}
				}
			}

			if (bi >= 0)
			{
				cbxBuffer.SelectedIndex = bi;
			}
			else
			{
				cbxBuffer.Text = ExtIO_Proxy.ViewModel.BufferLength.ToString();
			}
		}

		private void cbxDirect_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			int idx = cbxDirect.SelectedIndex;
			// -1 arrives when the list is cleared or nothing is selected.
			if (idx < 0)
				return;

			ExtIO_Proxy.ViewModel.DirectSamplingMode = idx;
			UpdateGain();
		}

		private void cbxDevice_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;
			
			int idx = cbxDevice.SelectedIndex;

			ExtIO_Proxy.DeviceIndex = idx;
		}

		/// <summary>
		/// A user close only hides the form, so it can be shown again with its controls intact;
		/// closes for other reasons go ahead.
		/// </summary>
		private void FormSettings_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}


		private void cbxRate_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter applies typed rate text without waiting for the box to lose focus.
			if (e.KeyChar == (char)Keys.Return)
			{
				cbxRate_SelectedIndexChanged(sender, e);
			}
		}

		private void chkDC_CheckedChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			ExtIO_Proxy.ViewModel.IsDcRemove = chkDC.Checked;
		}

		private void chkLog_CheckedChanged(object sender, EventArgs e)
		{
			if (_isInit)
				return;

			Logger.IsVisible = chkLog.Checked;
		}

		/// <summary>
		/// There is no _isInit guard here. When Init sets the box from the model, the equality test
		/// below returns early, and Indeterminate stands for an unknown state.
		/// </summary>
		private void chkBiasT_CheckStateChanged(object sender, EventArgs e)
		{
			if (chkBiasT.CheckState == CheckState.Indeterminate)
				return;

			var val = chkBiasT.CheckState == CheckState.Checked;
			if (ExtIO_Proxy.ViewModel.IsBiasT != null && ExtIO_Proxy.ViewModel.IsBiasT.Value == val)
				return;

			// Enabling asks for confirmation with No as the default. Any answer but Yes unchecks
			// the box, which re-enters this handler with val false.
			if (val)
			{
				if (MessageBox.Show(this,
								 "WARNING: Before using the bias tee please ensure that you understand that you should not use this option when the dongle is connected directly to a DC short circuited antenna." + Environment.NewLine +
								 Environment.NewLine +
								 "Although the bias tee circuit is dual protected against accidental shorts with a PTC automatically resetting fuse and overcurrent protection on the LDO, short circuiting the bias tee for an extended period (hours) could damage the LDO or fuse permanently. Only use it while connected to an actual powered device, like an LNA, active antenna or the SpyVerter." +
								 Environment.NewLine +
								 Environment.NewLine +
								 "Are you sure to enable bias tee?", "WARNING",
								 MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
								 MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					chkBiasT.CheckState = CheckState.Unchecked;
					return;
				}
			}

			ExtIO_Proxy.ViewModel.IsBiasT = val;
		}
	}
}
