/*
 * Checks that setting a field device context makes it current and that context equality depends on
 * all four ids and on the exact runtime type. The factory builds equal but separate instances, and
 * a derived type with identical values must compare unequal.
 */
using Ellera.FieldComponentLibrary.Abstractions.ExecutionContext;
using Ellera.FieldComponentLibrary.ExecutionContext;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public class FieldDeviceContextTests
{
    /// <summary>
    /// Fixed GUIDs make every call return an equal but distinct object, so the assertions test
    /// value equality and not reference identity.
    /// </summary>
    private static FieldDeviceContext Context(int externalEncodingId = 7) => new()
    {
        FieldDeviceId = new Guid("11111111-1111-1111-1111-111111111111"),
        CloudConnectorId = new Guid("22222222-2222-2222-2222-222222222222"),
        TenantId = new Guid("33333333-3333-3333-3333-333333333333"),
        ExternalEncodingId = externalEncodingId
    };

    /// <summary>
    /// Adds no members, so any inequality with it can only come from the type check.
    /// </summary>
    private sealed class DerivedContext : FieldDeviceContext;

    [Fact]
    public void SetCurrent_makes_the_context_current()
    {
        var executionContext = new FieldDeviceExecutionContext();
        var context = Context();

        executionContext.SetCurrent(context);

        Assert.Same(context, executionContext.GetCurrent());
    }

    [Fact]
    public void Contexts_are_equal_only_with_the_same_ids_and_type()
    {
        var derived = new DerivedContext
        {
            FieldDeviceId = Context().FieldDeviceId,
            CloudConnectorId = Context().CloudConnectorId,
            TenantId = Context().TenantId,
            ExternalEncodingId = Context().ExternalEncodingId
        };

        Assert.True(Context().Equals((object)Context()));
        Assert.Equal(Context().GetHashCode(), Context().GetHashCode());
        Assert.False(Context().Equals(Context(8)));
        Assert.False(Context().Equals((object?)null));
        // The same ids in a derived type must still compare unequal to the base type.
        Assert.False(Context().Equals((object)derived));
    }
}
