/*
 * Collects statistics records into a current StatEntity, cuts it into serialized StatBuffers and
 * passes them to one background thread that posts them to the server. Callers append under
 * lock(this). When an entity reaches 20 items, or the user or phone IMEI changes, it is swapped
 * out and its buffer is queued under lock(_cacheQueue). Start must run before any append, since
 * only the worker sets _runningFlag. Each second the worker sends one queued buffer; when the
 * queue is empty, it loads one leftover cache file from an earlier run instead. Failed sends are
 * written to a cache file and re-queued, and on Join the worker saves everything still unsent to
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace TorviVio.Internal
{
    /// <summary>
    /// 负责各种统计数据的持久化生产者类.
    /// </summary>
    internal class PersistentProducer : IDeamonService, IDisposable
    {
        /// <summary>
        /// Compared with the count returned by the body's append. When the count reaches this
        /// value, e.g. on the 20th item, the entity is rotated.
        /// </summary>
        static readonly int MaxItemsInStatEntity = 20;    // 单个统计结构最大条目数
        /// <summary>
        /// Set by Join so that the worker's one-second wait returns true and the loop ends.
        /// </summary>
        private AutoResetEvent _exitEvent;  // 通知退出线程
        /// <summary>
        /// Lets Start block until the worker has set _runningFlag.
        /// </summary>
        private AutoResetEvent _threadRunningEvent; // 标志线程是否已运行
        private Thread _thread;     // 工作线程
        /// <summary>
        /// Serialized buffers waiting for upload. Callers and the worker both use it, so every
        /// access takes lock(_cacheQueue).
        /// </summary>
        private Queue<StatBuffer> _cacheQueue;   // 内存缓存队列
        /// <summary>
        /// Entity still being filled. It is null before the first call and after shutdown, and is
        /// guarded by lock(this).
        /// </summary>
        private StatEntity _currentStatEntity; // 当前统计数据对象
        /// <summary>
        /// Written only by the worker thread: true from the start of Run until the loop ends. It is
        /// volatile so appending threads see the change without taking a lock.
        /// </summary>
        private volatile bool _runningFlag; // 可否运行标志
        /// <summary>
        /// Cache-file paths found at construction. Only the worker thread reads or removes them,
        /// taking them from the end of the list.
        /// </summary>
        private List<String> _historyFiles;      // 磁盘历史缓存文件

        /// <summary>
        /// 添加一条统计
        /// </summary>
        /// <param name="eventId">事件Id</param>
        /// <param name="eventTag">事件标记</param>
        /// <param name="eventDuration">事件持续时间(单位秒)</param>
        /// <param name="eventCount">事件发生次数</param>
        public void AppendAction(int eventId, string eventTag, int eventDuration, int eventCount)
        {
            // Throws before Start and after the worker has stopped, because only the worker sets
            // this flag.
            if (!_runningFlag)
            {
                throw new InvalidOperationException("Will cause statistics data losed, because PersistentProducer has been shutdown!");
            }

            StatEntity statEntityOfFullItems = null;
            int itemsCount;
            StatAction action = new StatAction
            {
                EventId = eventId,
                EventTag = eventTag,
                EventDuration = eventDuration,
                EventCount = eventCount
            };
            lock (this)
            {
                if (_currentStatEntity == null)
                {
                    _currentStatEntity = new StatEntity(null);
                }
                // The entity is rotated inside the lock, so concurrent appends cannot both pass
                // the limit on the same entity. E.g. with 19 items the next append returns 20, the
                // full entity is detached, and a new one starts from the same header.
                itemsCount = _currentStatEntity.Body.AppendAction(action);
                if (itemsCount >= MaxItemsInStatEntity)
                {
                    statEntityOfFullItems = _currentStatEntity;
                    _currentStatEntity = new StatEntity(statEntityOfFullItems.Header);
                }
            }
            // A full entity is serialized outside lock(this), so other appenders are not held up
            // while it is turned into a buffer.
            lock (_cacheQueue)
            {
                if (statEntityOfFullItems != null)
                {
                    StatBuffer buf = statEntityOfFullItems.GenerateBuffer();
                    _cacheQueue.Enqueue(buf);
                }
            }
        }

        /// <summary>
        /// 添加一条统计
        /// </summary>
        /// <param name="eventId">事件Id</param>
        /// <param name="eventTag">事件标记</param>
        /// <param name="eventDuration">事件持续时间(单位秒)</param>
        /// <param name="eventCount">事件发生次数</param>
        public void AppendActionEx(int eventId, string eventTag, int eventDuration, int eventCount, string extraTag)
        {
            if (!_runningFlag)
            {
                throw new InvalidOperationException("Will cause statistics data losed, because PersistentProducer has been shutdown!");
            }

            StatEntity statEntityOfFullItems = null;
            int itemsCount;
            // Same rotation as AppendAction; the only addition is the extra tag carried on the
            // action.
            StatAction action = new StatAction
            {
                EventId = eventId,
                EventTag = eventTag,
                EventDuration = eventDuration,
                EventCount = eventCount,
                ExtraTag = extraTag
            };

            lock (this)
            {
                if (_currentStatEntity == null)
                {
                    _currentStatEntity = new StatEntity(null);
                }
                itemsCount = _currentStatEntity.Body.AppendAction(action);
                if (itemsCount >= MaxItemsInStatEntity)
                {
                    statEntityOfFullItems = _currentStatEntity;
                    _currentStatEntity = new StatEntity(statEntityOfFullItems.Header);
                }
            }
            lock (_cacheQueue)
            {
                if (statEntityOfFullItems != null)
                {
                    StatBuffer buf = statEntityOfFullItems.GenerateBuffer();
                    _cacheQueue.Enqueue(buf);
                }
            }
        }

        /// <summary>
        /// 添加一条统计
        /// </summary>
        /// <param name="package">软件的Package</param>
        /// <param name="name">软件的名称</param>
        /// <param name="version">软件的版本</param>
        /// <param name="channel">渠道</param>
        /// <param name="source">source</param>
        public void AppendInstallAction(string package, string name, string version, string channel, string source)
        {
            if (!_runningFlag)
            {
                throw new InvalidOperationException("Will cause statistics data losed, because PersistentProducer has been shutdown!");
            }

            StatEntity statEntityOfFullItems = null;
            int itemsCount;
            StatInstallAction action = new StatInstallAction
            {
                AppPackage = package,
                AppName = name,
                AppVersion = version,
                AppChannel = channel,
                AppSource = source
            };
            lock (this)
            {
                if (_currentStatEntity == null)
                {
                    _currentStatEntity = new StatEntity(null);
                }
                // Install records go through the body's own append method, and the count it
                // returns is checked against the same limit as plain actions.
                itemsCount = _currentStatEntity.Body.AppendInstallAction(action);
                if (itemsCount >= MaxItemsInStatEntity)
                {
                    statEntityOfFullItems = _currentStatEntity;
                    _currentStatEntity = new StatEntity(statEntityOfFullItems.Header);
                }
            }
            lock (_cacheQueue)
            {
                if (statEntityOfFullItems != null)
                {
                    StatBuffer buf = statEntityOfFullItems.GenerateBuffer();
                    _cacheQueue.Enqueue(buf);
                }
            }
        }

        /// <summary>
        /// 添加一条统计
        /// </summary>
        /// <param name="package">软件的Package</param>
        /// <param name="name">软件的名称</param>
        /// <param name="version">软件的版本</param>
        /// <param name="channel">渠道</param>
        /// <param name="source">source</param>
        public void AppendDownloadAction(string package, string name, string version, string channel, string source)
        {
            if (!_runningFlag)
            {
                throw new InvalidOperationException("Will cause statistics data losed, because PersistentProducer has been shutdown!");
            }

            StatEntity statEntityOfFullItems = null;
            int itemsCount;
            // Downloads reuse the StatInstallAction type. Only the body method called below tells
            // them apart from installs.
            StatInstallAction action = new StatInstallAction
            {
                AppPackage = package,
                AppName = name,
                AppVersion = version,
                AppChannel = channel,
                AppSource = source
            };
            lock (this)
            {
                if (_currentStatEntity == null)
                {
                    _currentStatEntity = new StatEntity(null);
                }
                itemsCount = _currentStatEntity.Body.AppendDownloadAction(action);
                if (itemsCount >= MaxItemsInStatEntity)
                {
                    statEntityOfFullItems = _currentStatEntity;
                    _currentStatEntity = new StatEntity(statEntityOfFullItems.Header);
                }
            }
            lock (_cacheQueue)
            {
                if (statEntityOfFullItems != null)
                {
                    StatBuffer buf = statEntityOfFullItems.GenerateBuffer();
                    _cacheQueue.Enqueue(buf);
                }
            }
        }

        /// <summary>
        /// 通知统计服务终端用户发生改变
        /// </summary>
        /// <param name="userAccountId">改变后的用户Id</param>
        public void ChangeUserInfo(string userAccountId)
        {
            if (!_runningFlag)
            {
                throw new InvalidOperationException("Will cause statistics data losed, because PersistentProducer has been shutdown!");
            }

            StatEntity statEntityOfFullItems = null;
            lock (this)
            {
                if (_currentStatEntity == null)
                {
                    // A first call stamps the user on a fresh entity and queues nothing.
                    _currentStatEntity = new StatEntity(null);
                    _currentStatEntity.Header.UserId = userAccountId;
                }
                else
                {
                    // A different user closes the current entity and starts a new one with the new
                    // user. Passing the same user again changes nothing.
                    if (_currentStatEntity.Header.UserId != userAccountId)
                    {
                        statEntityOfFullItems = _currentStatEntity;
                        _currentStatEntity = new StatEntity(statEntityOfFullItems.Header);
                        _currentStatEntity.Header.UserId = userAccountId;
                    }
                }
            }
            // The old entity is queued only if it held items, so switching users on an empty
            // entity just discards it.
            if ((statEntityOfFullItems != null) && (statEntityOfFullItems.Body.ItemsCount > 0))
            {
                lock (_cacheQueue)
                {
                    StatBuffer buf = statEntityOfFullItems.GenerateBuffer();
                    _cacheQueue.Enqueue(buf);
                }
            }
        }

        /// <summary>
        /// 通知统计服务终端手机信息发生改变
        /// </summary>
        /// <param name="imei">手机imei号</param>
        /// <param name="vendor">手机商</param>
        /// <param name="model">手机型号</param>
        /// <param name="osVersion">手机OS版本</param>
        /// <param name="romVersion">手机rom版本</param>
        public void ChangePhoneInfo(string imei, string vendor, string model, string osVersion, string romVersion)
        {
            if (!_runningFlag)
            {
                throw new InvalidOperationException("Will cause statistics data losed, because PersistentProducer has been shutdown!");
            }

            StatEntity statEntityOfFullItems = null;
            lock (this)
            {
                if (_currentStatEntity == null)
                {
                    _currentStatEntity = new StatEntity(null);
                    _currentStatEntity.Header.PhoneIMEI = imei;
                    _currentStatEntity.Header.PhoneVendor = vendor;
                    _currentStatEntity.Header.PhoneModel = model;
                    _currentStatEntity.Header.PhoneOsVersion = osVersion;
                    _currentStatEntity.Header.PhoneRomVersion = romVersion; 
                }
                else
                {
                    // Only an IMEI change rotates the entity. A call with the same IMEI but a
                    // different vendor, model or version changes nothing.
                    if (_currentStatEntity.Header.PhoneIMEI != imei)
                    {
                        statEntityOfFullItems = _currentStatEntity;
                        _currentStatEntity = new StatEntity(statEntityOfFullItems.Header);
                        _currentStatEntity.Header.PhoneIMEI = imei;
                        _currentStatEntity.Header.PhoneVendor = vendor;
                        _currentStatEntity.Header.PhoneModel = model;
                        _currentStatEntity.Header.PhoneOsVersion = osVersion;
                        _currentStatEntity.Header.PhoneRomVersion = romVersion;
                    }
                }
            }
            // As with user changes, an outgoing entity with no items is not queued.
            if ((statEntityOfFullItems != null) && (statEntityOfFullItems.Body.ItemsCount > 0))
            {
                lock (_cacheQueue)
                {
                    StatBuffer buf = statEntityOfFullItems.GenerateBuffer();
                    _cacheQueue.Enqueue(buf);
                }
            }
        }

        /// <summary>
        /// Starts stopped: _runningFlag stays false, so appends throw until Start runs the worker.
        /// The configurator is read here, so Config must already have succeeded.
        /// </summary>
        public PersistentProducer()
        {
            _exitEvent = new AutoResetEvent(false);
            _threadRunningEvent = new AutoResetEvent(false);
            _thread = null;
            _cacheQueue = new Queue<StatBuffer>();
            _runningFlag = false;
            _historyFiles = new List<string>();

            // 初始化，从磁盘加载历史文件名
            string[] hisFileNames = Configurator.GetSingleton().GetAllSavedStatisticsFileNames();
            // A null result (the listing failed) and an empty one both leave the history list
            // empty.
            if ((hisFileNames != null) && (hisFileNames.Length > 0))
            {
                foreach (string file in hisFileNames)
                {
                    _historyFiles.Add(file);
                }
            }
        }

        public void Dispose()
        {
            // Stops the worker first so it can save pending data, then releases the events it
            // waited on.
            Join();
            _exitEvent.Dispose();
            _threadRunningEvent.Dispose();
        }

        public void Join()
        {
            if (_thread != null)
            {
                // Wakes the worker's wait at once, and Join then blocks until DoBeforeExitThread
                // has finished saving. Clearing _thread lets a later Start create a new worker.
                _exitEvent.Set();
                _thread.Join();
                _thread = null;
            }
        }

        public void Start()
        {
            // A second Start while a worker exists does nothing.
            if (_thread == null)
            {
                _thread = new Thread(Run);
                // A background thread does not keep the process alive, so pending data is saved
                // only if Join or Dispose runs before exit.
                _thread.IsBackground = true;
                _thread.Start();
                // Blocks until Run has set _runningFlag, so an append made right after Start does
                // not throw.
                _threadRunningEvent.WaitOne();
            }
        }

        // 线程执行体
        private void Run()
        {
            _runningFlag = true;
            _threadRunningEvent.Set();

            bool willExitThread;    // 线程退出信号量
            StatBuffer subBuf; // 也是正常工作数据
            while (true)
            {
                // The one-second timeout paces the loop: each tick sends at most one buffer or
                // loads at most one cache file.
                willExitThread = _exitEvent.WaitOne(1000);
                if (willExitThread)// 收到结束线程信号，退出循环
                {
                    break;
                }

                // 从缓存队列取数据
                subBuf = null;
                lock (_cacheQueue)
                {
                    if (_cacheQueue.Count > 0)
                    {
                        subBuf = _cacheQueue.Dequeue();
                    }
                }

                // 实际干活之处！
                if (subBuf == null)
                {
                    DoIdle();
                }
                else
                {
                    // 发送并检验是否发送成功
                    Sender sender = new Sender(subBuf);
                    // A failed buffer is saved to disk only once, when it has no path yet, so it
                    // survives a crash. It then goes back to the tail of the queue and is retried
                    // after any buffers already queued.
                    if (!sender.PostToServer())
                    {
                        if (string.IsNullOrEmpty(subBuf.SavedFilePath))
                        {
                            // 统计失败该存磁盘了
                            string hashFileName = Configurator.GetSingleton().GetUniqueStatisticsFileName();
                            subBuf.SaveToFile(hashFileName);
                        }
                        lock (_cacheQueue)
                        {
                            _cacheQueue.Enqueue(subBuf);
                        }
                    }
                    else
                    {
                        // 统计成功了，删除文件（如果有的话）
                        if (!string.IsNullOrEmpty(subBuf.SavedFilePath))
                        {
                            // Deleting the file after a successful send keeps it from being loaded
                            // and sent again at the next construction.
                            File.Delete(subBuf.SavedFilePath);
                        }
                    }
                }
            }
            _runningFlag = false;

            DoBeforeExitThread();
        }

        // 做些打杂活，比如杂清
        private void DoIdle()
        {
            // 检查历史磁盘是否有还有未上报的文件
            string path = null;
            if (_historyFiles.Count > 0)
            {
                // Paths are taken from the end of the list, one per idle tick. E.g. three leftover
                // files take three idle seconds to be queued.
                path = _historyFiles[_historyFiles.Count - 1];
                _historyFiles.RemoveAt(_historyFiles.Count - 1);
            }

            if (path != null)
            {
                // A file that fails to load gives null and is skipped. Its path has already been
                // removed from the list, so it is not retried during this run.
                StatBuffer subBuf = StatBuffer.LoadFromFile(path);
                if (subBuf != null)
                {
                    lock (_cacheQueue)
                    {
                        _cacheQueue.Enqueue(subBuf);
                    }
                }
            }
        }

        // 结束线程前的处理函数
        private void DoBeforeExitThread()
        {
            _runningFlag = false;

            StatEntity lastStatEntity = null;   // 为了将最后收到的数据保存磁盘，否则会导致数据丢失
            lock (this)
            {
                // Only an entity that holds items is kept for saving. The field is cleared either
                // way.
                if (_currentStatEntity != null)
                {
                    if (_currentStatEntity.Body.ItemsCount > 0)
                    {
                        lastStatEntity = _currentStatEntity;
                    }
                    _currentStatEntity = null;
                }
            }

            // 清空缓存内存队列内容
            lock (_cacheQueue)
            {
                // Buffers that already have a cache file are only dropped from memory. Their file
                // stays on disk and is listed again at the next construction.
                while (_cacheQueue.Count > 0)
                {
                    StatBuffer buf = _cacheQueue.Dequeue();
                    if (string.IsNullOrEmpty(buf.SavedFilePath))
                    {
                        // 统计失败该存磁盘了
                        string hashFileName = Configurator.GetSingleton().GetUniqueStatisticsFileName();
                        buf.SaveToFile(hashFileName);
                    }
                }
            }
            // 处理最后的统计数据
            if (lastStatEntity != null)
            {
                // The partly filled entity is serialized and saved last, so items recorded since
                // the last rotation are kept on disk.
                StatBuffer buf = lastStatEntity.GenerateBuffer();
                if ((buf != null) && string.IsNullOrEmpty(buf.SavedFilePath))
                {
                    // 统计失败该存磁盘了
                    string hashFileName = Configurator.GetSingleton().GetUniqueStatisticsFileName();
                    buf.SaveToFile(hashFileName);
                }
            }
        }
    }
}
