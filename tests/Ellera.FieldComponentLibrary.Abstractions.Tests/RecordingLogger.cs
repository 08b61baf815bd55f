/*
 * A logger provider that hands itself out as the logger for every category, so all entries from
 * one test land in one list. For wraps it in a factory so code that needs a typed logger still
 * routes here. Only level and exception are kept.
 */
using Microsoft.Extensions.Logging;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

/// <summary>
/// Keeps the level and exception of every entry logged through it, from any thread.
/// </summary>
internal sealed class RecordingLogger : ILoggerProvider, ILogger
{
    private readonly List<(LogLevel Level, Exception? Exception)> _entries = [];

    public IReadOnlyList<(LogLevel Level, Exception? Exception)> Entries
    {
        get
        {
            lock (_entries)
            {
                // A copy is returned under the lock, so callers can enumerate it while other
                // threads keep logging.
                return _entries.ToList();
            }
        }
    }

    /// <summary>
    /// The factory has this as its only provider, so the typed logger forwards every call to Log
    /// below.
    /// </summary>
    public ILogger<T> For<T>() => new Logger<T>(new LoggerFactory([this]));

    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        lock (_entries)
        {
            _entries.Add((logLevel, exception));
        }
    }

    public void Dispose()
    {
    }
}
