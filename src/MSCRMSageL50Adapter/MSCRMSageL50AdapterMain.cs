using System.ServiceProcess;

namespace MSCRMSageL50Adapter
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
				new MSCRMSageL50Adapter()
			};
            // Blocks until the service stops; works only when launched by the Service Control
            // Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
