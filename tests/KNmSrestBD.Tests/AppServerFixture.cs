using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmSrestBD;
using KNmSrestWCF;
using Xunit;

namespace KNmSrestBD.Tests
{
    /// <summary>
    /// One stand-in app server on a free loopback port for all tests; what it prints is kept.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        readonly StringWriter printed = new StringWriter();
        readonly int port;
        ServiceHost host;

        public AppServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Console.SetOut(TextWriter.Synchronized(printed));
            host = AppServer.Open(port);
        }

        public string Printed { get { return printed.ToString(); } }

        /// <summary>A KNmSrest joined to the app server as a COM client joins it.</summary>
        public KNmSrest Connect(string user)
        {
            var server = new KNmSrest();
            server.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            server.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error);
            return server;
        }

        /// <summary>Drops every connection: the host is aborted and opened again on its port.</summary>
        public void Drop()
        {
            host.Abort();
            host = AppServer.Open(port);
        }

        public void Dispose()
        {
            host.Abort();
        }
    }

    [CollectionDefinition("app server")]
    public class AppServerCollection : ICollectionFixture<AppServerFixture>
    {
    }
}
