/*
 * Entry point: hands the single service instance to the Windows service control manager, which
 * then calls its OnStart and OnStop.
 */
using System.ServiceProcess;
using System.ServiceModel;
namespace Sydevia.Devices.ShareCOMAccessService
{
     static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new ShareCOMAccessService() 			};
            ServiceBase.Run(ServicesToRun);
        }

       
    }
}
