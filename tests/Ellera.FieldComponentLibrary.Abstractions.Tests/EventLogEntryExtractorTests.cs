/*
 * Calls both event log extraction methods over the last day for one log name. It expects empty
 * results and one error entry per call, captured by a recording logger.
 */
using Ellera.FieldComponentLibrary.Abstractions.Services;
using Microsoft.Extensions.Logging;

// The event logs exist only on Windows; elsewhere this runs the stated error path.
#pragma warning disable CA1416

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public class EventLogEntryExtractorTests
{
    [Fact]
    public void Unreadable_event_logs_give_empty_lists_and_log_the_error()
    {
        var logger = new RecordingLogger();
        var extractor = new EventLogEntryExtractor(logger.For<EventLogEntryExtractor>());
        var end = DateTime.UtcNow;

        Assert.Empty(extractor.ExtractEventLogs(end.AddDays(-1), end, "Ellera"));
        Assert.Empty(extractor.ExtractEventLogsXml(end.AddDays(-1), end, "Ellera"));

        // Exactly two errors must appear: one from each extraction call.
        Assert.Equal(2, logger.Entries.Count(entry => entry.Level == LogLevel.Error));
    }
}
