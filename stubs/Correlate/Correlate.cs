// Stand-in for the Correlate library (not served here): a correlation id per request, forwarded on outgoing HttpClient calls.
using Correlate;
using Correlate.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Correlate
{
    public class CorrelationContext
    {
        public string CorrelationId { get; set; }
    }

    public interface ICorrelationContextAccessor
    {
        CorrelationContext CorrelationContext { get; set; }
    }

    public class CorrelationContextAccessor : ICorrelationContextAccessor
    {
        private static readonly AsyncLocal<CorrelationContext> Current = new();

        public CorrelationContext CorrelationContext
        {
            get => Current.Value;
            set => Current.Value = value;
        }
    }
}

namespace Correlate.AspNetCore
{
    public class CorrelateOptions
    {
        public string[] RequestHeaders { get; set; } = { "X-Correlation-ID" };
    }

    public static class AppBuilderExtensions
    {
        /// <summary>Takes the id from the first configured request header present, or makes a new one.</summary>
        public static IApplicationBuilder UseCorrelate(this IApplicationBuilder app)
        {
            var accessor = app.ApplicationServices.GetRequiredService<ICorrelationContextAccessor>();
            var options = app.ApplicationServices.GetRequiredService<IOptions<CorrelateOptions>>().Value;
            // Unlike the library's middleware, this one neither echoes the id in a response header
            // nor opens a logging scope with it.
            return app.Use(async (context, next) =>
            {
                var id = options.RequestHeaders
                    .Select(h => context.Request.Headers[h].ToString())
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? Guid.NewGuid().ToString();
                accessor.CorrelationContext = new CorrelationContext { CorrelationId = id };
                await next();
            });
        }
    }
}

namespace Correlate.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddCorrelate(this IServiceCollection services, Action<CorrelateOptions> configure = null)
        {
            services.AddOptions<CorrelateOptions>().Configure(o => configure?.Invoke(o));
            services.TryAddSingleton<ICorrelationContextAccessor, CorrelationContextAccessor>();
            return services;
        }

        /// <summary>Sends the current correlation id in the first configured header of each outgoing request.</summary>
        public static IHttpClientBuilder CorrelateRequests(this IHttpClientBuilder builder)
        {
            builder.Services.AddOptions<CorrelateOptions>();
            builder.Services.TryAddSingleton<ICorrelationContextAccessor, CorrelationContextAccessor>();
            return builder.AddHttpMessageHandler(s => new CorrelatingHandler(
                s.GetRequiredService<ICorrelationContextAccessor>(),
                s.GetRequiredService<IOptions<CorrelateOptions>>().Value.RequestHeaders.First()));
        }

        private class CorrelatingHandler : DelegatingHandler
        {
            private readonly ICorrelationContextAccessor _accessor;
            private readonly string _header;

            public CorrelatingHandler(ICorrelationContextAccessor accessor, string header)
            {
                _accessor = accessor;
                _header = header;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var id = _accessor.CorrelationContext?.CorrelationId;
                if (id != null && !request.Headers.Contains(_header))
                {
                    request.Headers.TryAddWithoutValidation(_header, id);
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
