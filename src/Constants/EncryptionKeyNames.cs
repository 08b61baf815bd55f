namespace Ellera.FieldComponentLibrary.Abstractions.Constants;

/// <summary>
/// Collection of well known key names
/// </summary>
public static class EncryptionKeyNames
{
    /// <summary>
    /// Encryption key used by cloud connectors to protect encrypted-at-rest event files in windows applications
    /// </summary>
    public static readonly string ResilientFileEncryptionKey = nameof(ResilientFileEncryptionKey);

    /// <summary>
    /// Encryption key used by the field component library for sqlite at rest encryption
    /// </summary>
    public static readonly string SqliteEncryptionKey = nameof(SqliteEncryptionKey);
}
