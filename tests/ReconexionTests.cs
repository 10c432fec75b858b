/*
 * Checks how the client behaves when its session is lost. Each test gets its own host on port
 * 8802, since xUnit builds the class for every test. Reiniciar closes and reopens that host on the
 * same port, so the stub's session, and the user it held, are gone. The tests expect a silent
 * re-login and repeat for AS_GetRecords, a COMException for Generic, and a 0 return from
 * ProgramLogin with no server.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPbperBD;
using Xunit;

namespace KNmPbperBD.Tests
{
    // Cierra o reinicia el servidor de aplicaciones en el mismo puerto: la sesión del cliente se pierde
    public class ReconexionTests : IDisposable
    {
        const int Puerto = 8802;
        ServiceHost host = AppServer.AppServer.Iniciar(Puerto);

        public void Dispose() { host.Close(); }

        void Reiniciar()
        {
            host.Close();
            host = AppServer.AppServer.Iniciar(Puerto);
        }

        [Fact]
        public void ReconectaIngresaDeNuevoYRepite()
        {
            KNmPbper server = KNmPbperTests.Conectar(Puerto, "reconecta");
            Reiniciar();
            int RecsOut;
            object Params = "", OwnerData = "";
            Assert.Null(server.AS_GetRecords("dspReconecta", 1, out RecsOut, 0, "", ref Params, ref OwnerData));
            string[] llamadas;
            lock (AppServer.AppServer.Llamadas)
                llamadas = AppServer.AppServer.Llamadas.Where(l => l.Contains("reconecta")).ToArray();
            // The new session logs ProgramLogin with an empty user, since Registrar runs before
            // usuario is set; that line must come just before the repeated AS_GetRecords.
            Assert.Equal("ProgramLogin (): [\"reconecta\"]", llamadas[llamadas.Length - 2]);
            Assert.StartsWith("AS_GetRecords (reconecta)", llamadas.Last());
            server.Dispose();
            Thread.Sleep(100);

            server = new KNmPbper();
            server.Set_Appserver("localhost", Puerto.ToString());
            object p_data_out;
            string p_txtError;
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out p_data_out, out p_txtError));
            Reiniciar();
            COMException ex = Assert.Throws<COMException>(() => server.AS_GetRecords("dspReconecta", 1, out RecsOut, 0, "", ref Params, ref OwnerData));
            // After a refused login, the client is expected to report that same refusal text when
            // its attempt to log in again fails.
            Assert.Equal(p_txtError, ex.Message);
        }

        [Fact]
        public void ConexionPerdidaComoCOMException()
        {
            KNmPbper server = KNmPbperTests.Conectar(Puerto, "perdida");
            Reiniciar();
            object pDataOUT;
            COMException ex = Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out pDataOUT));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void ProgramLoginSinConexionDevuelveCero()
        {
            KNmPbper server = KNmPbperTests.Conectar(Puerto, "sinconexion");
            host.Close();
            object p_data_out;
            string p_txtError;
            Assert.Equal(0, server.ProgramLogin(new object[] { "sinconexion" }, out p_data_out, out p_txtError));
            // Unlike the stub's refusal, which returns 1, losing the server gives 0, with
            // p_data_out set to 0 and a non-empty error text.
            Assert.Equal(0, p_data_out);
            Assert.False(string.IsNullOrEmpty(p_txtError));
        }
    }
}
