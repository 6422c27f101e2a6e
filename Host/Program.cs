// Does IIS's part for the service here and no more: runs Global's Application_Start, then hosts
// ContainerService over SOAP (BasicHttpBinding) at the address that App.config names, until stopped.
using System;
using System.ServiceModel;

namespace ContainerverwaltungService.Host
{
    public class Program : Global
    {
        static void Main(string[] args)
        {
            var adresse = System.Configuration.ConfigurationManager.AppSettings["ServiceAdresse"];
            Start(adresse);
            Console.WriteLine("ContainerService läuft unter " + adresse);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Start(string adresse)
        {
            new Program().Application_Start(null, EventArgs.Empty);
            var host = new ServiceHost(typeof(ContainerService), new Uri(adresse));
            host.AddServiceEndpoint(typeof(IContainerService), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }
    }
}
