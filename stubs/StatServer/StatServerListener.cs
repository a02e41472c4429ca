// Stands in for the statistics server, which can't be had here: it takes the batches that
// TorviVio posts, checks their shape and answers as the library expects.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StatServer
{
    /// <summary>
    /// Listens on one prefix and hands each well-formed batch on, as one line of JSON.
    /// </summary>
    public class StatServerListener
    {
        private readonly HttpListener _listener;
        private readonly Action<string> _onBatch;
        private Thread _thread;

        /// <summary>
        /// Prepares a listener on the prefix, for example http://127.0.0.1:8765/stat/.
        /// </summary>
        public StatServerListener(string prefix, Action<string> onBatch)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _onBatch = onBatch;
        }

        /// <summary>
        /// Starts listening and answers requests on a thread of its own.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Stops listening and frees the prefix.
        /// </summary>
        public void Stop()
        {
            _listener.Close();
            _thread.Join();
        }

        private void Run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                string reply = Answer(context.Request);
                byte[] replyBytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = replyBytes.Length;
                context.Response.OutputStream.Write(replyBytes, 0, replyBytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST")
            {
                return Reply("1002", "Only POST is accepted");
            }
            string text;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            JObject batch;
            try
            {
                batch = JObject.Parse(text);
            }
            catch (JsonException e)
            {
                return Reply("1003", string.Format("The batch is not a JSON object: {0}", e.Message));
            }
            if (!(batch["head"] is JObject) || !(batch["body"] is JObject))
            {
                return Reply("1004", "The batch has no \"head\" or no \"body\" object");
            }
            _onBatch(batch.ToString(Formatting.None));
            return Reply("1001", "OK");
        }

        private static string Reply(string code, string message)
        {
            JObject reply = new JObject();
            reply["code"] = code;
            reply["msg"] = message;
            return reply.ToString(Formatting.None);
        }
    }
}
