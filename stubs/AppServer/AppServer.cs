// Plain stand-in for the application server behind IKNmPbperWCF, with no database:
// it serves the project's own contract over net.tcp and computes each answer from the call's input.
// Uso: mono AppServer.exe PUERTO
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPbperBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPbperWCF
    {
        // Una línea por cada llamada servida, para la consola y para las pruebas
        public static readonly List<string> Llamadas = new List<string>();
        // Datos de cada proveedor, guardados por AS_ApplyUpdates para todas las sesiones
        static readonly Dictionary<string, object> Proveedores = new Dictionary<string, object>();

        string usuario;

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmPbperWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKNmPbperWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones en net.tcp://localhost:" + args[0] + "/IKNmPbperWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        static string Texto(object valor)
        {
            if (valor == null)
                return "null";
            if (valor is string)
                return "\"" + valor + "\"";
            if (valor is byte[])
                return "bytes(" + ((byte[])valor).Length + ")";
            if (valor is object[])
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            return Convert.ToString(valor);
        }

        void Registrar(string operacion, bool requiereLogin, params object[] recibido)
        {
            string linea = operacion + " (" + usuario + "): " + string.Join(", ", recibido.Select(Texto));
            Console.WriteLine(linea);
            lock (Llamadas)
                Llamadas.Add(linea);
            if (requiereLogin && usuario == null)
                throw new FaultException("Debe ingresar con ProgramLogin antes de " + operacion);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            lock (Proveedores)
                Proveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            object datos;
            lock (Proveedores)
                Proveedores.TryGetValue(ProviderName, out datos);
            RecsOut = datos == null ? 0 : 1;
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", true, ProviderName, Data);
            return ProviderName + " " + Texto(Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames", true);
            lock (Proveedores)
                return string.Join(",", Proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", true, ProviderName, OwnerData);
            return ProviderName + " " + Texto(OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            return ProviderName + " " + Texto(Row) + " " + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("AS_Execute sin CommandText en " + ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", false, (object)pDataIN);
            string usuarioLogin = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = null;
            if (usuarioLogin == "")
            {
                pStError = "Usuario no válido: no se indicó el usuario";
                return 1;
            }
            usuario = usuarioLogin;
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", true, (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", true);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", true, pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("ActualizarSalidas sin código de programa");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)(pStParams + "/" + codigo + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", true, (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", true, (object)pDataIN);
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
                throw new FaultException("AsignaEmpresa sin empresa");
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", true, (object)pDataIN);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "EjecutarSQL sin sentencia SQL";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
