using System;
using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Abstractions.Attributes;

/// <summary>
/// Defines the name of a command for the Datagateway.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[DoNotObfuscateType]
public class CommandNameAttribute : Attribute
{
    private readonly string _commandName;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandNameAttribute"/> class.
    /// </summary>
    /// <param name="commandName">The name of the command.</param>
    public CommandNameAttribute(string commandName)
    {
        // The name is stored as given; it is not checked for null or empty.
        _commandName = commandName;
    }

    /// <summary>
    /// Gets the name of the command.
    /// </summary>
    public string CommandName => _commandName;
}
