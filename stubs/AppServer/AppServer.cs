// A plain stand-in for the application server, which is not rebuilt here: it serves the
// library's own contract IServerWcfContract over net.tcp, keeps providers as named in-memory
// tables of text rows shared by all sessions, and runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IServerWcfContract
    {
        static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        string user;
        string company = "";
        readonly List<string> updatedPrograms = new List<string>();

        // Usage: AppServer.exe PORT; serves until the process is ended.
        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IServerWcfContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IServerWcfContract");
            host.Open();
            return host;
        }

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("This session has not logged in");
        }

        List<string> Rows(string providerName)
        {
            CheckLogin();
            lock (Providers)
            {
                if (!Providers.TryGetValue(providerName, out var rows))
                    throw new FaultException("Unknown provider: " + providerName);
                return rows.ToList();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            var password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                user = null;
                pDataOUT = new object[0];
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var lines = Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            lock (Providers)
            {
                if (!Providers.TryGetValue(ProviderName, out var rows))
                    Providers[ProviderName] = rows = new List<string>();
                rows.AddRange(lines);
                OwnerData = rows.Count;
            }
            ErrorCount = 0;
            return null;
        }

        // CommandText filters the rows (those that contain it); OwnerData comes back as the
        // parameters received.
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Rows(ProviderName).Where(row => row.Contains(CommandText));
            if (Count != -1)
                rows = rows.Take(Count);
            var sent = rows.ToList();
            RecsOut = sent.Count;
            OwnerData = string.Join(",", Params);
            return Encoding.UTF8.GetBytes(string.Join("\n", sent));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Rows(ProviderName).Count + ":" + string.Join(",", Data.Select(item => "'" + item + "'"));
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
                return string.Join(",", Providers.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows(ProviderName)[Convert.ToInt32(Row)];
        }

        // Params comes back as the number of rows that contain CommandText, OwnerData as the
        // provider's row count.
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            var rows = Rows(ProviderName);
            Params = rows.Count(row => row.Contains(CommandText));
            OwnerData = rows.Count;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            updatedPrograms.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(program => (object)(company + "/" + pStTipUsua + "/" + pStCodUsua + "/" + program + " " + pStParams)).ToArray();
        }

        // Answers how many of the given programs had their outputs updated in this session.
        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Count(program => updatedPrograms.Contains(program as string));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = (string)pDataIN[0];
        }

        // Runs no SQL: answers the statement back with the session's user and company.
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            var sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = new object[0];
                pStError = "No SQL statement given";
                return 1;
            }
            pDataOUT = new object[] { user, company, sql };
            pStError = "";
            return 0;
        }
    }
}
