// Does the COM client's part: creates KNmCtrap, connects, logs in and calls each method once.
// mono examples/Client/bin/Debug/net48/Client.exe HOST PORT USER PASSWORD
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmCtrapBD;

namespace Client
{
    public static class Program
    {
        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        public static int Main(string[] args)
        {
            KNmCtrap server = new KNmCtrap();
            try
            {
                // Host and port come from the command line. This must come before any other call:
                // the tests show a KNmCtrap that was never given a server fails on its first call.
                server.Set_Appserver(args[0], args[1]);
                object data;
                string error;
                // A nonzero result means the login was refused and error holds the reason. The
                // program stops with exit code 1 because every later call needs a logged-in
                // session.
                if (server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) != 0)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + Show(data));

                int errorCount, recsOut;
                // Per the tests, the client sends DBNull.Value parameters as {""} and hands back
                // "" in parameters.
                object owner = null, parameters = DBNull.Value;
                // Two {key, name} rows go to the Clientes provider first, so the read that follows
                // has something to return. With Count 0, every stored row comes back.
                server.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errorCount, ref owner);
                Console.WriteLine("AS_GetRecords: " + Show(server.AS_GetRecords("Clientes", 0, out recsOut, 0, null, ref parameters, ref owner)));
                Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                Console.WriteLine("Generic: " + server.Generic(new object[] { "consulta", 7 }, out data) + " " + Show(data));
                // Renders a value for printing. An object[] becomes braces around its items, each
                // rendered the same way, so nested rows print as {{1, Ana}, {2, Luis}}; any other
                // value goes through Convert.ToString.
                Console.WriteLine("EjecutarSQL: " + server.EjecutarSQL(new object[] { "select 1" }, out data, out error) + " " + Show(data));
                server.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "", "A", args[2], out data);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Show(data));
                Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "2026", "12" }));
                server.AsignaEmpresa(new object[] { "01" });
                server.ActualizarSalidas("PRG01");
                // After Dispose the channel is closed, and further calls on this object throw
                // COMException.
                server.Dispose();
                return 0;
            }
            catch (COMException ex)
            {
                // Server faults, refused sessions and lost connections all arrive here as
                // COMException with the reason as its message. The program then exits with 1.
                Console.WriteLine("COMException: " + ex.Message);
                return 1;
            }
        }
    }
}
