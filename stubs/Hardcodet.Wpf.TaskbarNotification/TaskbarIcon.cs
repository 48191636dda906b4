// Stand-in for the tray-icon control Hardcodet.Wpf.TaskbarNotification, which no registry serves.
// A plain element with the members TelbeTia uses: it holds the tooltip and the context menu, but
// puts nothing in the system tray and shows no balloon.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon { None, Info, Warning, Error }

    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon), new PropertyMetadata(string.Empty));

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
        }
    }
}
