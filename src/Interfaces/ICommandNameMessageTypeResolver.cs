/*
 * Maps a command name to a message type in Try style, returning false when there is no match.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface ICommandNameMessageTypeResolver
{
    bool TryGetMessageTypeByCommandName(string commandName, out string messageType);
}
