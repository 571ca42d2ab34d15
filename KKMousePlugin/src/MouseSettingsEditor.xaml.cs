/*
 * WPF settings page that shows and edits MousePluginSettings. Load maps stored codes onto the
 * scroll controls and the intensity combo boxes, and Save maps them back into a new settings
 * object. Stored CPI and polling-rate codes run opposite to scroll positions, so the same
 * reversing converters serve both directions. Control events reach FireChange, which marks the
 * page edited and raises OnStateChange. The isChanging flag blocks this while Load sets the
 * controls. The constructor builds the value names for the device variant and refreshes the
 * translated names when the language changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Drawing;
using CustomWPFColorPicker;
using ISSPlugin;
using Localization;
using PluginAbstract;

namespace KKMousePlugin {
	/// <summary>
	/// Interaction logic for MouseSettingsEditor.xaml
	/// </summary>


	public partial class MouseSettingsEditor:UserControl, ISSSettingsEditor {

		private class InvalidSizeException : Exception {
			public InvalidSizeException() : base() { }

		}

		/// <summary>
		/// Taking the ticks modulo int.MaxValue keeps the seed inside int range before the cast.
		/// </summary>
		private static readonly int seed = (int)(DateTime.Now.Ticks % int.MaxValue);
		private static Random r = new Random(seed);

		/// <summary>
		/// Set once from the device ID; it selects eight CPI positions and their reversal instead
		/// of four.
		/// </summary>
		bool IsKanaV2;

		/// <summary>
		/// Used by ColorToBool: a pixel counts as true when any channel is below 200.
		/// </summary>
		private const byte visibleThreashold = 200;

		#region ISSEditor Members

		/// <summary>
		/// Set by FireChange, cleared by Load, and reported by IsEdited.
		/// </summary>
		private bool edited;
		/// <summary>
		/// True only while Load writes the controls, so that their change events do not mark the
		/// page edited.
		/// </summary>
		bool isChanging;
		uint oldPollingRate;
		bool updateOnce;

		public MouseSettingsEditor(string DeviceID) {
			// This is a substring test, so any ID containing pid_137a in any case counts as the
			// eight-step variant.
			IsKanaV2 = DeviceID.IndexOf("pid_137a", StringComparison.InvariantCultureIgnoreCase) >= 0;

			InitializeComponent();
			Translator.LanguageChanged += new EventHandler(OnTranslatorLanguageChanged);

			// Keys are scroll positions. Position 4 is labelled 1000 Hz, and ConvertPollingRate
			// stores it as code 1, which is the settings default.
			Dictionary<uint, string> pollingRateValues = new Dictionary<uint, string>();
			pollingRateValues.Add(1, new LString("{ba0e3db9-9592-4576-bdd9-c456165d6fdf}", "125 Hz").Translated);
			pollingRateValues.Add(2, new LString("{77060599-c510-477f-94b8-2cfda0272e16}", "250 Hz").Translated);
			pollingRateValues.Add(3, new LString("{2a12e151-d08b-449f-af7c-7d94d6ad89b2}", "500 Hz").Translated);
			pollingRateValues.Add(4, new LString("{ccc65e6e-b21e-46ba-bc8a-d369280620ae}", "1000 Hz").Translated);
			this.pollingRateScroll.SetValueNames(pollingRateValues);

			// Names are keyed by scroll position, not by stored code. The variant gets positions 1
			// to 8 (400 to 4000), and other devices get positions 1 to 4 (400 to 3200).
			Dictionary<uint, string> DCPIvalues = new Dictionary<uint, string>();
			if (IsKanaV2) {
				DCPIvalues.Add(8, "4000");
				DCPIvalues.Add(7, "3200");
				DCPIvalues.Add(6, "2400");
				DCPIvalues.Add(5, "2000");
				DCPIvalues.Add(4, "1600");
				DCPIvalues.Add(3, "1200");
				DCPIvalues.Add(2, "800");
				DCPIvalues.Add(1, "400");
				// Only the variant raises both scroll maximums to 8, matching its eight names.
				cpi1Scroll.MaxValue = 8;
				cpi2Scroll.MaxValue = 8;
				cpi1Scroll.DCPIborderShow = false;
				cpi2Scroll.DCPIborderShow = false;
				cpi1Label.Visibility = Visibility.Hidden;
				cpi2Label.Visibility = Visibility.Hidden;
			} else {
				DCPIvalues.Add(4, "3200");
				DCPIvalues.Add(3, "1600");
				DCPIvalues.Add(2, "800");
				DCPIvalues.Add(1, "400");
			}
			cpi1Scroll.SetValueNames(DCPIvalues);
			cpi2Scroll.SetValueNames(DCPIvalues);

			// Unlike the substring test above, this compares the whole ID. Any other device hides
			// both CPI groups and DCPI labels and gets plain group headers.
			if ((!DeviceID.Equals("VID_1038&PID_1364", StringComparison.InvariantCultureIgnoreCase))
				&& (!DeviceID.Equals("VID_1038&PID_137A", StringComparison.InvariantCultureIgnoreCase))) {
				this.cpi1Group.Visibility = Visibility.Hidden;
				this.cpi2Group.Visibility = Visibility.Hidden;
				this.cpi1Scroll.DCPIborderShow = false;
				this.cpi2Scroll.DCPIborderShow = false;
				this.cpi1Label.Visibility = Visibility.Hidden;
				this.cpi2Label.Visibility = Visibility.Hidden;
				this.GROUP1.Header = "COUNTS PER INCH (CPI) SETTINGS 1";
				this.GROUP2.Header = "COUNTS PER INCH (CPI) SETTINGS 2";
			}

			this.cpi1Scroll.DCPIcolumnWidthPercent = 68;
			this.cpi2Scroll.DCPIcolumnWidthPercent = 68;
			this.cpi1Scroll.DCPILabelText = new LString("56678768-9887-4e68-8e87-96dc92b2ac1d", "DCPI1").Translated;
			this.cpi2Scroll.DCPILabelText = new LString("6b60016b-e487-4a4c-9845-d080da8e13b2", "DCPI2").Translated;
		}

		/// <summary>
		/// Rebuilds the polling-rate names in the new language. Rez is then assigned its own value,
		/// which runs its setter again with the unchanged position. CPI names are plain numbers, so
		/// only the DCPI label texts are refreshed.
		/// </summary>
		private void OnTranslatorLanguageChanged(object sender, EventArgs e) {
			Dictionary<uint, string> pollingRateValues = new Dictionary<uint, string>();
			pollingRateValues.Add(1, new LString("{ba0e3db9-9592-4576-bdd9-c456165d6fdf}", "125 Hz").Translated);
			pollingRateValues.Add(2, new LString("{77060599-c510-477f-94b8-2cfda0272e16}", "250 Hz").Translated);
			pollingRateValues.Add(3, new LString("{2a12e151-d08b-449f-af7c-7d94d6ad89b2}", "500 Hz").Translated);
			pollingRateValues.Add(4, new LString("{ccc65e6e-b21e-46ba-bc8a-d369280620ae}", "1000 Hz").Translated);
			this.pollingRateScroll.SetValueNames(pollingRateValues);
			this.pollingRateScroll.Rez = this.pollingRateScroll.Rez;

			this.cpi1Scroll.DCPILabelText = new LString("56678768-9887-4e68-8e87-96dc92b2ac1d", "DCPI1").Translated;
			this.cpi2Scroll.DCPILabelText = new LString("6b60016b-e487-4a4c-9845-d080da8e13b2", "DCPI2").Translated;

		}

		private  Dictionary<uint, string> MakeToPercent(uint to) {
			return MakeToPercent(0, to);
		}

		/// <summary>
		/// Labels each step from..to with its truncated percentage of the range. For example, 0 to
		/// 3 gives 0 %, 33 %, 66 % and 100 %.
		/// </summary>
		private Dictionary<uint, string> MakeToPercent(uint from, uint to) {
			Dictionary<uint, string> dict = new Dictionary<uint, string>();

			for (uint i = from; i <= to; i++) {
				uint val = ((i - from) * 100) / (to - from);
				string s = String.Format("{0} %", val);

				dict.Add(i, s);
			}

			return dict;
		}

		#region picker

		/// <summary>
		/// Deferred through CheckAndFireChange, so picker changes made during Load are ignored.
		/// </summary>
		private void logoColorPicker_ColorChange(object sender, EventArgs e) {
			CheckAndFireChange();
		}

		private void SetColor(System.Windows.Media.Color c, ColorPickerControlView picker) {
			picker.CurrentColor = new System.Windows.Media.SolidColorBrush(c);
		}

		#endregion

		/// <summary>
		/// Combo indices are zero-based and intensity codes are one-based, so index 0 saves 1; Load
		/// subtracts 1 again. Scroll positions are reversed into stored codes.
		/// </summary>
		public object Save() {
			return new MousePluginSettings(GetCPI1(), GetCPI2(), (uint)(this.cpi1Intensity.SelectedIndex + 1), (uint)(this.cpi2Intensity.SelectedIndex + 1), ConvertPollingRate(pollingRateScroll.Rez));
		}

		private uint GetCPI2() {
			return ConvertCPIVal(cpi2Scroll.Rez);
		}

		private uint GetCPI1() {
			return ConvertCPIVal(cpi1Scroll.Rez);
		}

		/// <summary>
		/// Maps 1↔4 and 2↔3. Because the mapping is its own inverse, Load and Save both use it. Any
		/// other value gives 0.
		/// </summary>
		private uint ConvertPollingRate(uint val) {
			uint newVal = 0;
			switch (val) {
				case 1: newVal = 4; break;
				case 2: newVal = 3; break;
				case 3: newVal = 2; break;
				case 4: newVal = 1; break;
			}

			return newVal;
		}

		/// <summary>
		/// Reverses the value within 1..4, or within 1..8 for the variant, and is its own inverse.
		/// For example, the variant's default code 7 becomes position 2, shown as 800. Out-of-range
		/// values give 0.
		/// </summary>
		private uint ConvertCPIVal(uint val) {
			uint newVal = 0;

			if (!IsKanaV2) {
				switch (val) {
					case 1: newVal = 4; break;
					case 2: newVal = 3; break;
					case 3: newVal = 2; break;
					case 4: newVal = 1; break;
				}
			
			} else {
				switch(val){
					case 1: newVal = 8; break;
					case 2: newVal = 7; break;
					case 3: newVal = 6; break;
					case 4: newVal = 5; break;
					case 5: newVal = 4; break;
					case 6: newVal = 3; break;
					case 7: newVal = 2; break;
					case 8: newVal = 1; break;
				}
			}

			return newVal;
		}

		private uint GetInt(System.Windows.Controls.ComboBox combo) {
			return (uint)combo.SelectedIndex;
		}

		/// <summary>
		/// Resets edited before anything else. Null or foreign settings fall back to the device's
		/// defaults. An intensity code of 0 would set index -1, meaning no selection.
		/// </summary>
		public void Load(object settings) {
			edited = false;
			MousePluginSettings o = settings as MousePluginSettings;
			if (o == null)
				o = new MousePluginSettings(IsKanaV2);

			if (o != null) {
				// Raised before the controls change and lowered after them; handlers fired in
				// between return without marking the page edited.
				isChanging = true;
				cpi1Scroll.Rez = ConvertCPIVal(o.CpiLed1);
				cpi2Scroll.Rez = ConvertCPIVal(o.CpiLed2);
				cpi1Intensity.SelectedIndex = (int)o.CpiIntensity1 - 1;
				cpi2Intensity.SelectedIndex = (int)o.CpiIntensity2 - 1;
				pollingRateScroll.Rez = ConvertPollingRate(o.PollingRate);
				oldPollingRate = o.PollingRate;
				isChanging = false;
			}

			
		}

		/// <summary>
		/// The flag is inverted: true collapses the element and false shows it.
		/// </summary>
		private Visibility GetVis(bool p) {
			if (p) {
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}

		/// <summary>
		/// Runs its body at most once per instance: the first call sets updateOnce, and every later
		/// call returns at once.
		/// </summary>
		private void UpdateData() {
			if (updateOnce) {
				return;
			}

			

			updateOnce = true;
		}

		/// <summary>
		/// Turns each array row into a point, using column 0 as x and column 1 as y. The loop
		/// starts at q = 1, so row 0 is skipped and a three-row array yields two points.
		/// </summary>
		private static List<List<System.Windows.Point>> Convert(List<double[,]> list) {
			List<List<System.Windows.Point>> rez = new List<List<System.Windows.Point>>();

			List<System.Windows.Point> points;
			double x;
			double y;

			foreach (double[,] dd in list) {
				points = new List<System.Windows.Point>();
				for (int q = 1; q < dd.GetLength(0); q++) {
					x = dd[q, 0];
					y = dd[q, 1];

					points.Add(new System.Windows.Point(x, y));
				}
				rez.Add(points);
			}

			return rez;
		}

		private void SetInt(System.Windows.Controls.ComboBox cmb, uint p) {
			cmb.SelectedIndex = (int)p;
		}

		#region ISSEditor Members

		public bool IsEdited() {
			return edited;
		}

		public bool IsValidSaveState() {
			return true;
		}

		public event EventHandler OnStateChange;

		#endregion

		/// <summary>
		/// Calls FireChange synchronously, unlike the deferred handlers below.
		/// </summary>
		private void scroll_change(object sender, RoutedEventArgs e) {
			FireChange();
		}

		/// <summary>
		/// Exits while isChanging is set. Otherwise it marks the page edited and notifies any
		/// subscribers.
		/// </summary>
		private void FireChange() {
			if (isChanging) {
				return;
			}

			edited = true;

			if (OnStateChange != null) {
				OnStateChange(this, EventArgs.Empty);
			}
		}

		private void hwAccel_Checked(object sender, System.Windows.RoutedEventArgs e) {

		}

		private void hwAccel_Click(object sender, System.Windows.RoutedEventArgs e) {
		}

		private void hwAccel_Click_1(object sender, System.Windows.RoutedEventArgs e) {
			CheckAndFireChange();
		}

		/// <summary>
		/// isChanging is checked at once, and FireChange is queued at Background priority so it
		/// runs after the current event handling; FireChange checks the flag again when it runs.
		/// </summary>
		private void CheckAndFireChange() {
			if (isChanging) {
				return;
			}

			this.Dispatcher.BeginInvoke((Action)(() => {
				FireChange();
			}), DispatcherPriority.Background);
		}

		private void disableIllumination_Checked(object sender, RoutedEventArgs e) {
			CheckAndFireChange();
		}

		private void disableIllumination_Unchecked(object sender, RoutedEventArgs e) {
			CheckAndFireChange();
		}


		/// <summary>
		/// Copies a position proportionally between ranges, with the result truncated. For example,
		/// Rez 3 in 1..4 is two thirds of the way, and in 1..8 that gives 1 + 7 × 0.667 = 5.67,
		/// stored as 5.
		/// </summary>
		private void CopyRelative(ScrollText from, ScrollText to) {
			double fromRange = from.MaxValue - from.MinValue;
			double fromVal = from.Rez - from.MinValue;
			double fromPerc = fromVal / fromRange;

			double toRange = to.MaxValue - to.MinValue;
			double toVal = to.MinValue + toRange * fromPerc;

			to.Rez = (uint)toVal;
		}

		
		private void dcpiEnabled_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
			CheckAndFireChange();
		}

		/// <summary>
		/// Load clears edited, so FireChange must come after it to mark the reset as an edit and
		/// notify subscribers.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) {
			Load(new MousePluginSettings(this.IsKanaV2));
			FireChange();
		}

		#endregion

		#region Convert

		/// <summary>
		/// Reads total cells from a row-major grid, starting at (col, row) and moving by deltaX and
		/// deltaY each step. For example, deltaX 1 with deltaY 0 reads along a row.
		/// </summary>
		private bool[] GetValues(int col, int row, int widht, int height, bool[] vals, int deltaX, int deltaY, int total) {
			int cc = col;
			int rr = row;
			bool[] rez = new bool[total];
			for (int derp = 0; derp < total; derp++) {
				bool bb = GetValue(cc, rr, widht, height, vals);
				rez[derp] = bb;
				cc += deltaX;
				rr += deltaY;
			}
			return rez;
		}

		/// <summary>
		/// Does the reverse of GetValues, writing rez[i] into the cells along the same walk.
		/// </summary>
		private void SetValues(int col, int row, int widht, int height, bool[] vals, int deltaX, int deltaY, int total, bool[] rez) {
			int cc = col;
			int rr = row;
			for (int derp = 0; derp < total; derp++) {
				SetValue(cc, rr, widht, height, vals, rez[derp]);
				cc += deltaX;
				rr += deltaY;
			}
		}

		private void SetValue(int x, int y, int widht, int height, bool[] vals, bool val) {
			int indx = GetIndex(x, y, widht, height);
			vals[indx] = val;
		}

		private bool GetValue(int col, int row, int widht, int height, bool[] vals) {
			int indx = GetIndex(col, row, widht, height);
			return vals[indx];
		}

		/// <summary>
		/// Row-major indexing, with height unused. For example, col 2, row 1 at width 8 gives index
		/// 10.
		/// </summary>
		private int GetIndex(int col, int row, int widht, int height) {
			return col + row * widht;
		}

		/// <summary>
		/// Integer division drops any trailing bits beyond a multiple of 8; ten bools give one
		/// byte.
		/// </summary>
		private byte[] BoolsToBytes(bool[] vals) {
			byte[] rez = new byte[vals.Length / 8];
			for (int derp = 0; derp < rez.Length; derp++) {
				byte dd = ReadByte(vals, derp * 8);

				rez[derp] = dd;
			}
			return rez;
		}

		/// <summary>
		/// Bit order is least significant first: vals[p] is bit 0. For example, true, false, true
		/// followed by falses gives 5.
		/// </summary>
		private byte ReadByte(bool[] vals, int p) {
			byte b = 0;
			for (int derp = 0; derp < 8; derp++) {
				if (vals[derp + p]) {
					b += (byte)Math.Pow(2, derp);
				}
			}

			return b;
		}

		private bool ColorToBool(System.Drawing.Color pixel) {
			if (pixel.R < visibleThreashold)
				return true;

			if (pixel.G < visibleThreashold)
				return true;

			if (pixel.B < visibleThreashold)
				return true;

			return false;
		}

		#endregion

		private void cpi_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			FireChange();
		}
	}
}
