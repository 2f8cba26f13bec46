using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

namespace KNmCtrapBD.Tests
{
    /// <summary>
    /// Each test joins a new KNmCtrap to its own stand-in application server on a free local port.
    /// </summary>
    public class KNmCtrapTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmCtrap client = new KNmCtrap();

        public KNmCtrapTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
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
    }
}
