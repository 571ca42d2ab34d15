using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PluginAbstract
{
    /// <summary>
    /// Picks a whole number between MinValue and MaxValue with a slider and shows the value, or
    /// the name given for it, beside the slider. A second column can show a DCPI label.
    /// </summary>
    public partial class ScrollText : UserControl
    {
        public static readonly RoutedEvent OnChangeEvent = EventManager.RegisterRoutedEvent(
            "OnChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ScrollText));

        private Dictionary<uint, string> valueNames = new Dictionary<uint, string>();
        private bool dcpiBorderShow = true;
        private int dcpiColumnWidthPercent = 100;

        public ScrollText()
        {
            InitializeComponent();
            ShowValue();
            slider.ValueChanged += slider_ValueChanged;
        }

        /// <summary>
        /// Raised whenever the value changes.
        /// </summary>
        public event RoutedEventHandler OnChange
        {
            add { AddHandler(OnChangeEvent, value); }
            remove { RemoveHandler(OnChangeEvent, value); }
        }

        public uint MinValue
        {
            get { return (uint)slider.Minimum; }
            set { slider.Minimum = value; }
        }

        public uint MaxValue
        {
            get { return (uint)slider.Maximum; }
            set { slider.Maximum = value; }
        }

        /// <summary>
        /// The chosen value. Setting it shows it again, also when it does not change.
        /// </summary>
        public uint Rez
        {
            get { return (uint)Math.Round(slider.Value); }
            set
            {
                slider.Value = value;
                ShowValue();
            }
        }

        /// <summary>
        /// Names shown instead of the number for the values they hold.
        /// </summary>
        public void SetValueNames(Dictionary<uint, string> names)
        {
            valueNames = names;
            ShowValue();
        }

        public bool DCPIborderShow
        {
            get { return dcpiBorderShow; }
            set
            {
                dcpiBorderShow = value;
                dcpiBorder.BorderThickness = new Thickness(value ? 1 : 0);
            }
        }

        /// <summary>
        /// Width of the slider column in percent; the DCPI label has the rest.
        /// </summary>
        public int DCPIcolumnWidthPercent
        {
            get { return dcpiColumnWidthPercent; }
            set
            {
                dcpiColumnWidthPercent = value;
                valueColumn.Width = new GridLength(value, GridUnitType.Star);
                dcpiColumn.Width = new GridLength(100 - value, GridUnitType.Star);
            }
        }

        public string DCPILabelText
        {
            get { return dcpiLabel.Text; }
            set { dcpiLabel.Text = value; }
        }

        private void ShowValue()
        {
            uint value = Rez;
            string name;
            valueText.Text = valueNames.TryGetValue(value, out name) ? name : value.ToString();
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ShowValue();
            RaiseEvent(new RoutedEventArgs(OnChangeEvent, this));
        }
    }
}
