/*
 * Keeps a local SQLite copy of accounting and reference data, plus a saved login and some page
 * settings, using the System.Data.SQLite provider. Each public method opens its own connection
 * from the connection string resolved in the constructor, and no connection or transaction
 * outlives a call. The list-taking Save methods insert rows with one reused command inside a
 * single transaction and commit after the last row, so an exception part-way leaves none of that
 * list stored. The Get methods select a whole table and map each row back into the model type,
 * turning NULL text into empty strings and many NULL numbers, dates, flags and GUIDs into null.
 * ClearAllTables empties the data tables in one transaction, while IfColumnExist and AddColumn
 * inspect and extend a table's schema.
 */
using TelbeTia.ImportExportService;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TelbeTia
{
    /// <summary>
    /// The connection string computed in the constructor is the only state an instance keeps, and
    /// no method changes it, so the methods can be called in any order on one instance.
    /// </summary>
    public class SqliteWelneTecDatabase
    {
        /// <summary>
        /// Set once in the constructor with the {AppDir} token already replaced; being readonly, it
        /// cannot be pointed at another database after construction.
        /// </summary>
        private readonly string _connectionString;

        public SqliteWelneTecDatabase()
        {
            // "{AppDir}" in the configured connection string is replaced with the application base
            // folder, which ends in a path separator. For example, "Data Source={AppDir}db.sqlite"
            // resolves to a file beside the executable. A missing "Mirario1SQLite" entry throws
            // here.
            _connectionString = ConfigurationManager.ConnectionStrings["Mirario1SQLite"].ConnectionString.Replace("{AppDir}", AppDomain.CurrentDomain.BaseDirectory);
        }
        /// <summary>
        /// Returns the WebServiceSetting row whose Type matches the argument, or null when no row
        /// matches. Name and Url are copied as text.
        /// </summary>
        public WebServiceSetting GetWebServiceSetting(string type)
        {
            // The using block disposes the connection on every exit, including the return from
            // inside the reader block below.
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // The type is passed as a parameter, so its value never becomes part of the SQL
                // text.
                string sql = "select * from WebServiceSetting where type = @Type";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    // The argument is upper-cased with the current culture before binding, so a
                    // call with "abc" searches for "ABC"; a stored Type in other case is found
                    // only if the column's collation ignores case. A null type throws
                    // NullReferenceException at ToUpper.
                    cmd.Parameters.Add(new SQLiteParameter("@Type", type.ToUpper()));

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // HasRows guards the single Read; when several rows share the type, only
                        // the first one the query yields is used and the rest are ignored.
                        if (rdr.HasRows)
                        {
                            rdr.Read();

                            // Every field goes through ToString, so a NULL column becomes an empty
                            // string rather than null.
                            return new WebServiceSetting()
                            {
                                Type = rdr["Type"].ToString(),
                                Name = rdr["Name"].ToString(),
                                Url = rdr["Url"].ToString(),
                            };
                        }
                    }
                }
                // Reached only when no row matched, so callers must be ready for a null result.
                return null;
            }
        }

        /// <summary>
        /// Inserts one credential row with the password encrypted; the company login id and
        /// username are stored as given. Existing rows are not removed, so two calls without
        /// DeleteCredential in between leave two rows, and GetCredential then reads whichever the
        /// query yields first.
        /// </summary>
        public void SaveCredential(LocalCredential credential)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // Only three columns are named, so SkipSupplementary and SkipImages take the
                // table's column defaults on this row.
                string sql = "insert into credential (CompanyLoginId, Username, Password) values (@CompanyLoginId, @Username, @Password)";
                // A new SimpleCryptography is created per call, and GetCredential and
                // GetMainPageViewModel create their own to decrypt, so the text Encrypt produces
                // here must be reversible by Decrypt on a separate instance.
                var simpleCryptography = new SimpleCryptography();

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@CompanyLoginId", credential.CompanyLoginId));
                    cmd.Parameters.Add(new SQLiteParameter("@Username", credential.Username));
                    // The encrypted text, not the plain password, is what lands in the Password
                    // column.
                    cmd.Parameters.Add(new SQLiteParameter("@Password", simpleCryptography.Encrypt(credential.Password)));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every row of the credential table. SaveMainPageViewModel writes its two flags to
        /// the same table, so they are removed too; afterwards GetCredential returns null and
        /// GetMainPageViewModel returns a default model.
        /// </summary>
        public void DeleteCredential()
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "delete from credential";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    // The count of deleted rows that ExecuteNonQuery returns is discarded; an
                    // already empty table is not an error.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the saved login back with its password decrypted, or returns null when the
        /// credential table is empty.
        /// </summary>
        public LocalCredential GetCredential()
        {
            // Stays null unless a row is read; the null result is how an empty table is reported
            // to the caller.
            LocalCredential localCredential = null;
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // No WHERE or ORDER BY, so with more than one saved row the one used is whichever
                // SQLite yields first.
                string sql = "select * from credential";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            // The cryptography object is created only when there is a row to
                            // decrypt.
                            var simpleCryptography = new SimpleCryptography();
                            rdr.Read();

                            // A NULL CompanyLoginId or Username becomes an empty string; the
                            // Password text, empty for NULL, is handed to Decrypt as is.
                            localCredential = new LocalCredential()
                            {
                                CompanyLoginId = rdr["CompanyLoginId"].ToString(),
                                Username = rdr["Username"].ToString(),
                                Password = simpleCryptography.Decrypt(rdr["Password"].ToString())
                            };
                        }
                    }
                }
            }
            return localCredential;
        }

        /// <summary>
        /// Builds the main page state from the same credential row GetCredential reads, adding the
        /// two skip flags to the decrypted login. Unlike GetCredential it does not return null.
        /// </summary>
        public MainPageViewModel GetMainPageViewModel()
        {
            MainPageViewModel mainPageViewModel = null;
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // Same query as GetCredential; the flag columns come from that same first row.
                string sql = "select * from credential";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            // Created only when a row exists, as in GetCredential.
                            var simpleCryptography = new SimpleCryptography();
                            rdr.Read();

                            // Convert.ToBoolean on a stored number gives false only for zero, so 0
                            // reads as false and 1 as true. A NULL flag is not checked for here,
                            // and Convert.ToBoolean throws InvalidCastException on DBNull.
                            mainPageViewModel = new MainPageViewModel()
                            {
                                CompanyLoginId = rdr["CompanyLoginId"].ToString(),
                                Username = rdr["Username"].ToString(),
                                Password = simpleCryptography.Decrypt(rdr["Password"].ToString()),
                                SkipSupplementary = Convert.ToBoolean(rdr["SkipSupplementary"]),
                                SkipImages = Convert.ToBoolean(rdr["SkipImages"])
                            };
                        }
                    }
                }
            }
            // With no row, the caller gets a fresh model whose properties hold their defaults, and
            // no saved login.
            return mainPageViewModel ?? new MainPageViewModel();
        }

        /// <summary>
        /// Writes the page state as a new credential row with the password encrypted and both flags
        /// set. Like SaveCredential it only inserts; an earlier row stays unless DeleteCredential
        /// ran first, and with two rows GetMainPageViewModel reads whichever the query yields
        /// first.
        /// </summary>
        public void SaveMainPageViewModel(MainPageViewModel mainPageViewModel)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // All five columns are written, so the two flags are stored explicitly here,
                // unlike the three-column insert in SaveCredential.
                string sql = "insert into credential (CompanyLoginId, Username, Password, SkipSupplementary, SkipImages) values (@CompanyLoginId, @Username, @Password, @SkipSupplementary, @SkipImages)";
                var simpleCryptography = new SimpleCryptography();

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@CompanyLoginId", mainPageViewModel.CompanyLoginId));
                    cmd.Parameters.Add(new SQLiteParameter("@Username", mainPageViewModel.Username));
                    // Encrypted the same way as in SaveCredential, so either method's row can be
                    // read by GetCredential.
                    cmd.Parameters.Add(new SQLiteParameter("@Password", simpleCryptography.Encrypt(mainPageViewModel.Password)));
                    cmd.Parameters.Add(new SQLiteParameter("@SkipSupplementary", mainPageViewModel.SkipSupplementary));
                    cmd.Parameters.Add(new SQLiteParameter("@SkipImages", mainPageViewModel.SkipImages));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts GL detail lines into Gltran2 as one batch. An exception on any row leaves the
        /// transaction uncommitted, and disposing it rolls back the rows already inserted; an empty
        /// list commits an empty transaction and changes nothing.
        /// </summary>
        public void SaveGltran2(List<GLDetail> gltran2s)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // One command object is created outside the loop and reused for every row.
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // SQLite transactions belong to the connection, so the command runs inside
                    // this one even though cmd.Transaction is not set.
                    using (var transaction = conn.BeginTransaction())
                    {
                        // A null list throws here, after the transaction has begun; it is then
                        // rolled back on disposal.
                        foreach (var gltran2 in gltran2s)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@Id", gltran2.GLDetailID));
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_TYPE", gltran2.TransactionType));
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_DATE", gltran2.TransactionDate));
                            cmd.Parameters.Add(new SQLiteParameter("@STATUS", gltran2.Status));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", gltran2.Account));
                            cmd.Parameters.Add(new SQLiteParameter("@DR", gltran2.Debit));
                            cmd.Parameters.Add(new SQLiteParameter("@CR", gltran2.Credit));
                            // Remarks are rewritten before storage: the ordinal, case-sensitive
                            // Replace inserts "FQ" after every "Inv # ", so "Inv # 1042 paid" is
                            // stored as "Inv # FQ1042 paid", while "inv # 1042" is left unchanged.
                            // GetGltran2s does not undo this. A null Remarks throws
                            // NullReferenceException and the whole batch is rolled back.
                            string remarks = gltran2.Remarks.Replace("Inv # ", "Inv # FQ");

                            cmd.Parameters.Add(new SQLiteParameter("@REMARKS", remarks));
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_KEY", gltran2.TransactionKey));
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_CODE", gltran2.TransactionCode));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", gltran2.Deleted));

                            // The text is assigned on every pass though it does not change; values
                            // reach SQL only through the named parameters.
                            cmd.CommandText = @"insert into Gltran2 (ID,TRAN_TYPE,TRAN_DATE,STATUS,ACCOUNT,DR,CR,REMARKS,TRAN_KEY,TRAN_CODE,DELETED) values (@Id, @TRAN_TYPE,@TRAN_DATE,@STATUS,@ACCOUNT,@DR,@CR,@REMARKS,@TRAN_KEY,@TRAN_CODE,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        // Rows become durable only at this commit; if the loop throws first,
                        // nothing from this call is kept.
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every Gltran2 row as a GLDetail, in whatever order SQLite returns them since there
        /// is no ORDER BY; an empty table gives an empty list, not null.
        /// </summary>
        public List<GLDetail> GetGltran2s()
        {
            var gltran2s = new List<GLDetail>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // No filter on DELETED, so rows flagged as deleted are returned too, with Deleted
                // set.
                string sql = "select * from Gltran2";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // TRAN_DATE is read as text and parsed with DateTime.Parse under
                                // the current culture, so text that culture cannot read throws
                                // FormatException. TRAN_CODE, DR, CR and DELETED go through
                                // Convert without a null check and throw on NULL, and ID must be
                                // GUID text; any such failure ends the load with no list returned.
                                // REMARKS comes back with the FQ prefix SaveGltran2 added.
                                GLDetail gltran2 = new GLDetail()
                                {
                                    TransactionType = rdr["TRAN_TYPE"].ToString(),
                                    TransactionCode = Convert.ToInt32(rdr["TRAN_CODE"]),
                                    TransactionKey = rdr["TRAN_KEY"].ToString(),
                                    Status = rdr["STATUS"].ToString(),
                                    Account = rdr["ACCOUNT"].ToString(),
                                    Debit = Convert.ToDecimal(rdr["DR"]),
                                    Credit = Convert.ToDecimal(rdr["CR"]),
                                    TransactionDate = DateTime.Parse(rdr["TRAN_DATE"].ToString()),
                                    Remarks = rdr["REMARKS"].ToString(),
                                    GLDetailID = Guid.Parse(rdr["ID"].ToString()),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                gltran2s.Add(gltran2);
                            }
                        }
                    }
                }
            }
            return gltran2s;
        }

        /// <summary>
        /// Inserts uncleared items into Uncleared as one all-or-nothing batch, storing each field
        /// as given without rewriting any of them.
        /// </summary>
        public void SaveUncleared(List<Uncleared> uncleareds)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // As in the other batch inserts, the single command runs inside the connection's
                // transaction.
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var uncleared in uncleareds)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@ID", uncleared.UnclearedID));
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_DATE", uncleared.TransactionDate));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", uncleared.Account));
                            cmd.Parameters.Add(new SQLiteParameter("@DR", uncleared.Debit));
                            cmd.Parameters.Add(new SQLiteParameter("@CR", uncleared.Credit));
                            cmd.Parameters.Add(new SQLiteParameter("@REMARKS", uncleared.Remarks));
                            cmd.Parameters.Add(new SQLiteParameter("@CHEQUE", uncleared.Cheque));
                            cmd.Parameters.Add(new SQLiteParameter("@CLEARED", uncleared.Cleared));
                            cmd.Parameters.Add(new SQLiteParameter("@BANKED", uncleared.Banked));
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_KEY", uncleared.TransactionKey));
                            // TransactionCode may be null here; GetUncleareds reads a NULL
                            // TRAN_CODE back as null instead of throwing, unlike the TRAN_CODE
                            // read in GetGltran2s.
                            cmd.Parameters.Add(new SQLiteParameter("@TRAN_CODE", uncleared.TransactionCode));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", uncleared.Deleted));

                            cmd.CommandText = @"insert into Uncleared (ID,TRAN_DATE,ACCOUNT,DR,CR,REMARKS,CHEQUE,CLEARED,BANKED,TRAN_KEY,TRAN_CODE,DELETED) values (@ID,@TRAN_DATE,@ACCOUNT,@DR,@CR,@REMARKS,@CHEQUE,@CLEARED,@BANKED,@TRAN_KEY,@TRAN_CODE,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        // Nothing from this call is stored before this commit.
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads all Uncleared rows in unspecified order, including rows with DELETED set; an empty
        /// table returns an empty list.
        /// </summary>
        public List<Uncleared> GetUncleareds()
        {
            var uncleareds = new List<Uncleared>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Uncleared";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // Only TRAN_CODE is null-checked. DR, CR, CLEARED and DELETED
                                // throw on NULL, TRAN_DATE is parsed under the current culture and
                                // ID must be GUID text, so one bad row aborts the load. BANKED and
                                // CHEQUE are kept as text, with NULL turned into an empty string.
                                Uncleared uncleared = new Uncleared()
                                {
                                    Banked = rdr["BANKED"].ToString(),
                                    TransactionCode = rdr["TRAN_CODE"] != DBNull.Value ? Convert.ToInt32(rdr["TRAN_CODE"]) : (int?)null,
                                    TransactionKey = rdr["TRAN_KEY"].ToString(),
                                    Cheque = rdr["CHEQUE"].ToString(),
                                    Account = rdr["ACCOUNT"].ToString(),
                                    Debit = Convert.ToDecimal(rdr["DR"]),
                                    Credit = Convert.ToDecimal(rdr["CR"]),
                                    TransactionDate = DateTime.Parse(rdr["TRAN_DATE"].ToString()),
                                    Remarks = rdr["REMARKS"].ToString(),
                                    Cleared = Convert.ToBoolean(rdr["CLEARED"]),
                                    UnclearedID = Guid.Parse(rdr["ID"].ToString()),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                uncleareds.Add(uncleared);
                            }
                        }
                    }
                }
            }
            return uncleareds;
        }

        /// <summary>
        /// Inserts debtor payments into DebtorPayment in one transaction, fifteen named values per
        /// row matched by name to the fifteen columns of the insert.
        /// </summary>
        public void SaveDebtorPayment(List<InvoicePayment> invoicePayments)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var invoicePayment in invoicePayments)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@ID", invoicePayment.InvoicePaymentID));
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", invoicePayment.InvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@PAID", invoicePayment.AmountPaid));
                            cmd.Parameters.Add(new SQLiteParameter("@PAYDATE", invoicePayment.PayDate));
                            cmd.Parameters.Add(new SQLiteParameter("@CHEQUE", invoicePayment.ChequeNo));
                            cmd.Parameters.Add(new SQLiteParameter("@INSURER_ID", invoicePayment.InsurerID));
                            cmd.Parameters.Add(new SQLiteParameter("@CUST_ID", invoicePayment.CustomerID));
                            cmd.Parameters.Add(new SQLiteParameter("@CUST_NAME", invoicePayment.CustomerName));
                            cmd.Parameters.Add(new SQLiteParameter("@BANK_ACC", invoicePayment.BankAccount));
                            // Factoring is written as the model holds it; GetDebtorPayments reads
                            // FACTORING back as a nullable bool.
                            cmd.Parameters.Add(new SQLiteParameter("@FACTORING", invoicePayment.Factoring));
                            cmd.Parameters.Add(new SQLiteParameter("@ADJUST_NO", invoicePayment.AdjustmentInvoiceID));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_PAID", invoicePayment.GSTPaid));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", invoicePayment.GSTAmount));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_FREE", invoicePayment.GSTFree));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", invoicePayment.Deleted));

                            // The verbatim string spans two lines; the break between the column
                            // list and the values list is plain whitespace to SQLite.
                            cmd.CommandText = @"insert into DebtorPayment (ID,INVNO,PAID,PAYDATE,CHEQUE,INSURER_ID,CUST_ID,CUST_NAME,BANK_ACC,FACTORING,ADJUST_NO,GST_PAID,GST_AMT,GST_FREE,DELETED)
                                values (@ID, @INVNO,@PAID,@PAYDATE,@CHEQUE,@INSURER_ID,@CUST_ID,@CUST_NAME,@BANK_ACC,@FACTORING,@ADJUST_NO,@GST_PAID,@GST_AMT,@GST_FREE,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        // A failure before this commit leaves DebtorPayment as it was before the
                        // call.
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every DebtorPayment row as an InvoicePayment; apart from ID and DELETED, each
        /// column is either null-checked or read as text, so NULLs there do not throw.
        /// </summary>
        public List<InvoicePayment> GetDebtorPayments()
        {
            var invoicePayments = new List<InvoicePayment>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from DebtorPayment";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // INSURER_ID, CUST_ID and ADJUST_NO are parsed from their string
                                // form with Guid.Parse, so a non-NULL value that is not GUID text
                                // throws FormatException and ends the load. GST_PAID is read as a
                                // nullable date, whereas GST_AMT and GST_FREE are nullable
                                // decimals.
                                InvoicePayment invoicePayment = new InvoicePayment()
                                {
                                    InvoiceNo = rdr["INVNO"].ToString(),
                                    AmountPaid = rdr["PAID"] != DBNull.Value ? Convert.ToDecimal(rdr["PAID"]) : (decimal?)null,
                                    PayDate = rdr["PAYDATE"] != DBNull.Value ? Convert.ToDateTime(rdr["PAYDATE"]) : (DateTime?)null,
                                    ChequeNo = rdr["CHEQUE"].ToString(),
                                    InsurerID = rdr["INSURER_ID"] != DBNull.Value ? Guid.Parse(rdr["INSURER_ID"].ToString()) : (Guid?)null,
                                    CustomerID = rdr["CUST_ID"] != DBNull.Value ? Guid.Parse(rdr["CUST_ID"].ToString()) : (Guid?)null,
                                    CustomerName = rdr["CUST_NAME"].ToString(),
                                    BankAccount = rdr["BANK_ACC"].ToString(),
                                    Factoring = rdr["FACTORING"] != DBNull.Value ? Convert.ToBoolean(rdr["FACTORING"]) : (bool?)null,
                                    AdjustmentInvoiceID = rdr["ADJUST_NO"] != DBNull.Value ? Guid.Parse(rdr["ADJUST_NO"].ToString()) : (Guid?)null,
                                    GSTPaid = rdr["GST_PAID"] != DBNull.Value ? Convert.ToDateTime(rdr["GST_PAID"]) : (DateTime?)null,
                                    GSTAmount = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    GSTFree = rdr["GST_FREE"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_FREE"]) : (decimal?)null,
                                    InvoicePaymentID = Guid.Parse(rdr["ID"].ToString()),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                invoicePayments.Add(invoicePayment);
                            }
                        }
                    }
                }
            }
            return invoicePayments;
        }

        /// <summary>
        /// Inserts invoice line items into Debtor2 in one transaction, storing in AMOUNT a per-unit
        /// ex-GST figure derived from the line total and quantity rather than the total itself.
        /// </summary>
        public void SaveDebtor2(List<InvoiceItem> invoiceItems)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var invoiceItem in invoiceItems)
                        {
                            // GetDebtor2 reads INVNO back as text, while GetDebtors parses the
                            // INVNO of the Debtor table as an int.
                            cmd.Parameters.Add(new SQLiteParameter("@ID", invoiceItem.InvoiceItemID));
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", invoiceItem.InvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@SCRIPT", invoiceItem.InvoiceItemDesc));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", invoiceItem.InvoiceGLCode));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", invoiceItem.Deleted));

                            // With a null Quantity the division gives nothing useful, and with
                            // zero and a non-null total it would throw DivideByZeroException, so
                            // both cases take the branch that stores no amount.
                            if (invoiceItem.Quantity == null || invoiceItem.Quantity == 0)
                            {
                                // This overload takes a name and a DbType, not a value, so the
                                // parameter's Value stays null and AMOUNT is written as NULL.
                                cmd.Parameters.Add(new SQLiteParameter("@AMOUNT", DbType.AnsiString));
                            }
                            else
                            {
                                // Per-unit price: a TotalExGST of 90 with Quantity 3 stores 30. If
                                // TotalExGST is null, the nullable division yields null and AMOUNT
                                // is stored as NULL.
                                cmd.Parameters.Add(new SQLiteParameter("@AMOUNT", invoiceItem.TotalExGST / invoiceItem.Quantity));
                            }
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", invoiceItem.GST));
                            cmd.Parameters.Add(new SQLiteParameter("@TOTALAMT", invoiceItem.TotalIncGST));
                            // QTY is stored as given, including null or 0, even on rows where
                            // AMOUNT was left NULL for that reason.
                            cmd.Parameters.Add(new SQLiteParameter("@QTY", invoiceItem.Quantity));

                            cmd.CommandText = @"insert into Debtor2 (ID,INVNO,SCRIPT,ACCOUNT,AMOUNT,GST_AMT,TOTALAMT,QTY,DELETED)
                                values (@ID, @INVNO,@SCRIPT,@ACCOUNT,@AMOUNT,@GST_AMT,@TOTALAMT,@QTY,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        // The batch is all or nothing, like the other list inserts.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Loads every Debtor2 row as an InvoiceItem; only ID and DELETED must be non-NULL.
        /// </summary>
        public List<InvoiceItem> GetDebtor2()
        {
            var invoiceItems = new List<InvoiceItem>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Debtor2";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // The amount columns use null-checked Convert.ToDecimal, so an
                                // AMOUNT stored as NULL for a zero or null quantity reads back as
                                // a null TotalExGST, and a NULL QTY as a null Quantity.
                                InvoiceItem invoiceItem = new InvoiceItem()
                                {
                                    InvoiceItemID = Guid.Parse(rdr["ID"].ToString()),
                                    InvoiceNo = rdr["INVNO"].ToString(),
                                    InvoiceItemDesc = rdr["SCRIPT"].ToString(),
                                    InvoiceGLCode = rdr["ACCOUNT"].ToString(),
                                    TotalExGST = rdr["AMOUNT"] != DBNull.Value ? Convert.ToDecimal(rdr["AMOUNT"]) : (decimal?)null,
                                    GST = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    TotalIncGST = rdr["TOTALAMT"] != DBNull.Value ? Convert.ToDecimal(rdr["TOTALAMT"]) : (decimal?)null,
                                    Quantity = rdr["QTY"] != DBNull.Value ? Convert.ToInt32(rdr["QTY"]) : (int?)null,
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                invoiceItems.Add(invoiceItem);
                            }
                        }
                    }
                }
            }
            return invoiceItems;
        }

        /// <summary>
        /// Inserts invoice headers into Debtor in one transaction; the thirty-two parameters match
        /// by name the thirty-two columns of the insert, so a new column needs its parameter plus
        /// an entry in both the column and values lists.
        /// </summary>
        public void SaveDebtor(List<Invoice> invoices)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var invoice in invoices)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@ID", invoice.InvoiceID));
                            // InvoiceNo is bound as the model holds it; GetDebtors parses INVNO
                            // back with Convert.ToInt32.
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", invoice.InvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@INVDATE", invoice.InvoiceDate));
                            cmd.Parameters.Add(new SQLiteParameter("@AMOUNT", invoice.TotalExGST));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", invoice.GST));
                            cmd.Parameters.Add(new SQLiteParameter("@TOTALAMT", invoice.TotalIncGST));
                            // Column names differ from the model here: PANEL holds LabourTotal,
                            // and further down RA holds RepairTotal and QTNNO holds QuoteID.
                            cmd.Parameters.Add(new SQLiteParameter("@PANEL", invoice.LabourTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@PAINT", invoice.PaintTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@PARTS", invoice.PartsTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@MISC", invoice.MiscTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@EXTRA_CHG", invoice.ExtraCharge));
                            cmd.Parameters.Add(new SQLiteParameter("@REFERENCE", invoice.Reference));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", invoice.InvoiceGLCode));
                            cmd.Parameters.Add(new SQLiteParameter("@INVTYPE", invoice.InvoiceType));
                            // GST_PAID takes GSTPaidDate, which GetDebtors reads back as a
                            // nullable date.
                            cmd.Parameters.Add(new SQLiteParameter("@GST_PAID", invoice.GSTPaidDate));
                            cmd.Parameters.Add(new SQLiteParameter("@APPLY_TO", invoice.ApplyTo));
                            cmd.Parameters.Add(new SQLiteParameter("@INV_REMARK", invoice.InvoiceRemark));
                            cmd.Parameters.Add(new SQLiteParameter("@QTNNO", invoice.QuoteID));
                            cmd.Parameters.Add(new SQLiteParameter("@EXTACC", invoice.ExternalAccount));
                            cmd.Parameters.Add(new SQLiteParameter("@EXPORTED", invoice.Exported));
                            cmd.Parameters.Add(new SQLiteParameter("@CHANGED", invoice.Changed));
                            cmd.Parameters.Add(new SQLiteParameter("@RR", invoice.RRTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@RA", invoice.RepairTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@SUBL", invoice.SubletTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@FG", invoice.FGTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@CRUSH", invoice.CrushTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@MECH", invoice.MechTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@CD", invoice.CDTotal));
                            cmd.Parameters.Add(new SQLiteParameter("@Customer", invoice.Customer));
                            cmd.Parameters.Add(new SQLiteParameter("@Insurer", invoice.Insurer));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", invoice.Deleted));
                            cmd.Parameters.Add(new SQLiteParameter("@SUFFIX", invoice.Suffix));

                            cmd.CommandText = @"insert into Debtor (ID,INVNO,INVDATE,AMOUNT,GST_AMT,TOTALAMT,PANEL,PAINT,PARTS,MISC,EXTRA_CHG,REFERENCE,ACCOUNT,INVTYPE,GST_PAID,APPLY_TO,INV_REMARK,QTNNO,EXTACC,EXPORTED,CHANGED,RR,RA,SUBL,FG,CRUSH,MECH,CD,Customer,Insurer,DELETED,SUFFIX)
                                values (@ID,@INVNO,@INVDATE,@AMOUNT,@GST_AMT,@TOTALAMT,@PANEL,@PAINT,@PARTS,@MISC,@EXTRA_CHG,@REFERENCE,@ACCOUNT,@INVTYPE,@GST_PAID,@APPLY_TO,@INV_REMARK,@QTNNO,@EXTACC,@EXPORTED,@CHANGED,@RR,@RA,@SUBL,@FG,@CRUSH,@MECH,@CD,@Customer,@Insurer,@DELETED,@SUFFIX)";
                            cmd.ExecuteNonQuery();
                        }
                        // The single commit makes all headers from this call visible together.
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every Debtor row as an Invoice, mapping each optional numeric, date, flag and GUID
        /// column from NULL to null.
        /// </summary>
        public List<Invoice> GetDebtors()
        {
            var invoices = new List<Invoice>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                // Rows with DELETED set are returned too; any filtering is up to the caller.
                string sql = "select * from Debtor";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // INVNO goes through Convert.ToInt32 on its string form, so
                                // non-numeric text or a NULL (which becomes an empty string)
                                // throws FormatException and ends the load; INVDATE is parsed with
                                // DateTime.Parse under the current culture. The text columns such
                                // as Reference, ACCOUNT, INV_REMARK, Customer and SUFFIX are
                                // trimmed, so leading and trailing spaces are not returned.
                                Invoice invoice = new Invoice()
                                {
                                    InvoiceID = Guid.Parse(rdr["ID"].ToString()),
                                    InvoiceNo = Convert.ToInt32(rdr["INVNO"].ToString()),
                                    InvoiceDate = DateTime.Parse(rdr["INVDATE"].ToString()),
                                    TotalExGST = rdr["AMOUNT"] != DBNull.Value ? Convert.ToDecimal(rdr["AMOUNT"]) : (decimal?)null,
                                    GST = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    TotalIncGST = rdr["TOTALAMT"] != DBNull.Value ? Convert.ToDecimal(rdr["TOTALAMT"]) : (decimal?)null,
                                    LabourTotal = rdr["PANEL"] != DBNull.Value ? Convert.ToDecimal(rdr["PANEL"]) : (decimal?)null,
                                    PaintTotal = rdr["PAINT"] != DBNull.Value ? Convert.ToDecimal(rdr["PAINT"]) : (decimal?)null,
                                    PartsTotal = rdr["PARTS"] != DBNull.Value ? Convert.ToDecimal(rdr["PARTS"]) : (decimal?)null,
                                    MiscTotal = rdr["MISC"] != DBNull.Value ? Convert.ToDecimal(rdr["MISC"]) : (decimal?)null,
                                    ExtraCharge = rdr["EXTRA_CHG"] != DBNull.Value ? Convert.ToDecimal(rdr["EXTRA_CHG"]) : (decimal?)null,
                                    Reference = rdr["Reference"].ToString().Trim(),
                                    InvoiceGLCode = rdr["ACCOUNT"].ToString().Trim(),
                                    InvoiceType = rdr["INVTYPE"] != DBNull.Value ? Convert.ToInt32(rdr["INVTYPE"]) : (int?)null,
                                    GSTPaidDate = rdr["GST_PAID"] != DBNull.Value ? Convert.ToDateTime(rdr["GST_PAID"]) : (DateTime?)null,
                                    ApplyTo = rdr["APPLY_TO"] != DBNull.Value ? Guid.Parse(rdr["APPLY_TO"].ToString()) : (Guid?)null,
                                    InvoiceRemark = rdr["INV_REMARK"].ToString().Trim(),
                                    ExternalAccount = rdr["EXTACC"].ToString().Trim(),
                                    Exported = rdr["EXPORTED"] != DBNull.Value ? Convert.ToBoolean(rdr["EXPORTED"]) : (bool?)null,
                                    Changed = rdr["CHANGED"] != DBNull.Value ? Convert.ToBoolean(rdr["CHANGED"]) : (bool?)null,
                                    RRTotal = rdr["RR"] != DBNull.Value ? Convert.ToDecimal(rdr["RR"]) : (decimal?)null,
                                    RepairTotal = rdr["RA"] != DBNull.Value ? Convert.ToDecimal(rdr["RA"]) : (decimal?)null,
                                    SubletTotal = rdr["SUBL"] != DBNull.Value ? Convert.ToDecimal(rdr["SUBL"]) : (decimal?)null,
                                    FGTotal = rdr["FG"] != DBNull.Value ? Convert.ToDecimal(rdr["FG"]) : (decimal?)null,
                                    CrushTotal = rdr["CRUSH"] != DBNull.Value ? Convert.ToDecimal(rdr["CRUSH"]) : (decimal?)null,
                                    MechTotal = rdr["MECH"] != DBNull.Value ? Convert.ToDecimal(rdr["MECH"]) : (decimal?)null,
                                    CDTotal = rdr["CD"] != DBNull.Value ? Convert.ToDecimal(rdr["CD"]) : (decimal?)null,
                                    Customer = rdr["Customer"].ToString().Trim(),
                                    Insurer = rdr["Insurer"].ToString().Trim(),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"]),
                                    Suffix = rdr["SUFFIX"].ToString().Trim()
                                };
                                invoices.Add(invoice);
                            }
                        }
                    }
                }
            }
            return invoices;
        }

        /// <summary>
        /// Inserts creditor invoices into Creditor as one batch; a failure part-way leaves the
        /// table as it was before the call.
        /// </summary>
        public void SaveCreditor(List<CreditorInvoice> creditorinvoices)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var creditorinvoice in creditorinvoices)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@ID", creditorinvoice.CreditorInvoiceID));
                            cmd.Parameters.Add(new SQLiteParameter("@VENDOR_ID", creditorinvoice.VendorID));
                            // INVNO is bound as given; GetCreditorInvoice reads it back as text,
                            // unlike the int parse used for the Debtor table.
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", creditorinvoice.InvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@INVDATE", creditorinvoice.InvoiceDate));
                            cmd.Parameters.Add(new SQLiteParameter("@PONO", creditorinvoice.PurchaseOrderID));
                            // The model's GLCode goes into ACCOUNT and PurchaseOrderID into PONO;
                            // GetCreditorInvoice maps ACCOUNT back to GLCode.
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", creditorinvoice.GLCode));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_PAID", creditorinvoice.GSTPaid));
                            cmd.Parameters.Add(new SQLiteParameter("@ABN", creditorinvoice.ABN));
                            cmd.Parameters.Add(new SQLiteParameter("@CAPITAL", creditorinvoice.Capital));
                            cmd.Parameters.Add(new SQLiteParameter("@BAS", creditorinvoice.BAS));
                            cmd.Parameters.Add(new SQLiteParameter("@DUE", creditorinvoice.Due));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_FREE", creditorinvoice.GSTFree));
                            cmd.Parameters.Add(new SQLiteParameter("@AMOUNT", creditorinvoice.Amount));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", creditorinvoice.GSTAmount));
                            cmd.Parameters.Add(new SQLiteParameter("@TOTALAMT", creditorinvoice.TotalAmount));
                            cmd.Parameters.Add(new SQLiteParameter("@FACTORED", creditorinvoice.Factored));
                            cmd.Parameters.Add(new SQLiteParameter("@REMARKS", creditorinvoice.Remarks));
                            cmd.Parameters.Add(new SQLiteParameter("@PARTSCHECK_PRTRTN_NO", creditorinvoice.PartsCheckInvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@VENDORNAME", creditorinvoice.VendorName));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", creditorinvoice.Deleted));

                            // Twenty columns and twenty parameters, paired by name rather than by
                            // position.
                            cmd.CommandText = @"insert into Creditor (ID,VENDOR_ID,INVNO,INVDATE,PONO,ACCOUNT,GST_PAID,ABN,CAPITAL,BAS,DUE,GST_FREE,AMOUNT,GST_AMT,TOTALAMT,FACTORED,REMARKS,PARTSCHECK_PRTRTN_NO,VENDORNAME,DELETED)
                                values (@ID,@VENDOR_ID,@INVNO,@INVDATE,@PONO,@ACCOUNT,@GST_PAID,@ABN,@CAPITAL,@BAS,@DUE,@GST_FREE,@AMOUNT,@GST_AMT,@TOTALAMT,@FACTORED,@REMARKS,@PARTSCHECK_PRTRTN_NO,@VENDORNAME,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every Creditor row as a CreditorInvoice, in unspecified order.
        /// </summary>
        public List<CreditorInvoice> GetCreditorInvoice()
        {
            var creditorinvoices = new List<CreditorInvoice>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Creditor";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // INVDATE is required: Convert.ToDateTime throws on NULL and on
                                // text it cannot read as a date. CAPITAL, BAS and FACTORED come
                                // back as nullable ints and DUE and GST_PAID as nullable dates,
                                // while ID must be GUID text and DELETED non-NULL.
                                CreditorInvoice creditorinvoice = new CreditorInvoice()
                                {
                                    InvoiceNo = rdr["INVNO"].ToString(),
                                    InvoiceDate = Convert.ToDateTime(rdr["INVDATE"]),
                                    GLCode = rdr["ACCOUNT"].ToString(),
                                    GSTPaid = rdr["GST_PAID"] != DBNull.Value ? Convert.ToDateTime(rdr["GST_PAID"]) : (DateTime?)null,
                                    ABN = rdr["ABN"].ToString(),
                                    Capital = rdr["CAPITAL"] != DBNull.Value ? Convert.ToInt32(rdr["CAPITAL"]) : (int?)null,
                                    BAS = rdr["BAS"] != DBNull.Value ? Convert.ToInt32(rdr["BAS"]) : (int?)null,
                                    Due = rdr["DUE"] != DBNull.Value ? Convert.ToDateTime(rdr["DUE"]) : (DateTime?)null,
                                    GSTFree = rdr["GST_FREE"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_FREE"]) : (decimal?)null,
                                    Amount = rdr["AMOUNT"] != DBNull.Value ? Convert.ToDecimal(rdr["AMOUNT"]) : (decimal?)null,
                                    GSTAmount = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    TotalAmount = rdr["TOTALAMT"] != DBNull.Value ? Convert.ToDecimal(rdr["TOTALAMT"]) : (decimal?)null,
                                    Factored = rdr["FACTORED"] != DBNull.Value ? Convert.ToInt32(rdr["FACTORED"]) : (int?)null,
                                    Remarks = rdr["REMARKS"].ToString(),
                                    PartsCheckInvoiceNo = rdr["PARTSCHECK_PRTRTN_NO"].ToString(),
                                    VendorName = rdr["VENDORNAME"].ToString(),
                                    CreditorInvoiceID = Guid.Parse(rdr["ID"].ToString()),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                creditorinvoices.Add(creditorinvoice);
                            }
                        }
                    }
                }
            }
            return creditorinvoices;
        }

        /// <summary>
        /// Inserts creditor invoice line items into Creditor2 in one transaction; AmountExGST is
        /// stored in AMOUNT and AmountIncGST in TOTALAMT.
        /// </summary>
        public void SaveCreditor2(List<CreditorInvoiceItem> creditorInvoiceItems)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var creditorInvoiceItem in creditorInvoiceItems)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@ID", creditorInvoiceItem.CreditorInvoiceItemID));
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", creditorInvoiceItem.InvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@DESCRIPT", creditorInvoiceItem.ItemDesc));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", creditorInvoiceItem.ItemGLCode));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_FREE", creditorInvoiceItem.GSTFree));
                            cmd.Parameters.Add(new SQLiteParameter("@AMOUNT", creditorInvoiceItem.AmountExGST));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", creditorInvoiceItem.GST));
                            cmd.Parameters.Add(new SQLiteParameter("@TOTALAMT", creditorInvoiceItem.AmountIncGST));
                            cmd.Parameters.Add(new SQLiteParameter("@VENDORNAME", creditorInvoiceItem.VendorName));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", creditorInvoiceItem.Deleted));

                            // The column list puts AMOUNT before GST_FREE, the reverse of the
                            // order the parameters were added; matching is by name, so the order
                            // does not matter.
                            cmd.CommandText = @"insert into Creditor2 (ID,INVNO,DESCRIPT,ACCOUNT,AMOUNT,GST_FREE,GST_AMT,TOTALAMT,VENDORNAME,DELETED)
                                values (@ID, @INVNO,@DESCRIPT,@ACCOUNT,@AMOUNT,@GST_FREE,@GST_AMT,@TOTALAMT,@VENDORNAME,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Loads every Creditor2 row as a CreditorInvoiceItem; the three amount columns and
        /// GST_FREE are nullable, while ID and DELETED are required.
        /// </summary>
        public List<CreditorInvoiceItem> GetCreditor2()
        {
            var creditorinvoices = new List<CreditorInvoiceItem>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Creditor2";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // DESCRIPT and ACCOUNT are not trimmed here, unlike the text
                                // columns in GetDebtors, so any stored surrounding whitespace is
                                // kept.
                                CreditorInvoiceItem creditorinvoice = new CreditorInvoiceItem()
                                {
                                    CreditorInvoiceItemID = Guid.Parse(rdr["ID"].ToString()),
                                    InvoiceNo = rdr["INVNO"].ToString(),
                                    ItemDesc = rdr["DESCRIPT"].ToString(),
                                    ItemGLCode = rdr["ACCOUNT"].ToString(),
                                    AmountExGST = rdr["AMOUNT"] != DBNull.Value ? Convert.ToDecimal(rdr["AMOUNT"]) : (decimal?)null,
                                    GST = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    GSTFree = rdr["GST_FREE"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_FREE"]) : (decimal?)null,
                                    AmountIncGST = rdr["TOTALAMT"] != DBNull.Value ? Convert.ToDecimal(rdr["TOTALAMT"]) : (decimal?)null,
                                    VendorName = rdr["VENDORNAME"].ToString(),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                creditorinvoices.Add(creditorinvoice);
                            }
                        }
                    }
                }
            }
            return creditorinvoices;
        }

        /// <summary>
        /// Inserts creditor payments into CreditorPayment in one transaction; CREDITOR_ID takes the
        /// model's CreditorInvoiceID and VENDOR_ID its VendorID.
        /// </summary>
        public void SaveCreditorPayment(List<CreditorPayment> creditorpayments)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var creditorpayment in creditorpayments)
                        {
                            // INVNO is bound ahead of ID, matching the column order of this
                            // insert; as elsewhere, only the names have to match.
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", creditorpayment.InvoiceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@ID", creditorpayment.CreditorPaymentID));
                            cmd.Parameters.Add(new SQLiteParameter("@CREDITOR_ID", creditorpayment.CreditorInvoiceID));
                            cmd.Parameters.Add(new SQLiteParameter("@PAID", creditorpayment.Paid));
                            cmd.Parameters.Add(new SQLiteParameter("@PAYDATE", creditorpayment.PayDate));
                            cmd.Parameters.Add(new SQLiteParameter("@CHEQUE", creditorpayment.Cheque));
                            cmd.Parameters.Add(new SQLiteParameter("@BANK_ACC", creditorpayment.BankAccount));
                            cmd.Parameters.Add(new SQLiteParameter("@REF_NO", creditorpayment.ReferenceNo));
                            cmd.Parameters.Add(new SQLiteParameter("@VENDOR_ID", creditorpayment.VendorID));
                            // TaxWh goes to TAX_WH and WHPaid to WH_PAID; GetCreditorPayment reads
                            // the first as a nullable decimal and the second as a nullable date.
                            cmd.Parameters.Add(new SQLiteParameter("@TAX_WH", creditorpayment.TaxWh));
                            cmd.Parameters.Add(new SQLiteParameter("@FACTORING", creditorpayment.Factoring));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_PAID", creditorpayment.GSTPaid));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", creditorpayment.GSTAmount));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_FREE", creditorpayment.GSTFree));
                            cmd.Parameters.Add(new SQLiteParameter("@WH_PAID", creditorpayment.WHPaid));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", creditorpayment.Deleted));

                            // Both lines of the verbatim string form one statement; the line break
                            // is plain whitespace to SQLite.
                            cmd.CommandText = @"insert into CreditorPayment (INVNO,ID,CREDITOR_ID,PAID,PAYDATE,CHEQUE,BANK_ACC,REF_NO,VENDOR_ID,TAX_WH,FACTORING,GST_PAID,GST_AMT,GST_FREE,WH_PAID,DELETED)
                                values (@INVNO,@ID,@CREDITOR_ID,@PAID,@PAYDATE,@CHEQUE,@BANK_ACC,@REF_NO,@VENDOR_ID,@TAX_WH,@FACTORING,@GST_PAID,@GST_AMT,@GST_FREE,@WH_PAID,@DELETED)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every CreditorPayment row as a CreditorPayment, including rows with DELETED set.
        /// </summary>
        public List<CreditorPayment> GetCreditorPayment()
        {
            var creditorpayments = new List<CreditorPayment>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from CreditorPayment";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // FACTORING is read here as a nullable int, whereas the FACTORING
                                // column of DebtorPayment is read as a nullable bool by
                                // GetDebtorPayments. CHEQUE, INVNO, BANK_ACC and REF_NO become
                                // empty strings when NULL; ID must be GUID text.
                                CreditorPayment creditorpayment = new CreditorPayment()
                                {
                                    Paid = rdr["PAID"] != DBNull.Value ? Convert.ToDecimal(rdr["PAID"]) : (decimal?)null,
                                    PayDate = rdr["PAYDATE"] != DBNull.Value ? Convert.ToDateTime(rdr["PAYDATE"]) : (DateTime?)null,
                                    Cheque = rdr["CHEQUE"].ToString(),
                                    InvoiceNo = rdr["INVNO"].ToString(),
                                    BankAccount = rdr["BANK_ACC"].ToString(),
                                    ReferenceNo = rdr["REF_NO"].ToString(),
                                    TaxWh = rdr["TAX_WH"] != DBNull.Value ? Convert.ToDecimal(rdr["TAX_WH"]) : (decimal?)null,
                                    Factoring = rdr["FACTORING"] != DBNull.Value ? Convert.ToInt32(rdr["FACTORING"]) : (int?)null,
                                    GSTPaid = rdr["GST_PAID"] != DBNull.Value ? Convert.ToDateTime(rdr["GST_PAID"]) : (DateTime?)null,
                                    GSTAmount = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    GSTFree = rdr["GST_FREE"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_FREE"]) : (decimal?)null,
                                    WHPaid = rdr["WH_PAID"] != DBNull.Value ? Convert.ToDateTime(rdr["WH_PAID"]) : (DateTime?)null,
                                    CreditorPaymentID = Guid.Parse(rdr["ID"].ToString()),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                creditorpayments.Add(creditorpayment);
                            }
                        }
                    }
                }
            }
            return creditorpayments;
        }

        /// <summary>
        /// Inserts credit returns into the Crreturn table in one transaction.
        /// </summary>
        public void SaveCreditReturn(List<CreditReturn> creditreturns)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var creditreturn in creditreturns)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@ID", creditreturn.CreditReturnID));
                            cmd.Parameters.Add(new SQLiteParameter("@CRNO", creditreturn.CreditNo));
                            cmd.Parameters.Add(new SQLiteParameter("@CRDATE", creditreturn.CreditDate));
                            // INVNO here takes the model's CreditorInvoiceID and PONO its
                            // PurchaseOrderItemID, so these columns hold those values despite
                            // their names.
                            cmd.Parameters.Add(new SQLiteParameter("@INVNO", creditreturn.CreditorInvoiceID));
                            cmd.Parameters.Add(new SQLiteParameter("@RECDATE", creditreturn.RecDate));
                            cmd.Parameters.Add(new SQLiteParameter("@PONO", creditreturn.PurchaseOrderItemID));
                            cmd.Parameters.Add(new SQLiteParameter("@RET", creditreturn.Return));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", creditreturn.Account));
                            cmd.Parameters.Add(new SQLiteParameter("@TOTALAMT", creditreturn.TotalAmount));
                            cmd.Parameters.Add(new SQLiteParameter("@GST_AMT", creditreturn.GSTAmount));
                            cmd.Parameters.Add(new SQLiteParameter("@AMOUNT", creditreturn.Amount));
                            cmd.Parameters.Add(new SQLiteParameter("@SCRIPT", creditreturn.Script));
                            cmd.Parameters.Add(new SQLiteParameter("@PARTNO", creditreturn.PartNo));
                            cmd.Parameters.Add(new SQLiteParameter("@VENDOR_ID", creditreturn.VendorID));
                            cmd.Parameters.Add(new SQLiteParameter("@QTYCRED", creditreturn.QtyCredited));
                            cmd.Parameters.Add(new SQLiteParameter("@PARTSCHECK_PRTRTN_NO", creditreturn.PartsCheckCreditNo));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", creditreturn.Deleted));
                            cmd.Parameters.Add(new SQLiteParameter("@VendorName", creditreturn.VendorName));

                            cmd.CommandText = @"insert into Crreturn (ID,CRNO,CRDATE,INVNO,RECDATE,PONO,RET,ACCOUNT,TOTALAMT,GST_AMT,AMOUNT,SCRIPT,PARTNO,VENDOR_ID,QTYCRED,PARTSCHECK_PRTRTN_NO,DELETED,VendorName)
                                values (@ID,@CRNO,@CRDATE,@INVNO,@RECDATE,@PONO,@RET,@ACCOUNT,@TOTALAMT,@GST_AMT,@AMOUNT,@SCRIPT,@PARTNO,@VENDOR_ID,@QTYCRED,@PARTSCHECK_PRTRTN_NO,@DELETED,@VendorName)";
                            cmd.ExecuteNonQuery();
                        }
                        // The whole list is kept only if every insert succeeded.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Loads every credit return. The select names the table CRReturn while SaveCreditReturn
        /// and ClearAllTables use Crreturn; SQLite matches table names without regard to case, so
        /// all three refer to the same table.
        /// </summary>
        public List<CreditReturn> GetCreditReturn()
        {
            var creditreturns = new List<CreditReturn>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from CRReturn";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // RET and QTYCRED come back as nullable ints and CRDATE and
                                // RECDATE as nullable dates; ID must be GUID text and DELETED
                                // non-NULL, or the load throws.
                                CreditReturn creditreturn = new CreditReturn()
                                {
                                    CreditNo = rdr["CRNO"].ToString(),
                                    CreditDate = rdr["CRDATE"] != DBNull.Value ? Convert.ToDateTime(rdr["CRDATE"]) : (DateTime?)null,
                                    RecDate = rdr["RECDATE"] != DBNull.Value ? Convert.ToDateTime(rdr["RECDATE"]) : (DateTime?)null,
                                    Return = rdr["RET"] != DBNull.Value ? Convert.ToInt32(rdr["RET"]) : (int?)null,
                                    Account = rdr["ACCOUNT"].ToString(),
                                    TotalAmount = rdr["TOTALAMT"] != DBNull.Value ? Convert.ToDecimal(rdr["TOTALAMT"]) : (decimal?)null,
                                    GSTAmount = rdr["GST_AMT"] != DBNull.Value ? Convert.ToDecimal(rdr["GST_AMT"]) : (decimal?)null,
                                    Amount = rdr["AMOUNT"] != DBNull.Value ? Convert.ToDecimal(rdr["AMOUNT"]) : (decimal?)null,
                                    Script = rdr["SCRIPT"].ToString(),
                                    PartNo = rdr["PARTNO"].ToString(),
                                    QtyCredited = rdr["QTYCRED"] != DBNull.Value ? Convert.ToInt32(rdr["QTYCRED"]) : (int?)null,
                                    PartsCheckCreditNo = rdr["PARTSCHECK_PRTRTN_NO"].ToString(),
                                    CreditReturnID = Guid.Parse(rdr["ID"].ToString()),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"]),
                                    VendorName = rdr["VendorName"].ToString()
                                };
                                creditreturns.Add(creditreturn);
                            }
                        }
                    }
                }
            }
            return creditreturns;
        }

        /// <summary>
        /// Empties fifteen data tables in one transaction, so either all are cleared or, if any
        /// delete throws, none are. The credential, WebServiceSetting and AccMapping tables are
        /// left alone, so the saved login, service settings and account mappings survive.
        /// </summary>
        public void ClearAllTables()
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        // One command runs each delete in turn with only its text replaced; no
                        // parameters are involved.
                        cmd.CommandText = @"delete from Order2 ";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Order1 ";
                        cmd.ExecuteNonQuery();

                        // Same table that GetCreditReturn reads as CRReturn.
                        cmd.CommandText = @"delete from Crreturn ";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from CreditorPayment";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Creditor";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Creditor2";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from DebtorPayment";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Debtor";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Debtor2";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Uncleared";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Gltran2";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Vendor";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Customer";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"delete from Insurer";
                        cmd.ExecuteNonQuery();

                        // ExportLog is cleared too, so afterwards GetExportLog returns an empty
                        // list for both flag values.
                        cmd.CommandText = @"delete from ExportLog";
                        cmd.ExecuteNonQuery();

                        // The deletions take effect only here; an exception earlier leaves every
                        // table as it was.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts vendors in one transaction.
        /// </summary>
        public void SaveVendor(List<Vendor> vendors)
        {
            // Follows the same pattern as the other batch inserts: a fresh connection, one reused
            // command and a single commit.
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var vendor in vendors)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@VENDOR_ID", vendor.VendorID));
                            cmd.Parameters.Add(new SQLiteParameter("@NAME", vendor.Name));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCNO", vendor.AccountNo));
                            // Discount is stored as given; GetVendor reads DISCOUNT back as a
                            // nullable decimal, so a null discount survives the round trip.
                            cmd.Parameters.Add(new SQLiteParameter("@DISCOUNT", vendor.Discount));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", vendor.VendorGLCode));
                            cmd.Parameters.Add(new SQLiteParameter("@VENDOR_ABN", vendor.ABN));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", vendor.Deleted));
                            cmd.Parameters.Add(new SQLiteParameter("@Street", vendor.Street));
                            cmd.Parameters.Add(new SQLiteParameter("@Suburb", vendor.Suburb));
                            cmd.Parameters.Add(new SQLiteParameter("@Phone", vendor.Phone));
                            cmd.Parameters.Add(new SQLiteParameter("@Email", vendor.Email));

                            cmd.CommandText = @"insert into Vendor (VENDOR_ID,NAME,ACCNO,DISCOUNT,ACCOUNT,VENDOR_ABN,DELETED,Street,Suburb,Phone,Email)
                                values (@VENDOR_ID,@NAME,@ACCNO,@DISCOUNT,@ACCOUNT,@VENDOR_ABN,@DELETED,@Street,@Suburb,@Phone,@Email)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every Vendor row. Text columns turn NULL into an empty string, so a caller cannot
        /// tell a missing phone or email from an empty one; VENDOR_ID must be GUID text and DELETED
        /// non-NULL.
        /// </summary>
        public List<Vendor> GetVendor()
        {
            var vendors = new List<Vendor>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Vendor";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                Vendor vendor = new Vendor()
                                {
                                    Name = rdr["NAME"].ToString(),
                                    AccountNo = rdr["ACCNO"].ToString(),
                                    VendorGLCode = rdr["ACCOUNT"].ToString(),
                                    ABN = rdr["VENDOR_ABN"].ToString(),
                                    Discount = rdr["DISCOUNT"] != DBNull.Value ? Convert.ToDecimal(rdr["DISCOUNT"]) : (decimal?)null,
                                    VendorID = Guid.Parse(rdr["VENDOR_ID"].ToString()),
                                    Street = rdr["Street"].ToString(),
                                    Suburb = rdr["Suburb"].ToString(),
                                    Phone = rdr["Phone"].ToString(),
                                    Email = rdr["Email"].ToString(),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                vendors.Add(vendor);
                            }
                        }
                    }
                }
            }
            return vendors;
        }

        /// <summary>
        /// Inserts customers in one transaction.
        /// </summary>
        public void SaveCustomer(List<Customer> customers)
        {
            // Same connection, command and transaction handling as SaveVendor.
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var customer in customers)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@CUST_ID", customer.CustomerID));
                            // The model's FullName is stored in NAME, which GetCustomer maps back
                            // to FullName.
                            cmd.Parameters.Add(new SQLiteParameter("@NAME", customer.FullName));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", customer.Account));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", customer.Deleted));
                            cmd.Parameters.Add(new SQLiteParameter("@Street", customer.Street));
                            cmd.Parameters.Add(new SQLiteParameter("@Suburb", customer.Suburb));
                            cmd.Parameters.Add(new SQLiteParameter("@Phone", customer.Phone));
                            cmd.Parameters.Add(new SQLiteParameter("@Email", customer.Email));

                            cmd.CommandText = @"insert into Customer (CUST_ID,NAME,ACCOUNT,DELETED,Street,Suburb,Phone,Email)
                                values (@CUST_ID,@NAME,@ACCOUNT,@DELETED,@Street,@Suburb,@Phone,@Email)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every Customer row; only CUST_ID and DELETED must hold valid values, and the text
        /// columns default to empty strings when NULL.
        /// </summary>
        public List<Customer> GetCustomer()
        {
            var customers = new List<Customer>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Customer";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                Customer customer = new Customer()
                                {
                                    FullName = rdr["NAME"].ToString(),
                                    Account = rdr["ACCOUNT"].ToString(),
                                    CustomerID = Guid.Parse(rdr["CUST_ID"].ToString()),
                                    Street = rdr["Street"].ToString(),
                                    Suburb = rdr["Suburb"].ToString(),
                                    Phone = rdr["Phone"].ToString(),
                                    Email = rdr["Email"].ToString(),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                customers.Add(customer);
                            }
                        }
                    }
                }
            }
            return customers;
        }

        /// <summary>
        /// Inserts insurers in one transaction.
        /// </summary>
        public void SaveInsurer(List<Insurer> insurers)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var insurer in insurers)
                        {
                            // The insert below names the table insurer while GetInsurer and
                            // ClearAllTables use Insurer, which SQLite treats as the same table.
                            cmd.Parameters.Add(new SQLiteParameter("@InsurerID", insurer.InsurerID));
                            cmd.Parameters.Add(new SQLiteParameter("@NAME", insurer.Name));
                            cmd.Parameters.Add(new SQLiteParameter("@REPAIRER", insurer.RepairerID));
                            cmd.Parameters.Add(new SQLiteParameter("@NEW_MU", insurer.NewMarkup));
                            cmd.Parameters.Add(new SQLiteParameter("@ACCOUNT", insurer.InsurerGLCode));
                            cmd.Parameters.Add(new SQLiteParameter("@INSUR_ABN", insurer.ABN));
                            cmd.Parameters.Add(new SQLiteParameter("@ARNIE", insurer.Arnie));
                            cmd.Parameters.Add(new SQLiteParameter("@PNET", insurer.PNET));
                            cmd.Parameters.Add(new SQLiteParameter("@EXCESS_GST", insurer.ExcessGST));
                            cmd.Parameters.Add(new SQLiteParameter("@LABOURTYPE", insurer.LabourType));
                            // PANEL_CON1 holds PanelCons and PANEL_CON2 PanelConsMin, and further
                            // down MARKUPSECOND holds UsedMarkup; the column names do not follow
                            // the property names, so GetInsurer shows the pairing for reading.
                            cmd.Parameters.Add(new SQLiteParameter("@PANEL_CON1", insurer.PanelCons));
                            cmd.Parameters.Add(new SQLiteParameter("@PANEL_CON2", insurer.PanelConsMin));
                            cmd.Parameters.Add(new SQLiteParameter("@PAINT_CON", insurer.PaintCons));
                            cmd.Parameters.Add(new SQLiteParameter("@VERO_BRAND", insurer.VeroBrand));
                            cmd.Parameters.Add(new SQLiteParameter("@PDR_TYPE", insurer.PDRType));
                            cmd.Parameters.Add(new SQLiteParameter("@AUTOPAINTLOADING", insurer.AutoPaintLoading));
                            cmd.Parameters.Add(new SQLiteParameter("@QUOTEMETHOD", insurer.QuotingMethod));
                            cmd.Parameters.Add(new SQLiteParameter("@MARKUPSECOND", insurer.UsedMarkup));
                            cmd.Parameters.Add(new SQLiteParameter("@MARKUPRECORE", insurer.RecoreMarkup));
                            cmd.Parameters.Add(new SQLiteParameter("@MARKUPAFTERMARKET", insurer.AfterMarketMarkup));
                            cmd.Parameters.Add(new SQLiteParameter("@DELETED", insurer.Deleted));
                            cmd.Parameters.Add(new SQLiteParameter("@Street", insurer.Street));
                            cmd.Parameters.Add(new SQLiteParameter("@Suburb", insurer.Suburb));
                            cmd.Parameters.Add(new SQLiteParameter("@Phone", insurer.Phone));
                            cmd.Parameters.Add(new SQLiteParameter("@Email", insurer.Email));

                            // The verbatim string spans four lines; the column and values lists
                            // each name the same twenty-five fields in the same order, and the
                            // line breaks are only whitespace.
                            cmd.CommandText = @"insert into insurer (InsurerID,NAME,REPAIRER,NEW_MU,ACCOUNT,INSUR_ABN,ARNIE,PNET,EXCESS_GST,LABOURTYPE,PANEL_CON1,PANEL_CON2,PAINT_CON,VERO_BRAND,PDR_TYPE,AUTOPAINTLOADING,
                                                     QUOTEMETHOD,MARKUPSECOND,MARKUPRECORE,MARKUPAFTERMARKET,DELETED,Street,Suburb,Phone,Email)
                                values (@InsurerID,@NAME,@REPAIRER,@NEW_MU,@ACCOUNT,@INSUR_ABN,@ARNIE,@PNET,@EXCESS_GST,@LABOURTYPE,@PANEL_CON1,@PANEL_CON2,@PAINT_CON,@VERO_BRAND,@PDR_TYPE,
                                @AUTOPAINTLOADING,@QUOTEMETHOD,@MARKUPSECOND,@MARKUPRECORE,@MARKUPAFTERMARKET,@DELETED,@Street,@Suburb,@Phone,@Email)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Loads every Insurer row as an Insurer, in unspecified order.
        /// </summary>
        public List<Insurer> GetInsurer()
        {
            var insurers = new List<Insurer>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from Insurer";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {

                                // PNET is the one flag read without a null check, so a NULL PNET
                                // throws InvalidCastException and ends the load, while ARNIE,
                                // EXCESS_GST and AUTOPAINTLOADING map NULL to null. PDR_TYPE is a
                                // nullable int and the markup and consumable columns are nullable
                                // decimals; InsurerID must be GUID text.
                                Insurer insurer = new Insurer()
                                {
                                    InsurerID = Guid.Parse(rdr["InsurerID"].ToString()),
                                    Name = rdr["NAME"].ToString(),
                                    RepairerID = rdr["REPAIRER"].ToString(),
                                    NewMarkup = rdr["NEW_MU"] != DBNull.Value ? Convert.ToDecimal(rdr["NEW_MU"]) : (decimal?)null,
                                    InsurerGLCode = rdr["ACCOUNT"].ToString(),
                                    ABN = rdr["INSUR_ABN"].ToString(),
                                    Arnie = rdr["ARNIE"] != DBNull.Value ? Convert.ToBoolean(rdr["ARNIE"]) : (bool?)null,
                                    PNET = Convert.ToBoolean(rdr["PNET"]),
                                    ExcessGST = rdr["EXCESS_GST"] != DBNull.Value ? Convert.ToBoolean(rdr["EXCESS_GST"]) : (bool?)null,
                                    LabourType = rdr["LABOURTYPE"].ToString(),
                                    PanelCons = rdr["PANEL_CON1"] != DBNull.Value ? Convert.ToDecimal(rdr["PANEL_CON1"]) : (decimal?)null,
                                    PanelConsMin = rdr["PANEL_CON2"] != DBNull.Value ? Convert.ToDecimal(rdr["PANEL_CON2"]) : (decimal?)null,
                                    PaintCons = rdr["PAINT_CON"] != DBNull.Value ? Convert.ToDecimal(rdr["PAINT_CON"]) : (decimal?)null,
                                    VeroBrand = rdr["VERO_BRAND"].ToString(),
                                    PDRType = rdr["PDR_TYPE"] != DBNull.Value ? Convert.ToInt32(rdr["PDR_TYPE"]) : (int?)null,
                                    AutoPaintLoading = rdr["AUTOPAINTLOADING"] != DBNull.Value ? Convert.ToBoolean(rdr["AUTOPAINTLOADING"]) : (bool?)null,
                                    QuotingMethod = rdr["QUOTEMETHOD"].ToString(),
                                    UsedMarkup = rdr["MARKUPSECOND"] != DBNull.Value ? Convert.ToDecimal(rdr["MARKUPSECOND"]) : (decimal?)null,
                                    RecoreMarkup = rdr["MARKUPRECORE"] != DBNull.Value ? Convert.ToDecimal(rdr["MARKUPRECORE"]) : (decimal?)null,
                                    AfterMarketMarkup = rdr["MARKUPAFTERMARKET"] != DBNull.Value ? Convert.ToDecimal(rdr["MARKUPAFTERMARKET"]) : (decimal?)null,
                                    Street = rdr["Street"].ToString(),
                                    Suburb = rdr["Suburb"].ToString(),
                                    Phone = rdr["Phone"].ToString(),
                                    Email = rdr["Email"].ToString(),
                                    Deleted = Convert.ToBoolean(rdr["DELETED"])
                                };
                                insurers.Add(insurer);
                            }
                        }
                    }
                }
            }
            return insurers;
        }

        /// <summary>
        /// Adds an AccMapping row for each incoming account that has no mapping yet, attaching an
        /// old account when one with the same name is found. Accounts that are already mapped are
        /// skipped, so an existing mapping is not updated.
        /// </summary>
        public void SaveGLAccount(List<GLAccount> gLAccounts)
        {
            WelneTecDatabase welneTecDatabase = new WelneTecDatabase();
            // The old accounts come from WelneTecDatabase and are read before this method's own
            // connection opens.
            List<GLAccount> oldaccs = welneTecDatabase.GetOldAccount();

            // Mappings are read once, before the loop, so two entries in gLAccounts with the same
            // NewAccount are each checked only against rows already stored, not against each
            // other.
            List<GLAccount> existingaccmappings = GetAccMapping();

            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var gLAccount in gLAccounts)
                        {
                            // Both sides are trimmed and lower-cased, so an incoming " 4100 "
                            // matches a stored "4100" and "ABC" matches "abc"; on a match the
                            // account is skipped entirely.
                            var existingMapping = existingaccmappings.FirstOrDefault(oa => oa.NewAccount.Trim().ToLower() == gLAccount.NewAccount.Trim().ToLower());
                            if (existingMapping != null)
                            {
                                continue;
                            }

                            // The old account is found by name, not number: OldName and NewName
                            // are compared trimmed and lower-cased, and the first match in the
                            // order GetOldAccount returned wins. For example an incoming name
                            // "Sales " pairs with an old account named "sales".
                            var oldaccmatch = oldaccs.FirstOrDefault(oa => oa.OldName.Trim().ToLower() == gLAccount.NewName.Trim().ToLower());
                            if (oldaccmatch != null)
                            {
                                // A matched pair stores the old account number and name alongside
                                // the new ones.
                                cmd.Parameters.Add(new SQLiteParameter("@OldAccount", oldaccmatch.OldAccount));
                                cmd.Parameters.Add(new SQLiteParameter("@OldName", oldaccmatch.OldName));
                                cmd.Parameters.Add(new SQLiteParameter("@NewAccount", gLAccount.NewAccount));
                                cmd.Parameters.Add(new SQLiteParameter("@NewName", gLAccount.NewName));

                                cmd.CommandText = @"insert into AccMapping (NewAccount,NewName,OldAccount,OldName)
                                values (@NewAccount,@NewName,@OldAccount,@OldName)";
                            }
                            else
                            {
                                // Without a name match only the new account and name are inserted,
                                // so OldAccount and OldName take the table's defaults;
                                // GetAccMapping reads NULLs there as empty strings.
                                cmd.Parameters.Add(new SQLiteParameter("@NewAccount", gLAccount.NewAccount));
                                cmd.Parameters.Add(new SQLiteParameter("@NewName", gLAccount.NewName));

                                cmd.CommandText = @"insert into AccMapping (NewAccount,NewName)
                                values (@NewAccount,@NewName)";
                            }                            
                            cmd.ExecuteNonQuery();
                        }
                        // Rows inserted earlier in the loop become visible only after this commit,
                        // and the skip check does not see them because it works from the list
                        // loaded at the start.
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Returns all account mappings ordered by NewAccount under that column's collation;
        /// SaveGLAccount uses it to find accounts that are already mapped.
        /// </summary>
        public List<GLAccount> GetAccMapping()
        {
            var gLAccounts = new List<GLAccount>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                string sql = "select * from AccMapping order by NewAccount";

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // Any NULL column, such as OldAccount and OldName on rows
                                // SaveGLAccount inserted without a name match, becomes an empty
                                // string, so callers test for a missing old account with an empty
                                // check rather than null.
                                GLAccount gLAccount = new GLAccount()
                                {
                                    NewName = rdr["NewName"].ToString(),
                                    NewAccount = rdr["NewAccount"].ToString(),
                                    OldAccount = rdr["OldAccount"].ToString(),
                                    OldName = rdr["OldName"].ToString()
                                };
                                gLAccounts.Add(gLAccount);
                            }
                        }
                    }
                }
            }
            return gLAccounts;
        }

        /// <summary>
        /// Appends one ExportLog row per entry in a single transaction; each row pairs an asset id
        /// with the isNew flag that GetExportLog filters on.
        /// </summary>
        public void SaveExportLog(List<ExportLog> exportLogs)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        foreach (var exportLog in exportLogs)
                        {
                            cmd.Parameters.Add(new SQLiteParameter("@AssetID", exportLog.AssetID));
                            // No duplicate check: logging the same asset twice stores two rows,
                            // and GetExportLog then returns its id twice.
                            cmd.Parameters.Add(new SQLiteParameter("@isNew", exportLog.isNew));

                            cmd.CommandText = @"insert into ExportLog (AssetID,isNew) values (@AssetID,@isNew)";
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Returns the asset ids logged with the given flag, for example every row saved with isNew
        /// true when called with true, in unspecified order.
        /// </summary>
        public List<Guid> GetExportLog(bool isNew)
        {
            var assetIDs = new List<Guid>();
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                // The flag becomes the number 1 or 0 and is written into the SQL text; with only
                // these two possible values the query text is fixed, and it matches rows whose
                // stored isNew equals that number.
                int inew = isNew ? 1 : 0;
                string sql = "select AssetID from ExportLog where isNew=" + inew;                

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // Each AssetID is parsed from its string form, so a value that is
                                // not GUID text throws FormatException and no list is returned.
                                assetIDs.Add(Guid.Parse(rdr["AssetID"].ToString()));
                            }
                        }
                    }
                }
            }
            return assetIDs;
        }


        public bool IfColumnExist(string tableName, string fieldName)
        {
            SQLiteConnection conn = new SQLiteConnection(_connectionString);
            using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ");"))
            {
                var dt = new DataTable();
                cmd.Connection = conn;
                cmd.Connection.Open();

                SQLiteDataAdapter da = null;
                try
                {
                    da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);
                    conn.Close();

                    var columnNames = dt.AsEnumerable().Select(r => r["name"].ToString()).ToList();

                    return columnNames.Contains(fieldName);
                }
                catch (Exception)
                {
                }
                // Any exception while reading the table info lands here and the method answers
                // true, so a failed check reports the column as present rather than missing; a
                // caller that adds a column only on false then adds nothing.
                return true;
            }
        }

        /// <summary>
        /// Adds columnName to tableName as CHAR(50), which SQLite gives TEXT affinity without
        /// enforcing the length. SQLite rejects adding a column that already exists, so the
        /// statement throws in that case; checking with IfColumnExist first avoids that.
        /// </summary>
        public void AddColumn(string tableName, string columnName)
        {
            // Both names pass through QuoteIdentifier because identifiers cannot be parameters;
            // the two using blocks dispose the command and the connection.
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE " + QuoteIdentifier(tableName) + " ADD COLUMN " + QuoteIdentifier(columnName) + " CHAR(50)"))
            {
                cmd.Connection = conn;
                cmd.Connection.Open();

                // On success, existing rows hold NULL in the new column, since no default is
                // given.
                cmd.ExecuteNonQuery();
            }
        }

        private static string QuoteIdentifier(string name)
        {
            // Wraps a name in double quotes and doubles any quote inside it, the SQL form of a
            // delimited identifier; for example my"col becomes "my""col" and Email becomes
            // "Email". A null name yields null, which string concatenation in the callers turns
            // into nothing.
            return name == null ? null : "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
