// Uses Origin.Client as a caller would, against the server given on the command line or by
// ORIGIN_AUTH_BASE_URL (see the README for the stand-in server).
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Origin.Client;
using Origin.Client.Authentication.Models;
using Origin.Client.Extensions;

// Takes the first command-line argument, then the environment variable, and throws only when both
// are missing.
var baseUrl = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("ORIGIN_AUTH_BASE_URL")
    ?? throw new ArgumentException("Give the server's address, e.g. http://127.0.0.1:5080");
// The same id and secret are registered with the services and repeated in each request body below.
const string clientId = "example-app", clientSecret = "example-secret";

var services = new ServiceCollection();
services.AddOriginAuth(baseUrl, clientId, clientSecret);
// Both using declarations end with the top-level statements, and the scope is disposed before the
// provider.
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
// The client is resolved from the scope rather than from the root provider.
var origin = scope.ServiceProvider.GetRequiredService<OriginClient>();

Console.WriteLine($"Server reachable: {await origin.Health.PingAsync()}");

var email = $"ada.{Guid.NewGuid():N}"[..12] + "@example.com";
var signup = await origin.Auth.RegisterAsync(new SignupUserRequest
{
    ClientId = clientId, Connection = "Username-Password", Email = email, Password = "correct horse", Name = "Ada Lovelace",
});
Console.WriteLine($"Registered {signup.Email} as {signup.Id}");

var login = await origin.Auth.LoginAsync(new LoginRequest { Email = email, Password = "correct horse", ClientId = clientId });
// The ! assumes the login response carried an access token.
var me = await origin.Auth.GetCurrentUserAsync(login.AccessToken!);
Console.WriteLine($"Signed in as {me.Name} <{me.Email}>, token expires in {login.ExpiresIn}s");

// The platform calls carry the user's access token.
origin.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.AccessToken);
// Depends on the bearer header set just above on the shared HttpClient.
var sessions = await origin.Sessions.ListAsync();
// Single throws unless exactly one session is marked current.
Console.WriteLine($"Sessions: {sessions.Total}, current: {sessions.Items.Single(s => s.IsCurrent).Id}");
// A null plan list is treated as empty.
foreach (var plan in await origin.Billing.ListPlansAsync() ?? [])
    Console.WriteLine($"Plan {plan.Id}: {plan.Name} at {plan.PriceUsd} USD");

// A password grant through OriginAuthClient; its id_token is checked against the server's keys.
using var authClient = new OriginAuthClient(new Uri(baseUrl), clientId, clientSecret);
// Sends the same credentials and the password set at sign-up; "openid" in the scope asks for an
// id_token.
var tokens = await authClient.Authentication.GetTokenAsync(new ResourceOwnerTokenRequest
{
    ClientId = clientId, ClientSecret = clientSecret, Username = email, Password = "correct horse", Scope = "openid email",
});
// The printed flag only reports whether IdToken is non-null.
Console.WriteLine($"Password grant: {tokens.TokenType} token, scope '{tokens.Scope}', id_token checked: {tokens.IdToken != null}");
// Uses the access token from the password grant, not the one from the login.
var info = await authClient.Authentication.GetUserInfoAsync(tokens.AccessToken);
Console.WriteLine($"User info: {info.UserId} {info.Email}, updated {info.UpdatedAt:u}");
