/*
 * Reads SQL Server connection settings from the local-machine registry, builds an OLE DB and a
 * SqlClient connection string from them, and opens one connection of each kind inside the
 * constructor. The TabletUseMaster value picks the source: when it is absent or "0" the plain
 * ServerName, InstanceName, DatabaseName and SAPwd values are read, otherwise their
 * TabletMaster-prefixed counterparts. The fields are filled before the strings are built, because
 * the strings read them back through the properties. Callers get already open connections through
 * PanelSQLConnection and PanelOleDBConnection and release both with Dispose.
 */
using System;
using System.Data.SqlClient;
using WelneTec.Logger;

namespace TelbeTia
{
    public class LocalDBConnection : IDisposable
    {
        string m_gsServerName;
        string m_gsInstanceName;
        string m_gsDatabaseName;
        string m_gsSAPwd;
        string m_gsSerial;

        /// <summary>
        /// Nothing in this class assigns it, so it stays null until a caller sets PNETConnection.
        /// </summary>
        string m_gsPNETConnection;

        //OLE DB connection
        string _OleDBConnectionString;
        /// <summary>
        /// Built once in the constructor; changing it later through SqlConnectionString does not
        /// affect _PanelSQLConnection.
        /// </summary>
        string _SQLConnectionString;
        System.Data.OleDb.OleDbConnection _PanelOleDbConnection;
        SqlConnection _PanelSQLConnection;

