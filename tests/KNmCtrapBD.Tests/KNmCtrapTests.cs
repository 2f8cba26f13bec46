using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmCtrapBD.Tests
{
    /// <summary>
    /// Each test joins a new KNmCtrap to its own stand-in application server on a free local port.
    /// </summary>
    public class KNmCtrapTests : IDisposable
    {
        /// <summary>
        /// Kept so that LoseConnection and later Set_Appserver calls can reopen and reach the same
        /// address.
        /// </summary>
        private readonly int port;
        private ServiceHost host;
        private readonly KNmCtrap client = new KNmCtrap();

        public KNmCtrapTests()
        {
            // Port 0 lets the system pick a free port. It is read back and the listener is
            // released so the host can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The host runs inside the test process, so its per-call Log lines go to Console.Out,
            // where Printed can capture them.
            host = AppServer.Program.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        private int Login(string user, out object data, out string error)
        {
            return client.ProgramLogin(new object[] { user, "clave" }, out data, out error);
        }

        private void Login()
        {
            object data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
        }

        /// <summary>What the stand-in prints while the call runs: each call it gets, with its arguments.</summary>
        private static string Printed(Action call)
        {
            // Console.Out is swapped only while the call runs. The finally block restores it even
            // when the call throws.
            TextWriter original = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                call();
            }
            finally
            {
                Console.SetOut(original);
            }
            return printed.ToString();
        }

        /// <summary>Closes the stand-in's host and opens it again on the same port.</summary>
        private void LoseConnection()
        {
            host.Close();
            host = AppServer.Program.Open(port);
        }

        [Fact]
        public void LogsInAndGetsProviderNamesAfterApplyUpdates()
        {
            object data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
            Assert.Equal(new object[] { "ana" }, data);

            int errorCount;
            object owner = null;
            client.AS_ApplyUpdates("Nombres", new object[] { new object[] { 1, "uno" } }, 0, out errorCount, ref owner);
            Assert.Contains("Nombres", (object[])client.AS_GetProviderNames());
        }

        [Fact]
        public void ReadsProviderData()
        {
            Login();
            int errorCount;
            object owner = null;
            object[] rows = { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            client.AS_ApplyUpdates("Lectura", rows, 0, out errorCount, ref owner);

            int recsOut;
            object parameters = new object[] { "p" };
            // Count 0 returns every row, so both rows come back and recsOut is 2.
            Assert.Equal(rows, client.AS_GetRecords("Lectura", 0, out recsOut, 0, "select", ref parameters, ref owner));
            Assert.Equal(2, recsOut);
            // After the call, parameters holds "", not the array that was sent.
            Assert.Equal("", parameters);
            Assert.Equal(rows[1], client.AS_RowRequest("Lectura", 2, 0, ref owner));
            Assert.Equal(new object[] { "a", 1 }, client.AS_DataRequest("Lectura", new object[] { "a", 1 }));
        }

        [Fact]
        public void ExecuteKeepsParamsForGetParams()
        {
            Login();
            object parameters = new object[] { "p", 1 };
            object owner = null;
            client.AS_Execute("Parametros", "update", ref parameters, ref owner);
            // AS_Execute stores parameters under the provider name, and AS_GetParams reads them
            // back.
            Assert.Equal(new object[] { "p", 1 }, client.AS_GetParams("Parametros", ref owner));
        }

        [Fact]
        public void Generic()
        {
            Login();
            object dataOut;
            // The result is the number of input items, here 2, and the input is echoed back out.
            Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Login();
            // A one-minute window allows for the time the call takes.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArregloAndActualizarSalidas()
        {
            Login();
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "PRG01" }, dataOut);
            Assert.Contains("ActualizarSalidas(\"PRG01\")", Printed(() => client.ActualizarSalidas("PRG01")));
        }

        [Fact]
        public void GenerarRMT()
        {
            Login();
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            Login();
            // The printed {"01"} shows the array reached the server intact.
            Assert.Contains("AsignaEmpresa({\"01\"})", Printed(() => client.AsignaEmpresa(new object[] { "01" })));
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(2, client.EjecutarSQL(new object[] { "select", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { "select", 1 }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            client.Dispose();
            object dataOut;
            // Any call after Dispose fails, because the channel is closed.
            Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
        }

        [Fact]
        public void ConvertsArgumentsAndAnswers()
        {
            Login();
            int errorCount;
            object owner = null;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Reglas", new object[0], 0, out errorCount, ref owner));

            int recsOut;
            object parameters = DBNull.Value;
            string printed = Printed(() => client.AS_GetRecords("Reglas", 0, out recsOut, 0, null, ref parameters, ref owner));
            // A null CommandText arrives as "" and DBNull.Value parameters arrive as {""}, shown
            // in Log order: provider, Count, Options, CommandText, Params.
            Assert.Contains("AS_GetRecords(\"Reglas\", 0, 0, \"\", {\"\"})", printed);
            Assert.Equal("", parameters);

            Assert.Equal(new object[] { "" }, client.AS_DataRequest("Reglas", DBNull.Value));
            // A scalar instead of an array fails, and the COMException message names
            // InvalidCastException.
            COMException scalar = Assert.Throws<COMException>(() => client.AS_DataRequest("Reglas", 1));
            Assert.Contains("InvalidCastException", scalar.Message);
        }

        [Fact]
        public void FailuresReachTheCallerAsCOMException()
        {
            COMException fault = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", fault.Message);

            COMException unset = Assert.Throws<COMException>(() => new KNmCtrap().AS_GetProviderNames());
            // A client never given Set_Appserver has no channel, so its first call reports a
            // NullReferenceException.
            Assert.Contains("System.NullReferenceException", unset.Message);
        }

        [Fact]
        public void RetryingCallsReconnectAndLogInAgain()
        {
            Login();
            int errorCount;
            object owner = null;
            client.AS_ApplyUpdates("Perdida", new object[] { new object[] { 1, "uno" } }, 0, out errorCount, ref owner);

            LoseConnection();
            int recsOut;
            object parameters = DBNull.Value;
            // This read reconnects, logs in again with the saved user and password, and still
            // finds the row written before the loss.
            object rows = client.AS_GetRecords("Perdida", 0, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 1, "uno" } }, rows);
        }

        [Fact]
        public void CallsThatDoNotRetryReportALostConnection()
        {
            Login();
            LoseConnection();
            object dataOut;
            COMException generic = Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", generic.Message);

            // Each case starts from a new connection and login, so only the call under test meets
            // the lost connection.
            client.Set_Appserver("localhost", port.ToString());
            Login();
            LoseConnection();
            object parameters = null;
            object owner = null;
            Assert.Throws<COMException>(() => client.AS_Execute("Perdida", "update", ref parameters, ref owner));

            // Mono reports a lost connection as a TimeoutException: the writes report it, not repeat.
            client.Set_Appserver("localhost", port.ToString());
            Login();
            LoseConnection();
            int errorCount;
            COMException applied = Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Perdida", new object[] { new object[] { 1 } }, 0, out errorCount, ref owner));
            // The message is the exception's type name immediately followed by the text, with no
            // separator.
            Assert.Equal("System.TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente", applied.Message);

            client.Set_Appserver("localhost", port.ToString());
            Login();
            LoseConnection();
            string error;
            COMException executed = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "update" }, out dataOut, out error));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", executed.Message);
        }

        [Fact]
        public void ProgramLoginReturnsTheLostConnectionAsText()
        {
            Login();
            LoseConnection();
            object data;
            string error;
            // ProgramLogin does not throw on a lost connection; it returns 1 and puts the reason
            // in error.
            Assert.Equal(1, Login("ana", out data, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void RetryEndsWhenTheSavedLoginIsRefused()
        {
            object data;
            string error;
            // The refused login is still saved. After the loss, the retried read logs in with it,
            // is refused again, and throws that same text instead of retrying further.
            Assert.Equal(1, Login("", out data, out error));
            LoseConnection();
            int recsOut;
            object parameters = DBNull.Value;
            object owner = null;
            COMException refused = Assert.Throws<COMException>(() => client.AS_GetRecords("Perdida", 0, out recsOut, 0, null, ref parameters, ref owner));
            Assert.Equal(error, refused.Message);
        }
    }
}
