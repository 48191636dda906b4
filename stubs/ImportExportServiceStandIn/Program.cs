// Stand-in for the import/export web service (not the real service), for running TelbeTia's
// client on this machine. It serves the program's own contract IImportExportService over
// basicHttpBinding, answering from the data file named on the command line (see StandInData.cs)
// and from what the client sends; the export log is kept in memory.
//
//   mono stubs/ImportExportServiceStandIn/bin/Debug/net48/ImportExportServiceStandIn.exe <data-file> [--url URL]
//
// URL defaults to http://localhost:8733/ImportExportService (App.config's endpoint). It prints a
// line containing "listening" once open and runs until it is killed.

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using TelbeTia.ImportExportService;

namespace ImportExportServiceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFile = null;
            string url = "http://localhost:8733/ImportExportService";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--url" && i + 1 < args.Length) url = args[++i];
                else if (dataFile == null && !args[i].StartsWith("--")) dataFile = args[i];
                else { dataFile = null; break; }
            }
            if (dataFile == null)
            {
                Console.Error.WriteLine("usage: ImportExportServiceStandIn.exe <data-file> [--url URL]");
                return 2;
            }

            var service = new ImportExportService(StandInData.Load(dataFile));
            var binding = new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10)
            };
            binding.ReaderQuotas.MaxDepth = 64;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

            var host = new ServiceHost(service, new Uri(url));
            host.AddServiceEndpoint(typeof(IImportExportService), binding, "");
            host.Open();
            Console.WriteLine("ImportExportServiceStandIn listening on " + url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class ImportExportService : IImportExportService
    {
        private readonly StandInData _data;

        public ImportExportService(StandInData data) { _data = data; }

        // Company login IDs and user names match ignoring case and surrounding spaces.
        private Company FindCompany(string loginId) =>
            _data.Companies.FirstOrDefault(c => string.Equals(c.LoginId?.Trim(), loginId?.Trim(), StringComparison.OrdinalIgnoreCase));

        private static User FindUser(Company company, string username) =>
            company?.Users.FirstOrDefault(u => string.Equals(u.Name?.Trim(), username?.Trim(), StringComparison.OrdinalIgnoreCase));

        private static bool HashMatches(User user, string hashedPassword) =>
            user != null && !string.IsNullOrEmpty(hashedPassword) && string.Equals(user.LoginHash, hashedPassword, StringComparison.OrdinalIgnoreCase);

        public string GetPasswordKey(string companyLoginId, string username) =>
            FindUser(FindCompany(companyLoginId), username)?.PasswordKey ?? "";

        public bool CheckPassword(string companyLoginId, string username, string hashedPassword) =>
            HashMatches(FindUser(FindCompany(companyLoginId), username), hashedPassword);

        /// <summary>
        /// 2 for an unknown company; else 1 when versionNo is below the company's lowest version;
        /// 2 when the user or hash does not match; 3 when the company's GL details, leaving out the
        /// deleted ones, do not balance (sum of Debit differs from sum of Credit); else 0.
        /// </summary>
        public int ValidateLogin(string companyLoginId, string username, string hashedPassword, decimal versionNo)
        {
            Company company = FindCompany(companyLoginId);
            if (company == null) return 2;
            if (versionNo < company.LowestVersion) return 1;
            if (!HashMatches(FindUser(company, username), hashedPassword)) return 2;
            List<GLDetail> live = company.GLDetails.Where(g => !g.Deleted).ToList();
            if (live.Sum(g => g.Debit) != live.Sum(g => g.Credit)) return 3;
            return 0;
        }

        private List<T> UnExported<T>(string companyLoginId, Func<Company, List<T>> records, Func<T, Guid> id)
        {
            Company company = FindCompany(companyLoginId);
            if (company == null) return new List<T>();
            return records(company).Where(r => !company.ExportLog.ContainsKey(id(r))).ToList();
        }

        public List<GLDetail> GetUnExportGLDetailByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.GLDetails, r => r.GLDetailID);
        public List<Uncleared> GetUnExportUnclearedByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.Uncleareds, r => r.UnclearedID);
        public List<InvoicePayment> GetUnExportInvoicePaymentByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.InvoicePayments, r => r.InvoicePaymentID);
        public List<InvoiceItem> GetUnExportInvoiceItemByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.InvoiceItems, r => r.InvoiceItemID);
        public List<Invoice> GetUnExportInvoiceByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.Invoices, r => r.InvoiceID);
        public List<CreditorInvoice> GetUnExportCreditorInvoiceByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.CreditorInvoices, r => r.CreditorInvoiceID);
        public List<CreditorInvoiceItem> GetUnExportCreditorInvoiceItemByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.CreditorInvoiceItems, r => r.CreditorInvoiceItemID);
        public List<CreditorPayment> GetUnExportCreditorPaymentByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.CreditorPayments, r => r.CreditorPaymentID);
        public List<CreditReturn> GetUnExportCreditReturnByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.CreditReturns, r => r.CreditReturnID);
        public List<Vendor> GetUnExportVendorByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.Vendors, r => r.VendorID);
        public List<Customer> GetUnExportCustomerByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.Customers, r => r.CustomerID);
        public List<Insurer> GetUnExportInsurerByCompanyID(string companyLoginId) => UnExported(companyLoginId, c => c.Insurers, r => r.InsurerID);

        /// <summary>GL accounts have no ID, so all of them are returned every time (Update Mapping skips mapped ones).</summary>
        public List<GLAccount> GetUnExportGLAccountByCompanyID(string companyLoginId) =>
            FindCompany(companyLoginId)?.GLAccounts.ToList() ?? new List<GLAccount>();

        public void InsertExportLog(List<Guid> exportLogs, string companyLoginID, string userName) => Log(exportLogs, companyLoginID, userName);

        public void UpdateExportLog(List<Guid> exportLogs, string companyLoginID, string userName) => Log(exportLogs, companyLoginID, userName);

        private void Log(List<Guid> ids, string companyLoginId, string userName)
        {
            Company company = FindCompany(companyLoginId);
            if (company == null || ids == null) return;
            foreach (Guid id in ids)
                company.ExportLog[id] = userName;
        }
    }
}