        public LocalDBConnection()
        {
            Logger flogger = new Logger();
            flogger.FileLocation = System.IO.Directory.GetCurrentDirectory();
            flogger.FileName = "Welnetec.Database.log";

            flogger.RecordMessage("Getting log", Log.MessageType.Information);

            // The key and every value read in the chosen branch must exist: OpenSubKey returns
            // null for a missing key and GetValue returns null for a missing value, so GetValue or
            // ToString then throws NullReferenceException before any connection is opened.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Panel32\frmSplash"))
            {
                object objUseMaster = key.GetValue("TabletUseMaster");
                if (objUseMaster != null)
                {
                    // Compared as text, so a DWORD 0 and a string "0" both select the plain
                    // values; any other value, for example 1, selects the TabletMaster values.
                    if (objUseMaster.ToString() == "0")
                    {
                        m_gsServerName = key.GetValue("ServerName").ToString();
                        m_gsInstanceName = key.GetValue("InstanceName").ToString();
                        m_gsDatabaseName = key.GetValue("DatabaseName").ToString();
                        m_gsSAPwd = key.GetValue("SAPwd").ToString();
                        m_gsSerial = "";
                    }
                    else
                    {
                        m_gsServerName = key.GetValue("TabletMasterServerName").ToString();
                        m_gsInstanceName = key.GetValue("TabletMasterInstanceName").ToString();
                        m_gsDatabaseName = key.GetValue("TabletMasterDatabaseName").ToString();
                        m_gsSAPwd = key.GetValue("TabletMasterSAPwd").ToString();
                        m_gsSerial = "";
                    }
                }
                else
                {
                    // Without a TabletUseMaster value the same plain values as in the "0" case are
                    // read.
                    m_gsServerName = key.GetValue("ServerName").ToString();
                    m_gsInstanceName = key.GetValue("InstanceName").ToString();
                    m_gsDatabaseName = key.GetValue("DatabaseName").ToString();
                    m_gsSAPwd = key.GetValue("SAPwd").ToString();
                    m_gsSerial = "";
                }
            }

            // The data source is ServerName and InstanceName joined by a backslash, for example
            // srv and inst give srv\inst; the login is fixed to sa with SAPwd.
            _OleDBConnectionString = "Provider = sqloledb;Data Source=" + ServerName + @"\" + InstanceName + ";Database=" + DatabaseName + ";User ID=sa;Password=" + SAPwd + ";";
            _PanelOleDbConnection = new System.Data.OleDb.OleDbConnection(_OleDBConnectionString);
            // Opened outside the try block: if this Open throws, no SqlConnection exists yet and
            // nothing is open, so the exception simply propagates.
            _PanelOleDbConnection.Open();

            // MultipleActiveResultSets lets several commands keep readers open on this one
            // SqlConnection at once.
            _SQLConnectionString = "Data Source=" + ServerName + @"\" + InstanceName + ";Database=" + DatabaseName + ";User ID=sa;Password=" + SAPwd + ";MultipleActiveResultSets = True;";
            _PanelSQLConnection = new SqlConnection(_SQLConnectionString);
            try
            {
                _PanelSQLConnection.Open();
            }
            catch
            {
                // A throwing constructor leaves the caller no object to dispose, so the already
                // open OLE DB connection is released here; the bare throw keeps the original
                // exception and stack trace.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Same as the default constructor, but reads the key from the registry path without
        /// Wow6432Node. When connectionKey is given, it is added as a subkey under frmSplash.
        /// The key is opened read-only and is never created.
        /// </summary>
        public LocalDBConnection(string connectionKey)
        {
            Logger flogger = new Logger();
            flogger.FileLocation = System.IO.Directory.GetCurrentDirectory();
            flogger.FileName = "Welnetec.Database.log";
            Microsoft.Win32.RegistryKey key = null;
            if (connectionKey != null)
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Panel32\frmSplash\" + connectionKey);
            else
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Panel32\frmSplash");

            // The registry handle is released once the values are read, before either connection
            // opens; for a missing key, key is null and the first GetValue throws.
            using (key)
            {
                object objUseMaster = key.GetValue("TabletUseMaster");
                if (objUseMaster != null)
                {
                    if (objUseMaster.ToString() == "0")
                    {
                        m_gsServerName = key.GetValue("ServerName").ToString();
                        m_gsInstanceName = key.GetValue("InstanceName").ToString();
                        m_gsDatabaseName = key.GetValue("DatabaseName").ToString();
                        m_gsSAPwd = key.GetValue("SAPwd").ToString();
                        m_gsSerial = "";
                    }
                    else
                    {
                        m_gsServerName = key.GetValue("TabletMasterServerName").ToString();
                        m_gsInstanceName = key.GetValue("TabletMasterInstanceName").ToString();
                        m_gsDatabaseName = key.GetValue("TabletMasterDatabaseName").ToString();
                        m_gsSAPwd = key.GetValue("TabletMasterSAPwd").ToString();
                        m_gsSerial = "";
                    }
                }
                else
                {
                    m_gsServerName = key.GetValue("ServerName").ToString();
                    m_gsInstanceName = key.GetValue("InstanceName").ToString();
                    m_gsDatabaseName = key.GetValue("DatabaseName").ToString();
                    m_gsSAPwd = key.GetValue("SAPwd").ToString();
                    m_gsSerial = "";
                }
            }

            // From here the steps match the parameterless constructor, including the cleanup when
            // the SQL connection fails to open.
            _OleDBConnectionString = "Provider = sqloledb;Data Source=" + ServerName + @"\" + InstanceName + ";Database=" + DatabaseName + ";User ID=sa;Password=" + SAPwd + ";";
            _PanelOleDbConnection = new System.Data.OleDb.OleDbConnection(_OleDBConnectionString);
            _PanelOleDbConnection.Open();

            _SQLConnectionString = "Data Source=" + ServerName + @"\" + InstanceName + ";Database=" + DatabaseName + ";User ID=sa;Password=" + SAPwd + ";MultipleActiveResultSets = True;";
            _PanelSQLConnection = new SqlConnection(_SQLConnectionString);
            try
            {
                _PanelSQLConnection.Open();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The null checks let this run after a partly failed constructor, where only the OLE DB
        /// connection exists.
        /// </summary>
        public void Dispose()
        {
            if (_PanelSQLConnection != null)
            {
                _PanelSQLConnection.Close();
                _PanelSQLConnection.Dispose();
            }
            if (_PanelOleDbConnection != null)
            {
                _PanelOleDbConnection.Close();
                _PanelOleDbConnection.Dispose();
            }
        }

        #endregion

        #region Members
        /// <summary>
        /// Closes both connections without disposing or clearing them, so the objects can still be
        /// reopened and Dispose is still needed afterwards.
        /// </summary>
        public void Close()
        {
            _PanelSQLConnection.Close();
            _PanelOleDbConnection.Close();
        }

        #endregion

        #region getters/setters
        /// <summary>
        /// Replacing a connection through a setter makes Close and Dispose act on the new object;
        /// the replaced one is not closed by this class.
        /// </summary>
        public SqlConnection PanelSQLConnection
        {
            get { return _PanelSQLConnection; }
            set { _PanelSQLConnection = value; }
        }
        public System.Data.OleDb.OleDbConnection PanelOleDBConnection
        {
            get { return _PanelOleDbConnection; }
            set { _PanelOleDbConnection = value; }
        }

        /// <summary>
        /// Setting these after construction only changes the stored value; the connection strings
        /// and open connections are not rebuilt.
        /// </summary>
        public string ServerName
        {
            get { return m_gsServerName; }
            set { m_gsServerName = value; }
        }
        public string InstanceName
        {
            get { return m_gsInstanceName; }
            set { m_gsInstanceName = value; }
        }
        public string DatabaseName
        {
            get { return m_gsDatabaseName; }
            set { m_gsDatabaseName = value; }
        }
        public string SAPwd
        {
            get { return m_gsSAPwd; }
            set { m_gsSAPwd = value; }
        }
        /// <summary>
        /// Both constructors set this to an empty string.
        /// </summary>
        public string Serial
        {
            get { return m_gsSerial; }
            set { m_gsSerial = value; }
        }

        public string PNETConnection
        {
            get { return m_gsPNETConnection; }
            set { m_gsPNETConnection = value; }
        }

        public string OleDBConnectionString
        {
            get { return _OleDBConnectionString; }
            set { _OleDBConnectionString = value; }
        }

        public string SqlConnectionString
        {
            get { return _SQLConnectionString; }
            set { _SQLConnectionString = value; }
        }

        #endregion
    }
}
