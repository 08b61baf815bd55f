using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Ellera.FieldComponentLibrary.Abstractions.Attributes;
using Light.GuardClauses;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ellera.FieldComponentLibrary.Abstractions.BackgroundServices;

/// <summary>
/// Execute code on a scheduled interval.
/// <br />
/// This class replaces the recurrent boilerplate of coding a IHostedService + BackgroundService + Timer to execute code on a scheduled interval,
/// providing an "execute" method for the timer. Timer intervals are optionally configureable on the service options object.
/// <br />
/// It removes the reliance on a <see cref="PeriodicTimer"/> (which IMHO has some limitations around change of interval and parameterised execution) while still using an in-thread thread pool to execute the interval logic.
/// </summary>
/// <typeparam name="TService">The type of background service just for logging purposes.</typeparam>
public abstract class TimedBackgroundService<TService> : IHostedService, IAsyncDisposable where TService : class
{
    /// <summary>
    /// Initializes a <see cref="TimedBackgroundService{TService}"/>.
    /// </summary>
    /// <param name="interval">Time interval between each execution.</param>
    /// <param name="initialStartDelay">Timer due time.</param>
    /// <param name="logger">Logger.</param>
    /// <param name="timeProvider">TimeProvider, which may be faked for testing.</param>
    /// <param name="allowConcurrentExecutions">True iff concurrent executions shoud be allowed.</param>
    /// <param name="executionTimeout">Executions are cancelled if they surpass this time interval.</param>
    protected TimedBackgroundService(TimeSpan interval, TimeSpan initialStartDelay, ILogger<TService> logger, TimeProvider timeProvider, bool allowConcurrentExecutions = false, TimeSpan? executionTimeout = null)
    {
        AllowConcurrentExecutions = allowConcurrentExecutions;
        ExecutionTimeout = executionTimeout ?? Timeout.InfiniteTimeSpan;
        InitialStartDelay = initialStartDelay;
        // Zero is rejected because Timer treats a zero period as firing only once.
        _interval = interval.MustNotBe(TimeSpan.Zero);
        _lastTick = null;
        Logger = logger.MustNotBeNull();
        _startedAt = null;
        _stoppingToken = new CancellationTokenSource();
        TimeProvider = timeProvider.MustNotBeNull();
        // The timer is created disarmed; nothing runs until StartTimer is called.
        _timer = new Timer(TimerTick, null, Timeout.Infinite, 0);
    }

    /// <summary>
    /// True iff concurrent executions shoud be allowed.
    /// <br />
    /// The default is false, tick interval events will be skipped if one is already executing.
    /// </summary>
    public bool AllowConcurrentExecutions { get; set; }

    /// <summary>
    /// Executions are cancelled if they surpass this time interval.
    /// </summary>
    public TimeSpan ExecutionTimeout
    {
        get => _executionTimeout;
        // Zero is rejected because a zero-second token source would cancel every execution
        // immediately.
        set => _executionTimeout = value.MustNotBe(TimeSpan.Zero);
    }

    /// <summary>
    /// Time interval between each execution.
    /// <br />
    /// If the timer is running this may be changed dynamically with timer reset (if initial start delay has elapsed).
    /// </summary>
    public TimeSpan Interval
    {
        get => _interval;
        set => SetInterval(value);
    }

    /// <summary>
    /// Initial time interval before first execution.
    /// </summary>
    public TimeSpan InitialStartDelay
    {
        get => _initialStartDelay;
        // An infinite delay would never arm the timer, so it is rejected.
        set => _initialStartDelay = value.MustNotBe(Timeout.InfiniteTimeSpan);
    }

    protected ILogger<TService> Logger { get; init; }

    protected TimeProvider TimeProvider { get; private set; }

    /// <summary>
    /// Optionally implement to recieve a correlation id for loggers.
    /// </summary>
    /// <param name="correlationId">Correlation id, a time based UUIDv7 which is unique to this timer tick.</param>
    /// <param name="stoppingToken">Cancellation token which is cancelled by StopAsync.</param>
    /// <returns>Tasks.</returns>
    protected abstract Task ExecuteAsync(Guid correlationId, CancellationToken stoppingToken);

    /// <summary>
    /// Dispose of base timer reources.
    /// </summary>
    /// <returns>Task.ValueTask.</returns>
    public async ValueTask DisposeAsync()
    {
        // The timer is disposed first, so no new tick can start with a cancelled or disposed
        // token.
        await _timer.DisposeAsync().ConfigureAwait(false);
        _stoppingToken.Cancel();
        _stoppingToken.Dispose();
        GC.SuppressFinalize(this);
    }

