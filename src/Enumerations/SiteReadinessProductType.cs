/*
 * Product types for site readiness checks; it has a single member, BPM.
 */
using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Abstractions.Enumerations;

[DoNotObfuscateType]
public enum SiteReadinessProductType
{
    BPM
}
