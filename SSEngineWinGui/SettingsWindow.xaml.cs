using System.Windows;
using System.Windows.Controls;

namespace SSEngineWinGui
{
    /// <summary>
    /// The program's settings: the automatic update check and how the main window starts.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        public bool AutoCheckUpdates
        {
            get { return autoCheckUpdatesBox.IsChecked == true; }
            set { autoCheckUpdatesBox.IsChecked = value; }
        }

        /// <summary>
        /// A value the list does not hold leaves nothing selected and reads back as hidden (-1).
        /// </summary>
        public int GuiState
        {
            get
            {
                ComboBoxItem item = guiStateBox.SelectedItem as ComboBoxItem;
                return item == null ? -1 : int.Parse((string)item.Tag);
            }
            set
            {
                guiStateBox.SelectedIndex = -1;
                foreach (ComboBoxItem item in guiStateBox.Items)
                {
                    if ((string)item.Tag == value.ToString())
                        guiStateBox.SelectedItem = item;
                }
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
