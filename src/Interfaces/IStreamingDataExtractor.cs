/*
 * Asynchronously extracts and writes data, optionally into a supplied stream, and supports
 * cancellation.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IStreamingDataExtractor
{
    Task<int> ExtractAndWriteAsync(Stream? stream = null, CancellationToken cancellationToken = default);
}
