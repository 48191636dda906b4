/*
 * Runs a WPF page that downloads a company's un-exported accounting records from a remote
 * import/export web service, stages them in a SQLite database, and then copies them into a second
 * local database. The constructor loads the saved form values and the web service setting picked
 * by the "environment" app setting, then binds the view model as the DataContext. The button
 * handlers force the bound fields to validate and save the credentials, then start a worker thread
 * that runs StartImport or UpdateAccMapping. Both of those log in through validateLogin, disable
 * the form through the Dispatcher, and enable it again when they finish or fail. Progress text
 * goes to the view model's Status and to the log file through AppendLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WelneTec.Logger;
using TelbeTia.ImportExportService;
using Hardcodet.Wpf.TaskbarNotification;
using Dispatcher = System.Windows.Threading.Dispatcher;
using MessageBox = System.Windows.MessageBox;
using Page = System.Windows.Controls.Page;
using TextBox = System.Windows.Controls.TextBox;

namespace TelbeTia
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {



        #region Fields

        private const string SaltKey = "SALT_KEY_PLACEHOLDER";
        /// <summary>
        /// App setting key whose value is passed to GetWebServiceSetting every time an endpoint is
        /// resolved, so it decides which server the client calls.
        /// </summary>
        private const string EnvironmentKey = "environment";
        /// <summary>
        /// Loaded from SQLite in the constructor. If that load throws, the exception is only logged
        /// and this stays null.
        /// </summary>
        private readonly MainPageViewModel _mainPageViewModel;
        private readonly string _environment;
        /// <summary>
        /// Staging store. It is cleared before and after each import, filled by
        /// DownloadAndSaveToSQLite, and read back by ReadAndSaveLocalDB.
        /// </summary>
        private readonly SqliteWelneTecDatabase _fqDatabase;
        /// <summary>
        /// Destination of ReadAndSaveLocalDB. AddFQCol adds the fqID columns to its tables before
        /// any rows are copied in.
        /// </summary>
        private readonly WelneTecDatabase _localFQDatabase;
        private readonly WelneTec.Logger.Logger _logger;
        /// <summary>
        /// Set by validateLogin from the service's GetPasswordKey result, then appended to the
        /// password before hashing.
        /// </summary>
        private string _passwordSalt = "";
        #endregion

        #region Delegates
        private delegate void OneArgDelegate(string arg);

        /// <summary>
        /// Lets worker threads queue a balloon notification onto the UI thread through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void PopupNotificationDelegate(string arg1, BalloonIcon arg2);
        /// <summary>
        /// Lets worker threads queue enabling or disabling of the form controls onto the UI thread.
        /// </summary>
        private delegate void SetWindowControlStatusDelegate(Boolean arg);
        #endregion



        #region Constructors


        public MainPage()
        {
            InitializeComponent();
            // Hides the page's navigation chrome.
            ShowsNavigationUI = false;



            // The log file goes in the current working directory, so its location depends on how
            // the process was started.
            _logger = new WelneTec.Logger.Logger()
            {
                LogType = WelneTec.Logger.Logger.LogTypes.File,
                FileLocation = Directory.GetCurrentDirectory(),
                FileName = "WelneTecImportExport.log"
            };
            _fqDatabase = new SqliteWelneTecDatabase();
            _localFQDatabase = new WelneTecDatabase();
            _logger.RecordMessage("Getting application setting", Log.MessageType.Information);
            System.Collections.Specialized.NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
            // This is null when the key is missing from app settings; the value is passed on to
            // GetWebServiceSetting unchanged.
            _environment = appSettings[EnvironmentKey];
           
            WebServiceSetting currentWebServiceSetting = null;

            _logger.RecordMessage("Getting setting from database", Log.MessageType.Information);
            // A SQLite failure here is logged and the constructor carries on, so the page still
            // loads, but the view model and the server setting may be null.
            try
            {
                _mainPageViewModel = _fqDatabase.GetMainPageViewModel();
                currentWebServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
            }
            catch (Exception ex)
            {
                _logger.RecordMessage("SQLite error: " + ex.Message, Log.MessageType.Information);
            }
            
            _logger.RecordMessage("Intialisation completed.", Log.MessageType.Information);
            try
            {
                // Shows the chosen server name in the main window's status bar. Any failure, such
                // as the cast to MainWindow, is only logged.
                if (currentWebServiceSetting != null)
                    ((MainWindow)System.Windows.Application.Current.MainWindow).StatusBarItemServer.Content =
                        currentWebServiceSetting.Name;

                _logger.RecordMessage("getting web service completed.", Log.MessageType.Information);
            }
            catch (Exception ex)
            {
                _logger.RecordMessage("getting web service error." + ex.Message, Log.MessageType.Information);
            }
            // The text boxes and the password box bind to CompanyLoginId, Username and Password on
            // this model, and progress text binds to Status.
            DataContext = _mainPageViewModel;

            _logger.RecordMessage("Main form completed.", Log.MessageType.Information);

        }
        

        #endregion

        #region Helpers
        /// <summary>
        /// Replaces Status with a single line, and also writes the message to the log file.
        /// </summary>
        private void OverwriteLog(string logMessage)
        {
            _mainPageViewModel.Status = logMessage + "\r\n";
            _logger.RecordMessage(logMessage, Log.MessageType.Information);

        }
        /// <summary>
        /// Adds one line to the accumulated Status text and the log file. Every step of the import
        /// reports progress through this method.
        /// </summary>
        private void AppendLog(string logMessage)
        {
            _mainPageViewModel.Status += logMessage + "\r\n";
            _logger.RecordMessage(logMessage, Log.MessageType.Information);
        }



        /// <summary>
        /// Shows a balloon from the page's taskbar icon under a fixed title. Worker threads reach
        /// it only through PopupNotificationDelegate.
        /// </summary>
        private void ShowPopUpNotification(string message, BalloonIcon icon)
        {
            taskbarIcon.ShowBalloonTip("Accounting Import Export", message, icon);
        }


        /// <summary>
        /// Focuses the first empty field, checked in the order company id, username, password. For
        /// example, with a company id filled in and an empty username, the username box gets focus.
        /// If all three have values, focus is left where it is.
        /// </summary>
        private void SetTextBoxFocus()
        {
            if (string.IsNullOrEmpty(_mainPageViewModel.CompanyLoginId))
                FocusManager.SetFocusedElement(this, textBoxCompanyId);

            else if (string.IsNullOrEmpty(_mainPageViewModel.Username))
                FocusManager.SetFocusedElement(this, textBoxUsername);
            else if (string.IsNullOrEmpty(_mainPageViewModel.Password))
                FocusManager.SetFocusedElement(this, passwordBox);
        }

        /// <summary>
        /// Enables or disables the inputs and the Start and Exit buttons together, so a run can't
        /// be started twice or the app closed mid-run from these buttons.
        /// </summary>
        private void SetFormControlStatus(Boolean isEnabled)
        {
            buttonStartImport.IsEnabled = isEnabled;
            buttonExit.IsEnabled = isEnabled;
            textBoxCompanyId.IsEnabled = isEnabled;
            textBoxUsername.IsEnabled = isEnabled;
            
            passwordBox.IsEnabled = isEnabled;
        }

        #endregion

        #region Main Methods
        /// <summary>
        /// Runs on a worker thread. The order is: disable the form, make sure the extra columns
        /// exist, log in, clear staging, download, copy to the local database, send the export
        /// logs, and clear staging again. A failed login skips the whole download and only enables
        /// the form again. Any exception re-enables the form, logs the message and shows "Download
        /// failed".
        /// </summary>
        private void StartImport(string companyLoginId, string username, string password)
        {

            try
            {
                // BeginInvoke queues the call on the UI thread without waiting, because this
                // method runs off the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new SetWindowControlStatusDelegate(SetFormControlStatus), false);
                //Add some col which needed to be saved in FQ
                AddSqliteCol();
                // The columns have to exist before the download and copy steps write rows that use
                // them.
                AddFQCol();

                // The client starts with its configured endpoint, which is replaced only when a
                // setting is found for the current environment.
                ImportExportServiceClient importExportServiceClient = new ImportExportServiceClient();
                WebServiceSetting currentWebServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
                string serverName = "default";
                if (currentWebServiceSetting != null)
                {
                    importExportServiceClient.Endpoint.Address = new EndpointAddress(currentWebServiceSetting.Url);
                    serverName = currentWebServiceSetting.Name;
                }

                AppendLog(string.Format("Retrieving Account data from {0}...", serverName));
                // validateLogin builds its own client and resolves the endpoint again. A false
                // result means the reason has already been logged.
                if (validateLogin(companyLoginId, username, password))
                {
                   
                        // Clearing first means the staging tables hold only this run's data when
                        // ReadAndSaveLocalDB copies them.
                        _fqDatabase.ClearAllTables();
                        DownloadAndSaveToSQLite(companyLoginId, username, password);
                        ReadAndSaveLocalDB();

                        AppendLog(" ");
                        AppendLog("Saving ExportLog to Server!");
                        // The export log rows returned by GetExportLog(true) go to
                        // InsertExportLog, and those returned by GetExportLog(false) go to
                        // UpdateExportLog. Both calls carry the company id and username.
                        importExportServiceClient.InsertExportLog(_fqDatabase.GetExportLog(true), companyLoginId,
                                                                    username);
                        importExportServiceClient.UpdateExportLog(_fqDatabase.GetExportLog(false), companyLoginId,
                                                                 username);



                        // Staging is emptied only on success. After an exception the rows stay
                        // until the next run clears them at its start.
                        _fqDatabase.ClearAllTables();
                        AppendLog("Download completed.");
                        Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                new PopupNotificationDelegate(ShowPopUpNotification), "Download completed", BalloonIcon.Info);
                    
                }

                // Also reached when the login fails, so the form is enabled again in that case
                // too.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);

            }
            catch (FaultException fex)
            {
                // Faults reported by the service carry a code that is logged together with the
                // message.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", fex.Code, fex.Message));
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new PopupNotificationDelegate(ShowPopUpNotification), "Download failed",
                                       BalloonIcon.Error);
             }
            catch (Exception ex)
            {
                // Catches everything else, including database errors from either local store.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new PopupNotificationDelegate(ShowPopUpNotification), "Download failed",
                                       BalloonIcon.Error);
            }

        }

        /// <summary>
        /// Fetches each record type in a fixed sequence with its GetUnExport...ByCompanyID call and
        /// saves it to SQLite only when the list is non-empty. If one call throws, the later types
        /// are skipped, and the types saved before it stay staged until the next clear. It uses its
        /// own client, with the same endpoint lookup as StartImport.
        /// </summary>
        private void DownloadAndSaveToSQLite(string companyLoginId, string username, string password)
        {

            ImportExportServiceClient importExportServiceClient = new ImportExportServiceClient();

            #region Get Service Database Details and save to local database


            WebServiceSetting currentWebServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
            if (currentWebServiceSetting != null)
            {
                importExportServiceClient.Endpoint.Address = new EndpointAddress(currentWebServiceSetting.Url);
            }
            AppendLog(" ");
            AppendLog("downloading GLAccount..");
            List<GLAccount> gLAccounts = importExportServiceClient.GetUnExportGLAccountByCompanyID(companyLoginId);
            // An empty list only logs that there is no new data; nothing is written for that type.
            // Every block below follows the same pattern.
            if (gLAccounts.Count > 0)
                {
                    _fqDatabase.SaveGLAccount(gLAccounts);
                    AppendLog("AT_GLAccount Saved to SQLITE!");
                }
            else
                {
                    AppendLog("There're no new data for GLAccount!");
                }

                #endregion
            
            #region ImportVendors
            AppendLog(" ");
            AppendLog("downloading Vendor..");
            List<Vendor> vendors = importExportServiceClient.GetUnExportVendorByCompanyID(companyLoginId);
            if (vendors.Count > 0)
            {
                _fqDatabase.SaveVendor(vendors);
                AppendLog("Vendor Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for Vendor!");
            }
            #endregion

            #region ImportInsurers

            AppendLog(" ");
            AppendLog("downloading Insurer..");
            List<Insurer> insurers = importExportServiceClient.GetUnExportInsurerByCompanyID(companyLoginId);
            if (insurers.Count > 0)
            {
                _fqDatabase.SaveInsurer(insurers);
                AppendLog("Insurer Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for Insurer!");
            }
            #endregion

            #region ImportCustomers

            AppendLog(" ");
            AppendLog("downloading Customer..");
            List<Customer> customers = importExportServiceClient.GetUnExportCustomerByCompanyID(companyLoginId);
            if (customers.Count > 0)
            {
                _fqDatabase.SaveCustomer(customers);
                AppendLog("Customer Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for Customer!");
            }

            #endregion

            #region ImportCreditReturn

            AppendLog(" ");
            AppendLog("downloading CreditReturn..");

            List<CreditReturn> creditReturns = importExportServiceClient.GetUnExportCreditReturnByCompanyID(companyLoginId);
            if (creditReturns.Count > 0)
            {
                _fqDatabase.SaveCreditReturn(creditReturns);
                AppendLog("CreditReturn Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for CreditReturn!");
            }

            #endregion

            #region ImportCreditorPayment

            AppendLog(" ");
            AppendLog("downloading CreditorPayment..");

            List<CreditorPayment> creditorPayments = importExportServiceClient.GetUnExportCreditorPaymentByCompanyID(companyLoginId);
            if (creditorPayments.Count > 0)
            {
                _fqDatabase.SaveCreditorPayment(creditorPayments);
                AppendLog("CreditorPayment Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for CreditorPayment!");
            }
            #endregion

            #region Creditor

            AppendLog(" ");
            AppendLog("downloading CreditorInvoice..");

            // CreditorInvoice records are staged with SaveCreditor, and their items are staged
            // with SaveCreditor2 below.
            List<CreditorInvoice> creditors = importExportServiceClient.GetUnExportCreditorInvoiceByCompanyID(companyLoginId);
            if (creditors.Count > 0)
            {
                _fqDatabase.SaveCreditor(creditors);
                AppendLog("CreditorInvoice Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for CreditorInvoice!");
            }

            #endregion

            #region CreditorInvoiceItem
            AppendLog(" ");
            AppendLog("downloading CreditorInvoiceItem..");
            List<CreditorInvoiceItem> creditor2s = importExportServiceClient.GetUnExportCreditorInvoiceItemByCompanyID(companyLoginId);
            if (creditor2s.Count > 0)
            {
                _fqDatabase.SaveCreditor2(creditor2s);
                AppendLog("CreditorInvoiceItem Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for CreditorInvoiceItem!");
            }
            #endregion
           


            #region ImportDebtors

            AppendLog(" ");
            AppendLog("downloading Invoice..");

            // Invoice records are staged with SaveDebtor, and invoice items with SaveDebtor2.
            List<Invoice> debtors = importExportServiceClient.GetUnExportInvoiceByCompanyID(companyLoginId);
            if (debtors.Count > 0)
            {
                _fqDatabase.SaveDebtor(debtors);
                AppendLog("Invoice Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for Invoice!");
            }

            #endregion

            #region ImportDebtor2
            AppendLog(" ");
            AppendLog("downloading Invoice Item..");
            List<InvoiceItem> debtor2s = importExportServiceClient.GetUnExportInvoiceItemByCompanyID(companyLoginId);
            if (debtor2s.Count > 0)
            {
                _fqDatabase.SaveDebtor2(debtor2s);
                AppendLog("Invoice Item Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for Invoice Item!");
            }
            #endregion
            

           
            #region ImportDebtorPayments
            AppendLog(" ");
            AppendLog("downloading InvoicePayment..");

            List<InvoicePayment> debtorPayments = importExportServiceClient.GetUnExportInvoicePaymentByCompanyID(companyLoginId);
            if (debtorPayments.Count > 0)
            {
                _fqDatabase.SaveDebtorPayment(debtorPayments);
                AppendLog("InvoicePayment Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for InvoicePayment!");
            }
            #endregion
           

            #region ImportGltran2

            AppendLog(" ");
            AppendLog("downloading GLDetail..");
            // GLDetail records are staged with SaveGltran2.
            List<GLDetail> gltran2s = importExportServiceClient.GetUnExportGLDetailByCompanyID(companyLoginId);
            if (gltran2s.Count > 0)
            {
                _fqDatabase.SaveGltran2(gltran2s);
                AppendLog("GLDetail Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for GLDetail!");
            }
            #endregion

            #region ImportUncleareds

            AppendLog(" ");
            AppendLog("downloading Unclear..");
            List<Uncleared> uncleareds = importExportServiceClient.GetUnExportUnclearedByCompanyID(companyLoginId);
            if (uncleareds.Count > 0)
            {
                _fqDatabase.SaveUncleared(uncleareds);
                AppendLog("Uncleared Saved to SQLITE!");
            }
            else
            {
                AppendLog("There're no new data for Uncleared!");
            }
            #endregion
          
        }

        /// <summary>
        /// Copies the staged records into the local database table by table. GLAccount rows are not
        /// copied here. Every table except CreditorPayment receives inserts on top of its existing
        /// rows.
        /// </summary>
        private void ReadAndSaveLocalDB()
        {
            AppendLog("");
            AppendLog("Saving to local database!");

            _localFQDatabase.insertVendor(_fqDatabase.GetVendor());
            _localFQDatabase.insertInsurer(_fqDatabase.GetInsurer());
            _localFQDatabase.insertCustomer(_fqDatabase.GetCustomer());
            _localFQDatabase.insertGltran2(_fqDatabase.GetGltran2s());
            _localFQDatabase.insertUncleared(_fqDatabase.GetUncleareds());
            _localFQDatabase.insertDebtor(_fqDatabase.GetDebtors());
            _localFQDatabase.insertDebtor2(_fqDatabase.GetDebtor2());
            _localFQDatabase.insertDebtorPayment(_fqDatabase.GetDebtorPayments());
            _localFQDatabase.insertCreditor(_fqDatabase.GetCreditorInvoice());
            _localFQDatabase.insertCreditor2(_fqDatabase.GetCreditor2());

            // CreditorPayment is emptied before insert, so after a run it holds only this run's
            // staged payments.
            _localFQDatabase.ClearCreditorPayment();
            _localFQDatabase.insertCreditorPayment(_fqDatabase.GetCreditorPayment());
            _localFQDatabase.insertCreditReturn(_fqDatabase.GetCreditReturn());
        }


        /// <summary>
        /// Pushes the current control values into the view model, which runs the bindings'
        /// validation, so Validation.GetHasError reflects what is on screen right now.
        /// </summary>
        private void ValidateFields()
        {
            textBoxCompanyId.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            textBoxUsername.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            passwordBox.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
        }

        /// <summary>
        /// Adds an fqID column to each of the twelve local tables that lack one. The existence
        /// check makes repeated runs do nothing further.
        /// </summary>
        private void AddFQCol()
        {
            if (!_localFQDatabase.IfColumnExist("Vendor", "fqID"))
                _localFQDatabase.AddColumn("Vendor", "fqID");

            if (!_localFQDatabase.IfColumnExist("Insurer", "fqID"))
                _localFQDatabase.AddColumn("Insurer", "fqID");

            if (!_localFQDatabase.IfColumnExist("Customer", "fqID"))
                _localFQDatabase.AddColumn("Customer", "fqID");

            if (!_localFQDatabase.IfColumnExist("GLTRAN2", "fqID"))
                _localFQDatabase.AddColumn("GLTRAN2", "fqID");

            if (!_localFQDatabase.IfColumnExist("Uncleared", "fqID"))
                _localFQDatabase.AddColumn("Uncleared", "fqID");

            if (!_localFQDatabase.IfColumnExist("Debtor", "fqID"))
                _localFQDatabase.AddColumn("Debtor", "fqID");
            if (!_localFQDatabase.IfColumnExist("Debtor2", "fqID"))
                _localFQDatabase.AddColumn("Debtor2", "fqID");
            if (!_localFQDatabase.IfColumnExist("DebtorPayment", "fqID"))
                _localFQDatabase.AddColumn("DebtorPayment", "fqID");

            if (!_localFQDatabase.IfColumnExist("Creditor", "fqID"))
                _localFQDatabase.AddColumn("Creditor", "fqID");
            if (!_localFQDatabase.IfColumnExist("Creditor2", "fqID"))
                _localFQDatabase.AddColumn("Creditor2", "fqID");
            if (!_localFQDatabase.IfColumnExist("CreditorPayment", "fqID"))
                _localFQDatabase.AddColumn("CreditorPayment", "fqID");
            if (!_localFQDatabase.IfColumnExist("Crreturn", "fqID"))
                _localFQDatabase.AddColumn("Crreturn", "fqID");
        }
        /// <summary>
        /// Adds VendorName to Crreturn, Street, Suburb, Phone and Email to Vendor, Customer and
        /// Insurer, and isNew to ExportLog in the SQLite store, each only when it is missing.
        /// </summary>
        private void AddSqliteCol()
        {
            //Sqlite col
           
            if (!_fqDatabase.IfColumnExist("Crreturn", "VendorName"))
                _fqDatabase.AddColumn("Crreturn", "VendorName");


            if (!_fqDatabase.IfColumnExist("Vendor", "Street"))
                _fqDatabase.AddColumn("Vendor", "Street");

            if (!_fqDatabase.IfColumnExist("Vendor", "Suburb"))
                _fqDatabase.AddColumn("Vendor", "Suburb");

            if (!_fqDatabase.IfColumnExist("Vendor", "Phone"))
                _fqDatabase.AddColumn("Vendor", "Phone");
            if (!_fqDatabase.IfColumnExist("Vendor", "Email"))
                _fqDatabase.AddColumn("Vendor", "Email");
           

            if (!_fqDatabase.IfColumnExist("Customer", "Street"))
                _fqDatabase.AddColumn("Customer", "Street");

            if (!_fqDatabase.IfColumnExist("Customer", "Suburb"))
                _fqDatabase.AddColumn("Customer", "Suburb");

            if (!_fqDatabase.IfColumnExist("Customer", "Phone"))
                _fqDatabase.AddColumn("Customer", "Phone");
            if (!_fqDatabase.IfColumnExist("Customer", "Email"))
                _fqDatabase.AddColumn("Customer", "Email");


            if (!_fqDatabase.IfColumnExist("Insurer", "Street"))
                _fqDatabase.AddColumn("Insurer", "Street");

            if (!_fqDatabase.IfColumnExist("Insurer", "Suburb"))
                _fqDatabase.AddColumn("Insurer", "Suburb");

            if (!_fqDatabase.IfColumnExist("Insurer", "Phone"))
                _fqDatabase.AddColumn("Insurer", "Phone");
            if (!_fqDatabase.IfColumnExist("Insurer", "Email"))
                _fqDatabase.AddColumn("Insurer", "Email");


            if (!_fqDatabase.IfColumnExist("ExportLog", "isNew"))
                _fqDatabase.AddColumn("ExportLog", "isNew");

        }

        #endregion

        #region Events Handler


        /// <summary>
        /// If validation fails, focus moves to the first empty field and nothing starts. Otherwise
        /// the stored credential is replaced with the current form values, the status text is
        /// cleared and the import runs on a new thread.
        /// </summary>
        private void buttonStartImport_Click(object sender, RoutedEventArgs e)
        {
            ValidateFields();


            if (Validation.GetHasError(textBoxCompanyId) || Validation.GetHasError(textBoxUsername) || Validation.GetHasError(passwordBox))
            {
                SetTextBoxFocus();
            }
            else
            {

                _fqDatabase.DeleteCredential();
                _fqDatabase.SaveMainPageViewModel(_mainPageViewModel);

                _mainPageViewModel.Status = "";
                // The delegate reads the view model when the thread runs, not at the moment of the
                // click.
                ThreadStart threadStart = delegate { StartImport(_mainPageViewModel.CompanyLoginId, _mainPageViewModel.Username, _mainPageViewModel.Password); };
                var thread = new Thread(threadStart);
                // A new Thread is a foreground thread by default, so the process stays alive until
                // the import returns.
                thread.Start();

            }

        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this page.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Empties the staging tables without downloading anything.
        /// </summary>
        private void buttonTest_Click(object sender, RoutedEventArgs e)
        {
            _fqDatabase.ClearAllTables();
            AppendLog("");
            AppendLog("Tables cleared!");
        }

        /// <summary>
        /// Opens the log viewer modally on the same file name the logger writes to.
        /// </summary>
        private void buttonViewLog_Click(object sender, RoutedEventArgs e)
        {
            ViewLogWindow viewLogWindow = new ViewLogWindow(_logger.FileName);
            viewLogWindow.Owner = Window.GetWindow(this);
            viewLogWindow.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Performs the same GLTRAN2 fqID check that AddFQCol does.
        /// </summary>
        private void addColumn()
        {

            if (!_localFQDatabase.IfColumnExist("GLTRAN2", "fqID"))
                _localFQDatabase.AddColumn("GLTRAN2", "fqID");
        }

        private void btnAddTable_Click(object sender, RoutedEventArgs e)
        {
            if (!_localFQDatabase.IfColumnExist("GLTRAN2", "fqID"))
                _localFQDatabase.AddColumn("GLTRAN2", "fqID");
        }

        /// <summary>
        /// Opens the mapping window modally. The numbered log lines mark how far the open got.
        /// </summary>
        private void btnAccMapping_Click(object sender, RoutedEventArgs e)
        {
           
            _logger.RecordMessage("1.", Log.MessageType.Information);
            AccMapping accMapping = new AccMapping();
            _logger.RecordMessage("2.", Log.MessageType.Information);
            accMapping.Owner = Window.GetWindow(this);
            _logger.RecordMessage("3", Log.MessageType.Information);
            accMapping.ShowDialog();
            
        }

        /// <summary>
        /// Uses the same validation and credential save as Start Import, but the worker runs
        /// UpdateAccMapping.
        /// </summary>
        private void btnUpdateMapping_Click(object sender, RoutedEventArgs e)
        {
            _logger.RecordMessage("Updating account mapping.", Log.MessageType.Information);
            ValidateFields();

            if (Validation.GetHasError(textBoxCompanyId) || Validation.GetHasError(textBoxUsername) || Validation.GetHasError(passwordBox))
            {
                SetTextBoxFocus();
            }
            else
            {
                _logger.RecordMessage("Updating account mapping.", Log.MessageType.Information);
                _fqDatabase.DeleteCredential();
                _fqDatabase.SaveMainPageViewModel(_mainPageViewModel);

                _mainPageViewModel.Status = "";
                ThreadStart threadStart = delegate { UpdateAccMapping(_mainPageViewModel.CompanyLoginId, _mainPageViewModel.Username, _mainPageViewModel.Password); };
                var thread = new Thread(threadStart);
                thread.Start();

            }
        }

        /// <summary>
        /// Downloads only GLAccount records into staging after a successful login. It neither
        /// clears the staging tables nor copies anything to the local database. The "Download
        /// completed" balloon appears only when the login succeeds.
        /// </summary>
        private void UpdateAccMapping(string companyLoginId, string username, string password)
        {
            
            try
            {
                ImportExportServiceClient importExportServiceClient = new ImportExportServiceClient();
                WebServiceSetting currentWebServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
                string serverName = "default";
                if (currentWebServiceSetting != null)
                {
                    importExportServiceClient.Endpoint.Address = new EndpointAddress(currentWebServiceSetting.Url);
                    serverName = currentWebServiceSetting.Name;
                }
               
                // The form is disabled only after the endpoint is resolved, so an exception before
                // this line doesn't disable it.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new SetWindowControlStatusDelegate(SetFormControlStatus), false);
                if (validateLogin(companyLoginId, username, password))
                {
                    AppendLog(" ");
                    AppendLog("downloading GLAccount..");
                    List<GLAccount> gLAccounts = importExportServiceClient.GetUnExportGLAccountByCompanyID(companyLoginId);
                    if (gLAccounts.Count > 0)
                    {
                        _fqDatabase.SaveGLAccount(gLAccounts);
                        AppendLog("AT_GLAccount Saved to SQLITE!");
                    }
                    else
                    {
                        AppendLog("There're no new data for GLAccount!");
                    }
                    Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                            new PopupNotificationDelegate(ShowPopUpNotification), "Download completed", BalloonIcon.Info);

                }

                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);

            }
            catch (FaultException fex)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", fex.Code, fex.Message));
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new PopupNotificationDelegate(ShowPopUpNotification), "Download failed",
                                       BalloonIcon.Error);
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new PopupNotificationDelegate(ShowPopUpNotification), "Download failed",
                                       BalloonIcon.Error);
            }

        }

        /// <summary>
        /// Fetches a salt for the company and user, hashes the password with the salt appended
        /// using GetSwcSha1, and sends the hash along with the assembly version converted to
        /// decimal. Result 1, 2 or 3 logs a matching message and returns false. Any other value
        /// counts as success; for example, 0 logs "log in successfully!" and returns true.
        /// </summary>
        private Boolean validateLogin(string companyLoginId, string username, string password)
        {
            Boolean returnValue;
            try
            {
                ImportExportServiceClient importExportServiceClient = new ImportExportServiceClient();
                WebServiceSetting currentWebServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
                string serverName = "default";
                if (currentWebServiceSetting != null)
                {
                    importExportServiceClient.Endpoint.Address = new EndpointAddress(currentWebServiceSetting.Url);
                    serverName = currentWebServiceSetting.Name;
                }

                AppendLog(string.Format("Retrieving Account data from {0}...", serverName));
                // Stored in the field as well as used in the hash below.
                _passwordSalt = importExportServiceClient.GetPasswordKey(companyLoginId, username);
                SimpleCryptography simpleCryptography = new SimpleCryptography();
                string encryptedPassword = simpleCryptography.GetSwcSha1(password + _passwordSalt);
                int loginResult = importExportServiceClient.ValidateLogin(companyLoginId, username, encryptedPassword, Convert.ToDecimal(AssemblyResolver.GetVersion()));
                
                
                if (loginResult == 1)
                {
                    AppendLog("Please download newer version!");
                    returnValue = false;
                }
                else if (loginResult == 2)
                {
                    AppendLog("invalid username/password!");
                    returnValue = false;
                }
                else if (loginResult == 3)
                {
                    AppendLog("General Ledger is not Balanced, please contact Welnetec support");
                    returnValue = false;
                }
                else
                {
                    AppendLog("log in successfully!");
                    returnValue = true;
                }
            }
            catch (FaultException fex)
            {
                // A service fault re-enables the form, shows "Download failed" and returns false,
                // so the caller skips its download. The caller then re-enables the form again.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", fex.Code, fex.Message));
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new PopupNotificationDelegate(ShowPopUpNotification), "Download failed",
                                       BalloonIcon.Error);
                returnValue = false;
            }
            catch (Exception ex)
            {
                // Any other error, such as a connection failure, is handled the same way and also
                // returns false.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new PopupNotificationDelegate(ShowPopUpNotification), "Download failed",
                                       BalloonIcon.Error);
                returnValue = false;
            }
            return returnValue;
        }

    }
}
