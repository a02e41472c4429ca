using Xunit;

namespace TorviVio.Tests
{
    /// <summary>
    /// Service is static and configured once, so the tests that use it run one after another.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
