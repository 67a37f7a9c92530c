/*
 * Fills the service container for the cartable app. It adds EF Core contexts on one fixed MariaDB
 * server version, and each module gets its own named connection string. It also registers identity
 * core with the app's own user store and claims transformer, a shared OpenID Connect discovery
 * cache, and named HTTP clients. Only the memory-cache call depends on its position. The other
 * registrations can come in any order because the container resolves them later.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.CoreServices.Settings;
using Api.Infrastructure.Documentation;
using Api.Infrastructure.Startup;
using App.IbanInquiry.Iban;
using App.Notification;
using IdentityModel.Client;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Services.AccountInfo;
using Caldato.Client.Cartable.App.App.Services.Event;
using Caldato.Client.Cartable.App.App.Services.Identity;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using Caldato.Client.Cartable.App.App.Services.Main.Entities;
using Caldato.Client.Cartable.App.App.Services.Reports;

namespace Caldato.Client.Cartable.App.App;

/// <summary>
/// Registers what the controllers, stores and helpers take. Connection strings come from
/// "ConnectionStrings", base addresses from "HttpClients:{name}:BaseAddress", the sign-in service
/// from the "Oidc" provider's Authority.
/// </summary>
public class AppServiceRegistration : IServiceRegistration
{
    /// <summary>
    /// A fixed server version fixes the SQL dialect for every context, so UseMySql does not have to
    /// connect to the server to detect it.
    /// </summary>
    private static readonly ServerVersion MariaDb = new MariaDbServerVersion(new Version(10, 4, 17));

    public void Register(IServiceCollection services, IConfiguration configuration, IHostEnvironment host)
    {
        // Registered first: the OpenID Connect provider resolves the cache while authentication is
        // being added, before Startup's own AddMemoryCache.
        services.AddMemoryCache();
        // The Swagger document and filters UseAppDocumentation serves.
        services.AddAppDocumentation(configuration);

        // Only this context leaves out UseSnakeCaseNamingConvention, so its tables and columns
        // keep EF's default names.
        services.AddDbContext<TransactionManagementDbContext>(o => o.UseMySql(configuration.GetConnectionString("TransactionManagement"), MariaDb));
        services.AddDbContext<AppIdentityDbContext>(o => o.UseMySql(configuration.GetConnectionString("Identity"), MariaDb).UseSnakeCaseNamingConvention());
        services.AddDbContext<AppConfigurationDbContext>(o => o.UseMySql(configuration.GetConnectionString("ClientConfiguration"), MariaDb).UseSnakeCaseNamingConvention());

        services.AddWorkflowServices(o => o.UseMySql(configuration.GetConnectionString("Workflow"), MariaDb).UseSnakeCaseNamingConvention());
        // The event, IBAN inquiry and announcement modules take only a connection string and
        // configure their own contexts.
        services.AddAppEventService(configuration.GetConnectionString("Events"));
        services.AddSettings().SetDbContextStore(o => o.UseMySql(configuration.GetConnectionString("Settings"), MariaDb).UseSnakeCaseNamingConvention());
        services.AddIbanInquiryService(configuration.GetConnectionString("IbanInquiry"));
        services.AddAnnouncementServices(configuration.GetConnectionString("Notification"));

        // The user store is the custom EF-backed store in place of the stock one. The scoped
        // claims transformer runs during authentication on each request.
        services.AddIdentityCore<AppUser>().AddUserStore<AppUserEntityFrameworkStore>();
        services.AddScoped<IClaimsTransformation, ClientClaimsTransformer>();

        var authority = configuration["Security:Authentication:Providers:Oidc:Authority"];
        services.AddHttpClient<AuthServerConnect>();
        // As a singleton, one discovery cache holds the authority's discovery document for all
        // requests. Each fetch uses a fresh client from IHttpClientFactory.
        services.AddSingleton<IDiscoveryCache>(s => new DiscoveryCache(authority, () => s.GetRequiredService<IHttpClientFactory>().CreateClient()));

        foreach (var name in new[] { "bulk-order", "account-info" })
        {
            // The configure lambda runs each time a client with this name is created. A missing or
            // malformed BaseAddress therefore shows up as a Uri exception at that point, not
            // during registration.
            services.AddHttpClient(name, c => c.BaseAddress = new Uri(configuration[$"HttpClients:{name}:BaseAddress"]));
        }

        // The account-info service and the receipt processor are scoped, so each request gets its
        // own instance.
        services.AddScoped<IAccountInfoService, AccountInfoService>();
        services.AddScoped<ReceiptReportProcessor>();
    }
}
