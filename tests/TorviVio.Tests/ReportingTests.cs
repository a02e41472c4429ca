/*
 * Checks what reported events look like when they reach the server. Each test appends items,
 * closes the batch, then waits for the posted JSON and inspects its head and body. xUnit makes a
 * new instance for every test, so the constructor starts the service and Dispose stops it around
 * each one. The fixture keeps every batch taken during the run, so each lookup filters on the
 * account, and where needed the IMEI, that the test itself set.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TorviVio.Tests
{
    /// <summary>
    /// Each test reports as a user of its own and closes its batch by a change of user.
    /// </summary>
    [Collection("Service")]
    public class ReportingTests : IDisposable
    {
        private readonly ServiceFixture _fixture;
        private readonly IDeamonService _service;
        /// <summary>
        /// A fresh id for each test, so its batch can be told apart from batches of earlier tests
        /// that the fixture still holds.
        /// </summary>
        private readonly string _user = Guid.NewGuid().ToString("N");

        public ReportingTests(ServiceFixture fixture)
        {
            _fixture = fixture;
            Service.Start();
            _service = Service.GetRunningInstance();
            // Set before any item, so the batch's head carries this id as account, which SendBody
            // matches on.
            _service.ChangeUserInfo(_user);
        }

        public void Dispose()
        {
            Service.Stop();
        }

        private JObject SendBody()
        {
            // Another new user closes the open batch, which still carries _user as account, and
            // queues it. The wait then allows up to ten seconds for it to be posted.
            _service.ChangeUserInfo(Guid.NewGuid().ToString("N"));
            return (JObject)_fixture.WaitForBatch(b => (string)b["head"]["account"] == _user)["body"];
        }

        [Fact]
        public void ActionIsSentEscapedWithoutNullFields()
        {
            // Quotes, a backslash and a slash must survive JSON escaping and come back as the same
            // text.
            _service.AppendAction(7, "say \"hi\" \\ a/b", 3, 2);

            JObject item = (JObject)SendBody()["action"].Single();
            Assert.Equal(7, (int)item["event_id"]);
            Assert.Equal("say \"hi\" \\ a/b", (string)item["event_tag"]);
            Assert.Equal(3, (int)item["event_duration"]);
            Assert.Equal(2, (int)item["event_count"]);
            // The JObject indexer gives null only for a missing key; a key sent as JSON null would
            // give a non-null token. So this checks that the field is left out.
            Assert.Null(item["app_package"]);
        }

        [Fact]
        public void ActionExCarriesTheExtraTag()
        {
            _service.AppendActionEx(8, "play", 10, 1, "profile");

            JObject item = (JObject)SendBody()["action"].Single();
            Assert.Equal(8, (int)item["event_id"]);
            // The fifth argument of AppendActionEx comes back as app_package.
            Assert.Equal("profile", (string)item["app_package"]);
        }

        [Fact]
        public void InstallIsSentUnderInstall()
        {
            _service.AppendInstallAction("com.example.app", "App", "2.0", "store", "search");

            JObject item = (JObject)SendBody()["install"].Single();
            Assert.Equal("com.example.app", (string)item["app_package"]);
            Assert.Equal("App", (string)item["app_name"]);
            Assert.Equal("2.0", (string)item["app_version"]);
            Assert.Equal("store", (string)item["app_channel"]);
            Assert.Equal("search", (string)item["app_source"]);
        }

        [Fact]
        public void DownloadAndInstallAreSentUnderTheirOwnKeys()
        {
            _service.AppendInstallAction("com.example.installed", "Installed", "1.0", "store", "search");
            _service.AppendDownloadAction("com.example.downloaded", "Downloaded", "1.0", "store", "search");

            JObject body = SendBody();
            // With both kinds in one batch, each lands in its own array with one item.
            Assert.Equal("com.example.installed", (string)body["install"].Single()["app_package"]);
            Assert.Equal("com.example.downloaded", (string)body["download"].Single()["app_package"]);
        }

        [Fact]
        public void UserChangeClosesABatchThatHasItems()
        {
            string nextUser = Guid.NewGuid().ToString("N");
            _service.AppendAction(1, "first", 0, 1);
            // Trace: this change closes the batch holding first under _user, and the repeated
            // nextUser then finds an empty batch. The change below closes the batch holding second
            // under nextUser, so each batch holds one action.
            _service.ChangeUserInfo(nextUser);
            _service.ChangeUserInfo(nextUser);
            _service.AppendAction(2, "second", 0, 1);
            _service.ChangeUserInfo(Guid.NewGuid().ToString("N"));
            // The batch is empty now, so this change queues nothing.
            _service.ChangeUserInfo(Guid.NewGuid().ToString("N"));

            JObject first = _fixture.WaitForBatch(b => (string)b["head"]["account"] == _user);
            JObject second = _fixture.WaitForBatch(b => (string)b["head"]["account"] == nextUser);
            Assert.Equal("first", (string)first["body"]["action"].Single()["event_tag"]);
            Assert.Equal("second", (string)second["body"]["action"].Single()["event_tag"]);
        }

        [Fact]
        public void NewImeiClosesABatchAndTheNextCarriesThePhone()
        {
            _service.ChangePhoneInfo("imei-1", "Vendor1", "Model1", "4.4", "rom1");
            _service.AppendAction(1, "phone1", 0, 1);
            // The same IMEI changes nothing.
            _service.ChangePhoneInfo("imei-1", "Vendor2", "Model2", "5.0", "rom2");
            _service.ChangePhoneInfo("imei-2", "Vendor3", "Model3", "6.0", "rom3");
            _service.AppendAction(2, "phone2", 0, 1);
            _service.ChangeUserInfo(Guid.NewGuid().ToString("N"));

            // The account is the same for both batches, so the IMEI tells them apart.
            JObject first = _fixture.WaitForBatch(b => (string)b["head"]["account"] == _user && (string)b["head"]["imei"] == "imei-1");
            JObject second = _fixture.WaitForBatch(b => (string)b["head"]["account"] == _user && (string)b["head"]["imei"] == "imei-2");
            // Vendor1 rather than Vendor2 shows that the call with the same IMEI left the head as
            // it was.
            Assert.Equal("Vendor1", (string)first["head"]["vendor"]);
            Assert.Equal("phone1", (string)first["body"]["action"].Single()["event_tag"]);
            JObject head = (JObject)second["head"];
            Assert.Equal("Vendor3", (string)head["vendor"]);
            Assert.Equal("Model3", (string)head["model"]);
            Assert.Equal("6.0", (string)head["os_version"]);
            Assert.Equal("rom3", (string)head["rom_version"]);
            Assert.Equal("phone2", (string)second["body"]["action"].Single()["event_tag"]);
        }
    }
}
