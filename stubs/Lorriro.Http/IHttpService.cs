// Stand-in for the outside Lorriro.Http library, which no registry serves: only the members
// that TorviVio calls, written from those calls.
namespace Lorriro.Http
{
    /// <summary>
    /// Sends a request and returns the reply.
    /// </summary>
    public interface IHttpService
    {
        /// <summary>
        /// Posts the data to the url and returns the reply's body, or null when the request fails.
        /// </summary>
        byte[] Invoke(string url, byte[] data);

        /// <summary>
        /// Says why the last request failed.
        /// </summary>
        string GetLastErrorMessage();
    }
}
