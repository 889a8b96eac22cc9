/*
 * Shows and edits three persisted settings: the baksmali and smali jar paths and the debug-log
 * flag. The constructor fills the controls from Settings.Default. Each browse button saves its
 * chosen path at once. The checkbox is written only when Save is pressed, which then closes the
 * window, so closing any other way keeps path picks but drops a checkbox change.
 */
using System.Windows;
using System.Windows.Forms;

namespace Deodexer
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private const string TAG = "SettingsWindow";
        public SettingsWindow()
        {
            InitializeComponent();
            Log.d(TAG, "SettingsWindow initialized");
            // A null or empty path leaves the text box with whatever text the markup gives it.
            if (Properties.Settings.Default.baksmaliPath != null && Properties.Settings.Default.baksmaliPath != "")
            {
                baksmaliPathTxt.Text = Properties.Settings.Default.baksmaliPath;
            }
            if (Properties.Settings.Default.smaliPath != null && Properties.Settings.Default.smaliPath != "")
            {
                smaliPathTxt.Text = Properties.Settings.Default.smaliPath;
            }
            debugLogChkbox.IsChecked = Properties.Settings.Default.debugLog;
        }

        private void baksmaliBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "baksmaliBtn_Click() called");
            // A Windows Forms file dialog is used from WPF, so its result is compared with the
            // Forms DialogResult rather than a bool.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = "baksmali.jar"; // Default file name
            dialog.Filter = "Java files|*.jar"; // Filter files by extension
            // Cancelling leaves both the text box and the stored path unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                baksmaliPathTxt.Text = dialog.FileName;
                Properties.Settings.Default.baksmaliPath = dialog.FileName;
                // Saved immediately, independent of the Save button.
                Properties.Settings.Default.Save();
            }
        }

        private void smaliBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "smaliBtn_Click() called");
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = "smali.jar"; // Default file name
            dialog.Filter = "Java files|*.jar"; // Filter files by extension
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                smaliPathTxt.Text = dialog.FileName;
                Properties.Settings.Default.smaliPath = dialog.FileName;
                Properties.Settings.Default.Save();
            }
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "saveBtn_Click() called");
            // IsChecked is a nullable bool, so an indeterminate (null) state is not equal to false
            // and is stored as true.
            if (debugLogChkbox.IsChecked == false)
                Properties.Settings.Default.debugLog = false;
            else
                Properties.Settings.Default.debugLog = true;
            Properties.Settings.Default.Save();
            this.Close();
        }
    }
}
