/*
 * Checks that OriginClientOptions takes its settings from ORIGIN_AUTH_* environment variables
 * unless they are set in code, and that its production-default warning goes to its trace source at
 * most once per process. Both tests change process-wide state and restore it in finally blocks.
 */
using System.Diagnostics;
using System.Reflection;
using Origin.Client.Configuration;

namespace Origin.Client.Tests;

public class OptionsTests
{
    /// <summary>
    /// Every variable the tests may set, cleared afterward so later tests see none of them.
    /// </summary>
    private static readonly string[] Variables =
        ["ORIGIN_AUTH_BASE_URL", "ORIGIN_AUTH_CLIENT_ID", "ORIGIN_AUTH_CLIENT_SECRET", "ORIGIN_AUTH_ENVIRONMENT", "ORIGIN_AUTH_PERMISSIONS", "ORIGIN_AUTH_WARN_ON_PRODUCTION_DEFAULT"];

    [Fact]
    public void Settings_ComeFromTheVariables_UnlessSetInCode()
    {
        try
        {
            Environment.SetEnvironmentVariable("ORIGIN_AUTH_BASE_URL", "https://env.example");
            Environment.SetEnvironmentVariable("ORIGIN_AUTH_CLIENT_ID", "env-client");
            // Set but empty, and expected to read back as a null ClientSecret; Authority is not
            // set and is expected to be the variable base URL with the realms/origin path added.
            Environment.SetEnvironmentVariable("ORIGIN_AUTH_CLIENT_SECRET", "");
            Environment.SetEnvironmentVariable("ORIGIN_AUTH_ENVIRONMENT", "staging");
            Environment.SetEnvironmentVariable("ORIGIN_AUTH_PERMISSIONS", "env-management-token");

            var fromEnvironment = new OriginClientOptions();
            var fromCode = new OriginClientOptions { BaseUrl = "https://code.example", Authority = "https://idp.example", ClientId = "code-client", ClientSecret = "s", Environment = "development", PermissionsToken = "t" };

            Assert.Equal(("https://env.example", "https://env.example/realms/origin", "env-client", null, "staging", "env-management-token"),
                (fromEnvironment.BaseUrl, fromEnvironment.Authority, fromEnvironment.ClientId, fromEnvironment.ClientSecret, fromEnvironment.Environment, fromEnvironment.PermissionsToken));
            Assert.Equal(("https://code.example", "https://idp.example", "code-client", "s", "development", "t"),
                (fromCode.BaseUrl, fromCode.Authority, fromCode.ClientId, fromCode.ClientSecret, fromCode.Environment, fromCode.PermissionsToken));
        }
        finally
        {
            foreach (var name in Variables) Environment.SetEnvironmentVariable(name, null);
        }
    }

    [Fact]
    public void ProductionDefaultWarning_IsWrittenOncePerProcess_AndNotForAnExplicitBaseUrl()
    {
        // Reflection reaches the private static trace source and the once-per-process flag;
        // resetting the flag to 0 lets the warning fire here even if earlier code already warned.
        var log = (TraceSource)typeof(OriginClientOptions).GetField("Log", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        var written = new StringWriter();
        var listener = new TextWriterTraceListener(written);
        log.Listeners.Add(listener);
        typeof(OriginClientOptions).GetField("_productionDefaultWarned", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, 0);
        try
        {
            // An explicit BaseUrl must write nothing; after that, two default instances must yield
            // exactly one warning line.
            new OriginClientOptions { BaseUrl = "https://api.auth-service.example" }.WarnIfProductionDefault();
            Assert.Equal("", written.ToString());

            new OriginClientOptions().WarnIfProductionDefault();
            new OriginClientOptions().WarnIfProductionDefault();
            // Flushed so buffered output reaches the StringWriter before it is read.
            listener.Flush();

            Assert.Single(written.ToString().Split('\n'), line => line.Contains("production default"));
        }
        finally
        {
            log.Listeners.Remove(listener);
        }
    }
}
