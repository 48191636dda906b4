/*
 * Exercises the import path that writes downloaded records into the Panel32 SQL Server tables.
 * WelneTecDatabase does the writes, while SqliteWelneTecDatabase holds the account mapping and the
 * export log that those writes fill. xUnit gives each test class one Panel32StandIn instance, so
 * each class gets its own new database, and the fixture's static helpers read and seed tables
 * directly. Assertions find a written row by fqID, which is the downloaded record's Guid stored as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TelbeTia.ImportExportService;
using Xunit;

namespace TelbeTia.Tests
{
    /// <summary>Add Tables, on a Panel32 database that has no fqID columns yet, and the login.</summary>
    public class AddTablesTests : IClassFixture<Panel32StandIn>
    {
        /// <summary>
        /// Puts a bad SAPwd into the 32-bit registry view and expects LocalDBConnection's
        /// constructor to throw SQL Server's login-failed error 18456. The finally block writes the
        /// saved value back so that later tests can still connect.
        /// </summary>
        [Fact]
        public void WrongSaPasswordInTheRegistryFailsTheConnection()
        {
            // The second argument opens the key writable, which SetValue needs.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Panel32\frmSplash", true))
            {
                object password = key.GetValue("SAPwd");
                key.SetValue("SAPwd", "wrong");
                try
                {
                    var error = Assert.Throws<SqlException>(() => new LocalDBConnection());
                    Assert.Equal(18456, error.Number);
                }
                finally
                {
                    key.SetValue("SAPwd", password);
                }
            }
        }

        /// <summary>
        /// A keyed connection reads its settings from a named subkey. A name that does not exist
        /// must fail, and it must not leave that subkey behind as a side effect.
        /// </summary>
        [Fact]
        public void KeyedConnectionToAMissingKeyCreatesNoKey()
        {
            Assert.ThrowsAny<Exception>(() => new LocalDBConnection("NoSuchConnection"));

            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Panel32\frmSplash\NoSuchConnection"));
        }

        /// <summary>
        /// This class's fixture database is new, so GLTRAN2 starts without fqID. The later checks
        /// show that IfColumnExist ignores case in both the table name and the column name, and
        /// that it looks only at the named table.
        /// </summary>
        [Fact]
        public void AddTablesAddsFqIdToGltran2()
        {
            var localDatabase = new WelneTecDatabase();
            Assert.False(localDatabase.IfColumnExist("GLTRAN2", "fqID"));

            localDatabase.AddColumn("GLTRAN2", "fqID");

            Assert.True(localDatabase.IfColumnExist("GLTRAN2", "fqID"));
            Assert.True(localDatabase.IfColumnExist("gltran2", "FQID"));
            Assert.False(localDatabase.IfColumnExist("Debtor", "fqID"));
        }
    }

    /// <summary>
    /// Update Mapping and the writing of downloaded records into the local tables, through
    /// WelneTecDatabase and SqliteWelneTecDatabase as MainPage joins them.
    /// </summary>
    public class LocalDatabaseTests : IClassFixture<Panel32StandIn>
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so these objects and the constructor's
        /// setup run again for each test. The SQL Server database behind them stays the same across
        /// the class.
        /// </summary>
        private readonly WelneTecDatabase _localDatabase = new WelneTecDatabase();
        private readonly SqliteWelneTecDatabase _fqDatabase = new SqliteWelneTecDatabase();

        /// <summary>
        /// The steps run in order: fqID columns first, because inserts and lookups use them. Then
        /// staging and the mapping are emptied so that no earlier test's log or mapping leaks in.
        /// Last, GLACCT is reset to exactly two accounts, 200 Sales and 300 Bank, which the mapping
        /// tests pair against.
        /// </summary>
        public LocalDatabaseTests()
        {
            Panel32StandIn.AddFQCol(_localDatabase);
            Panel32StandIn.ClearStaging();
            Panel32StandIn.Execute("delete from GLACCT");
            Panel32StandIn.Execute("insert into GLACCT (ACCOUNT, NAME) values ('200', 'Sales'), ('300', 'Bank')");
        }

        /// <summary>
        /// Returns the first column of the one row whose fqID matches. Single throws on zero rows
        /// or on several, so every call also asserts that exactly one local row carries that Guid.
        /// </summary>
        private static object Local(string sql, Guid fqID)
        {
            return Panel32StandIn.Rows(sql, new SqlParameter("@fqID", fqID.ToString())).Single()[0];
        }

        /// <summary>
        /// The second save of 4-1000, now named Bank, changes neither its name nor its pairing: the
        /// mapping still has two rows, and 4-1000 keeps " SALES " paired with 200. That pairing
        /// also shows the name match ignores surrounding spaces and case. Petty cash has no local
        /// account, so its old fields are empty strings.
        /// </summary>
        [Fact]
        public void UpdateMappingPairsAccountsByNameAndSkipsMappedOnes()
        {
            _fqDatabase.SaveGLAccount(new List<GLAccount>
            {
                new GLAccount { NewAccount = "4-1000", NewName = " SALES " },
                new GLAccount { NewAccount = "1-1100", NewName = "Petty cash" }
            });
            _fqDatabase.SaveGLAccount(new List<GLAccount> { new GLAccount { NewAccount = "4-1000", NewName = "Bank" } });

            var mapping = _fqDatabase.GetAccMapping();
            Assert.Equal(2, mapping.Count);
            Assert.Equal(new[] { "1-1100", "Petty cash", "", "" },
                new[] { mapping[0].NewAccount, mapping[0].NewName, mapping[0].OldAccount, mapping[0].OldName });
            Assert.Equal(new[] { "4-1000", " SALES ", "200", "Sales" },
                new[] { mapping[1].NewAccount, mapping[1].NewName, mapping[1].OldAccount, mapping[1].OldName });
        }

        /// <summary>
        /// Runs insertGltran2 twice. The first pass inserts the records; the second updates or
        /// deletes them by fqID.
        /// </summary>
        [Fact]
        public void LedgerAccountsAreMappedAndKnownIdsUpdatedOrDeleted()
        {
            _fqDatabase.SaveGLAccount(new List<GLAccount> { new GLAccount { NewAccount = "4-1000", NewName = "Sales" } });
            GLDetail mapped = NewGLDetail("4-1000"), unmapped = NewGLDetail("9-9999");
            _localDatabase.insertGltran2(new List<GLDetail> { mapped, unmapped });

            // The mapped account is written as its old account 200. The unmapped one is written as
            // a single space instead of failing the batch.
            Assert.Equal("200", Local("select ACCOUNT from GLTRAN2 where fqID=@fqID", mapped.GLDetailID));
            Assert.Equal(" ", Local("select ACCOUNT from GLTRAN2 where fqID=@fqID", unmapped.GLDetailID));
            // Both records are logged as new, in the order they were passed in.
            Assert.Equal(new[] { mapped.GLDetailID, unmapped.GLDetailID }, _fqDatabase.GetExportLog(true));

            // ClearAllTables empties the log but keeps the mapping, so 4-1000 still maps on the
            // second pass and the log checks below see only that pass.
            _fqDatabase.ClearAllTables();
            mapped.Debit = 25m;
            unmapped.Deleted = true;
            // This record is deleted and has no local row; the batch must not fail on it.
            GLDetail neverImported = NewGLDetail("4-1000");
            neverImported.Deleted = true;
            _localDatabase.insertGltran2(new List<GLDetail> { mapped, unmapped, neverImported });

            // A record whose fqID already exists is updated in place, so DR becomes 25 instead of
            // a second row being added.
            Assert.Equal(25m, Local("select DR from GLTRAN2 where fqID=@fqID", mapped.GLDetailID));
            Assert.Empty(Panel32StandIn.Rows("select * from GLTRAN2 where fqID=@fqID", new SqlParameter("@fqID", unmapped.GLDetailID.ToString())));
            Assert.Empty(_fqDatabase.GetExportLog(true));
            // No record is logged as new on the second pass. All three, including the one that was
            // never imported, are logged with isNew false, in input order.
            Assert.Equal(new[] { mapped.GLDetailID, unmapped.GLDetailID, neverImported.GLDetailID }, _fqDatabase.GetExportLog(false));

            // A batch that SQL Server refuses (a date before 1753) fails, and nothing is logged as exported.
            _fqDatabase.ClearAllTables();
            GLDetail tooOld = NewGLDetail("4-1000");
            tooOld.TransactionDate = new DateTime(1700, 1, 1);
            // The valid record placed before tooOld leaves no log entry either.
            Assert.ThrowsAny<Exception>(() => _localDatabase.insertGltran2(new List<GLDetail> { NewGLDetail("4-1000"), tooOld }));
            Assert.Empty(_fqDatabase.GetExportLog(true));
        }

        /// <summary>
        /// A new Guid on every call keeps records from colliding on fqID. The first pass shows the
        /// other fixed values are accepted by GLTRAN2.
        /// </summary>
        private static GLDetail NewGLDetail(string account)
        {
            return new GLDetail
            {
                GLDetailID = Guid.NewGuid(), TransactionType = "S", TransactionDate = new DateTime(2026, 3, 1), Status = "P", Account = account,
                Debit = 10m, Remarks = "Inv # FQ1", TransactionKey = "K1", TransactionCode = 1
            };
        }

        /// <summary>
        /// Each invoice is matched to an insurer or a customer by name, ignoring case. An insurer
        /// match leaves CUST_ID 0. A name that matches neither leaves both IDs 0.
        /// </summary>
        [Fact]
        public void InvoicesGetTheirNumberTypeAndInsurerOrCustomer()
        {
            _localDatabase.insertInsurer(new List<Insurer> { new Insurer { InsurerID = Guid.NewGuid(), Name = "NRMA" } });
            const string longName = "Northern Suburbs Smash Repairs Pty Ltd";
            _localDatabase.insertCustomer(new List<Customer> { new Customer { CustomerID = Guid.NewGuid(), FullName = "John Smith" }, new Customer { CustomerID = Guid.NewGuid(), FullName = longName } });
            // The long name is inserted again, yet Single below proves only one Customer row
            // exists, and the invoice with that name still finds it.
            _localDatabase.insertCustomer(new List<Customer> { new Customer { CustomerID = Guid.NewGuid(), FullName = longName } });
            int insurerId = (int)Panel32StandIn.Rows("select Insurer_ID from Insurer where NAME='NRMA'").Single()[0];
            int customerId = (int)Panel32StandIn.Rows("select CUST_ID from Customer where NAME='John Smith'").Single()[0];
            int longNamedId = (int)Panel32StandIn.Rows("select CUST_ID from Customer where NAME like 'Northern%'").Single()[0];
            var insured = NewInvoice(1234, 2, "B", "nrma", "John Smith");
            var private_ = NewInvoice(123456789, 5, "C", "", "JOHN SMITH");
            var stranger = NewInvoice(7, 1, "", "", "Nobody");
            var longNamed = NewInvoice(8, 1, "", "", longName);
            stranger.RRTotal = null;

            _localDatabase.insertDebtor(new List<Invoice> { insured, private_, stranger, longNamed });

            // Number 1234, type 2 and suffix B give INVNO "FQ1234/2B" and INVTYPE "2".
            Assert.Equal(new object[] { "FQ1234/2B", "2", insurerId, 0 }, Panel32StandIn.Rows("select INVNO, INVTYPE, INSURER_ID, CUST_ID from Debtor where fqID=@fqID", new SqlParameter("@fqID", insured.InvoiceID.ToString())).Single());
            // "FQ123456789/" is 12 characters, and the type and suffix that would follow are cut
            // off. Type 5 is stored as INVTYPE "Q".
            Assert.Equal(new object[] { "FQ123456789/", "Q", 0, customerId }, Panel32StandIn.Rows("select INVNO, INVTYPE, INSURER_ID, CUST_ID from Debtor where fqID=@fqID", new SqlParameter("@fqID", private_.InvoiceID.ToString())).Single());
            // With RRTotal null, PANEL equals the RepairTotal of 60.
            Assert.Equal(new object[] { 0, 0, 60m }, Panel32StandIn.Rows("select INSURER_ID, CUST_ID, PANEL from Debtor where fqID=@fqID", new SqlParameter("@fqID", stranger.InvoiceID.ToString())).Single());
            Assert.Equal(longNamedId, Local("select CUST_ID from Debtor where fqID=@fqID", longNamed.InvoiceID));
        }

        /// <summary>
        /// number, type and suffix feed INVNO and INVTYPE. insurer and customer are names matched
        /// against the local tables. The totals are fixed: 100 ex GST plus 10 GST makes 110.
        /// </summary>
        private static Invoice NewInvoice(int number, int type, string suffix, string insurer, string customer)
        {
            return new Invoice
            {
                InvoiceID = Guid.NewGuid(), InvoiceNo = number, InvoiceType = type, Suffix = suffix, InvoiceDate = new DateTime(2026, 3, 2), Reference = "REF",
                Insurer = insurer, Customer = customer, TotalExGST = 100m, GST = 10m, TotalIncGST = 110m, RepairTotal = 60m, RRTotal = 20m, PaintTotal = 10m, PartsTotal = 10m
            };
        }

        /// <summary>
        /// Rows with the same number and vendor get -A and then -B, in the order they arrive.
        /// Sending first again updates its own row, which keeps FQ555 instead of taking a new
        /// suffix.
        /// </summary>
        [Fact]
        public void CreditorInvoiceNumberHeldByAnotherRowGetsASuffix()
        {
            var first = new CreditorInvoice { CreditorInvoiceID = Guid.NewGuid(), InvoiceNo = "555", InvoiceDate = new DateTime(2026, 3, 3), VendorName = "Parts Co" };
            var second = new CreditorInvoice { CreditorInvoiceID = Guid.NewGuid(), InvoiceNo = "555", InvoiceDate = new DateTime(2026, 3, 3), VendorName = "Parts Co" };
            var third = new CreditorInvoice { CreditorInvoiceID = Guid.NewGuid(), InvoiceNo = "555", InvoiceDate = new DateTime(2026, 3, 3), VendorName = "Parts Co" };

            _localDatabase.insertCreditor(new List<CreditorInvoice> { first });
            _localDatabase.insertCreditor(new List<CreditorInvoice> { second, third });
            first.Remarks = "updated";
            _localDatabase.insertCreditor(new List<CreditorInvoice> { first });

            Assert.Equal("FQ555", Local("select INVNO from Creditor where fqID=@fqID", first.CreditorInvoiceID));
            Assert.Equal("FQ555-A", Local("select INVNO from Creditor where fqID=@fqID", second.CreditorInvoiceID));
            Assert.Equal("FQ555-B", Local("select INVNO from Creditor where fqID=@fqID", third.CreditorInvoiceID));

            // A supplier number longer than 10 characters is stored cut to 12 with "FQ"; its lines still find it.
            var longNumber = new CreditorInvoice { CreditorInvoiceID = Guid.NewGuid(), InvoiceNo = "INV-0012345", InvoiceDate = new DateTime(2026, 3, 3), VendorName = "Parts Co" };
            var item = new CreditorInvoiceItem { CreditorInvoiceItemID = Guid.NewGuid(), InvoiceNo = "INV-0012345", ItemDesc = "Bumper", AmountExGST = 100m, GST = 10m, AmountIncGST = 110m, VendorName = "Parts Co" };
            // The header is written before its line, so the Creditor row exists when
            // insertCreditor2 runs.
            _localDatabase.insertCreditor(new List<CreditorInvoice> { longNumber });
            _localDatabase.insertCreditor2(new List<CreditorInvoiceItem> { item });
            Assert.Equal(Local("select CREDITOR_ID from Creditor where fqID=@fqID", longNumber.CreditorInvoiceID), Local("select CREDITOR_ID from Creditor2 where fqID=@fqID", item.CreditorInvoiceItemID));
        }

        /// <summary>
        /// GetMaxInvPmtNo returns 0 when DebtorPayment is empty, and otherwise the highest
        /// RECEIPT_ID, which is 7 after the single insert.
        /// </summary>
        [Fact]
        public void PaymentNumbersStartFromNoPayments()
        {
            Panel32StandIn.Execute("delete from DebtorPayment");
            Assert.Equal(0, _localDatabase.GetMaxInvPmtNo());

            Panel32StandIn.Execute("insert into DebtorPayment (RECEIPT_ID, INVNO) values (7, 'FQ1')");
            Assert.Equal(7, _localDatabase.GetMaxInvPmtNo());
        }

        /// <summary>
        /// The second vendor and the second customer differ only in case. Single shows that neither
        /// added a row, and the export log holds only the first two records, so skipped duplicates
        /// leave no log entry.
        /// </summary>
        [Fact]
        public void VendorsAndCustomersAreInsertedOnceByName()
        {
            var vendor = new Vendor { VendorID = Guid.NewGuid(), Name = "Paint Supplies" };
            var customer = new Customer { CustomerID = Guid.NewGuid(), FullName = "Jane Doe" };
            _localDatabase.insertVendor(new List<Vendor> { vendor });
            _localDatabase.insertCustomer(new List<Customer> { customer });
            _localDatabase.insertVendor(new List<Vendor> { new Vendor { VendorID = Guid.NewGuid(), Name = "PAINT SUPPLIES" } });
            _localDatabase.insertCustomer(new List<Customer> { new Customer { CustomerID = Guid.NewGuid(), FullName = "jane doe" } });

            Assert.Single(Panel32StandIn.Rows("select VENDOR_ID from Vendor where NAME='Paint Supplies'"));
            Assert.Single(Panel32StandIn.Rows("select CUST_ID from Customer where NAME='Jane Doe'"));
            Assert.Equal(new[] { vendor.VendorID, customer.CustomerID }, _fqDatabase.GetExportLog(true));
        }
    }
}
