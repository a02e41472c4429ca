/*
 * Checks the service's life cycle: Config takes effect once and records network details, Start
 * succeeds once and creates the log, a stopped instance refuses calls, and Start without Config
 * reports UnknownException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace TorviVio.Tests
{
    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture _fixture;

        public ServiceTests(ServiceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ConfigTakesEffectOnceAndRecordsTheFirstAdapter()
        {
            Assert.True(_fixture.FirstConfigResult);
            // A later Config returns false and, as the asserts below show, keeps the first URL.
            Assert.False(Configurator.Config("Other", "9.9", Path.GetTempPath(), "http://127.0.0.1:1/"));

            Configurator config = Configurator.GetSingleton();
            NetadapterInfo adapter = NetadapterInfo.GetValidNetworkInfos()[0];
            Assert.Equal(_fixture.ServiceUrl, config.ServiceUrl);
            // The recorded MAC and IP are those of the first valid adapter.
            Assert.Equal(adapter.MacAddress, config.PCMACAddr);
            // There is no internet here, so the public IP falls back to the adapter's.
            Assert.Equal(adapter.IPAddress, config.PCIPAddress);
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(config.PCIPAddress).AddressFamily);
            Assert.False(string.IsNullOrEmpty(config.PCOSVersion));
        }

        [Fact]
        public void StartSucceedsOnceAndOpensTheLog()
        {
            try
            {
                Assert.Equal(StartServiceResult.StartSucceed, Service.Start());
                // A second Start while running reports AleadyStarted instead of starting again.
                Assert.Equal(StartServiceResult.AleadyStarted, Service.Start());
                Assert.True(File.Exists(_fixture.LogPath));
            }
            finally
            {
                // Stopped in finally so the next test in the collection finds the service stopped.
                Service.Stop();
            }
        }

        [Fact]
        public void RunningInstanceIsGoneAfterStopAndRefusesCalls()
        {
            Service.Start();
            IDeamonService instance = Service.GetRunningInstance();
            Assert.NotNull(instance);
            Service.Stop();

            Assert.Null(Service.GetRunningInstance());
            // The reference kept from before Stop stays callable but throws on use.
            Assert.Throws<InvalidOperationException>(() => instance.AppendAction(1, "late", 0, 1));
            Assert.Throws<InvalidOperationException>(() => instance.ChangeUserInfo("late"));
        }

        [Fact]
        public void StartBeforeConfigIsUnknownException()
        {
            // A fresh AppDomain has its own statics, where Config has not run.
            AppDomain domain = AppDomain.CreateDomain("NoConfig", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(StartInThisDomain);
                // The result comes back through the domain's data slot, since DoCallBack's
                // delegate returns nothing.
                Assert.Equal(StartServiceResult.UnknownException, domain.GetData("result"));
            }
            finally
            {
                // Unloading drops the unconfigured domain and its statics.
                AppDomain.Unload(domain);
            }
        }

        private static void StartInThisDomain()
        {
            AppDomain.CurrentDomain.SetData("result", Service.Start());
        }
    }
}
