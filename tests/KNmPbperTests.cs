/*
 * Runs the KNmPbper client against the stub AppServer, which the Servidor fixture opens once on
 * port 8801 for the whole class. Each test logs in under its own user name, so UltimaLlamada can
 * find that test's lines in the log that every session appends to. Each test then checks both what
 * the client returns and the exact line the server recorded. ServidorLento stalls the server by
 * holding the log's lock from another thread, past a shortened channel timeout. Server faults are
 * expected back as COMException carrying the fault's text.
 */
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
        /// <summary>
        /// Differs from the port in ReconexionTests, where the host is closed and reopened during
        /// tests.
        /// </summary>
        public const int Puerto = 8801;
        public ServiceHost Host = AppServer.AppServer.Iniciar(Puerto);
        public void Dispose() { Host.Close(); }
    }

    public class KNmPbperTests : IClassFixture<Servidor>
    {
        // El WCF de Mono pierde una conexión nueva que llega mientras cierra la sesión de la prueba anterior
        public KNmPbperTests() { Thread.Sleep(100); }

        /// <summary>
        /// Logs in and asserts the 0 return, so a refused login fails the calling test here; the
        /// stub keeps the user per session, which puts it in parentheses in every later log line of
        /// that client.
        /// </summary>
        internal static KNmPbper Conectar(int puerto, string usuario)
        {
            KNmPbper server = new KNmPbper();
            server.Set_Appserver("localhost", puerto.ToString());
            object p_data_out;
            string p_txtError;
            Assert.Equal(0, server.ProgramLogin(new object[] { usuario }, out p_data_out, out p_txtError));
            return server;
        }

        /// <summary>
        /// Registrar writes lines as "Operation (user): arguments", so matching "(user)" picks the
        /// latest line of that session, and Last throws if none matches; the lock is the one server
        /// threads take while adding lines.
        /// </summary>
        internal static string UltimaLlamada(string usuario)
        {
            lock (AppServer.AppServer.Llamadas)
                return AppServer.AppServer.Llamadas.Last(l => l.Contains("(" + usuario + ")"));
        }

        // El servidor tarda más que el tiempo de espera del canal: la llamada no se repite en una sesión nueva
        internal static void ServidorLento(KNmPbper server, Action llamada)
        {
            // Reads the client's private field com by reflection, so renaming that field or
            // changing its type breaks this helper.
            IContextChannel canal = (IContextChannel)typeof(KNmPbper).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
            // Registrar takes this same lock, so the server call stalls for about 1000 ms, twice
            // the 500 ms timeout; the 100 ms sleep lets this thread take the lock before the call
            // starts.
            Thread ocupado = new Thread(() => { lock (AppServer.AppServer.Llamadas) Thread.Sleep(1000); });
            ocupado.Start();
            Thread.Sleep(100);
            COMException ex = Assert.Throws<COMException>(() => llamada());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            // Join returns only once the lock is free again, so the stalled server call can go on
            // before the test continues or disposes.
            ocupado.Join();
            Thread.Sleep(100);
        }

        [Fact]
        public void ConectaYCierraElCanal()
        {
            // After Dispose, any call is expected to throw COMException.
            KNmPbper server = Conectar(Servidor.Puerto, "conecta");
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        /// <summary>
        /// An empty user gets 1 and the stub's error, which contains "usuario"; the same client
        /// then logs in with a real name, showing a refusal leaves it usable.
        /// </summary>
        [Fact]
        public void ProgramLoginIngresaORechaza()
        {
            KNmPbper server = new KNmPbper();
            server.Set_Appserver("localhost", Servidor.Puerto.ToString());
            object p_data_out;
            string p_txtError;
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out p_data_out, out p_txtError));
            Assert.Contains("usuario", p_txtError);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ingresa" }, out p_data_out, out p_txtError));
            Assert.Equal("ingresa", ((object[])p_data_out)[0]);
            server.Dispose();
        }

        /// <summary>
        /// Proveedores is static and shared by all sessions, so other tests' providers may be
        /// listed too, hence Contains on the split names. Texto quotes strings and brackets arrays,
        /// giving dspLee "dueño" and ["a", 1]; dspSinDatos is never stored, so it reads null with
        /// RecsOut 0.
        /// </summary>
        [Fact]
        public void LeeDatosPorProveedor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "lee");
            int ErrorCount, RecsOut;
            object OwnerData = "dueño", Params = "";
            server.AS_ApplyUpdates("dspLee", new byte[] { 3 }, 0, out ErrorCount, ref OwnerData);
            Assert.Contains("dspLee", ((string)server.AS_GetProviderNames()).Split(','));
            Assert.Equal("dspLee \"dueño\"", server.AS_GetParams("dspLee", ref OwnerData));
            Assert.Equal(new byte[] { 3 }, server.AS_GetRecords("dspLee", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            Assert.Equal(1, RecsOut);
            Assert.Null(server.AS_GetRecords("dspSinDatos", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            Assert.Equal(0, RecsOut);
            Assert.Equal("dspLee \"fila\" 2", server.AS_RowRequest("dspLee", "fila", 2, ref OwnerData));
            Assert.Equal("dspLee [\"a\", 1]", server.AS_DataRequest("dspLee", new object[] { "a", 1 }));
            server.Dispose();
        }

        /// <summary>
        /// The stub returns null from AS_ApplyUpdates and the client is expected to turn it into
        /// DBNull.Value; ErrorCount starts at -1 so the 0 check shows it was written.
        /// </summary>
        [Fact]
        public void GuardaCambiosPorProveedor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "guarda");
            int ErrorCount = -1, RecsOut;
            object OwnerData = "", Params = "";
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dspGuarda", new byte[] { 4, 5 }, 0, out ErrorCount, ref OwnerData));
            Assert.Equal(0, ErrorCount);
            Assert.Equal(new byte[] { 4, 5 }, server.AS_GetRecords("dspGuarda", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            ServidorLento(server, () => server.AS_ApplyUpdates("dspGuarda", new byte[] { 6 }, 0, out ErrorCount, ref OwnerData));
            server.Dispose();
        }

        [Fact]
        public void EjecutaComandoDeProveedor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "ejecuta");
            // Texto passes the number 5 through Convert.ToString unquoted, while the strings in
            // the logged line are quoted.
            object Params = 5, OwnerData = "";
            server.AS_Execute("dspEjecuta", "DELETE FROM t", ref Params, ref OwnerData);
            Assert.Equal("AS_Execute (ejecuta): \"dspEjecuta\", \"DELETE FROM t\", 5, \"\"", UltimaLlamada("ejecuta"));
            server.Dispose();
        }

        [Fact]
        public void Generic()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "generic");
            object pDataOUT;
            // The stub echoes pDataIN and returns its length, 2 here.
            Assert.Equal(2, server.Generic(new object[] { "x", 6 }, out pDataOUT));
            Assert.Equal(new object[] { "x", 6 }, (object[])pDataOUT);
            Assert.Equal("Generic (generic): [\"x\", 6]", UltimaLlamada("generic"));
            server.Dispose();
        }

        [Fact]
        public void FechaDelServidor()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "fecha");
            // The stub and the test read the same machine clock, so a minute each way is ample.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.StartsWith("BuscarFechaServidor (fecha)", UltimaLlamada("fecha"));
            server.Dispose();
        }

        [Fact]
        public void ActualizarSalidas()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "salidas");
            server.ActualizarSalidas("PROG08");
            Assert.Equal("ActualizarSalidas (salidas): \"PROG08\"", UltimaLlamada("salidas"));
            server.Dispose();
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "path");
            object pDataOUT;
            // The stub joins pStParams, a slash, each code and ".exe", so NM01 becomes
            // /kactus/NM01.exe.
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "/kactus", "A", "path", out pDataOUT);
            Assert.Equal(new object[] { "/kactus/NM01.exe", "/kactus/NM02.exe" }, (object[])pDataOUT);
            server.Dispose();
        }

        [Fact]
        public void GenerarRMT()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "rmt");
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
            Assert.Equal("GenerarRMT (rmt): [\"a\", \"b\", \"c\"]", UltimaLlamada("rmt"));
            server.Dispose();
        }

        [Fact]
        public void AsignaEmpresa()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "empresa");
            // A non-empty first element avoids the stub's AsignaEmpresa fault.
            server.AsignaEmpresa(new object[] { "EMP11" });
            Assert.Equal("AsignaEmpresa (empresa): [\"EMP11\"]", UltimaLlamada("empresa"));
            server.Dispose();
        }

        [Fact]
        public void EjecutarSQL()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "sql");
            object pDataOUT;
            string pStError;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1", 12 }, out pDataOUT, out pStError));
            Assert.Equal(new object[] { "SELECT 1", 12 }, (object[])pDataOUT);
            // An empty statement makes the stub return 1 with an error text mentioning SQL, not a
            // fault.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out pDataOUT, out pStError));
            Assert.Contains("SQL", pStError);
            ServidorLento(server, () => server.EjecutarSQL(new object[] { "UPDATE t SET n = n + 1" }, out pDataOUT, out pStError));
            server.Dispose();
        }

        [Fact]
        public void FallaDelServidorComoCOMException()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "falla");
            object Params = "", OwnerData = "";
            // The stub throws a FaultException for an empty CommandText; its text is expected as
            // the whole Message, with no prefix.
            COMException ex = Assert.Throws<COMException>(() => server.AS_Execute("dspFalla", "", ref Params, ref OwnerData));
            Assert.Equal("AS_Execute sin CommandText en dspFalla", ex.Message);
            server.Dispose();
        }

        [Fact]
        public void AS_GetRecordsPreparaCommandTextYParams()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "preparaparams");
            int RecsOut;
            object Params = DBNull.Value, OwnerData = "";
            // Here a DBNull Params and a null CommandText are expected to arrive as [""] and "",
            // with Params reading "" afterwards. Below, a scalar 7 arrives wrapped as [7], an
            // array arrives unchanged, and Params is again "" after the scalar call.
            server.AS_GetRecords("dspPrueba", 1, out RecsOut, 0, null, ref Params, ref OwnerData);
            Assert.Equal("AS_GetRecords (preparaparams): \"dspPrueba\", 1, 0, \"\", [\"\"], \"\"", UltimaLlamada("preparaparams"));
            Assert.Equal("", Params);
            Params = 7;
            server.AS_GetRecords("dspPrueba", 1, out RecsOut, 0, "x", ref Params, ref OwnerData);
            Assert.EndsWith("[7], \"\"", UltimaLlamada("preparaparams"));
            Assert.Equal("", Params);
            Params = new object[] { "a", 2 };
            server.AS_GetRecords("dspPrueba", 1, out RecsOut, 0, "x", ref Params, ref OwnerData);
            Assert.EndsWith("[\"a\", 2], \"\"", UltimaLlamada("preparaparams"));
            server.Dispose();
        }

        [Fact]
        public void DBNullSeEnviaComoArregloVacio()
        {
            KNmPbper server = Conectar(Servidor.Puerto, "dbnull");
            // DBNull as Data becomes the one-element array [""], so Generic reports length 1 and
            // echoes [""].
            Assert.Equal("dspPrueba [\"\"]", server.AS_DataRequest("dspPrueba", DBNull.Value));
            object pDataOUT;
            Assert.Equal(1, server.Generic(DBNull.Value, out pDataOUT));
            Assert.Equal(new object[] { "" }, (object[])pDataOUT);
            server.Dispose();
        }
    }
}
