/*
 * Registers the signature verification service in a dependency injection container as one shared
 * ISignatureVerifier instance, and returns the same collection so calls can be chained.
 */
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Ellera.FieldComponentLibrary.Abstractions.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Ellera.FieldComponentLibrary.Abstractions.Extensions;

/// <summary>
/// Extensions methods for <see cref="IServiceCollection" />
/// </summary>
public static class IServiceCollectionExtensions
{
    public static IServiceCollection AddDigitalSignatureServices(this IServiceCollection services)
    {
        services.AddSingleton<ISignatureVerifier, SignatureVerifier>();
        return services;
    }
}
