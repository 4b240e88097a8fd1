using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Threading;
using log4net;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
#if NETFX_CORE
using Windows.Storage;
#endif

namespace velneNex.Umbrella.Logging
{
    public sealed class FileLogger : ILogger, IDisposable
    {
        private class Configuration
        {
            const string _configFile = "FileLogger.config";

            public bool IsEnabled { get; set; }
            

            public void Save()
            {
                using (FileStream stream = File.Open(_configFile, FileMode.Create, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(1); // Version is not a documentation tool! (Will allow new flags to be added after a config file has been created)
                        writer.Write(IsEnabled);
                    }
                }
            }

#pragma warning disable 114
            public void Load()
#pragma warning restore 114
            {
                if (File.Exists(_configFile))
                {
                    using (FileStream stream = File.Open(_configFile, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            int version = reader.ReadInt32();
                            if (version == 1)
                            {
                                IsEnabled = reader.ReadBoolean();
                            }
                        }
                    }
                }
            }
        }

        private Configuration _configuration;
        private StreamWriter _stream;

        private ISchedulers _schedulers;

        private readonly System.Reactive.Subjects.Subject<LoggingEvent> _events = new System.Reactive.Subjects.Subject<LoggingEvent>();
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new System.Reactive.Disposables.CompositeDisposable();
        private readonly SerialDisposable _writeSubscription = new SerialDisposable();
        
        public FileLogger(ISchedulers schedulers)
        {
            _schedulers = schedulers;

            _configuration = new Configuration();
            _events.DisposeWith(_subscriptions);
            _writeSubscription.DisposeWith(_subscriptions);

            LogLevel = LogLevel.All;

            schedulers.ThreadPool.Schedule(() => Configure());
        }

        public bool IsEnabled
        {
            get
            {
                var value = _configuration.IsEnabled;
                if (value)
                {
                    LogLevel = LogLevel.Error;
                    LogManager.RefreshLogLevel();
                }
                return value;
            }
            set
            {
                _configuration.IsEnabled = value;
                _configuration.Save();
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        private void Configure()
        {
            _configuration.Load();
            IsEnabled = _configuration.IsEnabled;
        }

        void Stop()
        {
            _writeSubscription.Disposable = null;
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        void Start()
        {
            var fileName = "Logs/{0:yyyyMMdd-HHmmssfff}.log".InvariantCultureFormat(DateTime.UtcNow);

            Directory.CreateDirectory("Logs");

            _stream = new StreamWriter(File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.Read));
            _stream.AutoFlush = true;

            LogLevel = LogLevel.Error;

            _writeSubscription.Disposable = _events
                .ObserveOn(_schedulers.CreateEventLoop())
                .Subscribe(
                    m => WriteEvent(m),
                    e => { });
        }

        ~FileLogger()
        {
            Dispose(false);
        }

        private void WriteEvent(LoggingEvent loggingEvent)
        {
            var ex = loggingEvent.Exception.SelectOrDefault(e => e.ToString());
            _stream.WriteLine("[{0:u}][{1}][{2}]\n{3} {4}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, loggingEvent.Level.ToString().ToUpperInvariant(), loggingEvent.Message, ex);
        }

        void ILogger.Log(LoggingEvent loggingEvent)
        {
            _events.OnNext(loggingEvent);
        }
        
        public LogLevel LogLevel { get; set; }

        string ILogger.Name { get { return "FileLogger"; } }

        /// <summary>
        /// Stop logging and close files
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
            Stop();
            _subscriptions.Dispose();
        }
    }
}
