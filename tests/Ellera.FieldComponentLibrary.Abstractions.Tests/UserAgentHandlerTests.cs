/*
 * Sends a request through UserAgentHandler into a recording inner handler, which captures the
 * request without any network call. It checks that the request carries one product token named
 * after the cleaned process name, and that the cleaner removes whitespace and separator
 * characters.
 */
using System.Diagnostics;
using Ellera.FieldComponentLibrary.Abstractions.DelegatingHandlers;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public class UserAgentHandlerTests
{
    private sealed class RecordingHandler : HttpMessageHandler
    {
        public HttpRequestMessage? Request { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            return Task.FromResult(new HttpResponseMessage());
        }
    }

    [Fact]
    public async Task Requests_carry_a_product_token_for_this_process()
    {
        var recorder = new RecordingHandler();
        using var client = new HttpClient(new UserAgentHandler { InnerHandler = recorder });

        await client.GetAsync("http://localhost/");

        var token = Assert.Single(recorder.Request!.Headers.UserAgent);
        // The expected name passes through the same cleaner, since the process name may contain
        // characters a product token cannot hold.
        Assert.Equal(UserAgentHandler.RemoveUnsupportedCharacters(Process.GetCurrentProcess().ProcessName), token.Product!.Name);
    }

    [Fact]
    public void RemoveUnsupportedCharacters_strips_whitespace_and_separators()
    {
        // Spaces, tabs and each bracket and separator character are dropped; letters, digits, '-',
        // '.' and '_' stay, giving "FieldDeviceAgent-1.0_beta".
        Assert.Equal("FieldDeviceAgent-1.0_beta", UserAgentHandler.RemoveUnsupportedCharacters("Field Device\t(Agent)<-1.0_beta>@,;:\"\\/[]?={}"));
    }
}
