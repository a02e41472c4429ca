/*
 * Posts one serialized statistics buffer to the configured service URL through an HTTP service
 * object and reports whether the server accepted it. A missing or empty reply returns false. So
 * does a reply that fails to parse, or a parsed reply without the success code. Each of these
 * failures logs the payload as UTF-8 text so the data is not lost from the log. A call makes
 * exactly one post attempt.
 */
using System;
using System.Text;

using System.Net.NetworkInformation;
using Lorriro.Http;

namespace TorviVio.Internal
{
    internal class Sender
    {
        public Sender(StatBuffer item)
        {
            _workItem = item;
        }

        private StatBuffer _workItem;
        private readonly int Statis_Send_Retry_Times = 10;

        public bool PostToServer()
        {
            // The strategy name selects which service implementation the HTTP layer creates.
            // Invoke sends the raw buffer bytes as they are.
            IHttpService webService = Lorriro.Http.Configurator.GetManager().CreateWebService("WebServiceStrategy");
            byte[] retBuffer = webService.Invoke(Configurator.GetSingleton().ServiceUrl, _workItem.RawData);
            if (retBuffer == null || retBuffer.Length == 0)
            {
                Logger.LogTimedMessageEx("WARNNING: Statistics post data failed. {0}", webService.GetLastErrorMessage());
                Logger.LogMessage(Encoding.UTF8.GetString(_workItem.RawData));
                return false;
            }

            StatServerResponse resp = null;
            // Parse errors are caught and leave resp null. A malformed reply therefore takes the
            // same bad-response path as a reply with a failed status.
            try
            {
                resp = StatServerResponse.Parse(retBuffer);
            }
            catch (Exception e)
            {
                Logger.LogTimedMessage("WARNNING: StatServerResponse parsed failed. Error : " + e.Message);
                resp = null;
            }

            if (resp != null && resp.Succeed)
            {
                Logger.LogTimedMessage("INFO: Statistics post data succeed.");
                return true;
            }
            else
            {
                Logger.LogTimedMessage("WARNNING: Statistics post data with BAD response.");
                Logger.LogMessage(Encoding.UTF8.GetString(_workItem.RawData));
                return false;
            }
        }
    }
}
