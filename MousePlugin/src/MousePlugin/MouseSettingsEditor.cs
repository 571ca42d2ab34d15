/*
 * Edits mouse plugin settings through six scroll-edit controls: Load pushes a settings object into
 * them, and Save builds a new one from their current values. All six controls share one change
 * handler, which marks the editor as edited and raises OnStateChange, so a host can follow changes
 * alongside IsEdited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ISSPlugin;
using PluginAbstract;

namespace MousePlugin {
	public partial class MouseSettingsEditor : UserControl, ISSSettingsEditor {

		/// <summary>
		/// Accuracy used when Load receives null; the colour, intensity and blink values then
		/// default to zero.
		/// </summary>
		const double defaultAccuracy = 0.75;

		/// <summary>
		/// Custom numeric format with positive, negative and zero sections, so 1.5 gives "1.50",
		/// -1.5 gives "-1.50" and 0 gives "0.00".
		/// </summary>
		const string doubleFormat = @"0.00;-0.00;0.00";

		SSAbstractPlugin plugin;

		bool edited;

		bool ignoreChange;

		MousePluginSettings settings;

		public MouseSettingsEditor(SSAbstractPlugin plugin) {
			InitializeComponent();
			this.plugin = plugin;
			edited = false;
			accScrollEdit.OnValueChange += new EventHandler(accScrollEdit_OnValueChange);
			rScrollEdit.OnValueChange += new EventHandler(accScrollEdit_OnValueChange);
			gScrollEdit.OnValueChange += new EventHandler(accScrollEdit_OnValueChange);
			bScrollEdit.OnValueChange += new EventHandler(accScrollEdit_OnValueChange);
			intensityScrollEdit.OnValueChange += new EventHandler(accScrollEdit_OnValueChange);
			blinkScrollEdit.OnValueChange += new EventHandler(accScrollEdit_OnValueChange);
		}

		/// <summary>
		/// Shared by all six controls; it sets edited itself, so the flag is recorded even when
		/// FireOnStateChangeEvent returns early.
		/// </summary>
		private void accScrollEdit_OnValueChange(object sender, EventArgs e) {
			edited = true;
			FireOnStateChangeEvent();
		}

		#region ISSSettingsEditor Members

		public object Save() {
			// Control values are narrowed to ushort for the colour, intensity and blink fields,
			// while accuracy is passed without a cast.
			return new MousePluginSettings((ushort)rScrollEdit.SSValue, (ushort)gScrollEdit.SSValue, (ushort)bScrollEdit.SSValue, (ushort)intensityScrollEdit.SSValue, (ushort)blinkScrollEdit.SSValue, accScrollEdit.SSValue);
		}

		public void Load(object settings) {
			if (settings == null) {
				settings = new MousePluginSettings(0, 0, 0, 0, 0, defaultAccuracy);
			}
			// A non-null argument of another type fails this cast with InvalidCastException.
			this.settings = (MousePluginSettings)settings;
			accScrollEdit.SSValue = this.settings.Accuracy;
			rScrollEdit.SSValue = this.settings.R;
			gScrollEdit.SSValue = this.settings.G;
			bScrollEdit.SSValue = this.settings.B;
			intensityScrollEdit.SSValue = this.settings.Intencity;
			blinkScrollEdit.SSValue = this.settings.Pulse;
		}

		public bool IsEdited() {
			return edited;
		}

		public double GetValue(TextBox tb) {
			double value = 0.0;
			if (double.TryParse(tb.Text, out value)) {
				return value;
			} else {
				return double.NaN;
			}
		}

		public bool IsValidSaveState() {
			return true;
		}

		private bool IsValidValue(TextBox tb) {
			double value = GetValue(tb);
			if (double.IsNaN(value)) {
				return false;
			}
			return true;
		}

		public event EventHandler OnStateChange;

		#endregion

		private void accValue_TextChanged(object sender, TextChangedEventArgs e) {
			FireOnStateChangeEvent();
		}
		private void FireOnStateChangeEvent() {
			if (ignoreChange) {
				return;
			}
			edited = true;
			if (this.OnStateChange != null) {
				this.OnStateChange(this, EventArgs.Empty);
			}
		}
	}
}
