// Stand-in for the application server: each session logs in with a user and a password, provider
// rows and parameters live in memory shared by all sessions, and every other answer is computed
// from what the call receives. Mono sends a fault's own text only with IncludeExceptionDetailInFaults.
// Not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmCtrapBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmCtrapWCF
    {
        private static readonly Dictionary<string, List<object[]>> Rows = new Dictionary<string, List<object[]>>();
        private static readonly Dictionary<string, object> Params = new Dictionary<string, object>();
        private string user;
        private object company;

        /// <summary>
        /// Prints the call with its arguments; any call but ProgramLogin needs a logged-in session.
        /// </summary>
        private void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Format)) + ")");
            if (user == null && operation != "ProgramLogin")
            {
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private static string Format(object value)
        {
            if (value == null) { return "null"; }
            if (value is string) { return "\"" + value + "\""; }
            if (value is object[]) { return "{" + string.Join(", ", ((object[])value).Select(Format)) + "}"; }
            return value.ToString();
        }

        /// <summary>The provider's rows; one that no update has reached has none.</summary>
        private static IEnumerable<object[]> Provider(string name)
        {
            List<object[]> rows;
            return Rows.TryGetValue(name, out rows) ? rows : Enumerable.Empty<object[]>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Rows)
            {
                List<object[]> rows;
                if (!Rows.TryGetValue(ProviderName, out rows))
                {
                    rows = new List<object[]>();
                    Rows[ProviderName] = rows;
                }
                rows.AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            object[] rows;
            lock (Rows)
            {
                rows = Provider(ProviderName).Take(Count > 0 ? Count : int.MaxValue).ToArray<object>();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (Rows)
            {
                return Rows.Keys.ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            object value;
            lock (Rows)
            {
                Params.TryGetValue(ProviderName, out value);
            }
            return value;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            lock (Rows)
            {
                return Provider(ProviderName).FirstOrDefault(row => row.Length > 0 && Equals(row[0], Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            lock (Rows)
            {
                AppServerService.Params[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN[0]);
            string name = pDataIN[0] as string;
            string password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pDataOUT = null;
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
