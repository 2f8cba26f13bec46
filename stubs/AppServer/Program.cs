// Stand-in for the application server that KNmCtrapBD talks to: hosts IKNmCtrapWCF over net.tcp
// with a plain behaviour computed from what each call receives. Not the real server.
using System;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmCtrapBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host at net.tcp://localhost:port/IKNmCtrapWCF, one service instance per session.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            string address = "net.tcp://localhost:" + port + "/IKNmCtrapWCF";
            ObjectArraySerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmCtrapWCF), new NetTcpBinding(SecurityMode.None), address));
            host.Open();
            Console.WriteLine("AppServer escuchando en " + address);
            return host;
        }
    }
}
