using System.Windows;

namespace TelbeTia
{
    /// <summary>
    /// Shows MainPage above a status bar whose StatusBarItemServer names the web service in use.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
