using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPbperBD;
using Xunit;

// Una clase de pruebas a la vez: el WCF de Mono falla con varias en paralelo
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmPbperBD.Tests
{
    // El servidor de aplicaciones de stubs/ alojado en el proceso de las pruebas
    public class Servidor : IDisposable
    {
        public const int Puerto = 8801;
        public ServiceHost Host = AppServer.AppServer.Iniciar(Puerto);
        public void Dispose() { Host.Close(); }
    }

    public class KNmPbperTests : IClassFixture<Servidor>
    {
        // El WCF de Mono pierde una conexión nueva que llega mientras cierra la sesión de la prueba anterior
        public KNmPbperTests() { Thread.Sleep(100); }

        internal static KNmPbper Conectar(int puerto, string usuario)
        {
            KNmPbper server = new KNmPbper();
            server.Set_Appserver("localhost", puerto.ToString());
            object p_data_out;
            string p_txtError;
            Assert.Equal(0, server.ProgramLogin(new object[] { usuario }, out p_data_out, out p_txtError));
            return server;
        }

        internal static string UltimaLlamada(string usuario)
        {
            lock (AppServer.AppServer.Llamadas)
                return AppServer.AppServer.Llamadas.Last(l => l.Contains("(" + usuario + ")"));
        }

        // El servidor tarda más que el tiempo de espera del canal: la llamada no se repite en una sesión nueva
        internal static void ServidorLento(KNmPbper server, Action llamada)
        {
            IContextChannel canal = (IContextChannel)typeof(KNmPbper).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
            Thread ocupado = new Thread(() => { lock (AppServer.AppServer.Llamadas) Thread.Sleep(1000); });
            ocupado.Start();
            Thread.Sleep(100);
            COMException ex = Assert.Throws<COMException>(() => llamada());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            ocupado.Join();
            Thread.Sleep(100);
        }

        [Fact]
        public void Job01_ConectaYCierraElCanal()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job01");
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void Job02_ProgramLogin()
        {
            KNmPbper server = new KNmPbper();
            server.Set_Appserver("localhost", Servidor.Puerto.ToString());
            object p_data_out;
            string p_txtError;
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out p_data_out, out p_txtError));
            Assert.Contains("usuario", p_txtError);
            Assert.Equal(0, server.ProgramLogin(new object[] { "job02" }, out p_data_out, out p_txtError));
            Assert.Equal("job02", ((object[])p_data_out)[0]);
            server.Dispose();
        }

        [Fact]
        public void Job03_LeeDatosPorProveedor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job03");
            int ErrorCount, RecsOut;
            object OwnerData = "dueño", Params = "";
            server.AS_ApplyUpdates("dspJob03", new byte[] { 3 }, 0, out ErrorCount, ref OwnerData);
            Assert.Contains("dspJob03", ((string)server.AS_GetProviderNames()).Split(','));
            Assert.Equal("dspJob03 \"dueño\"", server.AS_GetParams("dspJob03", ref OwnerData));
            Assert.Equal(new byte[] { 3 }, server.AS_GetRecords("dspJob03", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            Assert.Equal(1, RecsOut);
            Assert.Null(server.AS_GetRecords("dspSinDatos", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            Assert.Equal(0, RecsOut);
            Assert.Equal("dspJob03 \"fila\" 2", server.AS_RowRequest("dspJob03", "fila", 2, ref OwnerData));
            Assert.Equal("dspJob03 [\"a\", 1]", server.AS_DataRequest("dspJob03", new object[] { "a", 1 }));
            server.Dispose();
        }

        [Fact]
        public void Job04_GuardaCambiosPorProveedor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job04");
            int ErrorCount = -1, RecsOut;
            object OwnerData = "", Params = "";
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dspJob04", new byte[] { 4, 5 }, 0, out ErrorCount, ref OwnerData));
            Assert.Equal(0, ErrorCount);
            Assert.Equal(new byte[] { 4, 5 }, server.AS_GetRecords("dspJob04", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            ServidorLento(server, () => server.AS_ApplyUpdates("dspJob04", new byte[] { 6 }, 0, out ErrorCount, ref OwnerData));
            server.Dispose();
        }

        [Fact]
        public void Job05_EjecutaComandoDeProveedor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job05");
            object Params = 5, OwnerData = "";
            server.AS_Execute("dspJob05", "DELETE FROM t", ref Params, ref OwnerData);
            Assert.Equal("AS_Execute (job05): \"dspJob05\", \"DELETE FROM t\", 5, \"\"", UltimaLlamada("job05"));
            server.Dispose();
        }

        [Fact]
        public void Job06_Generic()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job06");
            object pDataOUT;
            Assert.Equal(2, server.Generic(new object[] { "x", 6 }, out pDataOUT));
            Assert.Equal(new object[] { "x", 6 }, (object[])pDataOUT);
            Assert.Equal("Generic (job06): [\"x\", 6]", UltimaLlamada("job06"));
            server.Dispose();
        }

        [Fact]
        public void Job07_FechaDelServidor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job07");
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.StartsWith("BuscarFechaServidor (job07)", UltimaLlamada("job07"));
            server.Dispose();
        }

        [Fact]
        public void Job08_ActualizarSalidas()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job08");
            server.ActualizarSalidas("PROG08");
            Assert.Equal("ActualizarSalidas (job08): \"PROG08\"", UltimaLlamada("job08"));
            server.Dispose();
        }

        [Fact]
        public void Job09_BuscarPathProgramaArreglo()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job09");
            object pDataOUT;
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "/kactus", "A", "job09", out pDataOUT);
            Assert.Equal(new object[] { "/kactus/NM01.exe", "/kactus/NM02.exe" }, (object[])pDataOUT);
            server.Dispose();
        }

        [Fact]
        public void Job10_GenerarRMT()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job10");
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
            Assert.Equal("GenerarRMT (job10): [\"a\", \"b\", \"c\"]", UltimaLlamada("job10"));
            server.Dispose();
        }

        [Fact]
        public void Job11_AsignaEmpresa()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job11");
            server.AsignaEmpresa(new object[] { "EMP11" });
            Assert.Equal("AsignaEmpresa (job11): [\"EMP11\"]", UltimaLlamada("job11"));
            server.Dispose();
        }

        [Fact]
        public void Job12_EjecutarSQL()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job12");
            object pDataOUT;
            string pStError;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1", 12 }, out pDataOUT, out pStError));
            Assert.Equal(new object[] { "SELECT 1", 12 }, (object[])pDataOUT);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out pDataOUT, out pStError));
            Assert.Contains("SQL", pStError);
            ServidorLento(server, () => server.EjecutarSQL(new object[] { "UPDATE t SET n = n + 1" }, out pDataOUT, out pStError));
            server.Dispose();
        }

        [Fact]
        public void Job14_FallaDelServidorComoCOMException()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "job14");
            object Params = "", OwnerData = "";
            COMException ex = Assert.Throws<COMException>(() => server.AS_Execute("dspJob14", "", ref Params, ref OwnerData));
            Assert.Equal("AS_Execute sin CommandText en dspJob14", ex.Message);
            server.Dispose();
        }

        [Fact]
        public void Regla_AS_GetRecordsPreparaCommandTextYParams()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "regla1");
            int RecsOut;
            object Params = DBNull.Value, OwnerData = "";
            server.AS_GetRecords("dspRegla", 1, out RecsOut, 0, null, ref Params, ref OwnerData);
            Assert.Equal("AS_GetRecords (regla1): \"dspRegla\", 1, 0, \"\", [\"\"], \"\"", UltimaLlamada("regla1"));
            Assert.Equal("", Params);
            Params = 7;
            server.AS_GetRecords("dspRegla", 1, out RecsOut, 0, "x", ref Params, ref OwnerData);
            Assert.EndsWith("[7], \"\"", UltimaLlamada("regla1"));
            Assert.Equal("", Params);
            Params = new object[] { "a", 2 };
            server.AS_GetRecords("dspRegla", 1, out RecsOut, 0, "x", ref Params, ref OwnerData);
            Assert.EndsWith("[\"a\", 2], \"\"", UltimaLlamada("regla1"));
            server.Dispose();
        }

        [Fact]
        public void Regla_DBNullSeEnviaComoArregloVacio()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "regla2");
            Assert.Equal("dspRegla [\"\"]", server.AS_DataRequest("dspRegla", DBNull.Value));
            object pDataOUT;
            Assert.Equal(1, server.Generic(DBNull.Value, out pDataOUT));
            Assert.Equal(new object[] { "" }, (object[])pDataOUT);
            server.Dispose();
        }
    }
}
