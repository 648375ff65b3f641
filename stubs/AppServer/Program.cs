// Stand-in for the application server: hosts AppServerService so that the library has a server to call.
using System;
using System.ServiceModel;
using System.Threading;
using KNmRdisaBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmRdisaWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Start(port);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
