// Stand-in for the outside Lorriro.Http library, which no registry serves: only the members
// that TorviVio calls, written from those calls.
namespace Lorriro.Http
{
    /// <summary>
    /// Entry point of the HTTP library.
    /// </summary>
    public static class Configurator
    {
        private static readonly HttpServiceManager s_manager = new HttpServiceManager();

        /// <summary>
        /// Returns the one manager of this process.
        /// </summary>
        public static HttpServiceManager GetManager()
        {
            return s_manager;
        }
    }
}
