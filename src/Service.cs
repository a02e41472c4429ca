/*
 * Public entry point that starts and stops the single static statistics producer and sets up
 * logging around it. GetRunningInstance returns null until Start has succeeded and again after
 * Stop. Stop releases the producer before it closes the log.
 */
using System;
using System.Linq;

using System.Net.NetworkInformation;

using TorviVio.Internal;

namespace TorviVio
{
    public static class Service
    {
        private static PersistentProducer s_PersistentProducer;

        #region 启动及关闭服务
        /// <summary>
        /// 启动统计服务。该方法要求初始化时使用。
        /// </summary>
        public static StartServiceResult Start()
        {
            // A second Start while the service is running returns AleadyStarted without touching
            // the logger or the producer.
            if (s_PersistentProducer != null)
            {
                return StartServiceResult.AleadyStarted;
            }
            try
            {
                Logger.LoggerInitialize();
                s_PersistentProducer = new PersistentProducer();
                s_PersistentProducer.Start();
                return StartServiceResult.StartSucceed;
            }
            catch (Exception)
            {
                // The producer is non-null here only if its own Start threw after construction. It
                // is joined and disposed, the logger is closed, and the field is cleared, so a
                // later Start begins afresh.
                if (s_PersistentProducer != null)
                {
                    s_PersistentProducer.Join();
                    s_PersistentProducer.Dispose();
                    s_PersistentProducer = null;
                }
                Logger.LoggerDispose();
                return StartServiceResult.UnknownException;
            }
        }

        public static IDeamonService GetRunningInstance()
        {
            return s_PersistentProducer;
        }

        /// <summary>
        /// 当应用程序退出时调用该方法关闭已启动的统计服务，以确保所有的统计消息能够被正常发送.
        /// </summary>
        public static void Stop()
        {
            // Stop does nothing when the service was not started. The log is closed last, so it
            // stays open while the producer is joined and disposed.
            if (s_PersistentProducer != null)
            {
                s_PersistentProducer.Join();
                s_PersistentProducer.Dispose();
                s_PersistentProducer = null;

                Logger.LoggerDispose();
            }
        }
        #endregion

    }
}
