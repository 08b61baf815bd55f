using System;

namespace Ellera.FieldComponentLibrary.Abstractions.ExecutionContext;

/// <summary>
/// Field device specific context
/// </summary>
public class FieldDeviceContext : IEquatable<FieldDeviceContext>
{
    /// <summary>
    /// Unique id of the bound field device
    /// </summary>
    public Guid? FieldDeviceId { get; set; }

    /// <summary>
    /// Unique id of the bound cloud connector
    /// </summary>
    public Guid? CloudConnectorId { get; set; }

    /// <summary>
    /// Unique id of the tenant that owns the field device
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// The overridden external encoding id for a device configuration that must use an external id that differs from the configuration.
    /// </summary>
    public int? ExternalEncodingId { get; set; }

    /// <summary>
    /// Two contexts are equal when all four ids match. Two null values count as equal, so two empty
    /// contexts are equal.
    /// </summary>
    public bool Equals(FieldDeviceContext other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return FieldDeviceId == other.FieldDeviceId && CloudConnectorId == other.CloudConnectorId && TenantId == other.TenantId && ExternalEncodingId == other.ExternalEncodingId;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        // The exact type check keeps a subclass instance from ever equalling a base instance.
        return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((FieldDeviceContext)obj);
    }

    /// <summary>
    /// Properties are mutable, so changing one after the context is added to a hash set or used as
    /// a dictionary key makes it impossible to find.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(FieldDeviceId, CloudConnectorId, TenantId, ExternalEncodingId);
    }
}
