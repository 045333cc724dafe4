// Stand-in for IIS, which can't be had here (and Mono's xsp4 crashes at start). It does IIS's part for the
// service application and no more: creates the ASP.NET application for the site folder, sends one request for
// "/" so that Global.asax's Application_Start runs with a real HttpContext, then opens a ServiceHost for each
// service that Web.config's system.serviceModel/services lists (IIS's .svc activation), prints the addresses
// and waits until stopped. Usage: mono IisHost.exe SITE_FOLDER (IisHost.exe sits in the site's bin/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;

namespace SoldeVex.Stubs.IisHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string site = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            Site host = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", site);
            foreach (string address in host.Start())
                Console.WriteLine("Listening on " + address);
            Console.WriteLine("Started; stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Site : MarshalByRefObject
    {
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();

        public string[] Start()
        {
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest("/", "", TextWriter.Null));
            ServicesSection services = (ServicesSection)WebConfigurationManager.GetSection("system.serviceModel/services");
            foreach (ServiceElement service in services.Services)
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(service.Name)).First(t => t != null);
                ServiceHost host = new ServiceHost(type);
                host.Open();
                hosts.Add(host);
            }
            return hosts.SelectMany(h => h.Description.Endpoints).Select(e => e.Address.Uri.ToString()).ToArray();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
