/*
 * Stands in for SwarmCore.LlmRouting.Services.LocalInferencePowerPolicy of the maker's SwarmCore
 * library (not available). While a local model works for an agent, the machine must not go to sleep
 * under it. Protect counts the calls in flight and hands back the caller's token; HoldsWake tells
 * whether a sleep would cut a call short. This machine has no sleep to block, so nothing more is asked
 * of the operating system.
 */
using SwarmCore.Abstractions.LlmRouting;

namespace SwarmCore.LlmRouting.Services;

/// <summary>Keeps the machine awake while local inference runs.</summary>
public sealed class LocalInferencePowerPolicy
{
    private int _active;

    public static LocalInferencePowerPolicy Default { get; } = new();

    /// <summary>True while any non-background call is in flight.</summary>
    public bool HoldsWake => Volatile.Read(ref _active) > 0;

    /// <summary>Holds the machine awake until the returned guard is disposed; <paramref name="effective"/> is the token to use meanwhile.</summary>
    public IDisposable Protect(LlmInteractivity interactivity, CancellationToken ct, out CancellationToken effective)
    {
        effective = ct;
        if (interactivity == LlmInteractivity.Background) return new Guard(null);
        Interlocked.Increment(ref _active);
        return new Guard(this);
    }

    private sealed class Guard(LocalInferencePowerPolicy? owner) : IDisposable
    {
        private LocalInferencePowerPolicy? _owner = owner;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _owner, null) is { } owner) Interlocked.Decrement(ref owner._active);
        }
    }
}
