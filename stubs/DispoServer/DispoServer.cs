// Stand-in for the application server behind KNmDispoBD.ServiceReference.IDispoService, a whole business
// application that is not rebuilt here. It keeps each session's state in memory, answers from the calls'
// input and from what earlier calls left, and prints one line for each call it serves.
// Start: mono DispoServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmDispoBD.ServiceReference;

namespace DispoServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class DispoService : IDispoService
    {
        private string user;
        private object company;
        private readonly List<object> rmt = new List<object>();
        private readonly Dictionary<string, List<object[]>> rows = new Dictionary<string, List<object[]>>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(DispoService));
            KnownTypesBehavior.ApplyTo(host.AddServiceEndpoint(typeof(IDispoService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + nameof(IDispoService)));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("DispoServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Log(string call, params object[] values)
        {
            Console.WriteLine(call + " " + string.Join(" ", values.Select(Show)));
        }

        private static string Show(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "\"" + value + "\"";
            if (value is object[])
                return "[" + string.Join(", ", ((object[])value).Select(Show)) + "]";
            return value.ToString();
        }

        private List<object[]> Rows(string provider)
        {
            if (!rows.ContainsKey(provider))
                rows[provider] = new List<object[]>();
            return rows[provider];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            pDataOUT = null;
            pStError = "";
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "No user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { "Welcome " + user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN, user, company);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", user, "left program", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(pStParams + "/" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            rmt.AddRange(pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN, user);
            pDataOUT = null;
            pStError = "";
            string statement = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(statement))
            {
                pStError = "No statement given";
                return 1;
            }
            pDataOUT = new object[] { statement, user };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            Rows(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            object[] records = Rows(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray<object>();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Data.Concat(new object[] { Rows(ProviderName).Count }).ToArray();
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", rows.Where(provider => provider.Value.Count > 0).Select(provider => provider.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            object result;
            parameters.TryGetValue(ProviderName, out result);
            return result;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            object key = ((object[])Row)[0];
            return Rows(ProviderName).Where(row => Equals(row[0], key)).ToArray<object>();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("No command given for " + ProviderName);
            parameters[ProviderName] = Params;
        }
    }
}
