// Stand-in for the outside Lorriro.Http library, which no registry serves: only the members
// that TorviVio calls, written from those calls.
using System;
using System.IO;
using System.Net;

namespace Lorriro.Http
{
    /// <summary>
    /// Posts the data over HTTP with System.Net.
    /// </summary>
    public class WebServiceStrategy : IHttpService
    {
        private string _lastErrorMessage = "";

        /// <summary>
        /// Posts the data to the url and returns the reply's body, or null when the request fails.
        /// </summary>
        public byte[] Invoke(string url, byte[] data)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = data.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (MemoryStream body = new MemoryStream())
                {
                    responseStream.CopyTo(body);
                    _lastErrorMessage = "";
                    return body.ToArray();
                }
            }
            catch (Exception e)
            {
                _lastErrorMessage = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Says why the last request failed; empty after a request that succeeded.
        /// </summary>
        public string GetLastErrorMessage()
        {
            return _lastErrorMessage;
        }
    }
}
