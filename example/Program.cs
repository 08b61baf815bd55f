/*
 * Takes a file path and a text from the command line and returns the error exit code unless there
 * are exactly two. It builds a host with the digital signature services and a heartbeat service,
 * then checks the file's signature through the resolved verifier. It encrypts and decrypts the
 * text with the cryptor's built-in key. Only then does it start the host for five seconds, so
 * heartbeats are logged in that window alone, and stops it.
 */
using System.IO.Abstractions;
using Ellera.FieldComponentLibrary.Abstractions.BackgroundServices;
using Ellera.FieldComponentLibrary.Abstractions.Constants;
using Ellera.FieldComponentLibrary.Abstractions.Extensions;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Ellera.FieldComponentLibrary.Abstractions.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

if (args.Length != 2)
{
    Console.WriteLine("Usage: dotnet run --project example -- <file> <text>");
    return ExitCodes.Error;
}

var builder = Host.CreateApplicationBuilder();
builder.Services.AddDigitalSignatureServices();
builder.Services.AddHostedService<Heartbeat>();
// The host is built here but not started, so resolving the verifier does not yet run the
// heartbeat.
using var host = builder.Build();

var verifier = host.Services.GetRequiredService<ISignatureVerifier>();
Console.WriteLine($"Signature of {args[0]} is valid: {verifier.IsSignatureValid(new FileSystem().FileInfo.New(args[0]))}");

var cryptor = new AesCryptor();
var cipherText = cryptor.Encrypt(args[1]);
Console.WriteLine($"Cipher text: {cipherText}");
Console.WriteLine($"Decrypted: {cryptor.Decrypt(cipherText)}");

await host.StartAsync();
await Task.Delay(TimeSpan.FromSeconds(5));
await host.StopAsync();
return ExitCodes.Success;

/// <summary>
/// Logs a heartbeat on every tick.
/// </summary>
internal sealed class Heartbeat(ILogger<Heartbeat> logger)
    : TimedBackgroundService<Heartbeat>(CommonSettings.HeartbeatInterval, TimeSpan.Zero, logger, TimeProvider.System)
{
    /// <summary>
    /// Each tick does one log write and completes synchronously, so a tick never overlaps the next.
    /// </summary>
    protected override Task ExecuteAsync(Guid correlationId, CancellationToken stoppingToken)
    {
        Logger.LogInformation("Heartbeat {correlationId}", correlationId);
        return Task.CompletedTask;
    }
}
