using System.Collections.Concurrent;
using System.Text;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Services;

/// <summary>
/// Small daily file provider for logs that must survive process restarts.
/// Writes are queued on one background thread so network/UI code cannot block
/// behind disk I/O; a slow/locked log file drops newly queued lines instead.
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    // Keep bounded to avoid unbounded memory if the disk is unavailable.
    // When full, new lines are dropped rather than stalling callers.
    private const int MaxQueuedLines = 4096;

    private readonly string _directory;
    private readonly BlockingCollection<string> _queue = new(MaxQueuedLines);
    private readonly int _retainDays;
    private readonly long _maxBytesPerFile;
    private readonly string _tag;
    private readonly Thread _writer;
    private int _dropped;

    public FileLoggerProvider(string dataDirectory, string tag, int retainDays = 14, long maxBytesPerFile = 8 * 1024 * 1024)
    {
        _directory = Path.Combine(dataDirectory, "logs");
        _tag = tag;
        _retainDays = Math.Max(1, retainDays);
        _maxBytesPerFile = Math.Max(64 * 1024, maxBytesPerFile);

        TryCreateDirectory();
        PruneOldFiles();

        _writer = new Thread(WriteLoop)
        {
            IsBackground = true,
            Name = "CyriNix file log",
        };
        _writer.Start();
    }

    public Exception? LastWriteError { get; private set; }

    public string CurrentFilePath => ResolveFilePath(DateTimeOffset.Now);

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
        var joined = false;
        try
        {
            _queue.CompleteAdding();
            joined = _writer.Join(TimeSpan.FromSeconds(2));
        }
        catch
        {
            // Never let best-effort logging interfere with process shutdown.
        }
        // Only free the queue once the writer has actually drained and exited;
        // on timeout it may still be mid-write, so the queue is left alone.
        if (joined) _queue.Dispose();
    }

    private void Enqueue(string line)
    {
        if (_queue.IsAddingCompleted || _queue.TryAdd(line)) return;
        Interlocked.Increment(ref _dropped);
    }

    private void WriteLoop()
    {
        try
        {
            foreach (var line in _queue.GetConsumingEnumerable())
            {
                try
                {
                    var dropped = Interlocked.Exchange(ref _dropped, 0);
                    var text = dropped > 0
                        ? $"{line}{Environment.NewLine}{Format(DateTimeOffset.Now, LogLevel.Warning, "CyriNix.Logging", $"Dropped {dropped} log line(s): the log queue was full.", null)}"
                        : line;
                    Append(text);
                }
                catch (Exception ex)
                {
                    LastWriteError = ex;
                }
            }
        }
        catch (ObjectDisposedException)
        {
            // The provider was disposed while the loop was finishing.
        }
    }

    private void Append(string text)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var stream = new FileStream(
                    ResolveFilePath(DateTimeOffset.Now),
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite);
                using var writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.Write(text);
                writer.Write(Environment.NewLine);
                return;
            }
            catch (DirectoryNotFoundException) when (attempt < 10)
            {
                TryCreateDirectory();
                Thread.Sleep(10);
            }
            // Another reader may have the file open briefly. Retry locally
            // instead of letting the process crash or leaving the queue stuck.
            catch (IOException) when (attempt < 10)
            {
                Thread.Sleep(10);
            }
            catch (UnauthorizedAccessException) when (attempt < 10)
            {
                Thread.Sleep(10);
            }
        }
    }

    private string ResolveFilePath(DateTimeOffset now)
    {
        var basePath = Path.Combine(_directory, $"cyrinix-{now:yyyy-MM-dd}-{_tag}-{Environment.ProcessId}");
        var candidate = basePath + ".log";

        for (var i = 1; i < 1000; i++)
        {
            try
            {
                if (!File.Exists(candidate) || new FileInfo(candidate).Length < _maxBytesPerFile)
                    return candidate;
            }
            catch
            {
                return candidate;
            }
            candidate = $"{basePath}-{i}.log";
        }
        return candidate;
    }

    private void TryCreateDirectory()
    {
        try { Directory.CreateDirectory(_directory); }
        catch
        {
            // A later write attempt will retry or fail silently.
        }
    }

    private void PruneOldFiles()
    {
        try
        {
            var cutoff = DateTime.UtcNow.AddDays(-_retainDays);
            foreach (var path in Directory.EnumerateFiles(_directory, "cyrinix-*.log"))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(path) < cutoff)
                        File.Delete(path);
                }
                catch
                {
                    // Best-effort retention; never block app startup.
                }
            }
        }
        catch
        {
            // Best-effort retention; never block app startup.
        }
    }

    private string Format(DateTimeOffset now, LogLevel level, string category, string message, Exception? exception)
    {
        var sb = new StringBuilder()
            .Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz"))
            .Append(" [").Append(Level(level)).Append(']')
            .Append(' ').Append(_tag).Append('/').Append(Environment.ProcessId)
            .Append(' ').Append(category).Append(": ")
            .Append(message);
        if (exception is not null)
            sb.Append(Environment.NewLine).Append(exception);
        return sb.ToString();
    }

    private static string Level(LogLevel level) => level switch
    {
        LogLevel.Trace => "trc",
        LogLevel.Debug => "dbg",
        LogLevel.Information => "inf",
        LogLevel.Warning => "wrn",
        LogLevel.Error => "err",
        LogLevel.Critical => "crt",
        _ => "none",
    };

    private sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;
            try
            {
                provider.Enqueue(provider.Format(
                    DateTimeOffset.Now,
                    logLevel,
                    category,
                    formatter(state, exception),
                    exception));
            }
            catch
            {
                // Logging must never affect the user's operation.
            }
        }
    }
}
