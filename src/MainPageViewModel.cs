/*
 * Holds the login fields, the status text and the two skip options for data binding. Each setter
 * stores its value and then raises PropertyChanged under the property's own name, so bound
 * controls refresh. IDataErrorInfo is answered per property through the indexer, while Error stays
 * null.
 */
using System.ComponentModel;

namespace TelbeTia
{
    /// <summary>
    /// What MainPage binds to: the login fields, the status text and the saved options. An empty
    /// company ID, user name or password is reported as a data error, which the bindings show and
    /// MainPage checks before it starts a job.
    /// </summary>
    public class MainPageViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private string _companyLoginId;
        private string _username;
        private string _password;
        private string _status;
        private bool _skipSupplementary;
        private bool _skipImages;

        /// <summary>
        /// Raised by every setter, even when the new value equals the old one, because no setter
        /// compares them first.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string CompanyLoginId
        {
            get { return _companyLoginId; }
            set { _companyLoginId = value; OnPropertyChanged("CompanyLoginId"); }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; OnPropertyChanged("Username"); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        public bool SkipSupplementary
        {
            get { return _skipSupplementary; }
            set { _skipSupplementary = value; OnPropertyChanged("SkipSupplementary"); }
        }

        public bool SkipImages
        {
            get { return _skipImages; }
            set { _skipImages = value; OnPropertyChanged("SkipImages"); }
        }

        /// <summary>
        /// Always null, so no error is reported for the object as a whole; only the indexer below
        /// yields messages.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Column names must match the property names passed to OnPropertyChanged; a
                // renamed property would fall through to null and never show as an error. Only
                // null or "" fails: a password of " " passes IsNullOrEmpty.
                switch (columnName)
                {
                    case "CompanyLoginId":
                        return string.IsNullOrEmpty(CompanyLoginId) ? "Company ID is required." : null;
                    case "Username":
                        return string.IsNullOrEmpty(Username) ? "Username is required." : null;
                    case "Password":
                        return string.IsNullOrEmpty(Password) ? "Password is required." : null;
                }
                // Status, SkipSupplementary, SkipImages and any unknown name have no rule here.
                return null;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call does not turn into a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
