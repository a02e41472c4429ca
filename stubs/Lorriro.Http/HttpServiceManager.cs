// Stand-in for the outside Lorriro.Http library, which no registry serves: only the members
// that TorviVio calls, written from those calls.
using System;

namespace Lorriro.Http
{
    /// <summary>
    /// Creates HTTP services by the name of their strategy.
    /// </summary>
    public class HttpServiceManager
    {
        /// <summary>
        /// Creates a service for the named strategy; "WebServiceStrategy" posts over HTTP.
        /// </summary>
        public IHttpService CreateWebService(string strategyName)
        {
            if (strategyName != "WebServiceStrategy")
            {
                throw new NotSupportedException(string.Format("Unknown strategy: {0}", strategyName));
            }
            return new WebServiceStrategy();
        }
    }
}
