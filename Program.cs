using System;
using System.ServiceModel;

namespace Backend
{
    /// <summary>
    /// Hosts the three services from App.config, as IIS did, until Enter is pressed.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Type[] services = { typeof(SLDuplexDependency.Web.DBNotificationService.DBNotificationService), typeof(SLDuplexDependency.Web.Duplex.BrowserDuplex), typeof(wcfDuplex.Duplex) };
            foreach (Type service in services)
            {
                ServiceHost host = new ServiceHost(service);
                host.Open();
                foreach (var endpoint in host.Description.Endpoints) Console.WriteLine(endpoint.Address);
            }
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
        }
    }
}
