using System.ServiceProcess;

namespace GSGWatcher
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new GSGWatcherService() 
			};
            // Blocks until the service stops. The process must be started by the Windows service
            // control manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
