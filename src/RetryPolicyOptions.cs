using System;
namespace Origin.Client;

/// <summary>
/// Settings for the retry policy. They are read once, when the handler is constructed.
/// </summary>
public class RetryPolicyOptions
{
    /// <summary>
    /// Maximum number of retry attempts. Defaults to 5.
    /// </summary>
    public int MaxRetries { get; set; } = 5;

    /// <summary>
    /// Base delay in seconds before first retry. Defaults to 1.0.
    /// </summary>
    public double BaseDelaySeconds { get; set; } = 1.0;

    /// <summary>
    /// Maximum delay cap in seconds to prevent extreme backoff values.
    /// Defaults to 32.0.
    /// </summary>
    public double MaxDelaySeconds { get; set; } = 32.0;

    /// <summary>
    /// Jitter factor (0.0–1.0). Adds randomized jitter to each delay.
    /// Defaults to 1.0. Set to 0.0 for deterministic testing.
    /// </summary>
    public double JitterFactor { get; set; } = 1.0;

    /// <summary>
    /// Random number generator for jitter. Replace in tests for determinism.
    /// </summary>
    public Random Random { get; set; } = null!;

    /// <summary>
    /// Default options for production use.
    /// </summary>
    public static RetryPolicyOptions Default { get; } = new()
    {
        MaxRetries = 5,
        BaseDelaySeconds = 1.0,
        MaxDelaySeconds = 32.0,
        JitterFactor = 1.0,
        Random = Random.Shared,
    };

    /// <summary>
    /// Fast settings suitable for unit tests.
    /// Small delays, no jitter, deterministic seed.
    /// </summary>
    public static RetryPolicyOptions ForTesting { get; } = new()
    {
        MaxRetries = 2,
        BaseDelaySeconds = 0.1,
        MaxDelaySeconds = 1.0,
        JitterFactor = 0.0,
        Random = new Random(42),
    };
}
