/*
 * Holds extension methods that register MVC controllers with their JSON settings and map
 * controller routes, with optional authorization. AddAppControllers is called from
 * ConfigureServices and MapAppControllers from inside UseEndpoints.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using IEndpointRouteBuilder = Microsoft.AspNetCore.Routing.IEndpointRouteBuilder;

namespace Caldato.Client.Cartable.App.StartupExtensions;

public static class StartupAspNetExtensions
{
    public static IServiceCollection AddAppControllers(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddHttpContextAccessor();
        // AddNewtonsoftJson replaces the MVC JSON formatters, so controller JSON follows these
        // settings: nulls are omitted, properties are camelCase, and enums are written as
        // camelCase strings.
        services.AddControllers()
                .AddNewtonsoftJson(ops =>
                                   {
                                       ops.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
                                       ops.SerializerSettings.DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include;
                                       ops.SerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter
                                                                             {
                                                                                 NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
                                                                             });
                                       ops.SerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
                                   })
                .AddJsonOptions(options =>
                                {
                                    options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                                    options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                                });
        // This turns off the automatic 400 response for invalid model state, so handling invalid
        // input is left to the actions or other filters.
        services.Configure<ApiBehaviorOptions>(options => { options.SuppressModelStateInvalidFilter = true; });
        return services;
    }

    public static IEndpointRouteBuilder MapAppControllers(
        this IEndpointRouteBuilder endpoints,
        bool requireAuthz)
    {
        var controllerEndpoints = endpoints.MapControllers();
        if (requireAuthz)
        {
            controllerEndpoints.RequireAuthorization();
        }
        // A conventional route for controllers without attribute routes. For example,
        // /api/v1/Orders/Get/5 reaches OrdersController.Get with id 5, and plain /api/v1 goes to
        // Home/Index.
        var defaultRoute = endpoints.MapControllerRoute("default", "api/v1/{controller=Home}/{action=Index}/{id?}");
        if (requireAuthz)
        {
            defaultRoute.RequireAuthorization();
        }
        return endpoints;
    }
}
