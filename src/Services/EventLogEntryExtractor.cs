/*
 * Reads error, warning and informational entries from the Windows Application and System event
 * logs inside a time window and returns them either as raw event XML or as EventLogDto objects.
 * Both public methods build one query per log with GenerateSearchQuery and then drain it into a
 * shared list through a reader loop. Each loop can keep only entries whose provider name starts
 * with a given prefix. Failures are logged instead of thrown, so callers always get a list, which
 * may hold only part of the matches. Reading a single record's optional display properties goes
 * through helpers that return null on failure.
 */
using System.Diagnostics.Eventing.Reader;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Ellera.FieldComponentLibrary.Abstractions.Models;
using Microsoft.Extensions.Logging;
using Light.GuardClauses;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

[SmartAssembly.Attributes.ObfuscateTo("EventLogEntryExtractor")]
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class EventLogEntryExtractor : IEventLogEntryExtractor
{
    /// <summary>
    /// Used for one Error entry when a whole extraction fails and for Debug entries when a single
    /// record or property cannot be read.
    /// </summary>
    private readonly ILogger<EventLogEntryExtractor> _logger;
    
    public EventLogEntryExtractor(ILogger<EventLogEntryExtractor> logger)
    {
        _logger = logger.MustNotBeNull();
    }

    public List<string> ExtractEventLogsXml(DateTime startDate, DateTime endDate, string eventSourceFilterPrefix)
    {
        var tempList = new List<string>();

        try
        {
            // Application is read before System, so Application entries come first in the result.
            // Because each query runs newest-first, the combined list is ordered within each log
            // but not by time across both.
            var applicationQuery = GenerateSearchQuery("Application", startDate, endDate);
            ExtractEventsXml(applicationQuery, tempList, eventSourceFilterPrefix);

            var systemQuery = GenerateSearchQuery("System", startDate, endDate);
            ExtractEventsXml(systemQuery, tempList, eventSourceFilterPrefix);
        }
        catch (Exception exception)
        {
            // Entries added before the failure stay in the list. For example, if the System query
            // throws, the Application entries already collected are still returned and the caller
            // sees no exception.
            _logger.LogError(exception, "Failed to read errors from the event logs");
        }

        return tempList;
    }
    
    /// <summary>
    /// Same flow as ExtractEventLogsXml, but each record is mapped to an EventLogDto instead of
    /// serialized to XML.
    /// </summary>
    public List<EventLogDto> ExtractEventLogs(DateTime startDate, DateTime endDate, string eventSourceFilterPrefix)
    {
        var eventList = new List<EventLogDto>();

        try
        {
            var applicationQuery = GenerateSearchQuery("Application", startDate, endDate);
            ExtractEvents(applicationQuery, eventList, eventSourceFilterPrefix);

            var systemQuery = GenerateSearchQuery("System", startDate, endDate);
            ExtractEvents(systemQuery, eventList, eventSourceFilterPrefix);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to read errors from the event logs");
        }

        return eventList;
    }
    
    /// <summary>
    /// Has no per-record catch, so an exception on any record ends the read of this log and
    /// propagates to ExtractEventLogsXml's handler.
    /// </summary>
    private static void ExtractEventsXml(EventLogQuery query, ICollection<string> eventList, string eventSourceFilterPrefix)
    {
        // The reader is disposed when the method returns, which closes the query.
        using var reader = new EventLogReader(query);

        EventRecord? eventInstance;
        do
        {
            // ReadEvent returns null once the query has no more results. Each non-null record is
            // disposed at the end of its iteration.
            using (eventInstance = reader.ReadEvent())
            {
                if (eventInstance == null)
                {
                    // Inside a do-while, continue jumps to the loop condition, which sees the null
                    // record and ends the loop, so null acts as the end marker.
                    continue;
                }

                // An empty or whitespace prefix turns filtering off. Otherwise the case-sensitive
                // prefix test keeps, for example, provider "AppHost" for prefix "App" but drops
                // "MyApp".
                if (string.IsNullOrWhiteSpace(eventSourceFilterPrefix) ||
                    eventInstance.ProviderName.StartsWith(eventSourceFilterPrefix))
                {
                    eventList.Add(eventInstance.ToXml());
                }
            }
        } while (eventInstance != null);
    }
    
    private void ExtractEvents(EventLogQuery query, ICollection<EventLogDto> eventList, string eventSourceFilterPrefix)
    {
        using var reader = new EventLogReader(query);

        EventRecord? eventInstance;
        do
        {
            using (eventInstance = reader.ReadEvent())
            {
                if (eventInstance == null)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(eventSourceFilterPrefix) ||
                    eventInstance.ProviderName.StartsWith(eventSourceFilterPrefix))
                {
                    // A record that throws while being mapped is skipped and logged at Debug
                    // level, and reading carries on with the next record.
                    try
                    {
                        // Times are stored in UTC and are null when the record has none. UserId
                        // holds the SID string. The display names and message come from publisher
                        // metadata and are read through the Safe helpers, so missing metadata
                        // yields nulls rather than losing the record.
                        eventList.Add(new EventLogDto
                        {
                            ActivityId = eventInstance.ActivityId,
                            Id = eventInstance.Id,
                            Keywords = eventInstance.Keywords,
                            KeywordsDisplayNames = SafeGetKeywordDisplayNames(eventInstance),
                            Level = eventInstance.Level,
                            LevelDisplayName = SafeGetLevelDisplayName(eventInstance),
                            LogName = eventInstance.LogName,
                            MachineName = eventInstance.MachineName,
                            Opcode = eventInstance.Opcode,
                            OpcodeDisplayName = SafeGetOpcodeDisplayName(eventInstance),
                            ProcessId = eventInstance.ProcessId,
                            ProviderId = eventInstance.ProviderId?.ToString(),
                            ProviderName = eventInstance.ProviderName,
                            Qualifiers = eventInstance.Qualifiers,
                            RecordId = eventInstance.RecordId,
                            RelatedActivityId = eventInstance.RelatedActivityId,
                            Task = eventInstance.Task,
                            TaskDisplayName = SafeGetTaskDisplayName(eventInstance),
                            ThreadId = eventInstance.ThreadId,
                            TimeCreatedUtc = eventInstance.TimeCreated?.ToUniversalTime(),
                            UserId = eventInstance.UserId?.Value,
                            Version = eventInstance.Version,
                            Message = SafeFormatDescription(eventInstance)
                        });
                    }
                    catch (Exception exception)
                    {
                        _logger.LogDebug(exception, "Unable to create event log record.");
                    }
                }
            }
        } while (eventInstance != null);
    }

    /// <summary>
    /// Copies the keyword names into a list. It returns null when the record has none or when
    /// reading them throws.
    /// </summary>
    private List<string>? SafeGetKeywordDisplayNames(EventRecord eventInstance)
    {
        try
        {
            return eventInstance.KeywordsDisplayNames?.ToList();
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to get keyword display names.");
        }

        return null;
    }

    /// <summary>
    /// Renders the record's message text. It returns null when the description cannot be formatted.
    /// </summary>
    private string? SafeFormatDescription(EventRecord eventInstance)
    {
        try
        {
            return eventInstance.FormatDescription();
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to format event description.");
        }

        return null;
    }

    /// <summary>
    /// This and the next two helpers follow the same pattern: return the display name, or log at
    /// Debug level and return null if reading it throws.
    /// </summary>
    private string? SafeGetTaskDisplayName(EventRecord eventInstance)
    {
        try
        {
            return eventInstance.TaskDisplayName;
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to get task display name.");
        }

        return null;
    }

    private string? SafeGetOpcodeDisplayName(EventRecord eventInstance)
    {
        try
        {
            return eventInstance.OpcodeDisplayName;
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to get opcode display name.");
        }

        return null;
    }

    private string? SafeGetLevelDisplayName(EventRecord eventInstance)
    {
        try
        {
            return eventInstance.LevelDisplayName;
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to get level display name.");
        }

        return null;
    }
    
    /// <summary>
    /// Builds an XPath filter that keeps levels below 5, which excludes Verbose, over a window that
    /// includes startDate and excludes endDate. Both bounds are converted to UTC in round-trip
    /// format. For example, 08:00 to 09:00 local time on a UTC+2 machine becomes 06:00Z to 07:00Z.
    /// The query runs newest-first and tolerates query errors, so a failed query yields what it can
    /// instead of aborting.
    /// </summary>
    private EventLogQuery GenerateSearchQuery(string logSource, DateTime startDate, DateTime endDate)
    {
        // NOTE WELL: Windows use UTC times internally so you need to use UTC time to do comparisons in queries.
        
        var query = $"*[System/Level<5 and " +
                    $"  System/TimeCreated/@SystemTime >= '{startDate.ToUniversalTime():o}' and " +
                    $"  System/TimeCreated/@SystemTime < '{endDate.ToUniversalTime():o}']";

        // https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.eventing.reader.eventlogquery.-ctor?view=net-7.0#system-diagnostics-eventing-reader-eventlogquery-ctor(system-string-system-diagnostics-eventing-reader-pathtype-system-string)
        return new EventLogQuery(logSource, PathType.LogName, query)
        {
            ReverseDirection = true, 
            TolerateQueryErrors = true
        };
    }
}