    private void SetInterval(TimeSpan interval)
    {
        interval.MustNotBe(TimeSpan.Zero);

        if (interval == _interval)
        {
            return;
        }

        _interval = interval;

        // A timer that is not started keeps the new interval for its next start.
        if (!_startedAt.HasValue)
        {
            return;
        }

        TimeSpan? timerDelta = null;

        // Still inside the initial delay: the first run keeps its original due time. For example,
        // started at 10:00 with a 30 s delay and changed at 10:00:10, the next run is 20 s later.
        if (TimeProvider.GetLocalNow() < _startedAt.Value.Add(InitialStartDelay))
        {
            timerDelta = _startedAt.Value.Add(InitialStartDelay) - TimeProvider.GetLocalNow();
        }
        else if (_lastTick.HasValue)
        {
            // After a tick, the next run is the last tick plus the new interval, or immediately if
            // that time has passed. For example, last tick 10:00, new interval 1 min, now
            // 10:00:40, so it runs in 20 s.
            timerDelta = _lastTick.Value.Add(interval) <= TimeProvider.GetLocalNow() ? TimeSpan.Zero : _lastTick.Value.Add(interval) - TimeProvider.GetLocalNow();
        }

        // With no tick recorded after the initial delay, this falls back to the full initial start
        // delay. The start time is kept, so the initial delay still counts from the real start.
        _timer.Change(timerDelta ?? InitialStartDelay, interval);
    }

    /// <summary>
    /// Start timer.
    /// </summary>
    /// <param name="startDelay">Optional start delay, defaults to end of the initial timer delay.</param>
    public void StartTimer(TimeSpan? startDelay = null)
    {
        // A cancelled source cannot be reset, so a restart after StopAsync needs a fresh one for
        // new executions.
        if (_stoppingToken.IsCancellationRequested)
        {
            _stoppingToken.Dispose();
            _stoppingToken = new CancellationTokenSource();
        }

        var fromDelayTime = startDelay ?? InitialStartDelay;
        _startedAt = TimeProvider.GetLocalNow();
        Logger.LogTrace("Timer started, executing every {interval}, initial delay {delay}, first at ~ {first}", Interval, fromDelayTime, TimeProvider.GetLocalNow().Add(fromDelayTime));
        // Executions that are already running keep the tokens they were given.
        _timer.Change(fromDelayTime, Interval);
    }

    /// <summary>
    /// Stop timer
    /// </summary>
    public void StopTimer()
    {
        _lastTick = null;
        _startedAt = null;
        Logger.LogTrace("Timer stopped");
        // An infinite due time disarms the timer. Executions already running continue until they
        // finish or their token is cancelled.
        _timer.Change(Timeout.Infinite, 0);
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Logger.LogTrace("Background service has started");
        StartTimer();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Logger.LogTrace("Background service is stopping");
        StopTimer();
        _stoppingToken.Cancel();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Async void: exceptions must never escape, or they would crash the process. The catch below
    /// logs them instead.
    /// </summary>
    private async void TimerTick(object state)
    {
        _lastTick = TimeProvider.GetLocalNow();

        var correlationId = Guid.NewGuid();
        using var loggerScope = Logger.BeginScope("Timer correlation id {correlationId:B}", correlationId);

        // The flag is read and set in one step, so of two ticks that arrive together only one runs.
        if (Interlocked.Exchange(ref _isExecuting, true) && !AllowConcurrentExecutions)
        {
            Logger.LogTrace("Timer execution skipped as previous execution is still in progress and concurrent executions are disabled, retrying after {interval}, next at ~ {next}", Interval, TimeProvider.GetLocalNow().Add(Interval));
            return;
        }

        try
        {
            // main execution in background service thread
            Logger.LogTrace("Timer starting execution {correlationId:B}, timeout is {timeout}", correlationId, ExecutionTimeout);
            using CancellationTokenSource timeoutToken = new(ExecutionTimeout);
            using CancellationTokenSource linkedTokens = CancellationTokenSource.CreateLinkedTokenSource(_stoppingToken.Token, timeoutToken.Token);
            var stopwatch = Stopwatch.StartNew();
            await ExecuteAsync(correlationId, linkedTokens.Token).ConfigureAwait(false);
            stopwatch.Stop();
            Logger.LogTrace("Timer completed execution {correlationId:B} in {elapsed}", correlationId, stopwatch.Elapsed);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Timer execution {correlationId:B} caused an unhandled exception", correlationId);
        }
        finally
        {
            // When concurrent runs are allowed, the first one to finish clears the flag even while
            // others are still running.
            _isExecuting = false;
            Logger.LogTrace("Next execution is in {interval} at ~ {next}", Interval, TimeProvider.GetLocalNow().Add(Interval));
        }
    }

    private TimeSpan _executionTimeout;
    private TimeSpan _interval;
    private TimeSpan _initialStartDelay;
    private volatile bool _isExecuting;
    private DateTimeOffset? _lastTick;
    private DateTimeOffset? _startedAt;
    private CancellationTokenSource _stoppingToken;
    private readonly Timer _timer;
}
