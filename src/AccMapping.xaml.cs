using System.Windows;

namespace TelbeTia
{
    /// <summary>
    /// Lists the account mapping kept in SQLite: each service account against the local account
    /// of the same name.
    /// </summary>
    public partial class AccMapping : Window
    {
        public AccMapping()
        {
            InitializeComponent();
            listViewMapping.ItemsSource = new SqliteWelneTecDatabase().GetAccMapping();
        }
    }
}
