// Stand-in for the study server (not in the repository): hosts StudyService on a local address.
// Usage: mono StudyServer.exe <studies folder> [address, default http://127.0.0.1:18780/StudyService]
// Prints "ready <address>" once it listens; stops on Enter or when its input closes.
using System;
using System.ServiceModel;
using Quavinia.MelsaTia.StudyViewer.StudyService;

namespace Quavinia.StudyServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: StudyServer.exe <studies folder> [address]");
                return 1;
            }
            string address = args.Length > 1 ? args[1] : "http://127.0.0.1:18780/StudyService";
            ServiceHost host = new ServiceHost(new StudyService(args[0]), new Uri(address));
            host.AddServiceEndpoint(typeof(StudyServiceSoap), Binding(), "");
            host.Open();
            Console.WriteLine("ready " + address);
            Console.In.ReadLine();
            host.Close();
            return 0;
        }

        /// <summary>Plain SOAP 1.1 binding, with room for whole frames.</summary>
        public static BasicHttpBinding Binding()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }
    }
}
