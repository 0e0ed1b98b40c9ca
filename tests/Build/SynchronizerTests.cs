/*
 * Hosts a Synchronizer over .NET Remoting in a second application domain and calls it through a
 * TCP proxy to check that GetServerDate returns the server's clock. The server domain hands back
 * its URL through SetData, and the domain is unloaded in finally.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Quavinia.Common.Server3DCTSync;
using Xunit;

namespace Tests.Build
{
    public class SynchronizerTests
    {
        // Runs in the server's own application domain: the README's host, on a free port of 127.0.0.1.
        static void Host()
        {
            // Port 0 lets the system choose a free port, so the real URL is read back with
            // GetUrlsForUri and passed to the test domain through SetData.
            var channel = new TcpServerChannel(new Hashtable { { "bindTo", "127.0.0.1" }, { "port", 0 }, { "name", "sync" } }, null);
            ChannelServices.RegisterChannel(channel, false);
            // In Singleton mode all calls are served by one server object.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(Synchronizer), "Synchronizer.rem", WellKnownObjectMode.Singleton);
            AppDomain.CurrentDomain.SetData("url", channel.GetUrlsForUri("Synchronizer.rem")[0]);
        }

        [Fact]
        public void RemoteCallReturnsTheServersTime()
        {
            // The new domain reuses this domain's setup so that it can load the same assemblies.
            var server = AppDomain.CreateDomain("server", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                server.DoCallBack(Host);
                var url = (string)server.GetData("url");
                Assert.StartsWith("tcp://127.0.0.1:", url);

                // A client channel has to be registered before the proxy can reach a tcp URL.
                ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                var sync = (Synchronizer)Activator.GetObject(typeof(Synchronizer), url);
                Assert.True(RemotingServices.IsTransparentProxy(sync));

                DateTime before = DateTime.Now;
                DateTime served = sync.GetServerDate();
                // Both domains read one machine's clock, so the server time must fall between the
                // times taken just before and just after the call.
                Assert.InRange(served, before, DateTime.Now);
            }
            finally
            {
                AppDomain.Unload(server);
            }
        }
    }
}
