/*
 * Distinguishes pre-checks from post-checks in site readiness checking, numbered zero and one.
 */
using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Abstractions.Enumerations;

[DoNotObfuscateType]
public enum SiteReadinessCheckType
{
    PreCheck,
    PostCheck
}
