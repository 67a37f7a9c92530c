using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace BackEnd.Tests.Infrastructure;

/// <summary>A Kestrel app on a free loopback port, for code that makes real HTTP calls.</summary>
internal static class LocalServer
{
    public static async Task<(WebApplication App, string Address)> StartAsync(Action<WebApplication> map)
    {
        // An empty content root, so the program's settings copied into the test output (its
        // Kestrel endpoint) do not apply.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = Path.GetTempPath() });
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        map(app);
        await app.StartAsync();
        return (app, app.Urls.First() + "/");
    }
}
