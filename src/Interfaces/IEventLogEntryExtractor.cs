/*
 * Reads event log entries between two dates whose source matches the given prefix, either as
 * EventLogDto models or as XML strings.
 */
using Ellera.FieldComponentLibrary.Abstractions.Models;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IEventLogEntryExtractor
{
    List<EventLogDto> ExtractEventLogs(DateTime startDate, DateTime endDate, string eventSourceFilterPrefix);

    List<string> ExtractEventLogsXml(DateTime startDate, DateTime endDate, string eventSourceFilterPrefix);
}
