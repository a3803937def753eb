namespace Origin.Client.Tests;

public class RetryHandlerTests
{
    [Fact]
    public void ComputeDelay_GrowsExponentially_AndIsCappedAtMaxDelay()
    {
        var handler = new RetryHandler(options: new RetryPolicyOptions { BaseDelaySeconds = 1, MaxDelaySeconds = 5, JitterFactor = 0 });

        Assert.Equal(TimeSpan.FromSeconds(1), handler.ComputeDelay(1));
        Assert.Equal(TimeSpan.FromSeconds(2), handler.ComputeDelay(2));
        Assert.Equal(TimeSpan.FromSeconds(4), handler.ComputeDelay(3));
        Assert.Equal(TimeSpan.FromSeconds(5), handler.ComputeDelay(4));
    }
}
