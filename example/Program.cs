using System;
using System.IO;
using System.Threading;
using TorviVio;

namespace Example
{
    /// <summary>
    /// Example.exe &lt;serviceUrl&gt; &lt;cacheFolder&gt;: reports one batch of every kind of event.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Configures and starts the service, reports the events, lets the worker post them and stops.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <serviceUrl> <cacheFolder>");
                return 2;
            }
            Directory.CreateDirectory(args[1]);
            Configurator.Config("Example", "1.0.0", args[1], args[0]);
            StartServiceResult result = Service.Start();
            Console.WriteLine("Start: {0}", result);
            if (result != StartServiceResult.StartSucceed)
            {
                return 1;
            }

            IDeamonService service = Service.GetRunningInstance();
            service.ChangePhoneInfo("860000000000001", "Vendor", "Model", "4.4", "1.0");
            service.ChangeUserInfo("user-1");
            service.AppendAction(1, "open", 3, 1);
            service.AppendActionEx(2, "play", 10, 1, "profile");
            service.AppendInstallAction("com.example.app", "App", "2.0", "store", "search");
            service.AppendDownloadAction("com.example.app", "App", "2.0", "store", "search");
            // A new user closes the batch and queues it; the worker posts one batch a second.
            service.ChangeUserInfo("user-2");
            Thread.Sleep(3000);

            Service.Stop();
            Console.WriteLine("Stopped; see Statis.log in {0}", args[1]);
            return 0;
        }
    }
}
