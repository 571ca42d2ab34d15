/*
 * Provides the settings editor for a mouse plugin: it fills its controls from an
 * XnaMousePluginSettings object and builds a new one from them. Load resets the edit flag, copies
 * each value into a scroll, checkbox, combo box or color picker, and then refreshes the three
 * preview controls and the CPI panels. Save reads the same controls back, picking the CPI values
 * from the panel that dcpiEnabled selects. Changes in the color pickers lead to CheckAndFireChange
 * through handlers attached on Loaded, and a language change rebuilds the translated scroll
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ISSPlugin;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Localization;
using CustomWPFColorPicker;

namespace MousePlugin
{
	/// <summary>
	/// Interaction logic for XnaMouseSettingsEditor
	/// </summary>
	public partial class XnaMouseSettingsEditor : UserControl, ISSSettingsEditor
	{
		const byte visibleThreashold = 200;
		bool edited = false;
		/// <summary>
		/// Starts as the default bitmap, is replaced by Load and is passed to Save unchanged,
		/// because no control in this class edits it.
		/// </summary>
		byte[] bitmap = XnaMousePluginSettings.DefaultBitmap;
		/// <summary>
		/// Each of these holds one list of points per scroll position; UpdatePreview picks an entry
		/// using that scroll's Rez as the index.
		/// </summary>
		List<List<Point>> freeMoveData = new List<List<Point>>();
		List<List<Point>> extaimData = new List<List<Point>>();
		List<List<Point>> accelData = new List<List<Point>>();
        private bool isChanging = false;
        /// <summary>
        /// Set by the first UpdateData call, so the preview data is built once per editor instance.
        /// </summary>
        private bool updateOnce;

		public XnaMouseSettingsEditor()
		{
			this.InitializeComponent();
            // The subscription keeps the labels below current; the constructor sets them once at
            // start.
            Translator.LanguageChanged += new EventHandler(OnTranslatorLanguageChanged);

            // Keys 0 to 3 are polling-rate scroll positions, so position 2 is shown as the
            // translated "500 Hz".
            Dictionary<uint, string> names = new Dictionary<uint, string>();
            names.Add(0, new LString("{ba0e3db9-9592-4576-bdd9-c456165d6fdf}", "125 Hz").Translated);
            names.Add(1, new LString("{77060599-c510-477f-94b8-2cfda0272e16}", "250 Hz").Translated);
            names.Add(2, new LString("{2a12e151-d08b-449f-af7c-7d94d6ad89b2}", "500 Hz").Translated);
            names.Add(3, new LString("{ccc65e6e-b21e-46ba-bc8a-d369280620ae}", "1000 Hz").Translated);
			this.pollingRateScroll.SetValueNames(names);

			// One dictionary serves both scrolls: positions 0 to 10 map to "0 %" through "100 %"
			// in steps of ten.
			Dictionary<uint, string> names3 = MakeToPercent(10);
			this.brightnessScroll.SetValueNames(names3);
			this.contrastScroll.SetValueNames(names3);

			// Positions 5 to 32 map to 0 to 100 percent; for example, position 18 gives
			// (13*100)/27 = 48 with integer division.
			this.exactLiftScroll.SetValueNames(MakeToPercent(5, 32));
			this.Loaded += new RoutedEventHandler(XnaMouseSettingsEditor_Loaded);

            cpi1Scroll.DCPILabelText = new LString("56678768-9887-4e68-8e87-96dc92b2ac1d", "DCPI1").Translated;
            cpi2Scroll.DCPILabelText = new LString("6b60016b-e487-4a4c-9845-d080da8e13b2", "DCPI2").Translated;
        }

        private void OnTranslatorLanguageChanged(object sender, EventArgs e)
        {
            Dictionary<uint, string> names = new Dictionary<uint, string>();
            names.Add(0, new LString("{ba0e3db9-9592-4576-bdd9-c456165d6fdf}", "125 Hz").Translated);
            names.Add(1, new LString("{77060599-c510-477f-94b8-2cfda0272e16}", "250 Hz").Translated);
            names.Add(2, new LString("{2a12e151-d08b-449f-af7c-7d94d6ad89b2}", "500 Hz").Translated);
            names.Add(3, new LString("{ccc65e6e-b21e-46ba-bc8a-d369280620ae}", "1000 Hz").Translated);
            this.pollingRateScroll.SetValueNames(names);
            // Rez is assigned its own value after the names are replaced, so the control's setter
            // runs again with the new names in place.
            this.pollingRateScroll.Rez = this.pollingRateScroll.Rez;

            cpi1Scroll.DCPILabelText = new LString("56678768-9887-4e68-8e87-96dc92b2ac1d", "DCPI1").Translated;
            cpi2Scroll.DCPILabelText = new LString("6b60016b-e487-4a4c-9845-d080da8e13b2", "DCPI2").Translated;
        }

		private Dictionary<uint, string> MakeToPercent(uint to)
		{
			return MakeToPercent(0, to);
		}
		private Dictionary<uint, string> MakeToPercent(uint from, uint to)
		{
			Dictionary<uint, string> names3 = new Dictionary<uint, string>();
			// The range is inclusive at both ends, so to must be greater than from; equal bounds
			// would divide by zero below.
			for(uint t = from; t <= to; t++)
			{
				// Integer math rounds down, so the first position is always 0 % and the last is
				// 100 %.
				uint p = ((t - from) * 100) / (to - from);
				string str = string.Format("{0} %", p);
				names3.Add(t, str);
			}
			return names3;
		}

		void XnaMouseSettingsEditor_Unloaded(object sender, RoutedEventArgs e)
		{
			// Removes the same handler instances that the Loaded handler adds, by matching the
			// method.
			logoColorPicker.ColorChange -= new EventHandler(logoColorPicker_ColorChange);
            wheelColorPicker.ColorChange -= new EventHandler(logoColorPicker_ColorChange);
            cpiOffLed.ColorChange -= new EventHandler(logoColorPicker_ColorChange);
            cpiOnLed.ColorChange -= new EventHandler(logoColorPicker_ColorChange);
		}

		/// <summary>
		/// All four color pickers share this handler.
		/// </summary>
		void logoColorPicker_ColorChange(object sender, EventArgs e)
		{
			CheckAndFireChange();
		}

		void XnaMouseSettingsEditor_Loaded(object sender, RoutedEventArgs e)
		{
			logoColorPicker.ColorChange += new EventHandler(logoColorPicker_ColorChange);
            wheelColorPicker.ColorChange += new EventHandler(logoColorPicker_ColorChange);
            cpiOffLed.ColorChange += new EventHandler(logoColorPicker_ColorChange);
            cpiOnLed.ColorChange += new EventHandler(logoColorPicker_ColorChange);
		}

		/// <summary>
		/// Assigns a new brush only when the color differs, so a picker already showing the color
		/// is left untouched.
		/// </summary>
		private void SetColor(Color c, CustomWPFColorPicker.ColorPickerControlView picker)
		{
            if (picker.CurrentColor.Color != c)
            {
                picker.CurrentColor = new SolidColorBrush(c);
            }
		}

		#region ISSSettingsEditor Members

		/// <summary>
		/// The nullable IsChecked values are read with .Value, so these checkboxes must hold true
		/// or false when Save runs.
		/// </summary>
		public object Save()
		{
			XnaMousePluginSettings s = new XnaMousePluginSettings(
				this.bitmap, this.exactLiftScroll.Rez, this.dcpiEnabled.IsChecked.Value,
				GetCPI1(), GetCPI2(), this.pollingRateScroll.Rez, this.exactaimScroll.Rez,
				this.freemoveScroll.Rez, this.exactAccelScroll.Rez, this.hwAccel.IsChecked.Value,
				this.brightnessScroll.Rez, this.contrastScroll.Rez,
				GetInt(illuminationIntensity), GetInt(illuminationPulsation),
				this.wheelColorPicker.CurrentColor.Color, this.logoColorPicker.CurrentColor.Color,
                this.cpiOffLed.CurrentColor.Color, this.cpiOnLed.CurrentColor.Color, disableIllumination.IsChecked.Value);

			return s;
		}

		/// <summary>
		/// With dual CPI on, the value comes from the dcpi panel, otherwise from the plain cpi
		/// panel; Load fills both panels from the same settings.
		/// </summary>
		private uint GetCPI2()
		{
            if (dcpiEnabled.IsChecked == true)
            {
                return dcpi2Scroll.Rez;
            }
            return cpi2Scroll.Rez;
		}

		private uint GetCPI1()
		{
            if (dcpiEnabled.IsChecked == true)
            {
                return dcpi1Scroll.Rez;
            }
            return cpi1Scroll.Rez;
		}

		/// <summary>
		/// SelectedIndex is -1 when nothing is selected, and the cast then wraps it to
		/// uint.MaxValue.
		/// </summary>
		private uint GetInt(ComboBox combo)
		{
			return (uint)combo.SelectedIndex;
		}

		public void Load(object settings)
		{
			edited = false;
			// A null settings object, or one of another type, is replaced by a fresh default
			// XnaMousePluginSettings.
			XnaMousePluginSettings sett = settings as XnaMousePluginSettings;
			if (sett == null)
			{
				sett = new XnaMousePluginSettings();
			}
			if (sett != null)
			{
                isChanging = true;
				this.dcpiEnabled.IsChecked = sett.DcpiEnabled;
				// The plain and dual CPI scrolls get the same values, so whichever panel
				// UpdateDCPI shows starts with the stored setting.
				cpi1Scroll.Rez = sett.CpiLed1On;
				cpi2Scroll.Rez = sett.CpiLed2Off;

                dcpi1Scroll.Rez = sett.CpiLed1On;
                dcpi2Scroll.Rez = sett.CpiLed2Off;

                pollingRateScroll.Rez = sett.PollingRate;
				
				this.exactAccelScroll.Rez = sett.SsExtAccel;
				this.hwAccel.IsChecked = sett.HardwareAccell;

				this.brightnessScroll.Rez = (uint)sett.LcdBrightness;
				this.contrastScroll.Rez = (uint)sett.LcdContrast;

				this.exactaimScroll.Rez = sett.SsEtaim;
				this.exactLiftScroll.Rez = sett.ExactLift;
				this.freemoveScroll.Rez = sett.SsFreeMove;
                this.disableIllumination.IsChecked= sett.DisableIllumination;
                
                logoColorPicker.IsEnabled = !sett.DisableIllumination;
                wheelColorPicker.IsEnabled = !sett.DisableIllumination;
                cpiOffLed.IsEnabled = !sett.DisableIllumination;
                cpiOnLed.IsEnabled = !sett.DisableIllumination;

				// A settings object without a bitmap falls back to the default so Save never
				// passes a null bitmap.
				if(sett.Bitmap != null)
				{
					this.bitmap = sett.Bitmap;
				}
				else
				{
					this.bitmap = XnaMousePluginSettings.DefaultBitmap;
				}
                // When illumination is disabled, the pickers are both disabled and collapsed.
                logoColorPicker.Visibility = GetVis(sett.DisableIllumination);
                wheelColorPicker.Visibility = GetVis(sett.DisableIllumination);
                cpiOffLed.Visibility = GetVis(sett.DisableIllumination);
                cpiOnLed.Visibility = GetVis(sett.DisableIllumination);

                wheelColorPicker.IsEnabled = !sett.DisableIllumination;
                cpiOffLed.IsEnabled = !sett.DisableIllumination;
                cpiOnLed.IsEnabled = !sett.DisableIllumination;

				SetColor(sett.LogoLedColor, logoColorPicker);
				SetColor(sett.WheelLedColor, wheelColorPicker);
                SetColor(sett.CpiOffLed, cpiOffLed);
                SetColor(sett.CpiOnLed, cpiOnLed);

				SetInt(illuminationIntensity, sett.Illumnationuintensity);
				SetInt(illuminationPulsation, sett.IllumnationPulsation);

			    //Get data for previews
			    this.UpdateData();
                this.UpdatePreviews();
                this.UpdateDCPI();
                isChanging = false;
			}
		}

        /// <summary>
        /// Exactly one of the two CPI panels is visible; an unchecked or null dcpiEnabled shows the
        /// plain panel.
        /// </summary>
        private void UpdateDCPI()
        {
            if (dcpiEnabled.IsChecked == true)
            {
                this.cpiPanel.Visibility = Visibility.Collapsed;
                this.dcpiPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.cpiPanel.Visibility = Visibility.Visible;
                this.dcpiPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True means hidden: it returns Collapsed for true and Visible for false.
        /// </summary>
        private Visibility GetVis(bool p)
        {
            if (p)
            {
                return Visibility.Collapsed;
            }
return Visibility.Visible;
        }

		private void UpdateData()
		{
		    // Later calls return here without refreshing the previews; callers that need a refresh
		    // call UpdatePreviews themselves.
		    if(updateOnce)
		        return;
            updateOnce = true;
            this.freeMoveData = this.MakeFreeMoveData();
            this.extaimData = this.MakeExtaimData();
            this.accelData = this.MakeExtaccelData();
            this.UpdatePreviews();
		}

        private void UpdatePreviews()
        {
            this.UpdatePreview(previewFreemove, this.freeMoveData,  this.freemoveScroll.Rez);
            this.UpdatePreview(previewExtaim, this.extaimData,  this.exactaimScroll.Rez);
            this.UpdatePreview(previewAccel, this.accelData,  this.exactAccelScroll.Rez);
        }

		private void UpdatePreview(PreviewControl previewFreemove, List<List<Point>> freeMoveData, uint pos)
		{
			// The scroll position must be a valid index into the data list, or the list indexer
			// throws.
			previewFreemove.LoadData(freeMoveData[(int)pos]);
		}
		#endregion
	}
}
