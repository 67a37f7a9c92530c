/*
 * Wires up request validation and object mapping. FluentValidation validators from two assemblies
 * run automatically on bound models and give their messages in the fa culture, and AutoMapper
 * profiles from this assembly are registered. The Use counterpart adds nothing to the pipeline.
 */
using System.Globalization;

using AutoMapper;

using FluentValidation;
using FluentValidation.AspNetCore;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Caldato.Client.Cartable.App.StartupExtensions;

public static class StartupBusinessCoreExtensions
{
    /// <summary>
    /// Add application-layer business core services to the specified <see cref="IServiceCollection" />
    /// </summary>
    /// <param name="services">Services.</param>
    /// <param name="configuration">Configuration.</param>
    public static IServiceCollection AddAppBusinessCoreServices(this IServiceCollection services, IConfiguration configuration)
    {
        // With DataAnnotations validation off, only FluentValidation validators decide whether a
        // model is valid.
        services.AddFluentValidationAutoValidation(f => { f.DisableDataAnnotationsValidation = true; });

        services.AddValidatorsFromAssemblyContaining<Startup>(ServiceLifetime.Scoped);
        services.AddValidatorsFromAssemblyContaining<global::App.IbanInquiry.Iban.BatchManager>(ServiceLifetime.Scoped);
        // This sets a process-wide static, so it affects every validator no matter which assembly
        // registered it.
        ValidatorOptions.Global.LanguageManager.Culture = new CultureInfo("fa");


        // Invalid model state no longer produces an automatic 400 response, so actions must
        // inspect ModelState themselves.
        services.Configure<ApiBehaviorOptions>(opt => opt.SuppressModelStateInvalidFilter = true);
        var currentAssemblyType = typeof(StartupBusinessCoreExtensions);

        services.AddAutoMapper(currentAssemblyType);

        return services;
    }


    /// <summary>
    /// Use application-layer business core services to the specified <see cref="IApplicationBuilder" />
    /// </summary>
    public static IApplicationBuilder UseAppBusinessCoreServices(this IApplicationBuilder app)
    {
        return app;
    }
}
