using System.Windows;

namespace TelbeTia
{
    /// <summary>
    /// The start: App.xaml opens MainWindow, which shows MainPage.
    /// </summary>
    public partial class App : Application
    {
    }
}
