// Stand-in for the SmartAssembly.Attributes package, which no reachable registry serves. The real
// attributes steer an obfuscator at build time; these are markers only and change nothing.
namespace SmartAssembly.Attributes;

/// <summary>
/// Marks a type whose name and members must keep their names.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Interface)]
public sealed class DoNotObfuscateTypeAttribute : Attribute
{
}

/// <summary>
/// Names what a type is to be renamed to.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ObfuscateToAttribute : Attribute
{
    public ObfuscateToAttribute(string newName)
    {
    }
}
