/*
 * Checks SqliteWelneTecDatabase against the SQLite staging file named by the Mirario1SQLite
 * connection string, with {AppDir} replaced by the test output folder. It also checks
 * MainPageViewModel's data-error indexer. Neither class uses a fixture, so no SQL Server process
 * is started for these tests.
 */
using System.Configuration;
using System.Collections.Generic;
using System.Data.SQLite;
using TelbeTia.ImportExportService;
using Xunit;

namespace TelbeTia.Tests
{
    /// <summary>
    /// The jobs that need only the SQLite staging file beside the program: the saved credential,
    /// the web-service setting for the configured environment and Clear Tables.
    /// </summary>
    public class StagingDatabaseTests
    {
        private readonly SqliteWelneTecDatabase _fqDatabase = new SqliteWelneTecDatabase();

        /// <summary>
        /// The password must not appear in plain text in the credential table, yet
        /// GetMainPageViewModel must return it exactly. SkipSupplementary was never set and must
        /// come back false.
        /// </summary>
        [Fact]
        public void CredentialIsStoredEncryptedAndReadBackAsTyped()
        {
            // Deleting first makes the row read back below the one saved here.
            _fqDatabase.DeleteCredential();
            _fqDatabase.SaveMainPageViewModel(new MainPageViewModel
            {
                CompanyLoginId = "ACME", Username = "anna", Password = "s3cret!", SkipImages = true
            });

            string stored;
            // Reads the raw column through its own connection, without the decoding that
            // GetMainPageViewModel applies.
            using (var conn = new SQLiteConnection(ConfigurationManager.ConnectionStrings["Mirario1SQLite"].ConnectionString.Replace("{AppDir}", System.AppDomain.CurrentDomain.BaseDirectory)))
            {
                conn.Open();
                stored = (string)new SQLiteCommand("select Password from credential", conn).ExecuteScalar();
            }
            Assert.NotEqual("s3cret!", stored);
            Assert.DoesNotContain("s3cret", stored);

            MainPageViewModel read = _fqDatabase.GetMainPageViewModel();
            Assert.Equal("ACME", read.CompanyLoginId);
            Assert.Equal("anna", read.Username);
            Assert.Equal("s3cret!", read.Password);
            Assert.True(read.SkipImages);
            Assert.False(read.SkipSupplementary);
        }

        /// <summary>
        /// Requires a staging row for the configured environment that has a name and a localhost
        /// URL. An unknown environment name gives null instead of an exception.
        /// </summary>
        [Fact]
        public void WebServiceSettingOfTheConfiguredEnvironmentPointsAtThisMachine()
        {
            WebServiceSetting setting = _fqDatabase.GetWebServiceSetting(ConfigurationManager.AppSettings["environment"]);

            Assert.NotNull(setting);
            Assert.False(string.IsNullOrEmpty(setting.Name));
            Assert.StartsWith("http://localhost:", setting.Url);
            Assert.Null(_fqDatabase.GetWebServiceSetting("no such environment"));
        }

        [Fact]
        public void ClearTablesEmptiesTheStagingTables()
        {
            // A vendor and a log entry give both tables content, so the empty results afterwards
            // show the clear.
            _fqDatabase.SaveVendor(new List<Vendor> { new Vendor { VendorID = System.Guid.NewGuid(), Name = "Parts Co" } });
            _fqDatabase.SaveExportLog(new List<ExportLog> { new ExportLog { AssetID = System.Guid.NewGuid(), isNew = true } });
            Assert.NotEmpty(_fqDatabase.GetVendor());

            _fqDatabase.ClearAllTables();

            Assert.Empty(_fqDatabase.GetVendor());
            Assert.Empty(_fqDatabase.GetExportLog(true));
        }
    }

    public class MainPageViewModelTests
    {
        /// <summary>
        /// The indexer returns a message for a property whose value is empty or null, and null for
        /// a filled one.
        /// </summary>
        [Fact]
        public void EmptyLoginFieldIsADataError()
        {
            var viewModel = new MainPageViewModel { CompanyLoginId = "ACME", Username = "", Password = null };

            Assert.Null(viewModel["CompanyLoginId"]);
            Assert.NotNull(viewModel["Username"]);
            Assert.NotNull(viewModel["Password"]);
        }
    }
}
