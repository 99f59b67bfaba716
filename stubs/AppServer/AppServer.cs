// Stand-in for the application server that KNmCgrca calls through IKNmCgrcaWCF: a plain WCF
// service over one in-memory SQLite database, so that the library's code can run. Rows travel as
// one string, a row a line, fields separated by ';'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmCgrcaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmCgrcaWCF
    {
        static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        static int logins;
        string user, company;

        static AppServer()
        {
            db.Open();
            Run("CREATE TABLE salidas (programa, usuario, empresa, fecha)");
            Run("CREATE TABLE rmt (datos)");
        }

        static void Main(string[] args)
        {
            Console.WriteLine(Open(int.Parse(args[0])).Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the service at net.tcp://localhost:port/KNmCgrcaWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmCgrcaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmCgrcaWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Runs sql with args as its parameters in order. A query gives its rows (at most count,
        /// -1: all), each a string of fields joined by ';'; another statement gives the rows affected.
        /// </summary>
        static object[] Run(string sql, IEnumerable<object> args = null, int count = -1)
        {
            lock (db)
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var arg in args ?? new object[0])
                        cmd.Parameters.Add(new SqliteParameter { Value = arg });
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                            return new object[] { reader.RecordsAffected };
                        var rows = new List<object>();
                        while (rows.Count != count && reader.Read())
                            rows.Add(string.Join(";", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader[i]))));
                        return rows.ToArray();
                    }
                }
        }

        static string Lines(object[] rows) { return string.Join("\n", rows); }

        static string Table(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        static object[] Columns(string table) { return Run("SELECT name FROM pragma_table_info(?)", new[] { table }); }

        static void Insert(string table, object[] fields)
        {
            Run("INSERT INTO " + Table(table) + " VALUES (" + string.Join(",", fields.Select(f => "?")) + ")", fields);
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("A login is needed before this call");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, Interlocked.Increment(ref logins) };
            return 0;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return Lines(Run("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            var rows = CommandText == "" ? Run("SELECT * FROM " + Table(ProviderName), null, Count) : Run(CommandText, Params, Count);
            RecsOut = rows.Length;
            return Lines(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            ErrorCount = 0;
            foreach (var row in ((string)Delta).Split('\n'))
                try { Insert(ProviderName, row.Split(';')); }
                catch (SqliteException) { ErrorCount++; }
            return null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            return Lines(Run("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table((string)Columns(ProviderName)[0]) + " = ?", new[] { Row }));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return string.Join(";", Columns(ProviderName));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Convert.ToInt32(Run("SELECT COUNT(*) FROM " + Table(ProviderName) + " WHERE " + Table((string)Columns(ProviderName)[0])
                + " IN (" + string.Join(",", Data.Select(d => "?")) + ")", Data)[0]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Run(CommandText, Params is string && (string)Params == "" ? null : new[] { Params });
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN.Select(d => (object)Convert.ToString(d)).ToArray();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Insert("salidas", new object[] { pStCodProg, user, company, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(p => (object)string.Join(" ", p + ".exe", pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            Insert("rmt", new object[] { string.Join(";", pDataIN) });
            return Convert.ToInt32(Run("SELECT COUNT(*) FROM rmt")[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = null;
            pStError = "";
            try { pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1)); }
            catch (SqliteException ex) { pStError = ex.Message; return 1; }
            return 0;
        }
    }
}
