/*
 * Drives a small subclass of TimedBackgroundService with a 20 ms interval and no delay argument.
 * The subclass records each tick's correlation id and token, then runs the work the test supplies.
 * The tests start and stop it, then poll the record to check several things. Ticks repeat with
 * fresh ids and stop with StopAsync. A tick that is still running blocks the next and is cancelled
 * on stop. A thrown exception is logged without ending the timer. Setting the interval alone does
 * not start it, and a zero interval is rejected.
 */
using System.Collections.Concurrent;
using Ellera.FieldComponentLibrary.Abstractions.BackgroundServices;
using Microsoft.Extensions.Logging;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public class TimedBackgroundServiceTests
{
    private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(20);
    private readonly RecordingLogger _logger = new();

    private sealed class TestService(TimeSpan interval, ILogger<TestService> logger, Func<CancellationToken, Task> work)
        : TimedBackgroundService<TestService>(interval, TimeSpan.Zero, logger, TimeProvider.System)
    {
        /// <summary>
        /// A concurrent queue is used because ticks enqueue while the test thread reads the count.
        /// </summary>
        public ConcurrentQueue<(Guid CorrelationId, CancellationToken Token)> Runs { get; } = new();

        protected override Task ExecuteAsync(Guid correlationId, CancellationToken stoppingToken)
        {
            Runs.Enqueue((correlationId, stoppingToken));
            return work(stoppingToken);
        }
    }

    private TestService Service(Func<CancellationToken, Task> work) => new(Interval, _logger.For<TestService>(), work);

    /// <summary>
    /// Polls every 10 ms for about ten seconds, then asserts, so a condition that never becomes
    /// true fails instead of hanging.
    /// </summary>
    private static async Task WaitFor(Func<bool> condition)
    {
        for (var waited = 0; !condition() && waited < 10_000; waited += 10)
        {
            await Task.Delay(10);
        }

        Assert.True(condition());
    }

    [Fact]
    public async Task Runs_on_each_tick_with_a_new_correlation_id_until_stopped()
    {
        await using var service = Service(_ => Task.CompletedTask);

        await service.StartAsync(CancellationToken.None);
        await WaitFor(() => service.Runs.Count >= 3);
        await service.StopAsync(CancellationToken.None);
        // The 500 ms wait lets any tick still in flight finish, and the count must then stay
        // unchanged for another 300 ms.
        await Task.Delay(500);
        var runsAtStop = service.Runs.Count;
        await Task.Delay(300);

        Assert.Equal(runsAtStop, service.Runs.Count);
        // As many distinct ids as runs means every tick got its own correlation id.
        Assert.Equal(runsAtStop, service.Runs.Select(run => run.CorrelationId).Distinct().Count());
    }

    [Fact]
    public async Task A_tick_while_one_runs_is_skipped_and_StopAsync_cancels_the_running_one()
    {
        // The work never finishes until its token is cancelled, so the first tick stays running
        // for the whole test.
        await using var service = Service(token => Task.Delay(Timeout.Infinite, token));

        await service.StartAsync(CancellationToken.None);
        await WaitFor(() => service.Runs.Count == 1);
        // Ten intervals, 200 ms, give about ten ticks the chance to fire; a single run shows they
        // were all skipped.
        await Task.Delay(Interval * 10);
        Assert.Single(service.Runs);

        await service.StopAsync(CancellationToken.None);
        // StopAsync must cancel the token that was passed to the running tick.
        Assert.True(service.Runs.Single().Token.IsCancellationRequested);
    }

    [Fact]
    public async Task An_exception_is_logged_and_the_next_tick_still_runs()
    {
        // The throw happens while ExecuteAsync is running, and a second recorded run proves the
        // timer survived the first failure.
        await using var service = Service(_ => throw new InvalidOperationException("tick failed"));

        await service.StartAsync(CancellationToken.None);
        await WaitFor(() => service.Runs.Count >= 2);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(_logger.Entries, entry => entry.Level == LogLevel.Error && entry.Exception is InvalidOperationException);
    }

    [Fact]
    public async Task Setting_the_interval_of_a_timer_that_is_not_started_does_not_start_it()
    {
        await using var service = Service(_ => Task.CompletedTask);

        // Setting the interval on a service that was never started must not begin ticking.
        service.Interval = Interval * 2;
        await Task.Delay(Interval * 10);

        Assert.Empty(service.Runs);
    }

    [Fact]
    public void A_zero_interval_is_refused()
    {
        // The constructor itself rejects a zero interval with ArgumentException.
        Assert.Throws<ArgumentException>(() => new TestService(TimeSpan.Zero, _logger.For<TestService>(), _ => Task.CompletedTask));
    }
}
