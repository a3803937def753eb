using System;

namespace Origin.Client.Core;

/// <summary>
/// A thread-safe wrapper around <see cref="Random"/> that synchronizes calls to avoid cross-thread state corruption.
/// </summary>
internal sealed class ConcurrentRandom
{
    /// <summary>
    /// Static, so every ConcurrentRandom instance draws from and locks on this one generator.
    /// </summary>
    private static readonly Random SRandom = new();

    /// <summary>
    /// Generates a random integer in the specified range, thread-safely.
    /// </summary>
    /// <param name="minValue">Inclusive lower bound.</param>
    /// <param name="maxValue">Exclusive upper bound.</param>
    public int Next(int minValue, int maxValue)
    {
        // Random throws ArgumentOutOfRangeException when minValue exceeds maxValue; equal bounds
        // return minValue.
        lock (SRandom)
            return SRandom.Next(minValue, maxValue);
    }
}
