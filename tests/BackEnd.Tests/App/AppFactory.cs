using Caldato.Client.Cartable.App;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace BackEnd.Tests.App;

/// <summary>
/// The program as it joins itself (Production, its own settings beside Program.cs, the local
/// MariaDB, Redis and stand-in servers). With claims, every request is signed in through the
/// program's own "mock" authentication provider; without, the configured cookie/OpenID Connect
/// providers apply.
/// </summary>
public class AppFactory : WebApplicationFactory<Program>
{
    public static readonly string SourceDirectory = FindSourceDirectory();

    private readonly Dictionary<string, string> _settings = new();

    public AppFactory(params (string Type, string Value)[] claims)
    {
        if (claims.Length == 0)
        {
            return;
        }

        _settings["Security:Authentication:DefaultScheme"] = "mock";
        _settings["Security:Authentication:DefaultChallengeScheme"] = "mock";
        _settings["Security:Authentication:DefaultSignInScheme"] = "mock";
        _settings["Security:Authentication:Providers:CookieDefault:IsEnabled"] = "false";
        _settings["Security:Authentication:Providers:Oidc:IsEnabled"] = "false";
        _settings["Security:Authentication:Providers:mock:Type"] = "mock";
        for (var i = 0; i < claims.Length; i++)
        {
            _settings[$"Security:Authentication:Providers:mock:UserClaims:{i}:Type"] = claims[i].Type;
            _settings[$"Security:Authentication:Providers:mock:UserClaims:{i}:Value"] = claims[i].Value;
        }
    }

    /// <summary>
    /// A user of the given client with the given scopes.
    /// </summary>
    public static AppFactory ForClient(string clientId, string userName, params string[] scopes)
    {
        return new AppFactory(new[] { ("clientId", clientId), ("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", userName), ("name", userName) }
                              .Concat(scopes.Select(s => ("scope", s))).ToArray());
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Production");
        builder.UseContentRoot(SourceDirectory);
        builder.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(_settings));
    }

    private static string FindSourceDirectory()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "Caldato.Client.Cartable.App")))
        {
            dir = dir.Parent;
        }

        return Path.Combine(dir.FullName, "Caldato.Client.Cartable.App", "src");
    }
}
