using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Effidit.Services;

namespace Effidit.Tests
{
    /// <summary>Starts the stand-in services on a free loopback port and gives clients pointed at them.</summary>
    public sealed class ServicesFixture : IDisposable
    {
        private readonly StandInServer server_;

        public ServicesFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server_ = StandInServer.Start(port);
            Url = server_.Url;
        }

        public string Url { get; }

        /// <summary>A client set up as the program sets it up, from preferences naming a services address.</summary>
        public static ElsaRioClient Client(string services_url)
        {
            // Preferences' constructor needs WPF (colours); the client reads only these fields
            Preferences pref = (Preferences)RuntimeHelpers.GetUninitializedObject(typeof(Preferences));
            pref.uuid = "0f8fad5b-d9cb-469f-a165-70867728950e";
            pref.services_url = services_url;
            ElsaRioClient client = new ElsaRioClient();
            client.Init(null, pref);
            return client;
        }

        public void Dispose() { server_.Dispose(); }
    }
}
