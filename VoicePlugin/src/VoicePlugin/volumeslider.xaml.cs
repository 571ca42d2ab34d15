/*
 * A WPF user control that pairs a slider with a label, exposes the slider position as an integer
 * and the label text as a dependency property, and raises a bubbling OnChange routed event when
 * the slider moves, unless change events are being ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VoicePlugin
{
    /// <summary>
    /// Interaction logic for VolumeSlider.xaml
    /// </summary>
    public partial class VolumeSlider : UserControl
    {
        /// <summary>
        /// Registered under the name LabelText with an empty-string default.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(VolumeSlider), new FrameworkPropertyMetadata(""));
        /// <summary>
        /// While true, slider movements do not raise OnChange.
        /// </summary>
        private bool ignoreChangeEvent = false;

        public VolumeSlider()
        {
            InitializeComponent();
        }

        public int Value
        {
            get
            {
                // The cast drops any fraction, so 42.7 reads as 42.
                return (int)volumeSlider.Value;
            }
            set
            {
                volumeSlider.Value = value;
            }
        }

        public string LabelText
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
                // Besides storing the value, the setter copies it straight into the label.
                sliderLabel.Content = value;
            }
        }

        /// <summary>
        /// Bubbling lets any ancestor element handle the change.
        /// </summary>
        public static RoutedEvent onChange = EventManager.RegisterRoutedEvent("onChange",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(VolumeSlider)
        );

        public event RoutedEventHandler OnChange
        {
            add { AddHandler(onChange, value); }
            remove { RemoveHandler(onChange, value); }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ignoreChangeEvent)
            {
                return;
            }

            FireChange();
        }

        private void FireChange()
        {
            if (onChange != null)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                args.RoutedEvent = onChange;
                // RaiseEvent sets the event's source to this control.
                this.RaiseEvent(args);
            }
        }
    }
}
