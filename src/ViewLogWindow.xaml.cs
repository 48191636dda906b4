using System;
using System.IO;
using System.Windows;

namespace TelbeTia
{
    /// <summary>
    /// Interaction logic for ViewLogWindow.xaml
    /// This window shows the Import/Export/Migration log.
    /// </summary>
    public partial class ViewLogWindow : Window
    {
        public ViewLogWindow(string logFilename)
        {
            InitializeComponent();

            // Load the log file into the text box.
            textBoxLog.Text = File.ReadAllText(logFilename);
        }


        /// <summary>
        /// Leaves the text box empty; no log file is read.
        /// </summary>
        public ViewLogWindow()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on every activation, not just first load, so returning to the window also jumps to
        /// the newest entries at the end of the log.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // Scroll to the bottom of the text box.
            textBoxLog.ScrollToEnd();
        }
    }
}
