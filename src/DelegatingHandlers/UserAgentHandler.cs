/*
 * Adds a User-Agent product token to each request sent through this handler, then passes the
 * request on. The name and version come from the running process's main module, or else from the
 * entry assembly, with characters not allowed in a token removed.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Ellera.FieldComponentLibrary.Abstractions.DelegatingHandlers;

/// <summary>
/// Datagateway delegating handler appends the current executing assembly version.
/// </summary>
public class UserAgentHandler : DelegatingHandler
{
    /// <inheritdoc/>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The process is asked first, so the entry assembly is used only when the process gives
        // neither a product name nor a process name.
        var userAgent = GetProductInfoFromProcess() ??
                        GetProductInfoFromAssembly();

        if (userAgent != null)
        {
            request.Headers.UserAgent.Add(userAgent);
        }

        return await base.SendAsync(request, cancellationToken);
    }

    private static ProductInfoHeaderValue? GetProductInfoFromProcess()
    {
        using var currentProcess = Process.GetCurrentProcess();
        // The main module's ProductName is preferred; the process name is used when the module or
        // its product name is missing.
        var productName = currentProcess?.MainModule?.FileVersionInfo.ProductName ??
                          currentProcess?.ProcessName;

        if (string.IsNullOrEmpty(productName))
        {
            return null;
        }

        var productVersion = currentProcess?.MainModule?.FileVersionInfo.FileVersion;
        return new ProductInfoHeaderValue(RemoveUnsupportedCharacters(productName), productVersion);
    }

    private static ProductInfoHeaderValue? GetProductInfoFromAssembly()
    {
        var assembly = Assembly.GetEntryAssembly();

        if (assembly == null)
        {
            return null;
        }

        var assemblyName = assembly.GetName();

        if (!string.IsNullOrEmpty(assemblyName.Name))
        {
            return new ProductInfoHeaderValue(RemoveUnsupportedCharacters(assemblyName.Name), assemblyName.Version?.ToString());
        }

        return null;
    }

    /// <summary>
    /// Example: "My App (x64)" becomes "MyAppx64", because spaces and parentheses are in the
    /// removed set.
    /// </summary>
    internal static string RemoveUnsupportedCharacters(string input)
    {
        // Removes any characters that are not permitted by https://tools.ietf.org/html/rfc7230 (obs-text not supported)
        // Original RFC https://tools.ietf.org/html/rfc2616#section-2.2 (obs-text not supported)
        return Regex.Replace(input, @"[\s\(\)<>@,;:\""\\\/\[\]?={}]", string.Empty);
    }
}
