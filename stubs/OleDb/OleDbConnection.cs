// Stand-in for the OLE DB provider (sqloledb), which exists only on Windows; Mono's OleDbConnection
// throws "OleDb is not implemented". Compiled into TelbeTia only when it is not built on Windows.
// Open connects to the same server through SqlClient, so a stopped server or a wrong password
// fails as it would with the real provider.
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private readonly string _connectionString;
        private SqlConnection _sqlConnection;

        public OleDbConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void Open()
        {
            var oleDb = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            var sql = new SqlConnectionStringBuilder
            {
                DataSource = (string)oleDb["Data Source"],
                InitialCatalog = (string)oleDb["Database"],
                UserID = (string)oleDb["User ID"],
                Password = (string)oleDb["Password"]
            };
            _sqlConnection = new SqlConnection(sql.ConnectionString);
            _sqlConnection.Open();
        }

        public void Close()
        {
            if (_sqlConnection != null)
                _sqlConnection.Close();
        }

        public void Dispose()
        {
            if (_sqlConnection != null)
                _sqlConnection.Dispose();
        }
    }
}
