using System;
using System.Windows.Controls;

namespace PluginAbstract
{
    /// <summary>
    /// Edits a number in a text box. OnValueChange is raised when the user types a new valid
    /// number, not when SSValue is set from code.
    /// </summary>
    public partial class ScrollEdit : UserControl
    {
        private double ssValue;
        private bool showingValue;

        public ScrollEdit()
        {
            InitializeComponent();
            ShowValue();
            valueBox.TextChanged += valueBox_TextChanged;
        }

        public event EventHandler OnValueChange;

        public double SSValue
        {
            get { return ssValue; }
            set
            {
                ssValue = value;
                ShowValue();
            }
        }

        private void ShowValue()
        {
            showingValue = true;
            valueBox.Text = ssValue.ToString();
            showingValue = false;
        }

        private void valueBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value;
            if (showingValue || !double.TryParse(valueBox.Text, out value))
            {
                return;
            }
            ssValue = value;
            if (OnValueChange != null)
            {
                OnValueChange(this, EventArgs.Empty);
            }
        }
    }
}
