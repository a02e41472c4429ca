using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using StatServer;

namespace TorviVio.Tests
{
    /// <summary>
    /// Configures the library once for the test run and keeps the stand-in server that it posts to.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        private readonly List<JObject> _batches = new List<JObject>();
        private StatServerListener _server;

        public ServiceFixture()
        {
            CachePath = Path.Combine(Path.GetTempPath(), "TorviVio.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(CachePath);
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            ServiceUrl = string.Format("http://127.0.0.1:{0}/stat/", port);
            StartServer();
            FirstConfigResult = Configurator.Config("TorviVio.Tests", "1.2.3", CachePath, ServiceUrl);
        }

        public string CachePath { get; private set; }

        public string ServiceUrl { get; private set; }

        public bool FirstConfigResult { get; private set; }

        public string LogPath
        {
            get { return Path.Combine(CachePath, "Statis.log"); }
        }

        public void StartServer()
        {
            _server = new StatServerListener(ServiceUrl, line =>
            {
                lock (_batches)
                {
                    _batches.Add(JObject.Parse(line));
                }
            });
            _server.Start();
        }

        public void StopServer()
        {
            _server.Stop();
        }

        /// <summary>
        /// Waits up to ten seconds for a batch that matches, and returns null if none came.
        /// </summary>
        public JObject WaitForBatch(Func<JObject, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (_batches)
                {
                    JObject found = _batches.Find(b => match(b));
                    if (found != null)
                    {
                        return found;
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// Waits up to ten seconds until the number of saved batches is the one expected.
        /// </summary>
        public string[] WaitForSavedFiles(int count)
        {
            string[] files = Directory.GetFiles(CachePath, "statis_*.dat");
            for (int i = 0; i < 100 && files.Length != count; i++)
            {
                Thread.Sleep(100);
                files = Directory.GetFiles(CachePath, "statis_*.dat");
            }
            return files;
        }

        /// <summary>
        /// Counts the lines of Statis.log that hold the text; read it only while the service is stopped.
        /// </summary>
        public int CountInLog(string text)
        {
            if (!File.Exists(LogPath))
            {
                return 0;
            }
            return Array.FindAll(File.ReadAllLines(LogPath), line => line.Contains(text)).Length;
        }

        public void Dispose()
        {
            Service.Stop();
            _server.Stop();
            Directory.Delete(CachePath, true);
        }
    }
}
