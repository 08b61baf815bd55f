using System;
using System.Collections.Generic;

namespace Ellera.FieldComponentLibrary.Abstractions.Models;

/// <summary>
/// An entry read from the Windows Event log
/// </summary>
public class EventLogDto
{
    /// <summary>
    /// GUID of the associated activity. null indcates no activity
    /// </summary>
    public Guid? ActivityId { get; set; }

    /// <summary>
    /// Event identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Keywords
    /// </summary>
    public long? Keywords { get; set; }

    /// <summary>
    /// List of key words
    /// </summary>
    public List<string> KeywordsDisplayNames { get; set; }

    /// <summary>
    /// Message Level
    /// </summary>
    public byte? Level { get; set; }

    /// <summary>
    /// The message Level
    /// </summary>
    public string LevelDisplayName { get; set; }

    /// <summary>
    /// The name of the log this event came from
    /// </summary>
    public string LogName { get; set; }

    /// <summary>
    /// The name of the computer where the event occurred
    /// </summary>
    public string MachineName { get; set; }

    /// <summary>
    /// Event opcode
    /// </summary>
    public short? Opcode { get; set; }

    /// <summary>
    /// The opcode
    /// </summary>
    public string OpcodeDisplayName { get; set; }

    /// <summary>
    /// The id of the process that generated the event
    /// </summary>
    public int? ProcessId { get; set; }

    /// <summary>
    /// The Id of the event provider the event came from
    /// </summary>
    public string ProviderId { get; set; }

    /// <summary>
    /// The event provider name
    /// </summary>
    public string ProviderName { get; set; }

    /// <summary>
    /// Event qualifiers
    /// </summary>
    public int? Qualifiers { get; set; }

    /// <summary>
    /// The Id of the event, unique within the event log
    /// </summary>
    public long? RecordId { get; set; }

    /// <summary>
    /// Activity Id of the event's parent activity
    /// </summary>
    public Guid? RelatedActivityId { get; set; }

    /// <summary>
    /// Event task Id
    /// </summary>
    public int? Task { get; set; }

    /// <summary>
    /// Event task name
    /// </summary>
    public string TaskDisplayName { get; set; }

    /// <summary>
    /// The id of the thread that generated the event
    /// </summary>
    public int? ThreadId { get; set; }

    /// <summary>
    /// The event creation time
    /// </summary>
    public DateTime? TimeCreatedUtc { get; set; }

    /// <summary>
    /// The SID of the account that generated the event
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Event format version
    /// </summary>
    public byte? Version { get; set; }

    /// <summary>
    /// The event message
    /// </summary>
    public string Message { get; set; }
}
