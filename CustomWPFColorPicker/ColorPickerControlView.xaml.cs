using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomWPFColorPicker
{
    /// <summary>
    /// Picks a colour with red, green and blue sliders and shows it in a swatch. ColorChange is
    /// raised when the user moves a slider and when CurrentColor is set.
    /// </summary>
    public partial class ColorPickerControlView : UserControl
    {
        private SolidColorBrush currentColor = new SolidColorBrush(Colors.Black);
        private bool showingColor;

        public ColorPickerControlView()
        {
            InitializeComponent();
            ShowColor();
            redSlider.ValueChanged += slider_ValueChanged;
            greenSlider.ValueChanged += slider_ValueChanged;
            blueSlider.ValueChanged += slider_ValueChanged;
        }

        public event EventHandler ColorChange;

        public SolidColorBrush CurrentColor
        {
            get { return currentColor; }
            set
            {
                currentColor = value;
                ShowColor();
                FireColorChange();
            }
        }

        private void ShowColor()
        {
            showingColor = true;
            redSlider.Value = currentColor.Color.R;
            greenSlider.Value = currentColor.Color.G;
            blueSlider.Value = currentColor.Color.B;
            showingColor = false;
            swatch.Background = currentColor;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (showingColor)
            {
                return;
            }
            currentColor = new SolidColorBrush(Color.FromArgb(currentColor.Color.A, (byte)redSlider.Value, (byte)greenSlider.Value, (byte)blueSlider.Value));
            swatch.Background = currentColor;
            FireColorChange();
        }

        private void FireColorChange()
        {
            if (ColorChange != null)
            {
                ColorChange(this, EventArgs.Empty);
            }
        }
    }
}
