// Stand-in for the mail server the email services send to: an SMTP sink (served SmtpServer package) keeping what it receives.
using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using MimeKit;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace OutsideServices;

public class SmtpSink : MessageStore, IHostedService
{
    public static readonly ConcurrentQueue<object> Received = new();

    private readonly SmtpServer.SmtpServer _server;

    public SmtpSink(IConfiguration config)
    {
        var options = new SmtpServerOptionsBuilder()
            .ServerName(config["Smtp:Host"])
            .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Parse(config["Smtp:Host"]), int.Parse(config["Smtp:Port"]))))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(this);
        _server = new SmtpServer.SmtpServer(options, services);
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _ = _server.StartAsync(CancellationToken.None);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _server.Shutdown();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every message is answered with Ok and only kept in Received. Unlike a real mail server,
    /// nothing is delivered onward and no sender or recipient is refused.
    /// </summary>
    public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var message = MimeMessage.Load(new MemoryStream(buffer.ToArray()));
        Received.Enqueue(new
        {
            from = $"{transaction.From.User}@{transaction.From.Host}",
            to = transaction.To.Select(x => $"{x.User}@{x.Host}").ToList(),
            message.Subject,
            message.HtmlBody,
            message.TextBody,
            attachments = message.Attachments.Select(a => a.ContentDisposition?.FileName ?? a.ContentType.Name).ToList()
        });
        return Task.FromResult(SmtpResponse.Ok);
    }
}
