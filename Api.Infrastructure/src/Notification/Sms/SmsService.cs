/*
 * Sends SMS by posting one JSON request per recipient to a configured endpoint. It uses a typed
 * HttpClient whose base address and app policies are set up in AddSmsService.
 */
using Api.Infrastructure.HttpClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Persian.Plus.Extensions;
using Serilog;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Api.Infrastructure.Notification.Sms
{
    public class SmsService : ISmsService
    {
        private readonly System.Net.Http.HttpClient _httpClient;
        private readonly ILogger _logger;
        private readonly IOptions<SmsServiceOptions> _options;

        public SmsService(System.Net.Http.HttpClient httpClient, IOptions<SmsServiceOptions> options, ILogger logger)
        {
            _httpClient = httpClient;
            _options = options;
            _logger = logger;
        }

        public async Task SendAsync(OutgoingSms outgoingSms)
        {
            // Recipients are sent one after another. For example, if the second of three fails,
            // EnsureSuccessStatusCode throws: the first has already been sent and the third is
            // skipped.
            foreach (var phoneNumber in outgoingSms.To)
            {
                // Each number is normalized with CoerceIranianMobileNumber before posting.
                var request = new { ToPhoneNumber = phoneNumber.CoerceIranianMobileNumber(), Message = outgoingSms.Text };
                (await _httpClient.PostAsJsonAsync("", request)).EnsureSuccessStatusCode();
            }
        }
    }

    public class SmsServiceOptions
    {
        public string SmsServiceEndpoint { get; set; }
        public string ChannelSubject { get; set; }
        public int TemplateId { get; set; }
        public string ParameterName { get; set; }
    }

    public static class SmsStartupExtensions
    {
        public static IServiceCollection AddSmsService(this IServiceCollection services, Action<SmsServiceOptions> options)
        {
            services.Configure(options);
            services.AddTransient<ISmsService, SmsService>();
            // Sets the typed client's base address and adds the default policies from
            // ConfigureAppPolicies.
            services.AddHttpClient<ISmsService, SmsService>((serviceProvider, client) =>
            {
                var config = serviceProvider.GetRequiredService<IOptions<SmsServiceOptions>>().Value;
                // Throws when the endpoint is missing or not an absolute URI; this happens when
                // the client is created, not at registration.
                client.BaseAddress = new Uri(config.SmsServiceEndpoint);
            }).ConfigureAppPolicies();
            return services;
        }
    }
}
