// Stand-in for the application server's answers: plain, worked out from each call's input.
// Providers and processes are shared by all sessions; the login and the company belong to one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRevldBD.ServiceReference;

namespace KNmRevldServer
{
    class Service : IKNmRevldWCF
    {
        static readonly Dictionary<string, List<object>> providers = new Dictionary<string, List<object>>();
        static readonly Dictionary<int, object[]> processes = new Dictionary<int, object[]>();
        static int logins;

        string user;
        object company;

        static string First(object[] data)
        {
            return data != null && data.Length > 0 ? data[0] as string : null;
        }

        void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
            }
        }

        List<object> Records(string ProviderName)
        {
            CheckLogin();
            if (!providers.TryGetValue(ProviderName, out List<object> records))
            {
                providers[ProviderName] = records = new List<object>();
            }
            return records;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(First(pDataIN)))
            {
                pDataOUT = null;
                pStError = "Falta el usuario";
                return 1;
            }
            user = First(pDataIN);
            pDataOUT = new object[] { user, Interlocked.Increment(ref logins) };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (providers)
            {
                Records(ProviderName).AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                List<object> records = Records(ProviderName);
                object[] result = records.Take(Count == -1 ? records.Count : Count).ToArray();
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (providers)
            {
                return providers.Keys.ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("Falta el texto del comando");
            }
            lock (providers)
            {
                Records(ProviderName).Add(CommandText);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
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
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Falta el código del programa");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(program => (object)$"{pStTipUsua}/{pStCodUsua}/{program} {pStParams}").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            if (string.IsNullOrEmpty(First(pDataIN)))
            {
                pDataOUT = null;
                pStError = "Falta la sentencia";
                return 0;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 1;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            lock (processes)
            {
                int number = processes.Count + 1;
                processes[number] = pDataIn;
                pDataOut = new object[] { number };
            }
            pStError = "";
            return 1;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            int number = Convert.ToInt32(pDataIn[0]);
            lock (processes)
            {
                if (!processes.TryGetValue(number, out object[] input))
                {
                    pDataOut = null;
                    pStError = $"No existe el proceso {number}";
                    return 0;
                }
                pDataOut = new object[] { number, input };
            }
            pStError = "";
            return 100;
        }
    }
}
