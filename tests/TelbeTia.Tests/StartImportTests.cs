/*
 * Runs the import path end to end against a Panel32 SQL Server process and an import/export web
 * service started with a sample data file. The test logs in, pulls each kind of unexported record
 * into a SQLite staging database, copies the staged rows into the local tables, and then reports
 * the export log back to the service. Through IClassFixture both processes live for the whole test
 * class, and the service is disposed before the server. The test runs StartImport twice on one
 * client to show that the second run downloads nothing and adds no rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelbeTia.ImportExportService;
using Xunit;

namespace TelbeTia.Tests
{
    /// <summary>Both stand-ins: the Panel32 SQL Server and the web service with its sample data.</summary>
    public sealed class StartImportFixture : IDisposable
    {
        private readonly Panel32StandIn _panel32 = new Panel32StandIn();
        /// <summary>
        /// The sample-data path is quoted so that a repository path containing spaces still reaches
        /// the process as one argument, followed by the --url argument.
        /// </summary>
        private readonly StandInProcess _service = new StandInProcess("ImportExportServiceStandIn",
            "\"" + Path.Combine(StandInProcess.RepositoryRoot(), "stubs", "ImportExportServiceStandIn", "sample-data.xml") + "\" --url http://localhost:8733/ImportExportService");

        public void Dispose()
        {
            _service.Dispose();
            _panel32.Dispose();
        }
    }

    /// <summary>
    /// Start Import end to end, in MainPage.StartImport's order: the service's records through the
    /// staging SQLite file into the local tables, then the export log back to the service.
    /// </summary>
    public class StartImportTests : IClassFixture<StartImportFixture>
    {
        private const string Company = "DEMO", Username = "admin";
        private readonly SqliteWelneTecDatabase _fqDatabase = new SqliteWelneTecDatabase();
        private readonly WelneTecDatabase _localFQDatabase = new WelneTecDatabase();

        /// <summary>
        /// Calls save only for a non-empty list, so an empty kind never touches staging. It returns
        /// the count either way so the calls can be summed: a list of 2 saves and returns 2, and an
        /// empty list returns 0.
        /// </summary>
        private static int Download<T>(List<T> records, Action<List<T>> save)
        {
            if (records.Count > 0)
                save(records);
            return records.Count;
        }

        /// <summary>StartImport after the login; returns how many records of the 12 logged kinds came.</summary>
        private int StartImport(ImportExportServiceClient client)
        {
            Panel32StandIn.AddFQCol(_localFQDatabase);
            string key = client.GetPasswordKey(Company, Username);
            // The password is hashed together with the key from GetPasswordKey, so the key must be
            // fetched first. The test requires ValidateLogin to return 0.
            Assert.Equal(0, client.ValidateLogin(Company, Username, new SimpleCryptography().GetSwcSha1("demo-password" + key), Convert.ToDecimal(AssemblyResolver.GetVersion())));
            // Empties staging so that rows left from an earlier run can reach neither the local
            // tables nor the export log.
            _fqDatabase.ClearAllTables();

            // GL accounts are staged but not counted and not inserted locally, so the sum covers
            // exactly the 12 kinds whose tables the test checks.
            Download(client.GetUnExportGLAccountByCompanyID(Company), _fqDatabase.SaveGLAccount);
            int downloaded = Download(client.GetUnExportVendorByCompanyID(Company), _fqDatabase.SaveVendor)
                + Download(client.GetUnExportInsurerByCompanyID(Company), _fqDatabase.SaveInsurer)
                + Download(client.GetUnExportCustomerByCompanyID(Company), _fqDatabase.SaveCustomer)
                + Download(client.GetUnExportCreditReturnByCompanyID(Company), _fqDatabase.SaveCreditReturn)
                + Download(client.GetUnExportCreditorPaymentByCompanyID(Company), _fqDatabase.SaveCreditorPayment)
                + Download(client.GetUnExportCreditorInvoiceByCompanyID(Company), _fqDatabase.SaveCreditor)
                + Download(client.GetUnExportCreditorInvoiceItemByCompanyID(Company), _fqDatabase.SaveCreditor2)
                + Download(client.GetUnExportInvoiceByCompanyID(Company), _fqDatabase.SaveDebtor)
                + Download(client.GetUnExportInvoiceItemByCompanyID(Company), _fqDatabase.SaveDebtor2)
                + Download(client.GetUnExportInvoicePaymentByCompanyID(Company), _fqDatabase.SaveDebtorPayment)
                + Download(client.GetUnExportGLDetailByCompanyID(Company), _fqDatabase.SaveGltran2)
                + Download(client.GetUnExportUnclearedByCompanyID(Company), _fqDatabase.SaveUncleared);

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
            // CreditorPayment is the only local table cleared before its insert.
            _localFQDatabase.ClearCreditorPayment();
            _localFQDatabase.insertCreditorPayment(_fqDatabase.GetCreditorPayment());
            _localFQDatabase.insertCreditReturn(_fqDatabase.GetCreditReturn());

            // The export log is read from staging twice, with true and then false, and sent before
            // the ClearAllTables below wipes it.
            client.InsertExportLog(_fqDatabase.GetExportLog(true), Company, Username);
            client.UpdateExportLog(_fqDatabase.GetExportLog(false), Company, Username);
            _fqDatabase.ClearAllTables();
            return downloaded;
        }

        private static object Scalar(string sql)
        {
            // Single() throws unless the query yields exactly one row, so each query passed in
            // must match one row. The first column is returned.
            return Panel32StandIn.Rows(sql).Single()[0];
        }

        [Fact]
        public void StartImportWritesTheServiceRecordsLocallyAndASecondRunFindsNothingNew()
        {
            Panel32StandIn.ClearStaging();
            // Seeds the account numbers that the assertions later expect in GLTRAN2.ACCOUNT and
            // Uncleared.BANKED.
            Panel32StandIn.Execute("insert into GLACCT (ACCOUNT, NAME) values ('41000', 'Sales'), ('11100', 'cheque account')");

            using (ImportExportServiceClient client = ImportExportServiceFixture.Client())
            {
                // 14 is the sum of the per-table counts asserted below: 1+1+1+2+1+2+1+1+1+1+1+1.
                Assert.Equal(14, StartImport(client));

                // Counting only rows with fqID set limits each count to rows this import wrote.
                var counts = new[] { "Vendor", "Insurer", "Customer", "GLTRAN2", "Uncleared", "Debtor", "Debtor2", "DebtorPayment", "Creditor", "Creditor2", "CreditorPayment", "CRRETURN" }
                    .Select(table => (int)Scalar("select count(*) from " + table + " where fqID is not null"));
                Assert.Equal(new[] { 1, 1, 1, 2, 1, 2, 1, 1, 1, 1, 1, 1 }, counts);
                Assert.Equal("41000", Scalar("select ACCOUNT from GLTRAN2 where CR = 110"));
                Assert.Equal("11100", Scalar("select BANKED from Uncleared"));
                // Invoice FQ1001/1 carries INSURER_ID 0 and the single customer's id, while
                // FQ1002/2A below is linked to the insurer.
                Assert.Equal(new object[] { "FQ1001/1", 0, Scalar("select CUST_ID from Customer") }, Panel32StandIn.Rows("select INVNO, INSURER_ID, CUST_ID from Debtor where INVNO = 'FQ1001/1'").Single());
                Assert.Equal(Scalar("select Insurer_ID from Insurer"), Scalar("select INSURER_ID from Debtor where INVNO = 'FQ1002/2A'"));
                Assert.Equal(Scalar("select CUST_ID from Customer"), Scalar("select CUST_ID from DebtorPayment"));
                Assert.Equal(Scalar("select CREDITOR_ID from Creditor where INVNO = 'FQPP-778'"), Scalar("select CREDITOR_ID from CreditorPayment"));
                Assert.Equal(Scalar("select CREDITOR_ID from Creditor"), Scalar("select CREDITOR_ID from Creditor2"));
                Assert.Equal(Scalar("select VENDOR_ID from Vendor"), Scalar("select Vendor_ID from CRRETURN"));

                // A second run on the same client downloads nothing, and GLTRAN2 still holds its 2
                // rows, so nothing is inserted twice.
                Assert.Equal(0, StartImport(client));
                Assert.Equal(2, (int)Scalar("select count(*) from GLTRAN2"));
            }
        }
    }
}
