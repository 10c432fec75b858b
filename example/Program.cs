// Hace la parte del cliente de escritorio que carga KNmPbperBD por COM.
// Uso: mono Example.exe EQUIPO PUERTO USUARIO
using System;
using System.Text;
using KNmPbperBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmPbper server = new KNmPbper();
            // Host and port come from the command line; the user name in args[2] is both the login
            // and the text of the update packet.
            server.Set_Appserver(args[0], args[1]);

            object p_data_out;
            string p_txtError;
            // A return of 1 means the login was refused and p_txtError gives the reason; any other
            // return goes on to the calls below.
            if (server.ProgramLogin(new object[] { args[2] }, out p_data_out, out p_txtError) == 1)
            {
                Console.WriteLine("Ingreso rechazado: " + p_txtError);
                server.Dispose();
                return;
            }
            Console.WriteLine("ProgramLogin: " + string.Join(", ", (object[])p_data_out));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            int ErrorCount, RecsOut;
            // Params starts as DBNull; the tests expect the client to send it as [""] and hand
            // back "".
            object OwnerData = "", Params = DBNull.Value;
            object Delta = Encoding.UTF8.GetBytes("Paquete de " + args[2]);
            // The update comes before the read: the stub server keeps the last Delta per provider,
            // so AS_GetRecords returns these bytes with RecsOut 1.
            server.AS_ApplyUpdates("dspEmpleados", Delta, 0, out ErrorCount, ref OwnerData);
            Console.WriteLine("AS_ApplyUpdates: ErrorCount " + ErrorCount);
            object datos = server.AS_GetRecords("dspEmpleados", -1, out RecsOut, 0, null, ref Params, ref OwnerData);
            Console.WriteLine("AS_GetRecords: " + RecsOut + " paquete, " + Encoding.UTF8.GetString((byte[])datos));

            object pDataOUT;
            string pStError;
            int ret = server.EjecutarSQL(new object[] { "SELECT * FROM empleados WHERE usuario = :usuario", args[2] }, out pDataOUT, out pStError);
            Console.WriteLine("EjecutarSQL: " + ret + ", " + string.Join(", ", (object[])pDataOUT));
            server.Dispose();
        }
    }
}
