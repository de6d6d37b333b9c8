// A plain stand-in for the remote app server that KNmSrest forwards its calls to. It hosts the
// contract IKNmSrestWCF over net.tcp and answers from providers kept in memory: named lists of
// records, a record being a line of text. It runs no SQL and checks no password.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmSrestBD.ServiceReference;

namespace KNmSrestWCF
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmSrestWCF
    {
        // Shared by all sessions.
        static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmSrestWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKNmSrestWCF");
            host.Open();
            return host;
        }

        static void Print(string call, params object[] args)
        {
            Console.WriteLine(call + "(" + string.Join(", ", args.Select(Text)) + ")");
        }

        static string Text(object value)
        {
            var items = value as object[];
            return items == null ? Convert.ToString(value) : "{" + string.Join(", ", items.Select(Text)) + "}";
        }

        // Answers 0 with {value}, or refuses an empty value with 1 and the refusal's text.
        static int Answer(string value, string refusal, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = value == "" ? null : new object[] { value };
            pStError = value == "" ? refusal : "";
            return value == "" ? 1 : 0;
        }

        static List<string> Records(string name)
        {
            List<string> records;
            if (!providers.TryGetValue(name ?? "", out records))
                throw new FaultException("Provider " + name + " does not exist");
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Print("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                    providers[ProviderName] = new List<string>();
                providers[ProviderName].AddRange(Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Print("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            var filters = (Params ?? new object[0]).Select(Convert.ToString).Where(f => f != "").ToList();
            lock (providers)
            {
                var found = Records(ProviderName).Where(r => filters.All(r.Contains));
                var records = (Count == -1 ? found : found.Take(Count)).ToList();
                RecsOut = records.Count;
                return string.Join("\n", records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Print("AS_DataRequest", ProviderName, Data);
            lock (providers)
                Records(ProviderName);
            return string.Join(",", Data.Select(Text));
        }

        public object AS_GetProviderNames()
        {
            Print("AS_GetProviderNames");
            lock (providers)
                return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Print("AS_GetParams", ProviderName, OwnerData);
            lock (providers)
                return Records(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Print("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            int row = Convert.ToInt32(Row);
            lock (providers)
            {
                List<string> records = Records(ProviderName);
                if (row < 0 || row >= records.Count)
                    throw new FaultException("Row " + row + " is out of range in " + ProviderName);
                return records[row];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Print("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (providers)
                Params = Records(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            Print("ProgramLogin", user);
            return Answer(user, "User is empty", out pDataOUT, out pStError);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Print("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Print("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Print("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Print("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Print("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = Convert.ToString(pDataIN[0]);
            Print("EjecutarSQL", statement);
            return Answer(statement, "The statement is empty", out pDataOUT, out pStError);
        }
    }
}
