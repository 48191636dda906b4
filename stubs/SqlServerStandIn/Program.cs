// Stand-in for the Panel32 SQL Server (not the real server), for running the program's
// SqlClient code on machines without SQL Server. It speaks enough TDS for SqlClient, answers
// SQL Server Browser requests for its instance, and keeps the tables in a SQLite file.
//
// Usage: SqlServerStandIn.exe <sqlite-db-file> [--instance NAME] [--port N] [--password PWD] [--database NAME]
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    class Options
    {
        public string DbFile;
        public string Instance = "PANEL32";
        public int Port = 14330;
        public string Password = "Panel32!";
        public string Database = "Panel32";
        public string ServerName { get { return Environment.MachineName + "\\" + Instance; } }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            var o = new Options();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                bool hasValue = i + 1 < args.Length;
                if (a == "--instance" && hasValue) o.Instance = args[++i];
                else if (a == "--port" && hasValue) o.Port = int.Parse(args[++i]);
                else if (a == "--password" && hasValue) o.Password = args[++i];
                else if (a == "--database" && hasValue) o.Database = args[++i];
                else if (!a.StartsWith("--") && o.DbFile == null) o.DbFile = a;
                else return Usage();
            }
            if (o.DbFile == null) return Usage();
            o.DbFile = Path.GetFullPath(o.DbFile);

            if (!File.Exists(o.DbFile)) CreateDatabase(o.DbFile);
            WriteRegistry(o);

            new Thread(() => Browser(o)) { IsBackground = true, Name = "browser" }.Start();
            // Only loopback is bound, so other machines cannot connect, unlike a SQL Server
            // instance with TCP enabled.
            var listener = new TcpListener(IPAddress.Loopback, o.Port);
            listener.Start();
            Console.WriteLine("SqlServerStandIn listening on 127.0.0.1:{0} instance {1}", o.Port, o.Instance);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client, o).Run()) { IsBackground = true }.Start();
            }
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: SqlServerStandIn.exe <sqlite-db-file> [--instance NAME] [--port N] [--password PWD] [--database NAME]");
            return 2;
        }

        /// <summary>Creates the SQLite file from panel32.sql, which sits beside the exe.</summary>
        static void CreateDatabase(string file)
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "panel32.sql"));
            using (var db = new SQLiteConnection("Data Source=" + file))
            {
                db.Open();
                using (var c = new SQLiteCommand("PRAGMA journal_mode=WAL", db)) c.ExecuteNonQuery();
                using (var c = new SQLiteCommand(script, db)) c.ExecuteNonQuery();
            }
            Console.WriteLine("created " + file + " from panel32.sql");
        }

        /// <summary>The values LocalDBConnection reads, as a Panel32 install leaves them.</summary>
        static void WriteRegistry(Options o)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Panel32\frmSplash"))
                {
                    key.SetValue("ServerName", "localhost");
                    key.SetValue("InstanceName", o.Instance);
                    key.SetValue("DatabaseName", o.Database);
                    key.SetValue("SAPwd", o.Password);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("warning: could not write the Panel32 registry values: " + ex.Message);
            }
        }

        /// <summary>SQL Server Browser (SSRP): answers CLNT_UCAST_INST for our instance on UDP 1434.</summary>
        static void Browser(Options o)
        {
            UdpClient udp;
            try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434)); }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("warning: SQL Server Browser port 1434 unavailable (" + ex.Message + "); connect with localhost," + o.Port);
                return;
            }
            byte[] reply;
            {
                // The reply always gives version 15.0.2000.5 and this port, whatever the installed
                // program expects.
                var text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;" + o.Instance +
                    ";IsClustered;No;Version;15.0.2000.5;tcp;" + o.Port + ";;");
                reply = new byte[text.Length + 3];
                reply[0] = 0x05;
                reply[1] = (byte)text.Length;
                reply[2] = (byte)(text.Length >> 8);
                Buffer.BlockCopy(text, 0, reply, 3, text.Length);
            }
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = udp.Receive(ref from);
                    // Only a CLNT_UCAST_INST request (0x04) naming this instance is answered. The
                    // SQL Server Browser also answers broadcast and enumeration requests, which
                    // are dropped here.
                    if (request.Length < 2 || request[0] != 0x04) continue;
                    string name = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
                    if (string.Equals(name, o.Instance, StringComparison.OrdinalIgnoreCase))
                        udp.Send(reply, reply.Length, from);
                }
                catch (SocketException) { }
            }
        }
    }
}
