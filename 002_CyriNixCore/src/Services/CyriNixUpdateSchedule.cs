/*
 * Runs a caller-supplied update check once shortly after Start, then wakes every PollInterval and
 * checks again when CheckInterval has passed since the last check. With the defaults, a later
 * check runs between 12 hours and 12 hours 15 minutes after the previous one. The boolean passed
 * to the check is true only for the first run. DisposeAsync cancels the loop and waits for it to
 * end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyriNix.Core.Services;

public sealed class CyriNixUpdateSchedule : IAsyncDisposable
{
    public static readonly TimeSpan DefaultCheckInterval = TimeSpan.FromHours(12);
    public static readonly TimeSpan DefaultFirstCheckDelay = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan DefaultPollInterval = TimeSpan.FromMinutes(15);

    private readonly Func<bool, CancellationToken, Task> _check;
    private readonly TimeSpan _firstCheckDelay;
    private readonly Func<DateTimeOffset> _utcNow;
    private readonly CancellationTokenSource _cts = new();
    private Task? _loop;

    public CyriNixUpdateSchedule(
        Func<bool, CancellationToken, Task> check,
        TimeSpan? checkInterval = null,
        TimeSpan? firstCheckDelay = null,
        TimeSpan? pollInterval = null,
        Func<DateTimeOffset>? utcNow = null)
    {
        _check = check;
        CheckInterval = checkInterval ?? DefaultCheckInterval;
        _firstCheckDelay = firstCheckDelay ?? DefaultFirstCheckDelay;
        PollInterval = pollInterval ?? DefaultPollInterval;
        _utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
    }

    public TimeSpan CheckInterval { get; }
    public TimeSpan PollInterval { get; }
    public DateTimeOffset? LastCheckUtc { get; private set; }

    /// <summary>
    /// Starts the loop only on the first call; later calls reuse the running task.
    /// </summary>
    public void Start()
    {
        if (_loop is null) _loop = RunAsync(_cts.Token);
    }

    /// <summary>
    /// Due when there was no earlier check, when at least interval has passed, or when the clock
    /// moved backwards. With last = 08:00 and a 12-hour interval, 19:00 is not due and 20:00 is; a
    /// now of 07:00 is due at once rather than after a long wait.
    /// </summary>
    public static bool IsDue(DateTimeOffset? lastCheckUtc, DateTimeOffset nowUtc, TimeSpan interval)
        => lastCheckUtc is not { } last || nowUtc - last >= interval || nowUtc < last;

    private async Task RunAsync(CancellationToken ct)
    {
        try
        {
            await Task.Delay(_firstCheckDelay, ct).ConfigureAwait(false);
            await RunCheckAsync(isLaunchCheck: true, ct).ConfigureAwait(false);

            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(PollInterval, ct).ConfigureAwait(false);
                if (IsDue(LastCheckUtc, _utcNow(), CheckInterval))
                    await RunCheckAsync(isLaunchCheck: false, ct).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
    }

    private async Task RunCheckAsync(bool isLaunchCheck, CancellationToken ct)
    {
        // Recorded before the check runs, so a check that fails or hangs still counts and the next
        // one is not attempted until another full interval passes.
        LastCheckUtc = _utcNow();
        try
        {
            await _check(isLaunchCheck, ct).ConfigureAwait(false);
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        if (_loop is not null)
        {
            try { await _loop.ConfigureAwait(false); }
            catch { }
        }
        // The token source is disposed only after the loop has finished, so no pending delay still
        // uses its token.
        _cts.Dispose();
    }
}
