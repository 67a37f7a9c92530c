/*
 * Registers the application's services and builds its request pipeline. ConfigureServices wires up
 * diagnostics and authentication, caching, security features, validation and SPA static files.
 * Authentication gets a default and a fallback policy, each requiring an authenticated user with a
 * clientId claim, plus named policies based on scope. Outside development, Configure rewrites each
 * request's scheme and host from configuration. It then adds the path base, routing and authorized
 * controller endpoints, and serves the React front end. Finally every registered IAppStartup runs
 * Init, and startup blocks until all of them finish.
 */
using Api.Infrastructure.Cache;
using Api.Infrastructure.Documentation;
using Api.Infrastructure.HealthChecks;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;
using Api.Infrastructure.Security.Auth.Providers;
using Api.Infrastructure.Security.Auth.Providers.Mock;
using Api.Infrastructure.Security.Features;
using Api.Infrastructure.Security.Features.Options;
using Api.Infrastructure.Startup;
using App.Notification;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SpaServices.ReactDevelopmentServer;
using Microsoft.AspNetCore.SpaServices.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Caldato.Client.Cartable.App.Infrastructure.Startup;
using Caldato.Client.Cartable.App.StartupExtensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.AspNetCore;

namespace Caldato.Client.Cartable.App;

public class Startup
{
    /// <summary>
    /// The configuration is also copied to the static StaticConfig for code with no instance at
    /// hand; each new Startup overwrites it.
    /// </summary>
    public Startup(IConfiguration configuration, IHostEnvironment host)
    {
        Configuration = configuration;
        StaticConfig = configuration;
        Host = host;
    }

    public IConfiguration Configuration { get; }

    public IHostEnvironment Host { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddServicesInAssembly(Configuration, Host);
        #nullable disable
        services.AddAppDiagnostics();
        services.AddAppAuthentication(Configuration, x =>
                                                     {
                                                         // calculate default policy to require authorization for all endpoints
                                                         x.DefaultPolicy = new AuthorizationPolicyBuilder()
                                                                           .RequireAuthenticatedUser()
                                                                           .RequireClaim("clientId")
                                                                           .Build();
                                                         // The fallback policy covers endpoints with no
                                                         // authorization metadata at all, so even routes
                                                         // without [Authorize] need a clientId claim.
                                                         x.FallbackPolicy = new AuthorizationPolicyBuilder()
                                                                            .RequireAuthenticatedUser()
                                                                            .RequireClaim("clientId")
                                                                            .Build();

                                                         // Each named policy needs a scope claim whose whole
                                                         // value equals the listed string, for example
                                                         // exactly users.manage.
                                                         x.AddPolicy("canManageUsers", p => p.RequireClaim("scope", "users.manage"));
                                                         x.AddPolicy("canViewReports", p => p.RequireClaim("scope", "reports.view"));
                                                         x.AddPolicy("canConfirmPaymentOrders", p => p.RequireClaim("scope", "payment-orders.confirm"));
                        x.AddPolicy("canCreatePaymentOrders", p => p.RequireClaim("scope", "payment-orders.write"));


                                                     });
        services.AddAppHealthChecks(Configuration);
        services.AddSwaggerGen();
        services.AddAppControllers(Configuration);
        services.AddRedisCache(o => Configuration.GetSection("RedisCache").Bind(o));
        // Get returns null when the Security:Settings section is missing or empty, and that null
        // is passed on as it is.
        SecurityOptions securityOptions = Configuration.GetSection("Security:Settings").Get<SecurityOptions>();
        services.AddAppSecurityFeatures(securityOptions);
        services.AddAppBusinessCoreServices(Configuration);
        services.AddMemoryCache();
        services.AddFluentValidationAutoValidation();
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);

        services.AddSpaStaticFiles(cfg => { cfg.RootPath = "wwwroot"; });
    }

    public static IConfiguration StaticConfig { get; private set; }

    public void Configure(
        IApplicationBuilder app,
        IWebHostEnvironment env)
    {
        if (!env.IsDevelopment())
        {
            // This rewrite comes first in the pipeline, so every later middleware and every
            // generated URL sees the public scheme and host from WellKnownOptions.
            app.Use(async (ctx, next) =>
                    {
                        ctx.Request.Scheme = Configuration["WellKnownOptions:Protocol"];
                        ctx.Request.Host = new HostString(Configuration["WellKnownOptions:Host"]);
                        await next.Invoke();
                    });
        }
        app.UseAppDiagnostics(env);
        app.UseAppSecurityFeatures();

        // The path base is applied before UseRouting so the prefix is removed before routes are
        // matched. For example, with PathBase set to /cartable, a request to /cartable/api/v1/x is
        // routed as /api/v1/x. A blank value skips this step.
        string pathBase = Configuration["PathBase"];
        if (!string.IsNullOrWhiteSpace(pathBase))
        {
            app.UsePathBase(new PathString(pathBase));
        }
        app.UseRouting();

        app.UseAppDocumentation();
        app.UseAppResponseAndExceptionWrapper();
        app.UseAppAuthentication();


        // Endpoints come before the SPA middleware, so matched API, diagnostics and health routes
        // end the request here; only unmatched requests fall through to the SPA.
        app.UseEndpoints(e =>
                         {
                             e.MapAppControllers(requireAuthz: true);
                             e.MapAppDiagnostics();
                             e.MapAppHealthChecksEndpoints();
                         });
        app.UseAppBusinessCoreServices();
        if (env.IsDevelopment())
        {
            // In development, the remaining requests are proxied to the React dev server, which is
            // started with the npm start script in wwwroot.
            app.UseSpa(spa =>
                       {
                           spa.Options.SourcePath = "wwwroot";
                           spa.UseReactDevelopmentServer(npmScript: "start");
                       });
        }
        else
        {
            // Outside development, prebuilt files are served from the wwwroot RootPath set in
            // ConfigureServices, and any other path falls back to the default page.
            app.UseSpaStaticFiles();
            app.UseSpa(spa =>
                       {
                           spa.Options.SourcePath = "/wwwroot";
                           spa.Options.DefaultPageStaticFileOptions = new StaticFileOptions();
                       });
        }
        app.UseAnnouncementServices();

        // The scope is disposed only after WaitAll returns. Init receives the root provider, not
        // the scoped one. If any Init fails, WaitAll throws and startup stops.
        using var scope = app.ApplicationServices.CreateScope();

        Task.WaitAll(scope.ServiceProvider
                          .GetServices<IAppStartup>()
                          .Select(x => x.Init(app.ApplicationServices,
                                              Configuration,
                                              Host)).ToArray());
    }
}
