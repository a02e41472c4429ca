/*
 * Checks the posting path end to end. A batch closed by size is posted and logged. Batches that
 * can't be posted, or are still open at Stop, are saved as statis_*.dat files in the cache folder,
 * then posted and deleted on a later run. A bad reply leaves its file in place. Each test starts
 * and stops the service itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using TorviVio.Internal;
using Xunit;

namespace TorviVio.Tests
{
    [Collection("Service")]
    public class SendingTests
    {
        private const string Succeed = "INFO: Statistics post data succeed.";
        private readonly ServiceFixture _fixture;

        public SendingTests(ServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Batches with only install or download items have no action key, hence the null check
        /// before Any.
        /// </summary>
        private Func<JObject, bool> HasTag(string tag)
        {
            return b => b["body"]["action"] != null && b["body"]["action"].Any(a => (string)a["event_tag"] == tag);
        }

        [Fact]
        public void TwentyItemsCloseABatchThatIsSentAndLogged()
        {
            // The log grows across tests in the shared folder, so the test compares with the count
            // from before.
            int succeededBefore = _fixture.CountInLog(Succeed);
            string tag = Guid.NewGuid().ToString("N");
            Service.Start();
            for (int i = 0; i < 20; i++)
            {
                Service.GetRunningInstance().AppendAction(i, tag, 0, 1);
            }

            JObject batch = _fixture.WaitForBatch(HasTag(tag));
            Service.Stop();
            // Exactly 20 shows the batch closed on the twentieth item with no change of user.
            Assert.Equal(20, batch["body"]["action"].Count());
            Assert.True(_fixture.CountInLog(Succeed) > succeededBefore);
        }

        [Fact]
        public void BatchThatFailsIsSavedAndDeletedOnceSent()
        {
            string tag = Guid.NewGuid().ToString("N");
            // With no server the post fails, so the closed batch must be saved to one file.
            _fixture.StopServer();
            try
            {
                Service.Start();
                Service.GetRunningInstance().AppendAction(1, tag, 0, 1);
                Service.GetRunningInstance().ChangeUserInfo(tag);
                Assert.Single(_fixture.WaitForSavedFiles(1));
            }
            finally
            {
                // Restarted in finally so later tests have a server even if the wait fails.
                _fixture.StartServer();
            }

            Assert.NotNull(_fixture.WaitForBatch(HasTag(tag)));
            Assert.Empty(_fixture.WaitForSavedFiles(0));
            Service.Stop();
        }

        [Fact]
        public void StopSavesQueuedAndUnfinishedBatchesForTheNextStart()
        {
            string queuedTag = Guid.NewGuid().ToString("N");
            string unfinishedTag = Guid.NewGuid().ToString("N");
            _fixture.StopServer();
            try
            {
                Service.Start();
                Service.GetRunningInstance().AppendAction(1, queuedTag, 0, 1);
                // This closes the first batch into the queue; the second action stays in an open
                // batch when Stop runs.
                Service.GetRunningInstance().ChangeUserInfo(queuedTag);
                Service.GetRunningInstance().AppendAction(2, unfinishedTag, 0, 1);
                Service.Stop();
            }
            finally
            {
                _fixture.StartServer();
            }
            Assert.Equal(2, _fixture.WaitForSavedFiles(2).Length);

            Service.Start();
            Assert.NotNull(_fixture.WaitForBatch(HasTag(queuedTag)));
            Assert.NotNull(_fixture.WaitForBatch(HasTag(unfinishedTag)));
            Assert.Empty(_fixture.WaitForSavedFiles(0));
            Service.Stop();
        }

        [Fact]
        public void ReplyOtherThanOkIsAFailure()
        {
            // The server answers code 1001 with msg OK; the same code with a lowercase msg must
            // not count as success.
            Assert.False(StatServerResponse.Parse(Encoding.UTF8.GetBytes("{\"code\":\"1001\",\"msg\":\"ok\"}")).Succeed);

            // The stand-in answers another code to a batch that is not JSON.
            string badFile = Path.Combine(_fixture.CachePath, "statis_bad.dat");
            File.WriteAllText(badFile, "this is not a statistics batch");
            int badBefore = _fixture.CountInLog("with BAD response");
            Service.Start();
            Thread.Sleep(3000);
            Service.Stop();

            Assert.True(_fixture.CountInLog("with BAD response") > badBefore);
            // A bad reply keeps the file, so it is deleted here to keep later file counts right.
            Assert.True(File.Exists(badFile));
            File.Delete(badFile);
        }
    }
}
