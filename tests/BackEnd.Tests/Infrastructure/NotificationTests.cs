/*
 * Sends email and SMS through the app's notification services to outside servers on 127.0.0.1.
 * SMTP listens on port 2525 and the HTTP API on port 5100. The tests then read back what those
 * servers recorded through their JSON API. Each test tags its message with a fresh Guid and
 * filters on it, so messages from other runs do not count.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Api.Infrastructure.Notification.Email;
using Api.Infrastructure.Notification.Sms;
using Api.Infrastructure.Security.Features;
using Api.Infrastructure.Security.Features.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Serilog;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

/// <summary>Runs against the SMTP sink and SMS gateway of the stand-in outside servers (stubs/OutsideServices).</summary>
public class NotificationTests
{
    /// <summary>
    /// Reads the outside servers' JSON record of received emails and SMS messages.
    /// </summary>
    private static readonly System.Net.Http.HttpClient OutsideServices = new() { BaseAddress = new Uri("http://127.0.0.1:5100/") };

    [Fact]
    public async Task Email_services_deliver_a_message_with_an_attachment_and_MailKit_sanitizes_the_body()
    {
        // Sanitization is configured because the container's IEmailService cleans the HTML body
        // before sending, as the assertions below show.
        var services = new ServiceCollection()
            .AddSingleton(Log.Logger)
            .AddAppSecurityFeatures(new SecurityOptions { Sanitization = new() })
            .AddEmailService(o => (o.From, o.SmtpServerHost, o.SmtpServerPort) = ("cartable@test.local", "127.0.0.1", 2525))
            .BuildServiceProvider();
        var subject = Guid.NewGuid().ToString("N");
        // Builds a new message and attachment stream for each send, since a stream already read by
        // one send would be at its end.
        EmailMessage Message() => new()
        {
            Subject = subject,
            HtmlBody = "<p>paid</p><script>steal()</script>",
            To = ["payer@test.local"],
            Attachments = [new() { File = new MemoryStream("receipt"u8.ToArray()), Name = "receipt.txt", ContentType = "text/plain" }]
        };

        await services.CreateScope().ServiceProvider.GetRequiredService<IEmailService>().SendAsync(Message());
        // Built by hand with the same options; unlike the container service, it sends the body
        // unchanged.
        await new DotNetDefaultEmailService(services.GetRequiredService<IOptions<EmailServiceOptions>>(), Log.Logger).SendAsync(Message());

        // Only this test's two emails, matched by their Guid subject.
        var received = (await OutsideServices.GetFromJsonAsync<JsonElement[]>("api/v1/emails"))
            .Where(e => e.GetProperty("subject").GetString() == subject).ToList();
        Assert.Equal(2, received.Count);
        Assert.All(received, e => Assert.Equal("payer@test.local", e.GetProperty("to")[0].GetString()));
        Assert.All(received, e => Assert.Equal("receipt.txt", e.GetProperty("attachments")[0].GetString()));
        // The first received email came through the container service and has lost its script; the
        // second keeps the body as sent.
        Assert.Equal("<p>paid</p>", received[0].GetProperty("htmlBody").GetString());
        Assert.Equal("<p>paid</p><script>steal()</script>", received[1].GetProperty("htmlBody").GetString());
    }

    [Fact]
    public async Task Sms_service_posts_each_number_as_09_stops_at_a_refusal_and_the_null_service_sends_nothing()
    {
        var sms = new ServiceCollection()
            .AddSingleton(Log.Logger)
            .AddSmsService(o => o.SmsServiceEndpoint = "http://127.0.0.1:5100/api/v1/sms")
            .BuildServiceProvider().GetRequiredService<ISmsService>();
        var text = Guid.NewGuid().ToString("N");

        // Each number is posted separately and normalised to 09 form: "+98 912 123 4567" becomes
        // 09121234567 and "9351234567" becomes 09351234567.
        await sms.SendAsync(new OutgoingSms { To = ["+98 912 123 4567", "9351234567"], Text = text });
        // The blank first number makes the send throw, and sending stops, so 09121111111 is never
        // posted.
        await Assert.ThrowsAsync<HttpRequestException>(() => sms.SendAsync(new OutgoingSms { To = [" ", "09121111111"], Text = text }));
        // NullSmsService posts nothing, so 09122222222 never reaches the gateway.
        await new NullSmsService().SendAsync(new OutgoingSms { To = ["09122222222"], Text = text });

        var received = (await OutsideServices.GetFromJsonAsync<JsonElement[]>("api/v1/sms"))
            .Where(m => m.GetProperty("message").GetString() == text).Select(m => m.GetProperty("toPhoneNumber").GetString());
        // Only the two numbers from the first send were received, in sending order.
        Assert.Equal(new[] { "09121234567", "09351234567" }, received);
    }
}
