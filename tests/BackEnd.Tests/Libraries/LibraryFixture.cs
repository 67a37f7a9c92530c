using System.Security.Claims;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef;
using Api.Infrastructure.CoreServices.Settings;
using Api.Infrastructure.CoreServices.Settings.Store.Rdbms;
using Api.Infrastructure.EventServices;
using Api.Infrastructure.EventServices.Data;
using App.IbanInquiry.Iban;
using App.IbanInquiry.Iban.Entities;
using App.Notification;
using Ganss.Xss;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests.Libraries;

/// <summary>
/// A fresh MariaDB database per test class: 002–006 registered by their own calls, their migrations
/// applied to the empty database, the database dropped at the end. The user comes from the HTTP
/// context, as in the program.
/// </summary>
public sealed class LibraryFixture : IAsyncLifetime
{
    private const string Server = "Server=127.0.0.1;Port=3306;User=backend;Password=backend";
    private readonly List<IServiceScope> _scopes = new();

    public string ConnectionString { get; } = $"{Server};Database=lib_{Guid.NewGuid():N}";
    public ServiceProvider Services { get; private set; }

    public async Task InitializeAsync()
    {
        var version = ServerVersion.AutoDetect(Server);
        Action<DbContextOptionsBuilder> ef = o => o.UseMySql(ConnectionString, version).UseSnakeCaseNamingConvention();
        var services = new ServiceCollection().AddLogging();
        services.AddWorkflowServices(ef);
        services.AddCoreEventService().AddDefaultStore(ef);
        services.AddSettings().SetDbContextStore(ef);
        services.AddIbanInquiryService(ConnectionString);
        services.AddScoped<IHtmlSanitizer>(_ => new HtmlSanitizer());
        services.AddAnnouncementServices(ConnectionString);
        Services = services.BuildServiceProvider();

        await Get<WorkflowDbContext>().Database.MigrateAsync(); // creates the database
        await Get<SettingDbContext>().Database.MigrateAsync();
        await Get<BatchIbanInquiryDbContext>().Database.MigrateAsync();
        new ApplicationBuilder(Services).UseAnnouncementServices();
        // 003 ships no migration (the program's own event context carries it): its table comes from the model.
        await Get<EventDbContext>().GetService<IRelationalDatabaseCreator>().CreateTablesAsync();
    }

    public async Task DisposeAsync()
    {
        await Get<WorkflowDbContext>().Database.EnsureDeletedAsync();
        _scopes.ForEach(s => s.Dispose());
        await Services.DisposeAsync();
    }

    /// <summary>A service from a new scope, as one request of the program would get it.</summary>
    public T Get<T>()
    {
        var scope = Services.CreateScope();
        _scopes.Add(scope);
        return scope.ServiceProvider.GetRequiredService<T>();
    }

    /// <summary>The calls that follow in the test run as this user (name and "sub" claim).</summary>
    public void As(string user) =>
        Services.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user), new Claim("sub", user) }, "test"))
        };

    public static string NewId() => Guid.NewGuid().ToString("N");
}
