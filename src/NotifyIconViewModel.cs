/*
 * Supplies WPF commands that show, hide or shut down the application's main window, each built as
 * a DelegateCommand that wraps a plain action and an optional enable check as an ICommand.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TelbeTia
{
    public class NotifyIconViewModel
    {
        #region Commands
        /// <summary>
        /// Each get builds a new command, enabled only while Application.Current.MainWindow exists.
        /// </summary>
        public ICommand ShowWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => Application.Current.MainWindow != null,
                    CommandAction = () =>
                    {
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                        // Setting Normal after Show and Activate restores a window that was
                        // minimized.
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                    }
                };
            }
        }

        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => Application.Current.MainWindow.Hide(),
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        public ICommand ExitApplicationCommand
        {
            get
            {
                // No CanExecuteFunc is given, so CanExecute always returns true.
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }
        #endregion
    }

    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }

        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // CommandAction must be set before the command runs.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // Returns true when no check is supplied, otherwise the check's current result.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute whenever
        /// it re-queries commands; the class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
