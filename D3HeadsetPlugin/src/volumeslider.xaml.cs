/*
 * Labelled slider control that shows an integer Value and raises a bubbling OnChange routed event
 * when the slider moves, except in the designer. A parent such as the settings editor can
 * subscribe on each instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace D3HeadsetPlugin.D3 {
    public partial class VolumeSlider : UserControl
    {
        /// <summary>
        /// Registered under the name "LabelText", which matches the CLR property below.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(VolumeSlider), new FrameworkPropertyMetadata(""));
        bool ignoreChangeEvent;

        static public RoutedEvent onChange = EventManager.RegisterRoutedEvent("onChange",
          RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VolumeSlider));

        public VolumeSlider()
        {
            InitializeComponent();
            this.Loaded += VolumeSlider_Loaded;
        }

    /// <summary>
    /// XAML sets dependency properties through SetValue and skips the CLR setter, so the label text
    /// is copied into the TextBlock once the control has loaded.
    /// </summary>
    void VolumeSlider_Loaded(object sender, RoutedEventArgs e)
    {
      sliderLabel.Text = LabelText;
    }

        public int Value
        {
            get
            {
                // The slider's double value is truncated, e.g. 57.8 becomes 57.
                return (int)slider.Value;
            }
            set
            {
                slider.Value = value;
            }
        }

        public string LabelText
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                sliderLabel.Text = value;
            }
        }

        /// <summary>
        /// Handlers are stored on the routed event, so ancestors can also catch it through
        /// bubbling.
        /// </summary>
        public event RoutedEventHandler OnChange
        {
            add { AddHandler(onChange, value); }
            remove { RemoveHandler(onChange, value); }
        }

        void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ignoreChangeEvent)
            {
                return;
            }

            // Changes seen by the designer raise no event.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            FireChange();

        }

        void FireChange()
        {
            if (onChange != null)
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs();
                newEventArgs.RoutedEvent = onChange;
                RaiseEvent(newEventArgs);
            }
        }
    }
}
