/*
 * Copies batches of accounting records from the import service into the local SQL Server tables,
 * then records each written item in an export log kept through a SQLite helper. The batch methods
 * share one shape: load the account mapping and a snapshot of local rows, open one connection and
 * transaction, pick insert, update or delete per item by comparing IDs, run the reused command,
 * clear its parameters, commit, then save the log. Vendors, customers and insurers are only ever
 * inserted, matched by name. Links such as an invoice's insurer or a payment's creditor resolve
 * only against rows present when a method starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace TelbeTia
{
    /// <summary>
    /// Holds no state apart from the SQLite helper field. Every method that touches SQL Server
    /// opens and disposes its own LocalDBConnection, so no connection or transaction is shared
    /// between calls. Lookups in one call see only what earlier calls committed, which is why
    /// parent records (vendors, insurers, customers, creditor invoices) need to be written before
    /// the records that refer to them, or those references fall back to their default IDs.
    /// </summary>
    public class WelneTecDatabase
    {
        /// <summary>
        /// The prefix put on service numbers so imported invoices can be told apart in the local
        /// tables.
        /// </summary>
        private static string numberPrefix = "FQ";
        /// <summary>
        /// Used in two ways: GetAccMapping supplies the list that translates incoming account codes
        /// into local ones, and SaveExportLog receives the entries built during a batch. Both
        /// happen outside the SQL Server transaction, so the SQLite side is neither rolled back
        /// with a failed batch nor committed together with a successful one.
        /// </summary>
        private readonly SqliteWelneTecDatabase _fqLiteDB = new SqliteWelneTecDatabase();

        /// <summary>
        /// Nothing is set up here. The SQLite helper comes from its field initializer, and no
        /// connection is held between calls.
        /// </summary>
        public WelneTecDatabase()
        {

        }

        #region Import Export GL Database

        /// <summary>
        /// Writes general-ledger detail lines to Gltran2, keyed by the fqID column that holds each
        /// line's GLDetailID. A line absent from the local snapshot is inserted, or deleted if
        /// flagged Deleted. A line already present is updated, or deleted if flagged. All
        /// statements run in one transaction, and the export log is saved only after it commits.
        /// </summary>
        public void insertGltran2(List<ImportExportService.GLDetail> gltran2s)
        {
            // Loaded once for the whole batch, so every per-line account lookup below is an
            // in-memory search of this list rather than a query per row.
            var fqAccounts = _fqLiteDB.GetAccMapping();
            // Read on its own connection before the write transaction opens, so it holds only rows
            // committed earlier. It is not refreshed inside the loop: two lines with the same
            // GLDetailID in one batch are both treated as absent, and both take the insert path if
            // neither is Deleted.
            var panelGLDetails = GetGLDetailNewID();
            // Gets one entry per line that reaches a statement. The list is passed to
            // SaveExportLog only after Commit has returned, so a failed batch leaves no log
            // entries behind.
            var exportlogs = new List<ExportLog>();
            // Everything below shares this one connection. The command and the transaction are
            // both created on PanelSQLConnection, and disposing the connection at the end releases
            // them together.
            using (var conn = new LocalDBConnection())
            {
                // One command object is reused for every line; only its CommandText and parameter
                // list change from one iteration to the next.
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    // Opened before the loop so that the whole batch succeeds or fails as one
                    // unit.
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        // Required because SqlClient refuses to execute a command on a connection
                        // with a pending local transaction unless the command's Transaction
                        // property is set to that transaction.
                        command.Transaction = transaction;
                        // Parameters are bound first for every line, whether it ends as an insert,
                        // an update or a delete. The statement text is chosen afterwards, and any
                        // parameter a statement does not reference is simply ignored.
                        foreach (var gltran2 in gltran2s)
                        {
                            // The Guid is stored in its string form. The Get*NewID readers parse
                            // it back with Guid.Parse, and that round trip is how a later batch
                            // recognises this row as already present.
                            command.Parameters.Add(new SqlParameter("@fqID", gltran2.GLDetailID.ToString()));
                            command.Parameters.Add(new SqlParameter("@TRAN_TYPE", gltran2.TransactionType));
                            command.Parameters.Add(new SqlParameter("@TRAN_NO", gltran2.TransactionType));
                            command.Parameters.Add(new SqlParameter("@TRAN_DATE", gltran2.TransactionDate));
                            command.Parameters.Add(new SqlParameter("@STATUS", gltran2.Status));
                            command.Parameters.Add(new SqlParameter("@DR", gltran2.Debit));
                            command.Parameters.Add(new SqlParameter("@CR", gltran2.Credit));
                            // Remarks longer than 30 characters are cut to their first 30: a
                            // 45-character remark is sent as characters 0 to 29, while a
                            // 12-character remark goes in unchanged. The Length test keeps
                            // Substring from running past the end of a short string.
                            command.Parameters.Add(new SqlParameter("@REMARKS", gltran2.Remarks.Substring(0, gltran2.Remarks.Length <= 30 ? gltran2.Remarks.Length : 30)));
                            command.Parameters.Add(new SqlParameter("@TRAN_KEY", gltran2.TransactionKey));
                            command.Parameters.Add(new SqlParameter("@TRAN_CODE", gltran2.TransactionCode));
                            // A null account is replaced by a single space before matching, so it
                            // can only match a mapping whose NewAccount is a space. If no mapping
                            // matches, ACCOUNT gets a space. A match with a null OldAccount writes
                            // an empty string. If several mappings share one NewAccount,
                            // FirstOrDefault takes the first in list order.
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (gltran2.Account ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Existence is decided only by GLDetailID against the snapshot. The
                            // rest of the line's content plays no part in choosing the statement.
                            var gltran2_existed = panelGLDetails.FirstOrDefault(i => i.GLDetailID == gltran2.GLDetailID);
                            // Four outcomes: absent and live inserts (logged as new); absent and
                            // Deleted runs a delete (logged as not new); present and Deleted
                            // deletes; present and live updates. Both present cases are logged as
                            // not new.
                            if (gltran2_existed == null)
                            {
                                // Only live lines reach the insert.
                                if (!gltran2.Deleted)
                                {
                                    // isNew is true on this path alone. Every update and delete in
                                    // this method logs false.
                                    var exportlog = new ExportLog() { AssetID = gltran2.GLDetailID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    //Insert
                                    command.CommandText = "insert into Gltran2 (fqID,TRAN_TYPE,TRAN_NO,TRAN_DATE,STATUS,ACCOUNT,DR,CR,REMARKS,TRAN_KEY,TRAN_CODE)\r\n                                      values (@fqID,@TRAN_TYPE,@TRAN_NO,@TRAN_DATE,@STATUS,@ACCOUNT,@DR,@CR,@REMARKS,@TRAN_KEY,@TRAN_CODE)";
                                }
                                else
                                {
                                    // A Deleted line with no local row still produces a log entry,
                                    // so the deletion is recorded as handled even though no row
                                    // was removed.
                                    var exportlog = new ExportLog() { AssetID = gltran2.GLDetailID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    // The statement runs even though the snapshot had no row with
                                    // this fqID. It can only affect a row inserted after the
                                    // snapshot was read, such as one from earlier in this same
                                    // batch.
                                    command.CommandText = "delete Gltran2 where fqID=@fqID";
                                }
                            }
                            else //update
                            {
                                // Logged before the branch below, so the entry is the same whether
                                // the row ends up updated or deleted.
                                var exportlog = new ExportLog() { AssetID = gltran2.GLDetailID, isNew = false };
                                exportlogs.Add(exportlog);
                                // A Deleted flag on a line that exists locally removes the row
                                // instead of updating it.
                                if (gltran2.Deleted)
                                {
                                    command.CommandText = "delete Gltran2 where fqID=@fqID";
                                }
                                else
                                {
                                    // Every mapped column except fqID is overwritten from the
                                    // incoming line. fqID stays as the key in the WHERE clause.
                                    command.CommandText = "Update Gltran2 set TRAN_TYPE=@TRAN_TYPE,TRAN_NO=@TRAN_NO,TRAN_DATE=@TRAN_DATE,STATUS=@STATUS,ACCOUNT=@ACCOUNT,DR=@DR\r\n                                        ,CR=@CR,REMARKS=@REMARKS,TRAN_KEY=@TRAN_KEY,TRAN_CODE=@TRAN_CODE where fqID=@fqID";
                                }

                            }
                            // One round trip per line, inside the transaction. An exception here
                            // leaves the loop before Commit is reached.
                            command.ExecuteNonQuery();
                            // The parameters are added again for every line. Without clearing them
                            // here, the next line would add a second parameter under each name.
                            command.Parameters.Clear();
                        }
                        // All rows of a batch commit together. An exception before this point
                        // leaves the transaction uncommitted, and disposing it rolls the whole
                        // batch back; it is passed on, so no log is saved for a failed batch.
                        transaction.Commit();
                    }
                }
            }
            // Runs only after the using blocks have closed, that is after a successful commit. If
            // this call throws, the Gltran2 changes stay committed without matching log entries.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        #endregion

        #region Import Export AR Database

        /// <summary>
        /// Writes bank items that are not yet cleared to the Uncleared table, using the same
        /// insert, update or delete decision keyed by fqID as the GL method. Unlike the GL method,
        /// it translates two account fields, Banked and Account, through the same mapping list.
        /// </summary>
        public void insertUncleared(List<ImportExportService.Uncleared> uncleareds)
        {
            // The same mapping list serves both the BANKED and the ACCOUNT lookups further down.
            var fqAccounts = _fqLiteDB.GetAccMapping();
            // Only Uncleared rows with a non-null fqID appear here, parsed back to Guids. Rows
            // created by other means are never matched, updated or deleted by this method.
            var panelUncleareds = GetUnclearedNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        // Items are handled in list order, and each one sees the same snapshot
                        // taken before the transaction began.
                        foreach (var uncleared in uncleareds)
                        {
                            // The Guid in string form serves as the match key for the update and
                            // delete statements below.
                            command.Parameters.Add(new SqlParameter("@fqID", uncleared.UnclearedID.ToString()));
                            command.Parameters.Add(new SqlParameter("@TRAN_DATE", uncleared.TransactionDate));
                            command.Parameters.Add(new SqlParameter("@DR", uncleared.Debit));
                            command.Parameters.Add(new SqlParameter("@CR", uncleared.Credit));
                            // Unlike Gltran2 remarks, these remarks are passed through at full
                            // length with no cut.
                            command.Parameters.Add(new SqlParameter("@REMARKS", uncleared.Remarks));
                            command.Parameters.Add(new SqlParameter("@CHEQUE", uncleared.Cheque));
                            command.Parameters.Add(new SqlParameter("@CLEARED", uncleared.Cleared));
                            command.Parameters.Add(new SqlParameter("@TRAN_KEY", uncleared.TransactionKey));
                            // A null is sent as DBNull.Value because SqlClient treats a parameter
                            // whose Value is C# null as not supplied, and the statement would then
                            // fail. The (object) cast lets the two branches of the conditional
                            // share a type.
                            command.Parameters.Add(new SqlParameter("@TRAN_CODE", uncleared.TransactionCode == null ? (object)DBNull.Value : uncleared.TransactionCode));

                            // Follows the same rules as ACCOUNT: a null code becomes a space
                            // before matching, no match writes a space, and a null OldAccount
                            // writes an empty string.
                            var banked = fqAccounts.FirstOrDefault(x => x.NewAccount == (uncleared.Banked ?? " "));
                            if (banked == null)
                                command.Parameters.Add(new SqlParameter("@BANKED", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@BANKED", banked.OldAccount ?? ""));

                            // Looks up the same list a second time, independently of BANKED, so
                            // the two columns can map to different local accounts.
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (uncleared.Account ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Matched by UnclearedID alone, compared as a Guid against the
                            // snapshot.
                            var uncleared_existed = panelUncleareds.FirstOrDefault(i => i.UnclearedID == uncleared.UnclearedID);

                            // Same four outcomes as the GL method: an insert is the only path
                            // logged as new.
                            if (uncleared_existed == null)
                            {
                                if (!uncleared.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = uncleared.UnclearedID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    // fqID is written last in the column list. A later batch finds
                                    // the row through it.
                                    command.CommandText = "insert into Uncleared (TRAN_DATE,ACCOUNT,DR,CR,REMARKS,CLEARED,CHEQUE,BANKED,TRAN_KEY,TRAN_CODE,fqID) \r\n                                   values (@TRAN_DATE,@ACCOUNT,@DR,@CR,@REMARKS,@CLEARED,@CHEQUE,@BANKED,@TRAN_KEY,@TRAN_CODE,@fqID)";
                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = uncleared.UnclearedID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    // Runs for an item that was never stored locally; it is still
                                    // logged with isNew false.
                                    command.CommandText = "delete Uncleared where fqID=@fqID";
                                }
                            }
                            else //update
                            {
                                var exportlog = new ExportLog() { AssetID = uncleared.UnclearedID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (uncleared.Deleted)
                                {
                                    // An existing row flagged Deleted is removed rather than
                                    // updated.
                                    command.CommandText = "delete Uncleared where fqID=@fqID";
                                }
                                else
                                {
                                    // Overwrites every column except fqID, which stays as the key.
                                    command.CommandText = "update Uncleared set TRAN_DATE=@TRAN_DATE,ACCOUNT=@ACCOUNT,DR=@DR,CR=@CR,REMARKS=@REMARKS,\r\n                                        CHEQUE=@CHEQUE,CLEARED=@CLEARED,BANKED=@BANKED,TRAN_KEY=@TRAN_KEY,TRAN_CODE=@TRAN_CODE where fqID=@fqID";
                                }
                            }

                            // Executed inside the transaction, so a failure leaves nothing from
                            // this batch committed.
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        // Reached only if every item's statement succeeded. Any exception before
                        // this line leaves the transaction uncommitted, and disposing it rolls the
                        // batch back.
                        transaction.Commit();
                    }
                }
            }
            // Saved only after the commit above has gone through.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes debtor invoices to the Debtor table. Each invoice gets a local number built from
        /// the prefix, number, type and suffix, and is linked either to an insurer or, failing
        /// that, to a customer, both found by name among local rows. An existing row is recognised
        /// by either fqID or local number.
        /// </summary>
        public void insertDebtor(List<ImportExportService.Invoice> invoices)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            // Supplies both fqID and INVNO, because the existence test below accepts a match on
            // either one.
            var panelInvoices = GetInvoiceNewID();
            // Read with select *, so it covers every customer, including those that never came
            // through this import. Names are matched against all of them.
            var panelCustomers = GetCustomerNewID();
            // Like customers, covers every insurer row, not only imported ones.
            var panelInsurers = GetInsurerNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        // Each invoice builds its full parameter set before its statement is
                        // chosen.
                        foreach (var invoice in invoices)
                        {
                            command.Parameters.Add(new SqlParameter("@fqID", invoice.InvoiceID.ToString()));
                            // For example, InvoiceNo 123456, InvoiceType 2 and Suffix "A" give
                            // "FQ123456/2A". The type is concatenated as is here, even though the
                            // INVTYPE column further down writes type 5 as "Q".
                            var fqInvno = numberPrefix + invoice.InvoiceNo.ToString() + "/" + invoice.InvoiceType + invoice.Suffix;
                            // Kept to at most 12 characters: "FQ12345678/2A" has 13, so it is
                            // stored as "FQ12345678/2". The existence test below compares against
                            // this cut form.
                            var lgInvno = fqInvno.Substring(0, fqInvno.Length <= 12 ? fqInvno.Length : 12);
                            // The same cut value is used for the stored number and for the match
                            // against existing invoice numbers, so both stay consistent.
                            command.Parameters.Add(new SqlParameter("@INVNO", lgInvno));
                            command.Parameters.Add(new SqlParameter("@INVDATE", invoice.InvoiceDate));
                            // The ex-GST, GST and inc-GST totals are passed through unchanged.
                            // Unlike the nullable totals below, they get no DBNull substitution.
                            command.Parameters.Add(new SqlParameter("@AMOUNT", invoice.TotalExGST));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", invoice.GST));
                            command.Parameters.Add(new SqlParameter("@TOTALAMT", invoice.TotalIncGST));
                            // PANEL holds the sum of the repair and R&R totals, an absent one
                            // counting as 0. RR and RA below also carry the two parts separately.
                            command.Parameters.Add(new SqlParameter("@PANEL", (invoice.RepairTotal ?? 0) + (invoice.RRTotal ?? 0)));
                            // PAINT and PARTS are passed directly, with no null handling of their
                            // own.
                            command.Parameters.Add(new SqlParameter("@PAINT", invoice.PaintTotal));
                            command.Parameters.Add(new SqlParameter("@PARTS", invoice.PartsTotal));
                            // From here on, the nullable totals are written as DBNull.Value when
                            // absent rather than as 0. That differs from PANEL above, which turns
                            // missing parts into 0.
                            command.Parameters.Add(new SqlParameter("@MISC", invoice.MiscTotal == null ? (object)DBNull.Value : invoice.MiscTotal));
                            command.Parameters.Add(new SqlParameter("@EXTRA_CHG", invoice.ExtraCharge == null ? (object)DBNull.Value : invoice.ExtraCharge));
                            // The reference is cut to 20 characters. A 25-character reference
                            // keeps characters 0 to 19.
                            command.Parameters.Add(new SqlParameter("@REFERENCE", invoice.Reference.Substring(0, invoice.Reference.Length <= 20 ? invoice.Reference.Length : 20)));
                            // Type 5 is written as the letter "Q". Every other type is written as
                            // its own string form, so type 2 becomes "2".
                            command.Parameters.Add(new SqlParameter("@INVTYPE", invoice.InvoiceType == 5 ? "Q" : invoice.InvoiceType.ToString()));
                            command.Parameters.Add(new SqlParameter("@GST_PAID", invoice.GSTPaidDate == null ? (object)DBNull.Value : invoice.GSTPaidDate));
                            // The remark, external account and the exported and changed values
                            // follow the same null-to-DBNull rule.
                            command.Parameters.Add(new SqlParameter("@INV_REMARK", invoice.InvoiceRemark == null ? (object)DBNull.Value : invoice.InvoiceRemark));
                            command.Parameters.Add(new SqlParameter("@EXTACC", invoice.ExternalAccount == null ? (object)DBNull.Value : invoice.ExternalAccount));
                            command.Parameters.Add(new SqlParameter("@EXPORTED", invoice.Exported == null ? (object)DBNull.Value : invoice.Exported));
                            command.Parameters.Add(new SqlParameter("@CHANGED", invoice.Changed == null ? (object)DBNull.Value : invoice.Changed));
                            command.Parameters.Add(new SqlParameter("@RR", invoice.RRTotal == null ? (object)DBNull.Value : invoice.RRTotal));
                            command.Parameters.Add(new SqlParameter("@RA", invoice.RepairTotal == null ? (object)DBNull.Value : invoice.RepairTotal));
                            command.Parameters.Add(new SqlParameter("@SUBL", invoice.SubletTotal == null ? (object)DBNull.Value : invoice.SubletTotal));
                            command.Parameters.Add(new SqlParameter("@FG", invoice.FGTotal == null ? (object)DBNull.Value : invoice.FGTotal));
                            command.Parameters.Add(new SqlParameter("@CRUSH", invoice.CrushTotal == null ? (object)DBNull.Value : invoice.CrushTotal));
                            command.Parameters.Add(new SqlParameter("@MECH", invoice.MechTotal == null ? (object)DBNull.Value : invoice.MechTotal));
                            command.Parameters.Add(new SqlParameter("@CD", invoice.CDTotal == null ? (object)DBNull.Value : invoice.CDTotal));

                            // Translated with the same rule as elsewhere: a missing code or a
                            // missing mapping writes a single space.
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (invoice.InvoiceGLCode ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Names are compared ignoring case, and the first insurer with a
                            // matching name wins. A matched insurer supplies its local Insurer_ID.
                            var insurer = panelInsurers.FirstOrDefault(vd => vd.Name.ToLower() == (invoice.Insurer.ToLower()));
                            if (insurer != null)
                            {
                                // LG_InsurerID holds the Insurer_ID read by GetInsurerNewID.
                                command.Parameters.Add(new SqlParameter("@INSURER_ID", insurer.LG_InsurerID));
                            }
                            else
                            {
                                // With no insurer match, INSURER_ID is written as "0".
                                command.Parameters.Add(new SqlParameter("@INSURER_ID", "0"));
                            }
                            // An invoice gets a customer link only when it has no insurer. A
                            // matched insurer always forces CUST_ID to "0", so at most one of the
                            // two IDs is non-zero.
                            if (insurer != null)
                            {
                                command.Parameters.Add(new SqlParameter("@CUST_ID", "0"));
                            }
                            else
                            {
                                // This is reached only when no insurer matched. The name is cut to
                                // 35 characters, as insertCustomer stores it. An unknown customer
                                // name is stored as ID 0.
                                var customer = panelCustomers.FirstOrDefault(vd => vd.FullName.ToLower() == (invoice.Customer.Substring(0, invoice.Customer.Length <= 35 ? invoice.Customer.Length : 35).ToLower()));
                                // The customer's local CUST_ID comes from GetCustomerNewID.
                                if (customer != null)
                                {
                                    command.Parameters.Add(new SqlParameter("@CUST_ID", customer.LG_CustomerID));
                                }
                                else
                                {
                                    // The same "0" is used for a customer that is missing by name,
                                    // so the two cases cannot be told apart in CUST_ID.
                                    command.Parameters.Add(new SqlParameter("@CUST_ID", "0"));
                                }

                            }

                            // Either the same fqID or the same cut local number counts as
                            // existing. For example, an incoming invoice with a new Guid whose
                            // number also cuts to "FQ12345678/2" takes the update path, not the
                            // insert path.
                            var invoice_existed = panelInvoices.FirstOrDefault(i => i.InvoiceID == invoice.InvoiceID || i.LG_InvoiceNo == lgInvno);

                            // Only an invoice matched neither by ID nor by number can be inserted.
                            if (invoice_existed == null)
                            {
                                if (!invoice.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = invoice.InvoiceID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    // Every bound parameter is used here. CUST_ID and INSURER_ID
                                    // come from the name lookups above.
                                    command.CommandText = "insert into Debtor (INVNO,INVDATE,INSURER_ID,AMOUNT,GST_AMT,TOTALAMT,PANEL,PAINT,PARTS,MISC,EXTRA_CHG,REFERENCE,ACCOUNT,INVTYPE,GST_PAID,INV_REMARK,EXTACC,EXPORTED,CHANGED,RR,RA,SUBL,FG,CRUSH,MECH,CD,CUST_ID,fqID)\r\n                                values (@INVNO,@INVDATE,@INSURER_ID,@AMOUNT,@GST_AMT,@TOTALAMT,@PANEL,@PAINT,@PARTS,@MISC,@EXTRA_CHG,@REFERENCE,@ACCOUNT,@INVTYPE,@GST_PAID,@INV_REMARK,@EXTACC,@EXPORTED,@CHANGED,@RR,@RA,@SUBL,@FG,@CRUSH,@MECH,@CD,@CUST_ID,@fqID)";

                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = invoice.InvoiceID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    // The invoice is logged even though no local row had its ID or
                                    // number.
                                    command.CommandText = "delete Debtor WHERE fqID=@fqID";
                                }
                            }

                            else // UPDATE
                            {
                                // Logged as not new whether the row is updated or deleted.
                                var exportlog = new ExportLog() { AssetID = invoice.InvoiceID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (invoice.Deleted)
                                {
                                    command.CommandText = "delete Debtor WHERE fqID=@fqID";
                                }
                                else
                                {
                                    // The update rewrites INVNO too, so a change of type or suffix
                                    // gives the local row a new number. The WHERE clause uses
                                    // fqID, not the number.
                                    command.CommandText = "update Debtor set INVNO=@INVNO,INVDATE=@INVDATE,INSURER_ID=@INSURER_ID,AMOUNT=@AMOUNT,GST_AMT=@GST_AMT,TOTALAMT=@TOTALAMT,\r\n                                PANEL=@PANEL,PAINT=@PAINT,PARTS=@PARTS,MISC=@MISC,EXTRA_CHG=@EXTRA_CHG,REFERENCE=@REFERENCE,ACCOUNT=@ACCOUNT,INVTYPE=@INVTYPE,GST_PAID=@GST_PAID,\r\n                                INV_REMARK=@INV_REMARK,EXTACC=@EXTACC,EXPORTED=@EXPORTED,CHANGED=@CHANGED,RR=@RR,RA=@RA,SUBL=@SUBL,FG=@FG,CRUSH=@CRUSH,MECH=@MECH,CD=@CD,\r\n                                CUST_ID=@CUST_ID WHERE fqID=@fqID";
                                }

                            }
                            // Executed once per invoice within the shared transaction.
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        // Commits all invoices together. The export log is written after this
                        // line.
                        transaction.Commit();
                    }
                }
            }
            // Saved after the commit, on the SQLite side.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes invoice line items to Debtor2, keyed by fqID. Items link to their invoice only
        /// through the INVNO text; no invoice lookup is made here.
        /// </summary>
        public void insertDebtor2(List<ImportExportService.InvoiceItem> invoiceItems)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            // Holds only the fqIDs of existing Debtor2 rows, parsed back to Guids.
            var panelInvoiceItems = GetInvoiceItemNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var invoiceItem in invoiceItems)
                        {
                            command.Parameters.Add(new SqlParameter("@fqID", invoiceItem.InvoiceItemID.ToString()));
                            // Built as prefix plus number only, with no type, no suffix and no
                            // 12-character cut. InvoiceNo 1234 gives "FQ1234", while the parent
                            // Debtor row for the same invoice is stored as "FQ1234/2A" or a
                            // similar form.
                            command.Parameters.Add(new SqlParameter("@INVNO", numberPrefix + invoiceItem.InvoiceNo));
                            command.Parameters.Add(new SqlParameter("@SCRIPT", invoiceItem.InvoiceItemDesc));
                            // A missing ex-GST amount is written as 0, while GST and TOTALAMT
                            // below are passed as they come.
                            command.Parameters.Add(new SqlParameter("@AMOUNT", invoiceItem.TotalExGST == null ? 0 : invoiceItem.TotalExGST));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", invoiceItem.GST));
                            // Passed directly, with no null substitution.
                            command.Parameters.Add(new SqlParameter("@TOTALAMT", invoiceItem.TotalIncGST));
                            // A missing quantity becomes 0, not NULL.
                            command.Parameters.Add(new SqlParameter("@QTY", invoiceItem.Quantity == null ? 0 : invoiceItem.Quantity));
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (invoiceItem.InvoiceGLCode ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Matched by InvoiceItemID only.
                            var invoiceitem_existed = panelInvoiceItems.FirstOrDefault(i => i.InvoiceItemID == invoiceItem.InvoiceItemID);
                            if (invoiceitem_existed == null)
                            {
                                if (!invoiceItem.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = invoiceItem.InvoiceItemID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    // The SCRIPT column receives the item description.
                                    command.CommandText = "insert into Debtor2 (INVNO,SCRIPT,ACCOUNT,AMOUNT,GST_AMT,TOTALAMT,QTY,fqID)\r\n                                values (@INVNO,@SCRIPT,@ACCOUNT,@AMOUNT,@GST_AMT,@TOTALAMT,@QTY,@fqID)";
                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = invoiceItem.InvoiceItemID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    // A Deleted item with no local row still runs the delete and
                                    // is logged.
                                    command.CommandText = "delete Debtor2 where fqID=@fqID";
                                }
                            }
                            else //Update
                            {
                                var exportlog = new ExportLog() { AssetID = invoiceItem.InvoiceItemID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (invoiceItem.Deleted)
                                {
                                    command.CommandText = "delete Debtor2 where fqID=@fqID";
                                }
                                else
                                {
                                    // INVNO is rewritten on update as well, using the same uncut
                                    // prefix-plus-number form.
                                    command.CommandText = "update Debtor2 set INVNO=@INVNO,SCRIPT=@SCRIPT,ACCOUNT=@ACCOUNT,\r\n                                        AMOUNT=@AMOUNT,GST_AMT=@GST_AMT,TOTALAMT=@TOTALAMT,QTY=@QTY where fqID=@fqID";
                                }

                            }

                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        // Commits every item of the batch at once.
                        transaction.Commit();
                    }
                }
            }
            // Writes the log for this batch after the commit.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes debtor payments to DebtorPayment, keyed by fqID. Customer and insurer IDs are
        /// copied from the local debtor invoice whose stored number equals the payment's prefixed
        /// invoice number.
        /// </summary>
        public void insertDebtorPayment(List<ImportExportService.InvoicePayment> invoicepayments)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelInvoicePayments = GetInvoicePaymentNewID();
            // Used only to find the customer and insurer IDs for each payment, not to decide
            // insert or update.
            var panelInvoices = GetInvoiceNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var invoicePayment in invoicepayments)
                        {
                            // The payment's Guid in string form is the key for later matching.
                            command.Parameters.Add(new SqlParameter("@fqID", invoicePayment.InvoicePaymentID.ToString()));
                            // Prefix plus number, with no type, suffix or cut: InvoiceNo 77 gives
                            // "FQ77".
                            command.Parameters.Add(new SqlParameter("@INVNO", numberPrefix + invoicePayment.InvoiceNo.ToString()));
                            command.Parameters.Add(new SqlParameter("@PAID", invoicePayment.AmountPaid));
                            command.Parameters.Add(new SqlParameter("@PAYDATE", invoicePayment.PayDate));
                            command.Parameters.Add(new SqlParameter("@CHEQUE", invoicePayment.ChequeNo));
                            // A missing factoring value becomes DBNull.Value; otherwise it is
                            // converted with Convert.ToInt16, so the column receives a 16-bit
                            // integer.
                            command.Parameters.Add(new SqlParameter("@FACTORING", invoicePayment.Factoring == null ? (object)DBNull.Value : Convert.ToInt16(invoicePayment.Factoring)));

                            // The GST paid, GST amount and GST-free values each become
                            // DBNull.Value when absent.
                            command.Parameters.Add(new SqlParameter("@GST_PAID", invoicePayment.GSTPaid == null ? (object)DBNull.Value : invoicePayment.GSTPaid));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", invoicePayment.GSTAmount == null ? (object)DBNull.Value : invoicePayment.GSTAmount));
                            command.Parameters.Add(new SqlParameter("@GST_FREE", invoicePayment.GSTFree == null ? (object)DBNull.Value : invoicePayment.GSTFree));

                            // The bank account goes through the same mapping as the other account
                            // fields, with a space written when nothing matches.
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (invoicePayment.BankAccount ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@BANK_ACC", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@BANK_ACC", am.OldAccount ?? ""));

                            // Compared by exact text against the stored INVNO. A payment for
                            // "FQ77" links only to a debtor row stored exactly as "FQ77", not to
                            // one stored as "FQ77/2".
                            var invoice = panelInvoices.FirstOrDefault(vd => vd.LG_InvoiceNo == numberPrefix + invoicePayment.InvoiceNo.ToString());
                            if (invoice != null)
                            {
                                // A null ID on the matched invoice is written as 0, so CUST_ID and
                                // INSURER_ID are never NULL on this path.
                                command.Parameters.Add(new SqlParameter("@CUST_ID", invoice.LG_CustomerID == null ? (object)0 : invoice.LG_CustomerID));
                                command.Parameters.Add(new SqlParameter("@INSURER_ID", invoice.LG_InsurerID == null ? (object)0 : invoice.LG_InsurerID));
                            }
                            else
                            {
                                // With no matching invoice, both IDs are written as "0".
                                command.Parameters.Add(new SqlParameter("@CUST_ID", "0"));
                                command.Parameters.Add(new SqlParameter("@INSURER_ID", "0"));

                            }
                            // Whether the payment already exists is decided by InvoicePaymentID
                            // alone.
                            var invoicePayment_existed = panelInvoicePayments.FirstOrDefault(i => i.InvoicePaymentID == invoicePayment.InvoicePaymentID);
                            if (invoicePayment_existed == null)
                            {
                                if (!invoicePayment.Deleted)
                                {
                                    var exportlog = new ExportLog() { AssetID = invoicePayment.InvoicePaymentID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    //Insert
                                    command.CommandText = "insert into DebtorPayment (INVNO,CUST_ID,INSURER_ID,PAID,PAYDATE,CHEQUE,BANK_ACC,FACTORING,GST_PAID,GST_AMT,GST_FREE,fqID)\r\n                                values (@INVNO,@CUST_ID,@INSURER_ID,@PAID,@PAYDATE,@CHEQUE,@BANK_ACC,@FACTORING,@GST_PAID,@GST_AMT,@GST_FREE,@fqID)";
                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = invoicePayment.InvoicePaymentID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    // The payment is logged as handled even though it was never
                                    // stored locally.
                                    command.CommandText = "delete DebtorPayment where fqID=@fqID";
                                }
                            }
                            else //Update
                            {
                                var exportlog = new ExportLog() { AssetID = invoicePayment.InvoicePaymentID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (invoicePayment.Deleted)
                                {
                                    command.CommandText = "delete DebtorPayment where fqID=@fqID";
                                }
                                else
                                {
                                    // Rewrites the customer and insurer links too, so a debtor
                                    // invoice imported after the payment fills them in on the next
                                    // update.
                                    command.CommandText = "update DebtorPayment set INVNO=@INVNO,CUST_ID=@CUST_ID,INSURER_ID=@INSURER_ID,PAID=@PAID,PAYDATE=@PAYDATE,\r\n                                    CHEQUE=@CHEQUE,BANK_ACC=@BANK_ACC,FACTORING=@FACTORING,GST_PAID=@GST_PAID,GST_AMT=@GST_AMT,GST_FREE=@GST_FREE where fqID=@fqID";
                                }
                            }
                            // Executed inside the transaction.
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        transaction.Commit();
                    }
                }
            }
            // The log is saved after the commit.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes creditor invoices to Creditor. Each one gets a local number of at most 12
        /// characters, and numbers already taken get a letter suffix. The vendor is found by name,
        /// ignoring case. Existence is keyed by fqID, as in the other batch methods.
        /// </summary>
        public void insertCreditor(List<ImportExportService.CreditorInvoice> creditorinvoices)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelCreditorInvoices = GetCreditorInvoiceNewID();
            var panelVendors = GetVendorNewID();
            var exportlogs = new List<ExportLog>();
            // Holds every local number assigned so far in this batch. The snapshot cannot show
            // those numbers, because it was read before any of them were written.
            var invnos = new List<string>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var creditorinvoice in creditorinvoices)
                        {
                            // The Guid string used as the match key.
                            command.Parameters.Add(new SqlParameter("@fqID", creditorinvoice.CreditorInvoiceID.ToString()));
                            // The prefix is added to the supplier's invoice number, for example
                            // 1001 gives "FQ1001".
                            var invno = numberPrefix + creditorinvoice.InvoiceNo.ToString();
                            // Cut to 12 characters: "FQ1234567890123" becomes "FQ1234567890".
                            invno = invno.Substring(0, invno.Length <= 12 ? invno.Length : 12);

                            // The date is passed as is. The nullable fields that follow use
                            // DBNull.Value when absent.
                            command.Parameters.Add(new SqlParameter("@INVDATE", creditorinvoice.InvoiceDate));
                            command.Parameters.Add(new SqlParameter("@GST_PAID", creditorinvoice.GSTPaid == null ? (object)DBNull.Value : creditorinvoice.GSTPaid));
                            command.Parameters.Add(new SqlParameter("@ABN", creditorinvoice.ABN == null ? (object)DBNull.Value : creditorinvoice.ABN));
                            command.Parameters.Add(new SqlParameter("@CAPITAL", creditorinvoice.Capital == null ? (object)DBNull.Value : creditorinvoice.Capital));
                            command.Parameters.Add(new SqlParameter("@BAS", creditorinvoice.BAS == null ? (object)DBNull.Value : creditorinvoice.BAS));
                            command.Parameters.Add(new SqlParameter("@DUE", creditorinvoice.Due == null ? (object)DBNull.Value : creditorinvoice.Due));
                            command.Parameters.Add(new SqlParameter("@GST_FREE", creditorinvoice.GSTFree == null ? (object)DBNull.Value : creditorinvoice.GSTFree));
                            command.Parameters.Add(new SqlParameter("@AMOUNT", creditorinvoice.Amount == null ? (object)DBNull.Value : creditorinvoice.Amount));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", creditorinvoice.GSTAmount == null ? (object)DBNull.Value : creditorinvoice.GSTAmount));
                            command.Parameters.Add(new SqlParameter("@TOTALAMT", creditorinvoice.TotalAmount == null ? (object)DBNull.Value : creditorinvoice.TotalAmount));
                            command.Parameters.Add(new SqlParameter("@FACTORED", creditorinvoice.Factored == null ? (object)DBNull.Value : creditorinvoice.Factored));
                            command.Parameters.Add(new SqlParameter("@REMARKS", creditorinvoice.Remarks == null ? (object)DBNull.Value : creditorinvoice.Remarks));
                            command.Parameters.Add(new SqlParameter("@PARTSCHECK_PRTRTN_NO", creditorinvoice.PartsCheckInvoiceNo == null ? (object)DBNull.Value : creditorinvoice.PartsCheckInvoiceNo));

                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (creditorinvoice.GLCode ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Names are compared ignoring case, and the first match wins.
                            var vendor = panelVendors.FirstOrDefault(vd => vd.Name.ToLower() == (creditorinvoice.VendorName.ToLower()));
                            if (vendor != null)
                            {
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", vendor.LG_VendorID));
                            }
                            else
                            {
                                // An unknown vendor falls back to VENDOR_ID 1.
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", 1));

                            }

                            // Decides between insert and update. It does not affect how the number
                            // is chosen.
                            var creditor_existed = panelCreditorInvoices.FirstOrDefault(i => i.CreditorInvoiceID == creditorinvoice.CreditorInvoiceID);
                            // A number is taken only if another creditor row holds it. The row
                            // with this same ID does not count, so re-sending an invoice does not
                            // collide with its own earlier number.
                            var fqcreditorinvno = panelCreditorInvoices.FirstOrDefault(i => i.CreditorInvoiceID != creditorinvoice.CreditorInvoiceID && i.InvoiceNo == invno);
                            // A number used earlier in this batch also forces a suffix, even when
                            // the local table does not have it yet.
                            if (fqcreditorinvno != null || invnos.Contains(invno))
                            {
                                // Tries suffixes A to Y; the loop stops before 'Z'. If all 25 are
                                // taken, invno keeps its original unsuffixed value.
                                for (char j = 'A'; j < 'Z'; j++)
                                {
                                    // Cut to 10 characters so that "-" and a letter fit within 12:
                                    // "FQ1234567890" becomes "FQ12345678-A".
                                    var invnoTemp = invno.Substring(0, invno.Length <= 10 ? invno.Length : 10);
                                    // A short number keeps its full length: "FQ1001" becomes
                                    // "FQ1001-A".
                                    invnoTemp = invnoTemp + "-" + j.ToString();
                                    // Excludes this invoice's own row. If this invoice was stored
                                    // earlier as "FQ1001-A" while another row holds "FQ1001", then
                                    // "-A" counts as free and the same number is chosen again.
                                    var creditorinvno_exist = panelCreditorInvoices.FirstOrDefault(i => i.CreditorInvoiceID != creditorinvoice.CreditorInvoiceID && i.InvoiceNo == invnoTemp);
                                    // The first letter free both locally and in this batch is
                                    // used.
                                    if (creditorinvno_exist == null && !invnos.Contains(invnoTemp))
                                    {
                                        // The break stops at the first free suffix, so letters are
                                        // handed out in alphabetical order.
                                        invno = invnoTemp;
                                        break;
                                    }

                                }
                            }
                            // The number is final at this point and is bound once for whichever
                            // statement follows.
                            command.Parameters.Add(new SqlParameter("@INVNO", invno));

                            // Same four outcomes as elsewhere: only an insert logs isNew true.
                            if (creditor_existed == null)
                            {
                                if (!creditorinvoice.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = creditorinvoice.CreditorInvoiceID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "insert into Creditor (INVNO,INVDATE,ACCOUNT,GST_PAID,ABN,CAPITAL,BAS,DUE,GST_FREE,AMOUNT,GST_AMT,TOTALAMT,FACTORED,REMARKS,PARTSCHECK_PRTRTN_NO,VENDOR_ID,fqID)\r\n                                values (@INVNO,@INVDATE,@ACCOUNT,@GST_PAID,@ABN,@CAPITAL,@BAS,@DUE,@GST_FREE,@AMOUNT,@GST_AMT,@TOTALAMT,@FACTORED,@REMARKS,@PARTSCHECK_PRTRTN_NO,@VENDOR_ID,@fqID)";
                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = creditorinvoice.CreditorInvoiceID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "delete Creditor where fqID=@fqID";
                                }
                            }
                            else //Update
                            {
                                var exportlog = new ExportLog() { AssetID = creditorinvoice.CreditorInvoiceID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (creditorinvoice.Deleted)
                                {
                                    command.CommandText = "delete Creditor where fqID=@fqID";
                                }
                                else
                                {
                                    command.CommandText = "update Creditor set INVNO=@INVNO,INVDATE=@INVDATE,ACCOUNT=@ACCOUNT,GST_PAID=@GST_PAID,ABN=@ABN,CAPITAL=@CAPITAL,BAS=@BAS,DUE=@DUE,GST_FREE=@GST_FREE,\r\n                                                                                AMOUNT=@AMOUNT,GST_AMT=@GST_AMT,TOTALAMT=@TOTALAMT,FACTORED=@FACTORED,REMARKS=@REMARKS,PARTSCHECK_PRTRTN_NO=@PARTSCHECK_PRTRTN_NO,VENDOR_ID=@VENDOR_ID where fqID=@fqID";

                                }
                            }
                            // Recorded for every item, deleted ones included, so a number freed by
                            // a delete in this batch is still reserved for the rest of the batch.
                            invnos.Add(invno);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        // All the invoices and their chosen numbers are committed together.
                        transaction.Commit();
                    }
                }
            }
            // Saved after the commit.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes creditor invoice items to Creditor2, keyed by fqID. The parent Creditor row is
        /// found by its prefixed number, and the vendor by exact name.
        /// </summary>
        public void insertCreditor2(List<ImportExportService.CreditorInvoiceItem> creditorInvoiceItems)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelCreditorInvoiceItems = GetCreditorInvoiceItemNewID();
            // An empty list returns here, after the mapping and item queries have run but before
            // any connection for writing opens, so no log is saved.
            if (creditorInvoiceItems.Count == 0)
                return;
            // Provides the LG_Creditor_ID for each item through its number.
            var panelCreditorInvoices = GetCreditorInvoiceNewID();
            var panelVendors = GetVendorNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var creditorInvoiceItem in creditorInvoiceItems)
                        {
                            command.Parameters.Add(new SqlParameter("@fqID", creditorInvoiceItem.CreditorInvoiceItemID.ToString()));
                            // Prefix plus number, for example "FQ" + "1001" gives "FQ1001".
                            var fqCreditorInvoiceNo = numberPrefix + creditorInvoiceItem.InvoiceNo;
                            // Cut to 12 characters, the same form insertCreditor starts from
                            // before any letter suffix.
                            fqCreditorInvoiceNo = fqCreditorInvoiceNo.Substring(0, fqCreditorInvoiceNo.Length <= 12 ? fqCreditorInvoiceNo.Length : 12);
                            command.Parameters.Add(new SqlParameter("@INVNO", fqCreditorInvoiceNo));
                            // The description is cut to 40 characters, so a 55-character
                            // description keeps characters 0 to 39.
                            command.Parameters.Add(new SqlParameter("@DESCRIPT", creditorInvoiceItem.ItemDesc.Substring(0, creditorInvoiceItem.ItemDesc.Length <= 40 ? creditorInvoiceItem.ItemDesc.Length : 40)));
                            command.Parameters.Add(new SqlParameter("@AMOUNT", creditorInvoiceItem.AmountExGST));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", creditorInvoiceItem.GST));
                            command.Parameters.Add(new SqlParameter("@TOTALAMT", creditorInvoiceItem.AmountIncGST));
                            command.Parameters.Add(new SqlParameter("@GST_FREE", creditorInvoiceItem.GSTFree == null ? (object)DBNull.Value : creditorInvoiceItem.GSTFree));

                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (creditorInvoiceItem.ItemGLCode ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // This lookup uses the "FQ" number cut to 12 characters, the same form
                            // that insertCreditor stores. An unmatched number falls back to
                            // CREDITOR_ID 1.
                            var creditorInvoice = panelCreditorInvoices.FirstOrDefault(ci => ci.InvoiceNo == fqCreditorInvoiceNo);
                            // The first creditor row whose number matches exactly supplies the ID.
                            if (creditorInvoice != null)
                            {
                                command.Parameters.Add(new SqlParameter("@CREDITOR_ID", creditorInvoice.LG_Creditor_ID));
                            }
                            else
                            {
                                // An unmatched number falls back to CREDITOR_ID 1.
                                command.Parameters.Add(new SqlParameter("@CREDITOR_ID", 1));
                            }

                            // An exact, case-sensitive comparison, unlike insertCreditor's lookup,
                            // which ignores case.
                            var vendor = panelVendors.FirstOrDefault(vd => vd.Name == creditorInvoiceItem.VendorName);
                            if (vendor != null)
                            {
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", vendor.LG_VendorID));
                            }
                            else
                            {
                                // An unknown vendor falls back to 1, as in insertCreditor.
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", 1));

                            }
                            // Existence is keyed on CreditorInvoiceItemID alone.
                            var creditorInvoiceItem_existed = panelCreditorInvoiceItems.FirstOrDefault(i => i.CreditorInvoiceItemID == creditorInvoiceItem.CreditorInvoiceItemID);
                            if (creditorInvoiceItem_existed == null)
                            {
                                if (!creditorInvoiceItem.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = creditorInvoiceItem.CreditorInvoiceItemID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "insert into Creditor2 (CREDITOR_ID,INVNO,DESCRIPT,ACCOUNT,AMOUNT,GST_AMT,TOTALAMT,GST_FREE,VENDOR_ID,fqID)\r\n                                values (@CREDITOR_ID,@INVNO,@DESCRIPT,@ACCOUNT,@AMOUNT,@GST_AMT,@TOTALAMT,@GST_FREE,@VENDOR_ID,@fqID)";
                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = creditorInvoiceItem.CreditorInvoiceItemID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "delete Creditor2 where fqID=@fqID";
                                }
                            }
                            else // Update
                            {
                                var exportlog = new ExportLog() { AssetID = creditorInvoiceItem.CreditorInvoiceItemID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (creditorInvoiceItem.Deleted)
                                {
                                    command.CommandText = "delete Creditor2 where fqID=@fqID";
                                }
                                else
                                {
                                    command.CommandText = "update Creditor2 set CREDITOR_ID=@CREDITOR_ID,INVNO=@INVNO,DESCRIPT=@DESCRIPT,\r\n                                                                      ACCOUNT=@ACCOUNT,AMOUNT=@AMOUNT,GST_AMT=@GST_AMT,TOTALAMT=@TOTALAMT,GST_FREE=@GST_FREE,VENDOR_ID=@VENDOR_ID where fqID=@fqID";
                                }
                            }
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        transaction.Commit();
                    }
                }
            }
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes creditor payments to CreditorPayment, keyed by fqID. The creditor and vendor IDs
        /// are copied from the local Creditor row whose number matches. An unmatched payment gets
        /// NULL for both, and ClearCreditorPayment later deletes such rows.
        /// </summary>
        public void insertCreditorPayment(List<ImportExportService.CreditorPayment> creditorpayments)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelCreditorPayments = GetCreditorPaymentNewID();
            var panelCreditorInvoices = GetCreditorInvoiceNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var creditorPayment in creditorpayments)
                        {

                            command.Parameters.Add(new SqlParameter("@fqID", creditorPayment.CreditorPaymentID.ToString()));
                            // A payment with no invoice number gets an empty string rather than
                            // the prefix alone.
                            var invno = creditorPayment.InvoiceNo == null ? "" : numberPrefix + creditorPayment.InvoiceNo;
                            // Cut to 12 characters. An empty string passes through untouched.
                            invno = invno.Substring(0, invno.Length <= 12 ? invno.Length : 12);
                            command.Parameters.Add(new SqlParameter("@INVNO", invno));

                            command.Parameters.Add(new SqlParameter("@PAID", creditorPayment.Paid == null ? (object)DBNull.Value : creditorPayment.Paid));
                            command.Parameters.Add(new SqlParameter("@PAYDATE", creditorPayment.PayDate == null ? (object)DBNull.Value : creditorPayment.PayDate));
                            command.Parameters.Add(new SqlParameter("@CHEQUE", creditorPayment.Cheque == null ? (object)DBNull.Value : creditorPayment.Cheque));
                            // The reference number is cut to 10 characters, so "REF-2024-0001"
                            // becomes "REF-2024-0".
                            command.Parameters.Add(new SqlParameter("@REF_NO", creditorPayment.ReferenceNo.Substring(0, creditorPayment.ReferenceNo.Length <= 10 ? creditorPayment.ReferenceNo.Length : 10)));
                            // A missing tax withholding is written as 0, not NULL.
                            command.Parameters.Add(new SqlParameter("@TAX_WH", creditorPayment.TaxWh == null ? 0 : creditorPayment.TaxWh));
                            command.Parameters.Add(new SqlParameter("@FACTORING", creditorPayment.Factoring == null ? (object)DBNull.Value : Convert.ToInt16(creditorPayment.Factoring)));

                            command.Parameters.Add(new SqlParameter("@GST_PAID", creditorPayment.GSTPaid == null ? (object)DBNull.Value : creditorPayment.GSTPaid));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", creditorPayment.GSTAmount == null ? (object)DBNull.Value : creditorPayment.GSTAmount));
                            command.Parameters.Add(new SqlParameter("@GST_FREE", creditorPayment.GSTFree == null ? (object)DBNull.Value : creditorPayment.GSTFree));

                            // WH_PAID becomes DBNull.Value when absent.
                            command.Parameters.Add(new SqlParameter("@WH_PAID", creditorPayment.WHPaid == null ? (object)DBNull.Value : creditorPayment.WHPaid));
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (creditorPayment.BankAccount ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@BANK_ACC", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@BANK_ACC", am.OldAccount ?? ""));

                            // Matched by exact number, with the first creditor row winning. Both
                            // IDs come from that one row.
                            var creditorInvoice = panelCreditorInvoices.FirstOrDefault(ci => ci.InvoiceNo == invno);
                            if (creditorInvoice != null)
                            {
                                command.Parameters.Add(new SqlParameter("@CREDITOR_ID", creditorInvoice.LG_Creditor_ID));
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", creditorInvoice.LG_Vendor_ID));
                            }
                            else
                            {
                                // NULL CREDITOR_ID marks the payment as unlinked.
                                // ClearCreditorPayment removes exactly the rows with a non-null
                                // fqID and a NULL CREDITOR_ID.
                                command.Parameters.Add(new SqlParameter("@CREDITOR_ID", DBNull.Value));
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", DBNull.Value));
                            }

                            // Existence is decided by CreditorPaymentID.
                            var creditorPayment_existed = panelCreditorPayments.FirstOrDefault(i => i.CreditorPaymentID == creditorPayment.CreditorPaymentID);
                            if (creditorPayment_existed == null)
                            {
                                if (!creditorPayment.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = creditorPayment.CreditorPaymentID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "insert into CreditorPayment (CREDITOR_ID,INVNO,VENDOR_ID,PAID,PAYDATE,CHEQUE,BANK_ACC,REF_NO,TAX_WH,FACTORING,GST_PAID,GST_AMT,GST_FREE,WH_PAID,fqID)\r\n                                values (@CREDITOR_ID,@INVNO,@VENDOR_ID,@PAID,@PAYDATE,@CHEQUE,@BANK_ACC,@REF_NO,@TAX_WH,@FACTORING,@GST_PAID,@GST_AMT,@GST_FREE,@WH_PAID,@fqID)";
                                }
                                else
                                {
                                    var exportlog = new ExportLog() { AssetID = creditorPayment.CreditorPaymentID, isNew = false };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "delete CreditorPayment where fqID=@fqID";
                                }
                            }
                            else //Update
                            {
                                var exportlog = new ExportLog() { AssetID = creditorPayment.CreditorPaymentID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (creditorPayment.Deleted)
                                {
                                    command.CommandText = "delete CreditorPayment where fqID=@fqID";
                                }
                                else
                                {
                                    command.CommandText = "Update CreditorPayment set CREDITOR_ID=@CREDITOR_ID,INVNO=@INVNO,VENDOR_ID=@VENDOR_ID,PAID=@PAID,PAYDATE=@PAYDATE,\r\n                                        CHEQUE=@CHEQUE,BANK_ACC=@BANK_ACC,REF_NO=@REF_NO,TAX_WH=@TAX_WH,FACTORING=@FACTORING,GST_PAID=@GST_PAID,GST_AMT=@GST_AMT,GST_FREE=@GST_FREE,WH_PAID=@WH_PAID where fqID=@fqID";

                                }
                            }
                            // Executed within the transaction.
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        transaction.Commit();
                    }
                }
            }
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Adds vendors that have no local row with the same name, ignoring case. Existing vendors
        /// are never updated or deleted, and Deleted vendors with no match are skipped without a
        /// log entry.
        /// </summary>
        public void insertVendor(List<ImportExportService.Vendor> vendors)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelVendors = GetVendorNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var vendor in vendors)
                        {
                            command.Parameters.Add(new SqlParameter("@fqID", vendor.VendorID.ToString()));
                            // Each vendor field becomes DBNull.Value when null.
                            command.Parameters.Add(new SqlParameter("@NAME", vendor.Name == null ? (object)DBNull.Value : vendor.Name));
                            command.Parameters.Add(new SqlParameter("@ACCNO", vendor.AccountNo == null ? (object)DBNull.Value : vendor.AccountNo));
                            command.Parameters.Add(new SqlParameter("@DISCOUNT", vendor.Discount == null ? (object)DBNull.Value : vendor.Discount));
                            command.Parameters.Add(new SqlParameter("@VENDOR_ABN", vendor.ABN == null ? (object)DBNull.Value : vendor.ABN));
                            command.Parameters.Add(new SqlParameter("@Street", vendor.Street == null ? (object)DBNull.Value : vendor.Street));
                            command.Parameters.Add(new SqlParameter("@Suburb", vendor.Suburb == null ? (object)DBNull.Value : vendor.Suburb));
                            command.Parameters.Add(new SqlParameter("@Phone", vendor.Phone == null ? (object)DBNull.Value : vendor.Phone));
                            command.Parameters.Add(new SqlParameter("@Email", vendor.Email == null ? (object)DBNull.Value : vendor.Email));

                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (vendor.VendorGLCode ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Local names come from ToString, so a NULL NAME reads as "". An
                            // incoming vendor with a null name therefore never matches and is
                            // inserted with NAME NULL.
                            var vendor_existed = panelVendors.FirstOrDefault(v => v.Name?.ToLower() == (vendor.Name?.ToLower()));
                            // A matched name means the vendor is skipped entirely: no statement
                            // runs and nothing is logged.
                            if (vendor_existed == null)
                            {
                                if (!vendor.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = vendor.VendorID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    command.CommandText = "insert into Vendor (NAME,ACCNO,DISCOUNT,ACCOUNT,VENDOR_ABN,Street,Suburb,Phone,Email,fqID)\r\n                                values (@NAME,@ACCNO,@DISCOUNT,@ACCOUNT,@VENDOR_ABN,@Street,@Suburb,@Phone,@Email,@fqID)";
                                    // Executed here because only this branch sets CommandText.
                                    // Running the command outside the branch would reuse the
                                    // previous vendor's statement.
                                    command.ExecuteNonQuery();
                                }
                            }
                            // Needed on every pass, because the parameters were added before the
                            // branch even when nothing was executed.
                            command.Parameters.Clear();
                        }
                        transaction.Commit();
                    }
                }
            }
            // The log holds only vendors that were inserted.
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Adds customers whose name does not yet exist locally. As with vendors, nothing is
        /// updated or deleted.
        /// </summary>
        public void insertCustomer(List<ImportExportService.Customer> customers)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelCustomers = GetCustomerNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var customer in customers)
                        {
                            command.Parameters.Add(new SqlParameter("@fqID", customer.CustomerID.ToString()));
                            // Names are cut to 35 characters, the same length used when matching
                            // names here and in insertDebtor.
                            command.Parameters.Add(new SqlParameter("@NAME", customer.FullName.Substring(0, customer.FullName.Length <= 35 ? customer.FullName.Length : 35)));
                            // FIRSTNAME is always a single space.
                            command.Parameters.Add(new SqlParameter("@FIRSTNAME", " "));
                            // ABN and the address and contact fields use DBNull.Value when null.
                            command.Parameters.Add(new SqlParameter("@CUST_ABN", customer.ABN == null ? (object)DBNull.Value : customer.ABN));
                            command.Parameters.Add(new SqlParameter("@Street", customer.Street == null ? (object)DBNull.Value : customer.Street));
                            command.Parameters.Add(new SqlParameter("@Suburb", customer.Suburb == null ? (object)DBNull.Value : customer.Suburb));
                            command.Parameters.Add(new SqlParameter("@Phone", customer.Phone == null ? (object)DBNull.Value : customer.Phone));
                            command.Parameters.Add(new SqlParameter("@Email", customer.Email == null ? (object)DBNull.Value : customer.Email));
                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (customer.Account ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // Customers are matched by full name, cut to 35 characters as it is
                            // stored, ignoring case, and are insert-only, like vendors.
                            var customer_existed = panelCustomers.FirstOrDefault(c => c.FullName.ToLower() == (customer.FullName.Substring(0, customer.FullName.Length <= 35 ? customer.FullName.Length : 35).ToLower()));
                            if (customer_existed == null)
                            {
                                if (!customer.Deleted)
                                {
                                    var exportlog = new ExportLog() { AssetID = customer.CustomerID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    // The @Phone parameter is stored in the Phone_B column.
                                    command.CommandText = "insert into Customer (NAME,CUST_ABN,ACCOUNT,FIRSTNAME,Street,Suburb,Phone_B,Email,fqID)\r\n                                values (@NAME,@CUST_ABN,@ACCOUNT,@FIRSTNAME,@Street,@Suburb,@Phone,@Email,@fqID)";
                                    // Runs only for a new, non-deleted customer.
                                    command.ExecuteNonQuery();
                                }
                            }
                            // Clears the parameters even when this customer was skipped.
                            command.Parameters.Clear();
                        }
                        transaction.Commit();
                    }
                }
            }
            // Saves the log; only inserted customers appear in it.
            _fqLiteDB.SaveExportLog(exportlogs);
        }
        /// <summary>
        /// Adds insurers whose exact name does not exist locally. Missing numeric settings get
        /// defaults in place of NULL. Existing insurers are not updated.
        /// </summary>
        public void insertInsurer(List<ImportExportService.Insurer> insurers)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var panelInsurers = GetInsurerNewID();
            var exportlogs = new List<ExportLog>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var insurer in insurers)
                        {
                            command.Parameters.Add(new SqlParameter("@fqID", insurer.InsurerID.ToString()));
                            // Each nullable text or setting field becomes DBNull.Value when
                            // absent.
                            command.Parameters.Add(new SqlParameter("@NAME", insurer.Name == null ? (object)DBNull.Value : insurer.Name));
                            command.Parameters.Add(new SqlParameter("@REPAIRER", insurer.RepairerID == null ? (object)DBNull.Value : insurer.RepairerID));
                            command.Parameters.Add(new SqlParameter("@NEW_MU", insurer.NewMarkup == null ? (object)DBNull.Value : insurer.NewMarkup));
                            command.Parameters.Add(new SqlParameter("@INSUR_ABN", insurer.ABN == null ? (object)DBNull.Value : insurer.ABN));
                            // A missing Arnie value is written as false.
                            command.Parameters.Add(new SqlParameter("@ARNIE", insurer.Arnie ?? false));
                            // PNET is passed as is, with no null handling.
                            command.Parameters.Add(new SqlParameter("@PNET", insurer.PNET));
                            command.Parameters.Add(new SqlParameter("@EXCESS_GST", insurer.ExcessGST == null ? (object)DBNull.Value : insurer.ExcessGST));
                            command.Parameters.Add(new SqlParameter("@LABOURTYPE", insurer.LabourType == null ? (object)DBNull.Value : insurer.LabourType));
                            // The three con values default to 0 when missing.
                            command.Parameters.Add(new SqlParameter("@PANEL_CON1", insurer.PanelCons == null ? 0 : insurer.PanelCons));
                            command.Parameters.Add(new SqlParameter("@PANEL_CON2", insurer.PanelConsMin == null ? 0 : insurer.PanelConsMin));
                            command.Parameters.Add(new SqlParameter("@PAINT_CON", insurer.PaintCons == null ? 0 : insurer.PaintCons));
                            command.Parameters.Add(new SqlParameter("@VERO_BRAND", insurer.VeroBrand == null ? (object)DBNull.Value : insurer.VeroBrand));
                            // A missing PDR type is written as -1.
                            command.Parameters.Add(new SqlParameter("@PDR_TYPE", insurer.PDRType == null ? -1 : insurer.PDRType));
                            command.Parameters.Add(new SqlParameter("@AUTOPAINTLOADING", insurer.AutoPaintLoading == null ? (object)DBNull.Value : insurer.AutoPaintLoading));
                            command.Parameters.Add(new SqlParameter("@QUOTEMETHOD", insurer.QuotingMethod == null ? (object)DBNull.Value : insurer.QuotingMethod));
                            command.Parameters.Add(new SqlParameter("@MARKUPSECOND", insurer.UsedMarkup == null ? 0 : insurer.UsedMarkup));
                            command.Parameters.Add(new SqlParameter("@MARKUPRECORE", insurer.RecoreMarkup == null ? 0 : insurer.RecoreMarkup));
                            command.Parameters.Add(new SqlParameter("@MARKUPAFTERMARKET", insurer.AfterMarketMarkup == null ? 0 : insurer.AfterMarketMarkup));
                            command.Parameters.Add(new SqlParameter("@Street", insurer.Street == null ? (object)DBNull.Value : insurer.Street));
                            command.Parameters.Add(new SqlParameter("@Suburb", insurer.Suburb == null ? (object)DBNull.Value : insurer.Suburb));
                            command.Parameters.Add(new SqlParameter("@Phone", insurer.Phone == null ? (object)DBNull.Value : insurer.Phone));
                            command.Parameters.Add(new SqlParameter("@Email", insurer.Email == null ? (object)DBNull.Value : insurer.Email));

                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (insurer.InsurerGLCode ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // An exact, case-sensitive comparison, while insertDebtor's insurer
                            // lookup ignores case. An insurer named "ACME" is inserted even if
                            // "Acme" already exists locally.
                            var insurer_existed = panelInsurers.FirstOrDefault(v => v.Name == (insurer.Name));
                            if (insurer_existed == null)
                            {
                                if (!insurer.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = insurer.InsurerID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    // ECOM and the four rate columns have no parameter and are
                                    // always inserted as 0.
                                    command.CommandText = "insert into insurer (NAME,REPAIRER,NEW_MU,ACCOUNT,INSUR_ABN,ARNIE,PNET,EXCESS_GST,LABOURTYPE,PANEL_CON1,PANEL_CON2,PAINT_CON,VERO_BRAND,PDR_TYPE,AUTOPAINTLOADING,\r\n                                                     QUOTEMETHOD,MARKUPSECOND,MARKUPRECORE,MARKUPAFTERMARKET,ECOM,FGRATE,CRUSHRATE,CDRATE,MECHRATE,Street,Suburb,Phone,Email,fqID)\r\n                                values (@NAME,@REPAIRER,@NEW_MU,@ACCOUNT,@INSUR_ABN,@ARNIE,@PNET,@EXCESS_GST,@LABOURTYPE,@PANEL_CON1,@PANEL_CON2,@PAINT_CON,@VERO_BRAND,@PDR_TYPE,@AUTOPAINTLOADING,@QUOTEMETHOD,@MARKUPSECOND,@MARKUPRECORE,@MARKUPAFTERMARKET,0,0,0,0,0,@Street,@Suburb,@Phone,@Email,@fqID)";
                                    command.ExecuteNonQuery();
                                }
                            }
                            command.Parameters.Clear();
                        }
                        // Commits all inserted insurers together.
                        transaction.Commit();
                    }
                }
            }
            _fqLiteDB.SaveExportLog(exportlogs);
        }

        /// <summary>
        /// Writes credit returns to CRRETURN, keyed by fqID. The vendor is found by exact name, and
        /// an unknown vendor is written as NULL.
        /// </summary>
        public void insertCreditReturn(List<ImportExportService.CreditReturn> creditReturns)
        {
            var fqAccounts = _fqLiteDB.GetAccMapping();
            var exportlogs = new List<ExportLog>();
            var panelCreditReturnInvoices = GetCreditReturnNewID();
            var panelVendors = GetVendorNewID();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        foreach (var creditReturn in creditReturns)
                        {
                            // The Guid string is the key for the update and delete statements.
                            command.Parameters.Add(new SqlParameter("@fqID", creditReturn.CreditReturnID.ToString()));
                            command.Parameters.Add(new SqlParameter("@CRNO", creditReturn.CreditNo == null ? (object)DBNull.Value : creditReturn.CreditNo));
                            command.Parameters.Add(new SqlParameter("@CRDATE", creditReturn.CreditDate == null ? (object)DBNull.Value : creditReturn.CreditDate));
                            command.Parameters.Add(new SqlParameter("@RECDATE", creditReturn.RecDate == null ? (object)DBNull.Value : creditReturn.RecDate));
                            // The RET column receives the Return value, with DBNull.Value when
                            // absent.
                            command.Parameters.Add(new SqlParameter("@RET", creditReturn.Return == null ? (object)DBNull.Value : creditReturn.Return));
                            command.Parameters.Add(new SqlParameter("@TOTALAMT", creditReturn.TotalAmount == null ? (object)DBNull.Value : creditReturn.TotalAmount));
                            command.Parameters.Add(new SqlParameter("@GST_AMT", creditReturn.GSTAmount == null ? (object)DBNull.Value : creditReturn.GSTAmount));
                            command.Parameters.Add(new SqlParameter("@AMOUNT", creditReturn.Amount == null ? (object)DBNull.Value : creditReturn.Amount));
                            command.Parameters.Add(new SqlParameter("@SCRIPT", creditReturn.Script == null ? (object)DBNull.Value : creditReturn.Script));
                            command.Parameters.Add(new SqlParameter("@PARTNO", creditReturn.PartNo == null ? (object)DBNull.Value : creditReturn.PartNo));

                            command.Parameters.Add(new SqlParameter("@QTYCRED", creditReturn.QtyCredited == null ? (object)DBNull.Value : creditReturn.QtyCredited));
                            command.Parameters.Add(new SqlParameter("@PARTSCHECK_PRTRTN_NO", creditReturn.PartsCheckCreditNo == null ? (object)DBNull.Value : creditReturn.PartsCheckCreditNo));

                            var am = fqAccounts.FirstOrDefault(x => x.NewAccount == (creditReturn.Account ?? " "));
                            if (am == null)
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", " "));
                            else
                                command.Parameters.Add(new SqlParameter("@ACCOUNT", am.OldAccount ?? ""));

                            // An exact, case-sensitive comparison against every local vendor.
                            var vendor = panelVendors.FirstOrDefault(vd => vd.Name == creditReturn.VendorName);
                            if (vendor != null)
                            {
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", vendor.LG_VendorID));
                            }
                            else
                            {
                                // Unlike the creditor methods, an unknown vendor is written as
                                // NULL here rather than as 1.
                                command.Parameters.Add(new SqlParameter("@VENDOR_ID", DBNull.Value));
                            }

                            // Existence is decided by CreditReturnID.
                            var creditReturn_existed = panelCreditReturnInvoices.FirstOrDefault(i => i.CreditReturnID == creditReturn.CreditReturnID);
                            if (creditReturn_existed == null)
                            {
                                if (!creditReturn.Deleted)
                                {
                                    //Insert
                                    var exportlog = new ExportLog() { AssetID = creditReturn.CreditReturnID, isNew = true };
                                    exportlogs.Add(exportlog);
                                    // Vendor_ID is written only by this insert.
                                    command.CommandText = "insert into CRRETURN (CRNO,CRDATE,RECDATE,RET,ACCOUNT,TOTALAMT,GST_AMT,AMOUNT,SCRIPT,PARTNO,QTYCRED,PARTSCHECK_PRTRTN_NO,fqID,Vendor_ID)\r\n                                values (@CRNO,@CRDATE,@RECDATE,@RET,@ACCOUNT,@TOTALAMT,@GST_AMT,@AMOUNT,@SCRIPT,@PARTNO,@QTYCRED,@PARTSCHECK_PRTRTN_NO,@fqID,@VENDOR_ID)";
                                }
                                else
                                {
                                    // Sets the statement first and logs afterwards. The order has
                                    // no effect, since nothing runs until ExecuteNonQuery.
                                    command.CommandText = "delete CRRETURN where fqID=@fqID";
                                    var exportlog = new ExportLog() { AssetID = creditReturn.CreditReturnID, isNew = false };
                                    exportlogs.Add(exportlog);
                                }
                            }
                            else //Update
                            {
                                var exportlog = new ExportLog() { AssetID = creditReturn.CreditReturnID, isNew = false };
                                exportlogs.Add(exportlog);
                                if (creditReturn.Deleted)
                                {
                                    command.CommandText = "delete CRRETURN where fqID=@fqID";
                                }
                                else
                                {
                                    // The update leaves Vendor_ID untouched, so the vendor set at
                                    // insert time stays even if the name lookup now gives a
                                    // different result.
                                    command.CommandText = "update CRRETURN set CRNO=@CRNO,CRDATE=@CRDATE,RECDATE=@RECDATE,RET=@RET,ACCOUNT=@ACCOUNT,TOTALAMT=@TOTALAMT,GST_AMT=@GST_AMT,\r\n                                                                       AMOUNT=@AMOUNT,SCRIPT=@SCRIPT,PARTNO=@PARTNO,QTYCRED=@QTYCRED,PARTSCHECK_PRTRTN_NO=@PARTSCHECK_PRTRTN_NO where fqID=@fqID";
                                }
                            }
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }
                        // All credit returns in the batch commit together.
                        transaction.Commit();
                    }
                }
            }
            _fqLiteDB.SaveExportLog(exportlogs);
        }
        #endregion

        #region Sync FQ Tables With Panel

        #region Get Panel Vendor

        /// <summary>
        /// Reads every Vendor row, not only the imported ones, so name lookups cover all local
        /// vendors.
        /// </summary>
        public List<ImportExportService.Vendor> GetVendorNewID()
        {
            var panelVendors = new List<ImportExportService.Vendor>();
            using (var conn = new LocalDBConnection())
            {
                // select * brings back every column, but only NAME and VENDOR_ID are kept.
                string cmdStr = "select * from Vendor";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        // With no rows, the list comes back empty.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // A NULL NAME becomes "" through ToString. The unboxing cast
                                // requires VENDOR_ID to be a non-null int column.
                                var vendor = new ImportExportService.Vendor()
                                {
                                    Name = reader["NAME"].ToString(),
                                    LG_VendorID = (int)reader["VENDOR_ID"]
                                };
                                panelVendors.Add(vendor);
                            }
                        }
                    }
                }
            }
            // Each call returns a fresh list read from the database, not a cached one.
            return panelVendors;
        }

        #endregion

        #region Get Panel Customer
        /// <summary>
        /// Reads every Customer row, keeping the name as FullName and CUST_ID as LG_CustomerID for
        /// the name lookups.
        /// </summary>
        public List<ImportExportService.Customer> GetCustomerNewID()
        {
            var panelCustomers = new List<ImportExportService.Customer>();
            using (var conn = new LocalDBConnection())
            {
                // The whole table is read; rows without an fqID are included.
                string cmdStr = "select * from Customer";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // A NULL NAME reads as "". CUST_ID must be a non-null int for the
                                // cast to succeed.
                                var customer = new ImportExportService.Customer
                                {
                                    FullName = reader["NAME"].ToString(),
                                    LG_CustomerID = (int)reader["CUST_ID"]
                                };
                                panelCustomers.Add(customer);
                            }
                        }
                    }
                }
            }
            return panelCustomers;
        }
        #endregion

        #region Get Panel Insurer
        /// <summary>
        /// Reads every Insurer row: name and Insurer_ID.
        /// </summary>
        public List<ImportExportService.Insurer> GetInsurerNewID()
        {
            var panelInsurers = new List<ImportExportService.Insurer>();
            using (var conn = new LocalDBConnection())
            {
                // Includes insurers that were created locally, not only those with an fqID.
                string cmdStr = "select * from Insurer";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Insurer_ID is unboxed as an int, and a NULL NAME becomes "".
                                var insurer = new ImportExportService.Insurer
                                {
                                    Name = reader["NAME"].ToString(),
                                    LG_InsurerID = (int)reader["Insurer_ID"]
                                };
                                panelInsurers.Add(insurer);
                            }
                        }
                    }
                }
            }
            return panelInsurers;
        }
        #endregion
        #region Get Panel CreditorInvoice

        /// <summary>
        /// Reads the imported Creditor rows with their local creditor ID, vendor ID and number. The
        /// batch methods use these for both existence tests and number lookups.
        /// </summary>
        public List<ImportExportService.CreditorInvoice> GetCreditorInvoiceNewID()
        {
            var panelCreditorInvoices = new List<ImportExportService.CreditorInvoice>();
            using (var conn = new LocalDBConnection())
            {
                // Only rows with an fqID are read, so creditor numbers created outside the import
                // are not seen by the collision check in insertCreditor.
                string cmdStr = "select fqID, creditor_id,vendor_id,invno from creditor where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Each fqID must hold a Guid string, or Guid.Parse throws. The
                                // "INVNO" lookup finds the lower-case invno column because
                                // SqlDataReader falls back to a case-insensitive name match.
                                var creditorInvoice = new ImportExportService.CreditorInvoice
                                {
                                    CreditorInvoiceID = Guid.Parse(reader["fqID"].ToString()),
                                    LG_Creditor_ID = (int)reader["creditor_id"],
                                    LG_Vendor_ID = (int)reader["vendor_id"],
                                    InvoiceNo = reader["INVNO"].ToString()
                                };
                                panelCreditorInvoices.Add(creditorInvoice);
                            }
                        }
                    }
                }
            }
            return panelCreditorInvoices;
        }
        #endregion
        #region Get Panel CreditorInvoiceItem
        /// <summary>
        /// Returns only the Guid keys of the imported Creditor2 rows.
        /// </summary>
        public List<ImportExportService.CreditorInvoiceItem> GetCreditorInvoiceItemNewID()
        {
            var panelCreditorInvoiceItems = new List<ImportExportService.CreditorInvoiceItem>();
            using (var conn = new LocalDBConnection())
            {
                // Rows without an fqID are left out.
                string cmdStr = "select fqID from creditor2 where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var creditorInvoiceItem = new ImportExportService.CreditorInvoiceItem
                                {
                                    CreditorInvoiceItemID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelCreditorInvoiceItems.Add(creditorInvoiceItem);
                            }
                        }
                    }
                }
            }
            return panelCreditorInvoiceItems;
        }
        #endregion

        #region Get Panel CreditorPayment
        /// <summary>
        /// Returns only the Guid keys of the imported CreditorPayment rows.
        /// </summary>
        public List<ImportExportService.CreditorPayment> GetCreditorPaymentNewID()
        {
            var panelCreditorPayments = new List<ImportExportService.CreditorPayment>();
            using (var conn = new LocalDBConnection())
            {
                string cmdStr = "select fqID from creditorPayment where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var creditorPayment = new ImportExportService.CreditorPayment
                                {
                                    CreditorPaymentID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelCreditorPayments.Add(creditorPayment);
                            }
                        }
                    }
                }
            }
            return panelCreditorPayments;
        }
        #endregion

        #region Get Panel CreditReturnID
        /// <summary>
        /// Returns only the Guid keys of the imported CRRETURN rows.
        /// </summary>
        public List<ImportExportService.CreditReturn> GetCreditReturnNewID()
        {
            var panelCreditReturn = new List<ImportExportService.CreditReturn>();
            using (var conn = new LocalDBConnection())
            {
                string cmdStr = "select fqID from crreturn where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var creditReturn = new ImportExportService.CreditReturn
                                {
                                    CreditReturnID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelCreditReturn.Add(creditReturn);
                            }
                        }
                    }
                }
            }
            return panelCreditReturn;
        }
        #endregion
        #region Get Panel Uncleared
        /// <summary>
        /// Returns only the Guid keys of the imported Uncleared rows.
        /// </summary>
        public List<ImportExportService.Uncleared> GetUnclearedNewID()
        {
            var panelUncleareds = new List<ImportExportService.Uncleared>();
            using (var conn = new LocalDBConnection())
            {
                string cmdStr = "select fqID from Uncleared where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var uncleared = new ImportExportService.Uncleared
                                {
                                    UnclearedID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelUncleareds.Add(uncleared);
                            }
                        }
                    }
                }
            }
            return panelUncleareds;
        }
        #endregion

        #region Get Panel GLDetail
        /// <summary>
        /// Returns only the Guid keys of the imported Gltran2 rows.
        /// </summary>
        public List<ImportExportService.GLDetail> GetGLDetailNewID()
        {
            var panelGLDetails = new List<ImportExportService.GLDetail>();
            using (var conn = new LocalDBConnection())
            {
                string cmdStr = "select fqID from Gltran2 where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var glDetail = new ImportExportService.GLDetail
                                {
                                    GLDetailID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelGLDetails.Add(glDetail);
                            }
                        }
                    }
                }
            }
            return panelGLDetails;
        }
        #endregion

        #region Get Panel Invoice

        /// <summary>
        /// Reads the imported debtor invoices with their local number and their customer and
        /// insurer IDs. insertDebtor and insertDebtorPayment use these for matching and linking.
        /// </summary>
        public List<ImportExportService.Invoice> GetInvoiceNewID()
        {
            var panelInvoices = new List<ImportExportService.Invoice>();
            using (var conn = new LocalDBConnection())
            {
                // The number is read as stored, for example "FQ123456/2A", and matched as exact
                // text.
                string cmdStr = "select fqID,invno,insurer_id,cust_id from debtor where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Both ID columns are unboxed as int, so each needs a non-null
                                // value for the cast to succeed.
                                var invoice = new ImportExportService.Invoice
                                {
                                    InvoiceID = Guid.Parse(reader["fqID"].ToString()),
                                    LG_InvoiceNo = reader["INVNO"].ToString(),
                                    LG_CustomerID = (int)reader["cust_id"],
                                    LG_InsurerID = (int)reader["insurer_id"]
                                };
                                panelInvoices.Add(invoice);
                            }
                        }
                    }
                }
            }
            return panelInvoices;
        }
        #endregion
        #region Get Panel InvoiceItem

        /// <summary>
        /// Returns only the Guid keys of the imported Debtor2 rows.
        /// </summary>
        public List<ImportExportService.InvoiceItem> GetInvoiceItemNewID()
        {
            var panelInvoiceItems = new List<ImportExportService.InvoiceItem>();
            using (var conn = new LocalDBConnection())
            {
                string cmdStr = "select fqID from debtor2 where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var invoiceItem = new ImportExportService.InvoiceItem
                                {
                                    InvoiceItemID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelInvoiceItems.Add(invoiceItem);
                            }
                        }
                    }
                }
            }
            return panelInvoiceItems;
        }
        #endregion

        #region Get Panel InvoicePayment
        /// <summary>
        /// Returns only the Guid keys of the imported DebtorPayment rows.
        /// </summary>
        public List<ImportExportService.InvoicePayment> GetInvoicePaymentNewID()
        {
            var panelInvoicePayments = new List<ImportExportService.InvoicePayment>();
            using (var conn = new LocalDBConnection())
            {
                string cmdStr = "select fqID from debtorPayment where fqID is not null";
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    command.CommandText = cmdStr;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var invoicePayment = new ImportExportService.InvoicePayment
                                {
                                    InvoicePaymentID = Guid.Parse(reader["fqID"].ToString()),
                                };
                                panelInvoicePayments.Add(invoicePayment);
                            }
                        }
                    }
                }
            }
            return panelInvoicePayments;
        }
        #endregion

        /// <summary>
        /// Lists every local GL account as a code and name pair, placed in OldAccount and OldName.
        /// </summary>
        public List<ImportExportService.GLAccount> GetOldAccount()
        {
            var oldAccounts = new List<ImportExportService.GLAccount>();
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    // Reads the whole GLACCT table in whatever order the server returns it.
                    command.CommandText = "select ACCOUNT,NAME from GLACCT";
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var oldAccount = new ImportExportService.GLAccount()
                                {
                                    OldName = reader["NAME"].ToString(),
                                    OldAccount = reader["ACCOUNT"].ToString(),
                                };
                                oldAccounts.Add(oldAccount);
                            }
                        }
                    }
                }
            }
            return oldAccounts;
        }
        /// <summary>
        /// With no payment rows, MAX returns NULL and the result is 0.
        /// </summary>
        public int GetMaxInvPmtNo()
        {
            // Assigned inside the using blocks and returned after they close.
            int maxid;
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    // The read runs inside a transaction that is committed straight away, leaving
                    // nothing open once the method returns.
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        // Returns a single value: the highest receipt_id, or NULL when the table
                        // has no rows.
                        command.CommandText = "select max(receipt_id) from debtorpayment";
                        object max = command.ExecuteScalar();
                        // A non-NULL result is unboxed with (int), so receipt_id needs to be an
                        // int column.
                        maxid = max == DBNull.Value ? 0 : (int)max;
                        command.Parameters.Clear();
                        transaction.Commit();
                    }
                }
            }
            return maxid;
        }

        /// <summary>
        /// Deletes the imported creditor payments that never found their creditor invoice, that is
        /// the rows insertCreditorPayment wrote with a NULL CREDITOR_ID.
        /// </summary>
        public void ClearCreditorPayment()
        {
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        // Rows without an fqID are left alone, so only imported payments can be
                        // removed here.
                        command.CommandText = "delete from CREDITORPAYMENT where fqID is not null and CREDITOR_ID is null";
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether a column exists by counting its entries in information_schema.columns.
        /// Both names are passed as parameters.
        /// </summary>
        public bool IfColumnExist(string tableName, string columnName)
        {
            using (var conn = new LocalDBConnection())
            {
                using (var command = conn.PanelSQLConnection.CreateCommand())
                {
                    using (var transaction = conn.PanelSQLConnection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        // The count covers every schema. A table name that exists in two schemas,
                        // both with this column, gives 2.
                        command.CommandText = "select count(*) from information_schema.columns where column_name=@columnName and table_name=@tableName";
                        // A null name is sent as DBNull.Value. Equality with NULL matches no row,
                        // so the count is 0 and the result is false.
                        command.Parameters.Add(new SqlParameter("@columnName", (object)columnName ?? DBNull.Value));
                        command.Parameters.Add(new SqlParameter("@tableName", (object)tableName ?? DBNull.Value));
                        // count(*) comes back as an int, so the unboxing cast holds.
                        int flag = (int)command.ExecuteScalar();
                        command.Parameters.Clear();
                        transaction.Commit();
                        // True only for a count of exactly 1, so both 0 and 2 give false.
                        if (flag == 1)
                            return true;
                    }
                }
            }
            // Reached for every count other than 1.
            return false;
        }

        /// <summary>
        /// Adds a varchar(40) column. The names go into the statement text as given, because table
        /// and column names cannot be SQL parameters.
        /// </summary>
        public void AddColumn(string tableName, string columnName)
        {
            // For example, tableName "Debtor" and columnName "NOTE" give "ALTER TABLE Debtor ADD
            // NOTE varchar(40)".
            string cmdStr = "ALTER TABLE " + tableName + " ADD " + columnName + " varchar(40)";
            using (LocalDBConnection localDb = new LocalDBConnection())
            using (SqlCommand cmd = new SqlCommand(cmdStr, localDb.PanelSQLConnection))
            {
                // Any exception, such as the one raised when the column already exists, is caught
                // and dropped. The caller cannot tell whether the column was added; IfColumnExist
                // can check afterwards.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }
        #endregion

    }
}
