using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using TelbeTia.ImportExportService;
using Xunit;

namespace TelbeTia.Tests
{
    /// <summary>
    /// Starts the import/export service stand-in once for ImportExportServiceTests, with the test
    /// data file ImportExportServiceData.xml.
    /// </summary>
    public sealed class ImportExportServiceFixture : IDisposable
    {
        private readonly StandInProcess _standIn = new StandInProcess("ImportExportServiceStandIn",
            "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImportExportServiceData.xml") + "\" --url http://localhost:8733/ImportExportService");

        public void Dispose() => _standIn.Dispose();

        /// <summary>
        /// The client as MainPage makes it: endpoint from the config, address from the staging DB's
        /// setting. Under Mono, new ImportExportServiceClient() throws (ReflectionTypeLoadException, then
        /// "Contract 'ImportExportService.IImportExportService' was not found"): Mono's WCF looks up the
        /// config's contract name by scanning the types of every loaded assembly, and TelbeTia.exe's WPF
        /// types do not load without WPF. So the client is made from the same config entry by hand.
        /// </summary>
        internal static ImportExportServiceClient Client()
        {
            ChannelEndpointElement endpoint = ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client"))
                .Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "BasicHttpBinding_IImportExportService");
            Assert.Equal("basicHttpBinding", endpoint.Binding);
            var client = new ImportExportServiceClient(new BasicHttpBinding(endpoint.BindingConfiguration), new EndpointAddress(endpoint.Address));
            WebServiceSetting setting = new SqliteWelneTecDatabase().GetWebServiceSetting(ConfigurationManager.AppSettings["environment"]);
            if (setting != null)
                client.Endpoint.Address = new EndpointAddress(setting.Url);
            return client;
        }
    }

    /// <summary>
    /// The Start Import and Update Mapping jobs' talk with the import/export service: login, the
    /// download of the 13 kinds into the staging database and the export log sent back.
    /// </summary>
    public class ImportExportServiceTests : IClassFixture<ImportExportServiceFixture>
    {
        private readonly SqliteWelneTecDatabase _fqDatabase = new SqliteWelneTecDatabase();

        [Theory]
        [InlineData("DOWNLOAD", "anna", "Correct-Horse-7", 0)]     // GL balances (its deleted entry left out)
        [InlineData("OLDVERSION", "otto", "Old-Client-Pass", 1)]   // wants version 99 or later
        [InlineData("DOWNLOAD", "anna", "Correct-Horse-8", 2)]     // wrong password
        [InlineData("NOSUCHCOMPANY", "anna", "Correct-Horse-7", 2)]
        [InlineData("UNBALANCED", "uma", "Ledger-Pass!", 3)]       // debits 10, credits 9.99
        public void LoginAsMainPageDoesGivesTheCompanysResult(string companyLoginId, string username, string password, int expected)
        {
            using (ImportExportServiceClient client = ImportExportServiceFixture.Client())
            {
                string key = client.GetPasswordKey(companyLoginId, username);
                string hashed = new SimpleCryptography().GetSwcSha1(password + key);

                Assert.Equal(expected, client.ValidateLogin(companyLoginId, username, hashed, Convert.ToDecimal(AssemblyResolver.GetVersion())));
            }
        }

        [Fact]
        public void EveryKindDownloadedSurvivesTheStagingDatabase()
        {
            const string company = "DOWNLOAD";
            _fqDatabase.ClearAllTables();
            using (ImportExportServiceClient client = ImportExportServiceFixture.Client())
            {
                // SaveGltran2 writes "Inv # " as "Inv # FQ" in the remark.
                RoundTrip(client.GetUnExportGLDetailByCompanyID(company), _fqDatabase.SaveGltran2, _fqDatabase.GetGltran2s, r => r.GLDetailID,
                    r => r.Remarks = r.Remarks.Replace("Inv # ", "Inv # FQ"));
                RoundTrip(client.GetUnExportUnclearedByCompanyID(company), _fqDatabase.SaveUncleared, _fqDatabase.GetUncleareds, r => r.UnclearedID, r => { });
                // LG_* are not stored. QTNNO is stored, but GetDebtors does not read it back (insertDebtor does not use QuoteID).
                RoundTrip(client.GetUnExportInvoiceByCompanyID(company), _fqDatabase.SaveDebtor, _fqDatabase.GetDebtors, r => r.InvoiceID,
                    r => { r.QuoteID = null; r.LG_InvoiceNo = null; r.LG_CustomerID = null; r.LG_InsurerID = null; });
                // Debtor2's AMOUNT is the unit price: TotalExGST / Quantity comes back as TotalExGST.
                RoundTrip(client.GetUnExportInvoiceItemByCompanyID(company), _fqDatabase.SaveDebtor2, _fqDatabase.GetDebtor2, r => r.InvoiceItemID,
                    r => r.TotalExGST = r.TotalExGST / r.Quantity);
                RoundTrip(client.GetUnExportInvoicePaymentByCompanyID(company), _fqDatabase.SaveDebtorPayment, _fqDatabase.GetDebtorPayments, r => r.InvoicePaymentID, r => { });
                // LG_* are not stored. VENDOR_ID and PONO are stored, but GetCreditorInvoice does not read them back (insertCreditor uses neither).
                RoundTrip(client.GetUnExportCreditorInvoiceByCompanyID(company), _fqDatabase.SaveCreditor, _fqDatabase.GetCreditorInvoice, r => r.CreditorInvoiceID,
                    r => { r.VendorID = null; r.PurchaseOrderID = null; r.LG_Creditor_ID = 0; r.LG_Vendor_ID = 0; });
                RoundTrip(client.GetUnExportCreditorInvoiceItemByCompanyID(company), _fqDatabase.SaveCreditor2, _fqDatabase.GetCreditor2, r => r.CreditorInvoiceItemID, r => { });
                // Documented: CREDITOR_ID and VENDOR_ID are stored but not read back.
                RoundTrip(client.GetUnExportCreditorPaymentByCompanyID(company), _fqDatabase.SaveCreditorPayment, _fqDatabase.GetCreditorPayment, r => r.CreditorPaymentID,
                    r => { r.CreditorInvoiceID = null; r.VendorID = null; });
                // Documented: INVNO, PONO and VENDOR_ID are not read back.
                RoundTrip(client.GetUnExportCreditReturnByCompanyID(company), _fqDatabase.SaveCreditReturn, _fqDatabase.GetCreditReturn, r => r.CreditReturnID,
                    r => { r.CreditorInvoiceID = null; r.PurchaseOrderItemID = null; r.VendorID = null; });
                // LG_* are not stored for the three contact kinds.
                RoundTrip(client.GetUnExportVendorByCompanyID(company), _fqDatabase.SaveVendor, _fqDatabase.GetVendor, r => r.VendorID,
                    r => { r.LG_VendorID = 0; });
                // The staging Customer table has no ABN column: SaveCustomer drops ABN (reported to the lead;
                // insertCustomer writes customer.ABN to CUST_ABN, so it is always NULL there).
                RoundTrip(client.GetUnExportCustomerByCompanyID(company), _fqDatabase.SaveCustomer, _fqDatabase.GetCustomer, r => r.CustomerID,
                    r => { r.LG_CustomerID = 0; r.ABN = null; });
                RoundTrip(client.GetUnExportInsurerByCompanyID(company), _fqDatabase.SaveInsurer, _fqDatabase.GetInsurer, r => r.InsurerID,
                    r => { r.LG_InsurerID = 0; });

                // GLAccount: only the download. Its SaveGLAccount/GetAccMapping need the local SQL Server
                // database (WelneTecDatabase.GetOldAccount); Update Mapping is tested in LocalDatabaseTests.
                List<GLAccount> accounts = client.GetUnExportGLAccountByCompanyID(company);
                Assert.Equal(new[] { "NewAccount-1 NewName-1 OldAccount-1 OldName-1", "NewAccount-2 NewName-2 OldAccount-2 OldName-2" },
                    accounts.Select(a => string.Join(" ", a.NewAccount, a.NewName, a.OldAccount, a.OldName)));
            }
            _fqDatabase.ClearAllTables();
        }

        [Fact]
        public void ExportLoggedRecordsAreNotDownloadedAgain()
        {
            const string company = "EXPORTLOG", username = "erin";
            _fqDatabase.ClearAllTables();
            using (ImportExportServiceClient client = ImportExportServiceFixture.Client())
            {
                List<Vendor> vendors = client.GetUnExportVendorByCompanyID(company);
                List<Invoice> invoices = client.GetUnExportInvoiceByCompanyID(company);
                List<CreditorPayment> payments = client.GetUnExportCreditorPaymentByCompanyID(company);
                Assert.Equal(2, vendors.Count);
                Assert.Equal(2, invoices.Count);
                Assert.Equal(2, payments.Count);

                // As the local-database writes leave the log: new rows (InsertExportLog) and updated ones (UpdateExportLog).
                _fqDatabase.SaveExportLog(new List<ExportLog>
                {
                    new ExportLog { AssetID = vendors[0].VendorID, isNew = true },
                    new ExportLog { AssetID = payments[0].CreditorPaymentID, isNew = true },
                    new ExportLog { AssetID = invoices[0].InvoiceID, isNew = false }
                });
                client.InsertExportLog(_fqDatabase.GetExportLog(true), company, username);
                client.UpdateExportLog(_fqDatabase.GetExportLog(false), company, username);

                Assert.Equal(new[] { vendors[1].VendorID }, client.GetUnExportVendorByCompanyID(company).Select(r => r.VendorID));
                Assert.Equal(new[] { invoices[1].InvoiceID }, client.GetUnExportInvoiceByCompanyID(company).Select(r => r.InvoiceID));
                Assert.Equal(new[] { payments[1].CreditorPaymentID }, client.GetUnExportCreditorPaymentByCompanyID(company).Select(r => r.CreditorPaymentID));
            }
            _fqDatabase.ClearAllTables();
        }

        /// <summary>
        /// Checks that the download brought a value for every field (non-default in some row), saves
        /// it, applies to it what the Save/Get pair documentedly changes, and compares it field by
        /// field with what the Get method reads back.
        /// </summary>
        private static void RoundTrip<T>(List<T> downloaded, Action<List<T>> save, Func<List<T>> readBack, Func<T, Guid> id, Action<T> expectAfterRoundTrip)
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            Assert.True(downloaded.Count > 1, typeof(T).Name + ": fewer than two rows downloaded");
            foreach (PropertyInfo p in properties)
                Assert.True(downloaded.Any(r => !IsDefault(p.GetValue(r))), typeof(T).Name + "." + p.Name + " was not downloaded");

            save(downloaded);
            downloaded.ForEach(expectAfterRoundTrip);
            List<T> read = readBack();

            Assert.Equal(downloaded.Select(id).OrderBy(g => g), read.Select(id).OrderBy(g => g));
            foreach (T expected in downloaded)
            {
                T actual = read.Single(r => id(r) == id(expected));
                foreach (PropertyInfo p in properties)
                    Assert.True(Equals(p.GetValue(expected), p.GetValue(actual)),
                        string.Format("{0}.{1} of {2}: expected {3}, read back {4}", typeof(T).Name, p.Name, id(expected), p.GetValue(expected), p.GetValue(actual)));
            }
        }

        private static bool IsDefault(object value) =>
            value == null || value as string == "" || (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType())));
    }
}
