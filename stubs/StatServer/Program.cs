// Stands in for the statistics server, which can't be had here.
using System;
using System.Threading;

namespace StatServer
{
    /// <summary>
    /// StatServer.exe &lt;prefix&gt;: prints every batch it takes, one a line, until stopped.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Listens on the prefix given, for example http://127.0.0.1:8765/stat/.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: StatServer.exe <prefix>, for example http://127.0.0.1:8765/stat/");
                return 2;
            }
            StatServerListener listener = new StatServerListener(args[0], Console.WriteLine);
            listener.Start();
            Console.WriteLine("Listening on {0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
